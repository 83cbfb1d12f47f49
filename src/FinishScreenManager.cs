/*
 * Runs the end-of-level screen. Awake fetches the CanvasGroup, ScoreCounter and PublishScore from
 * this same GameObject and publishes the static instance. Start sets the title, then Activate
 * fades the canvas in and starts the score count-up. Highscore returns from the server are passed
 * on to ScoreCounter.RefreshInfo, and a successful post from PublishScore calls
 * ScoreCounter.PostFix. Each navigation button raises OnButtonClicked with its ButtonToClick value
 * and then disables every button, so only one choice goes through.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinishScreenManager : MonoBehaviour
{
    public enum ButtonToClick { PlayAgain, MainMenu, NextLevel }

    public static FinishScreenManager instance;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// The login box stays active and is shown or hidden through alpha, interactable and
    /// blocksRaycasts, so hiding it also stops it catching clicks.
    /// </summary>
    [SerializeField] private CanvasGroup loginbox;

    private ScoreCounter scoreCounter;
    private PublishScore publishScore;
    [SerializeField] private Text titleText;
    [SerializeField] private PublishBox publishBox;
    [SerializeField] private Button btnMainMenu;
    [SerializeField] private Button btnPlayAgain;
    [SerializeField] private Button btnNextLevel;
    [SerializeField] private Button btnPublish;
    [SerializeField] private Button btnLogout;

    public System.Action<ButtonToClick> OnButtonClicked;

    /// <summary>
    /// Holds two alternative panels: after ShowCorrectBox exactly one is active, chosen by
    /// Auth.online, and after Hide neither is.
    /// </summary>
    [System.Serializable]
    public class PublishBox
    {
        [SerializeField] private GameObject loggedOut;
        [SerializeField] private GameObject loggedIn;
        [SerializeField] private Text sendStatus;
        [SerializeField] private Text loggedInAsText;

        private FinishScreenManager finishScreen;
        private CanvasGroup canvasGroup;

        public void ShowCorrectBox()
        {
            if (!Auth.online)
            {
                loggedIn.SetActive(false);
                loggedOut.SetActive(true);
            }
            else
            {
                loggedIn.SetActive(true);
                loggedOut.SetActive(false);
                // The username is written only in the online branch, so the text keeps its old
                // value while offline.
                loggedInAsText.text = Auth.username;
            }
        }

        public void Hide()
        {
            loggedIn.SetActive(false);
            loggedOut.SetActive(false);
        }
    }

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        scoreCounter = GetComponent<ScoreCounter>();
        publishScore = GetComponent<PublishScore>();

        instance = this;
    }

    void Start()
    {
        // This subscription is removed again in OnDestroy, because the highscore manager outlives
        // this screen.
        HighscoreManager.instance.OnReturnFromServer += RefreshInfo;
        publishScore.PostSuccessResponse += scoreCounter.PostFix;

        // The screen starts transparent and non-interactive so that Activate's fade has something
        // to fade up from.
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;

        if (LevelManager.instance.levelIndex == Level.Levelindex.Level10)
        {
            btnNextLevel.interactable = false;
        }

        // With victoryScreen set, the screen is fully shown at once, and the fade that follows
        // runs from 1 to 1, changing nothing visible.
        if (QuackTools.victoryScreen)
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
        }

        // Level ids carry an offset of 100, so id 103 gives the title "3. <displayName>
        // Complete!".
        titleText.text = string.Format("{0}. {1} Complete!", (LevelManager.instance.id-100).ToString(), LevelList.level[LevelManager.instance.id].displayName);
        publishBox.ShowCorrectBox();

        Activate();
    }

    /// <summary>
    /// Unsubscribes so the long-lived manager does not refresh a destroyed finish screen.
    /// </summary>
    private void OnDestroy()
    {
        HighscoreManager.instance.OnReturnFromServer -= RefreshInfo;
    }

    public void Activate()
    {
        // The fade and the score count-up start in the same frame and run side by side.
        FadeIn();
        scoreCounter.Play();
    }

    public void RefreshInfo()
    {
        scoreCounter.RefreshInfo();
    }

    public void Deactivate()
    {
        FadeOut();
    }

    public void SubmitScore()
    {
        publishScore.Publish();
    }

    public void DisableAllButtons()
    {
        btnMainMenu.interactable = false;
        btnPlayAgain.interactable = false;
        btnNextLevel.interactable = false;
        btnPublish.interactable = false;
        btnLogout.interactable = false;
    }

    public void EnablePublishButton(bool enable)
    {
        btnPublish.interactable = enable;
    }

    public void EnableNavigationButtons(bool enable = true)
    {
        btnMainMenu.interactable = enable;
        btnPlayAgain.interactable = enable;
        // Level10 never gets an active Next Level button, whether from here or from Start. The
        // publish button is left alone and is handled only by EnablePublishButton.
        btnNextLevel.interactable = enable && LevelManager.instance.levelIndex != Level.Levelindex.Level10;
        btnLogout.interactable = enable;
    }

    public void MainMenu()
    {
        // With no subscribers nothing is raised, but the buttons are still disabled.
        if (OnButtonClicked != null)
        {
            OnButtonClicked(ButtonToClick.MainMenu);
        }

        DisableAllButtons();
    }

    public void PlayAgain()
    {
        if (OnButtonClicked != null)
        {
            OnButtonClicked(ButtonToClick.PlayAgain);
        }

        DisableAllButtons();
    }

    public void NextLevel()
    {
        if (OnButtonClicked != null)
        {
            OnButtonClicked(ButtonToClick.NextLevel);
        }

        DisableAllButtons();
    }

    public void LoginShow()
    {
        loginbox.alpha = 1.0f;
        loginbox.interactable = true;
        loginbox.blocksRaycasts = true;
    }

    public void LoginHide()
    {
        loginbox.alpha = 0.0f;
        loginbox.interactable = false;
        loginbox.blocksRaycasts = false;

        publishBox.ShowCorrectBox();
    }

    public void FadeIn()
    {
        // Input is enabled only when the half-second fade ends, whereas FadeOut turns it off at
        // once, before fading.
        StartCoroutine(FadeRoutine(1, 0.5f, true));
    }

    public void FadeOut()
    {
        canvasGroup.interactable = false;
        StartCoroutine(FadeRoutine(0, 0.5f));
    }

    /// <summary>
    /// The fade runs from the current alpha, not from a fixed start. On the last frame fadeTimer /
    /// duration can pass 1 (0.6 / 0.5), and Lerp clamps it, so alpha lands exactly on the target.
    /// blocksRaycasts is never changed here.
    /// </summary>
    IEnumerator FadeRoutine(float alpha, float duration = 0.5f, bool interactable = false)
    {
        float fadeTimer = 0;
        float startAlpha = canvasGroup.alpha;

        while (fadeTimer < duration)
        {
            fadeTimer += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, alpha, (fadeTimer / duration));
            yield return null;
        }

        canvasGroup.interactable = interactable;
    }


    private void Update()
    {
        // Polls the login state every frame, so logging in or out elsewhere shows up here without
        // any event.
        publishBox.ShowCorrectBox();
    }
}
