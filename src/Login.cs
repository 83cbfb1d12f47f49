/*
 * Drives the login form: it restores remembered fields at start, passes the entered credentials to
 * Auth.Login and reacts to Auth's status messages. On the exact "Login Success!" message it hides
 * the finish screen's login panel, fades that screen in, saves the remember preference and plays a
 * sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class Login : MonoBehaviour {

	[SerializeField] InputField usernameField;
	[SerializeField] InputField passwordField;
	[SerializeField] Text statusText;
	[SerializeField] Toggle rememberToggle;
	public AudioClip loginSuccessClip;
	// Use this for initialization
	void Start () {
		if (PlayerPrefs.GetInt("rememberLogin", 0) == 1) {
			usernameField.text = PlayerPrefs.GetString("username");
			passwordField.text = PlayerPrefs.GetString("password");
			rememberToggle.isOn = true;
		} else {
			rememberToggle.isOn = false;
		}
	}
	
	void OnStatusText (string text) {
		statusText.text = text;
		if (text == "Login Success!") {
			if (FinishScreenManager.instance != null) {
				FinishScreenManager.instance.LoginHide();
				FinishScreenManager.instance.FadeIn();
			}
			if (rememberToggle.isOn) {
				PlayerPrefs.SetString("username", usernameField.text);
				// The password preference is written as empty even when remembering, so only the
				// username survives a successful login.
				PlayerPrefs.SetString("password", string.Empty);
				PlayerPrefs.SetInt("rememberLogin", 1);
			} else {
				PlayerPrefs.SetString("username", string.Empty);
				PlayerPrefs.SetString("password", string.Empty);
				PlayerPrefs.SetInt("rememberLogin", 0);
			}
			PlayerPrefs.Save();
			AudioSource.PlayClipAtPoint(loginSuccessClip, Camera.main.transform.position);
		}
	}

	public void OnLoginClick() {
		// Removing the handler first keeps exactly one subscription however often the button is
		// pressed; removing an absent handler does nothing.
		Auth.instance.responseText -= OnStatusText;
		Auth.instance.responseText += OnStatusText;
		Auth.Login(usernameField.text, passwordField.text);
	}

	public void OnLogoutClick() {
		Auth.Logout();
	}

	public void OnNewUserClick() {
		Application.OpenURL("https://game-site.example/signup.php");
	}

	public void Highscores() {
		HighscoreManager.Refresh();
	}	
}
