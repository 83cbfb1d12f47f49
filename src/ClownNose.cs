/*
 * Plays a quiet honk when a collider that is below the player enters or leaves this trigger. Enter
 * and exit share one lastSoundTime, so any two honks are at least 0.1 seconds apart.
 */
using UnityEngine;

public class ClownNose : MonoBehaviour {
	public AudioClip honkEnter;
	public AudioClip honkExit;
    private float lastSoundTime;
    private float minTime = 0.1f;

	void OnTriggerEnter(Collider other) {
        if (Time.time > lastSoundTime + minTime) {
			if (other.transform.position.y < Game.player.transform.position.y) {
				lastSoundTime = Time.time;
				MusicManager.instance.soundFXPlayer.PlayOneShot(honkEnter, 0.1f);
			}
        }
	}

	void OnTriggerExit(Collider other) {
        if (Time.time > lastSoundTime + minTime) {
			if (other.transform.position.y < Game.player.transform.position.y) {
				lastSoundTime = Time.time;
				MusicManager.instance.soundFXPlayer.PlayOneShot(honkExit, 0.1f);
			}
        }
	}
}
