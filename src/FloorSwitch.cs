/*
 * Floor switch driven by trigger colliders that implement IActivatable and accept the switch
 * through CanActivate. Entering either enables the switch or, when toggle is set, flips it;
 * leaving disables it only in plain mode. Each state change invokes OnActivate or OnDeactivate and
 * plays a pressed or released sound. triggerOnce freezes the switch once it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloorSwitch : Actor
{
    /// <summary>
    /// The default value is Disabled, so the switch starts off without firing any event.
    /// </summary>
    State state;

    public AudioClip switchPressed;
    public AudioClip switchReleased;

    [Tooltip("Alternating OnActivate and OnDeactivate when entering")]
    [SerializeField] bool toggle;

    [Tooltip("Should this only trigger once?")]
    [SerializeField] bool triggerOnce;
    [SerializeField] private UnityEngine.Events.UnityEvent OnActivate;
    [SerializeField] private UnityEngine.Events.UnityEvent OnDeactivate;

    protected override void OnStart()
    {
        base.OnStart();
        // When the first persistent listener of OnActivate is a MonoBehaviour with an ItemSpawner
        // on its object, that spawner takes the colour of this switch's child Image.
        MonoBehaviour m = OnActivate.GetPersistentTarget(0) as MonoBehaviour;
        Image image = GetComponentInChildren<Image>();

        if(m != null)
        {
            ItemSpawner spawner = m.GetComponent<ItemSpawner>();
            if (spawner != null)
            {
                spawner.color = image.color;
            }
        }
    }

    void SetState(State state)
    {
        // State is stored before the events run, and re-entering the current state invokes its
        // event and sound again.
        this.state = state;

        switch (state)
        {
            case State.Disabled:
                OnDeactivate.Invoke();
                MusicManager.instance.soundFXPlayer.PlayOneShot(switchReleased);
                break;
            case State.Enabled:
                OnActivate.Invoke();
                MusicManager.instance.soundFXPlayer.PlayOneShot(switchPressed);
                break;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        IActivatable activator = other.GetComponent<IActivatable>();
        if (activator != null && activator.CanActivate(this))
        {
            if (triggerOnce && state == State.Enabled)
            {
                return;
            }

            if (toggle)
            {
                if (state == State.Enabled)
                    SetState(State.Disabled);
                else
                    SetState(State.Enabled);
            }
            else
            {
                // In plain mode each new activator entering invokes OnActivate again, even while
                // already enabled.
                SetState(State.Enabled);
            }
        }
    }

    /// <summary>
    /// Public so other code can run the exit logic for a given transform; OnTriggerExit passes
    /// through it too.
    /// </summary>
    public void ForceOnTriggerExit(Transform exiter)
    {
        if (state == State.Enabled)
        {
            if (triggerOnce)
            {
                return;
            }

            if (!toggle)
            {
                // Exit only checks that the leaving object has an IActivatable; CanActivate is not
                // asked.
                if (exiter.GetComponent<IActivatable>() != null)
                    SetState(State.Disabled);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        ForceOnTriggerExit(other.transform);
    }

    enum State { Disabled, Enabled }
}
