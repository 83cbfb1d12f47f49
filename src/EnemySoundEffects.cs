/*
 * Plays a random clip from the matching array when the Wobbler at the root of this hierarchy is
 * dumped, is caught, or has its mover begin a move. The Wobbler is looked up in Awake and its
 * events are subscribed in Start, which runs after every Awake.
 */
using UnityEngine;

public class EnemySoundEffects : MonoBehaviour
{
    private AudioSource audioSource;
    private Wobbler wobbler;


    [SerializeField]
    private AudioClip[] fallingSounds;

    [SerializeField]
    private AudioClip[] caughtSounds;

    [SerializeField]
    private AudioClip[] footSteps;

    void Awake()
    {
        wobbler = transform.root.GetComponent<Wobbler>();
        audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        wobbler.OnGetDumped += PlayFallingSound;
        wobbler.OnCaughtEvent += PlayGetCaughtSound;
        wobbler.mover.OnMoveBeginEvent += PlayFootStepSound;
    }

    void PlayFallingSound()
    {
        // The integer Range excludes its maximum, so any index up to Length - 1 can be picked;
        // each array needs at least one clip.
        AudioClip clip = fallingSounds[UnityEngine.Random.Range(0, fallingSounds.Length)];
        audioSource.PlayOneShot(clip);
    }

    void PlayGetCaughtSound()
    {
        AudioClip clip = caughtSounds[UnityEngine.Random.Range(0, caughtSounds.Length)];
        audioSource.PlayOneShot(clip);
    }

    void PlayFootStepSound()
    {
        AudioClip clip = footSteps[UnityEngine.Random.Range(0, footSteps.Length)];
        // Footsteps play at half volume.
        audioSource.PlayOneShot(clip,0.5f);
    }

    void Update()
    {
    }
}
