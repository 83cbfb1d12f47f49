/*
 * Plays a wobbler's sound effects through the AudioSource on this object, with the Wobbler found
 * on the root transform. Start connects the UFO's drop and landing events, when a UFO exists, and
 * the player's halfway cylinder-trap event to a random sliding clip or the landing clip. The
 * collectible hook plays nothing.
 */
using UnityEngine;

public class WobblerSoundEffects : MonoBehaviour
{
    public static WobblerSoundEffects instance;

    [SerializeField]
    private AudioClip[] catchCoin;

    [SerializeField]
    private AudioClip[] slidingSounds;

    [SerializeField]
    private AudioClip landingSound;

    Wobbler wobbler;

    AudioSource audioSource;
    private void Awake()
    {
        instance = this;
        audioSource = GetComponent<AudioSource>();
        wobbler = transform.root.GetComponent<Wobbler>();
    }

    private void Start()
    {
        wobbler.OnCatchCollectible += CatchCollectible;

        if(Game.ufo != null)
        {
            Game.ufo.OnPlayerLand += PlayLandingSound;
            Game.ufo.OnPlayerStartFall += PlaySlidingSound;
        }

        Game.player.cylindertrapInteractor.OnGetCylinderTrappedHalfway += 
            PlaySlidingSound;
    }

    void PlaySlidingSound()
    {
        AudioClip clip = slidingSounds[Random.Range(0, slidingSounds.Length)];
        audioSource.PlayOneShot(clip, 3f);
    }

    public void PlayLandingSound(float volume = 1f)
    {
        audioSource.PlayOneShot(landingSound, volume);
    }

    public void CatchCollectible()
    {
    }

    void Update()
    {

    }
}
