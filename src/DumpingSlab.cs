/*
 * Slab with animated doors and sounds; the audio source and animator sit on its first child. Dump
 * fires the onDumping event and, when closeAfterDump is set, closes the doors after closeDuration
 * seconds. The doorsClosed flag flips at call time, so repeated close or open calls are ignored
 * until the opposite call arrives.
 */
using System.Collections;
using UnityEngine;

public class DumpingSlab : Slab
{
    public bool doorsClosed { get; private set; }
    public bool deleteOnDump;

    [SerializeField] private UnityEngine.Events.UnityEvent onDumping;
    AudioSource audioSource;
    Animator animator;
    [SerializeField] AudioClip[] coinSounds;
    [SerializeField] AudioClip[] dumpSounds;

    [SerializeField] bool closeAfterDump = true;
    [SerializeField] float closeDuration = 1.0f;
    protected override void OnAwake()
    {
        // Both components come from child 0, so the slab needs at least one child with an
        // AudioSource and an Animator.
        audioSource = transform.GetChild(0).GetComponent<AudioSource>();
        animator = transform.GetChild(0).GetComponent<Animator>();
        base.OnAwake();
    }

    public void PlayThumpSound()
    {
        // Random.Range with int bounds excludes the upper bound, so every clip index can be chosen
        // and the array must not be empty.
        audioSource.PlayOneShot(dumpSounds[Random.Range(0, dumpSounds.Length)]);
    }

    IEnumerator CloseDoorsRoutine(float delay)
    {
        // The animation starts after the delay, but doorsClosed is already set by the caller, so a
        // later OpenDoors is accepted immediately.
        yield return new WaitForSeconds(delay);
        animator.CrossFadeInFixedTime("Close Doors", 0.25f);
    }

    IEnumerator OpenDoorsRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        animator.CrossFadeInFixedTime("Open Doors", 0.25f);
    }

    public void Dump()
    {
        if(onDumping != null)
        {
            onDumping.Invoke();
        }
        if(closeAfterDump)
        {
            // With the default closeDuration of 1 the close animation starts one second after the
            // event.
            CloseDoors(closeDuration);
        }
    }

    public void CloseDoors(float delay)
    {
        if(!doorsClosed)
        {
            doorsClosed = true;
            StartCoroutine(CloseDoorsRoutine(delay));
        }
    }

    public void OpenDoors(float delay)
    {
        if(doorsClosed)
        {
            doorsClosed = false;
            StartCoroutine(OpenDoorsRoutine(delay));
        }
    }

    public void PlayCoinSound()
    {
        audioSource.PlayOneShot(coinSounds[Random.Range(0, coinSounds.Length)]);
    }
}
