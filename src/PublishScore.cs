/*
 * Submits the current level's result. Publish reads LevelManager's id, steps, timer and score,
 * then starts PostRQ, which signs them with a SHA1 key and posts them with the login cookie. The
 * state moves from ready to waiting, then to success on a "SUCCESS" reply or back to ready
 * otherwise. Clicks are therefore ignored while waiting and after a success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;

public class PublishScore : MonoBehaviour {
	[SerializeField] Text statusText;

	public enum State {
		ready,
		waiting,
		success,
	}
	public Action PostSuccessResponse;
	public Action PostedScore;
	public State state;

	void SetState(State state) {
		this.state = state;
	}

	public void Publish() {
		if (state == State.ready) {
			SetState(State.waiting);
			
			var level = LevelManager.instance;
			StartCoroutine( PostRQ(level.id, level.steps, level.timer, level.CalculateScore()) );
			statusText.text =  "Connecting.";
		}
	}

	/// <summary>
	/// Example: user "Duck", level 3, 12 steps, timer 4.5 and score 900 give "duck3124.500900" plus
	/// the salt. The server must build the same string, timer at three decimals, to check the key.
	/// </summary>
	public IEnumerator PostRQ(int levelID, int steps, float timer, int score) {
		// to prevent hacking, we hash the username-timer-levelID-score with a salt
		string hashString = Auth.username.ToLower() + levelID.ToString() + steps.ToString() 
						  + timer.ToString("0.000") + score.ToString() + Auth.salt;

		string key = Auth.sha1Hash(hashString);
		
		WWWForm form = new WWWForm();
		form.AddField("level", levelID);
		form.AddField("steps", steps);
		form.AddField("timer",timer.ToString("0.000"));
		form.AddField("score", score);
		form.AddField("key", key);
		UnityWebRequest www = UnityWebRequest.Post ("https://game-site.example/wag/api/post.php", form);
		Auth.SetSession(www);
		SetState(State.waiting);
		yield return www.Send();
		if(www.isNetworkError) {
		    print(www.error);
		}		
		// Only network errors take this branch; any reply that arrives, whatever its status code,
		// goes to the else branch.
		if (www.isNetworkError) {
			Debug.LogError(www.error);
			SetState(State.ready);
			statusText.text = "Error connecting to server... Try again.";
		} else {
			string response = www.downloadHandler.text;
			print(response);
			if (response == "SUCCESS") {
				SetState(State.success);
				statusText.text =  "Success!";
				if (PostSuccessResponse != null) {
					PostSuccessResponse();
				}
				HighscoreManager.ForceRefresh();
			} else {
				SetState(State.ready);
				// A non-success reply is shown as is, and publishing is enabled again.
				statusText.text = response;
			}
			// Fires after any received reply, successful or not, and after the success callback
			// and the refresh.
			if (PostedScore != null) {
				PostedScore();
			}
		}
		www.Dispose();
	}

}
