/*
 * Plays a random clip from doorOpen whenever Game.gate starts opening or closing; Start relies on
 * the Gate having registered during its Awake.
 */
using UnityEngine;

public class GateSounds : MonoBehaviour 
{
	AudioSource audioSource;
	[SerializeField] AudioClip[] doorOpen;

	private void Awake()
	{
		audioSource = GetComponent<AudioSource>();
	}

	private void Start()
	{
		Game.gate.OnGateOpen += PlayDoorOpenSound;
		Game.gate.OnGateClose += PlayDoorOpenSound;
	}

	void PlayDoorOpenSound()
	{
		AudioClip clip = doorOpen[Random.Range(0, doorOpen.Length)];
		audioSource.PlayOneShot(clip);
	}

	void Update () 
	{
		
	}
}
