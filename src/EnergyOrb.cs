/*
 * Energy orb collectible that flies into the scene's gate when caught. GetCaught runs once per
 * orb: it points the proximity camera at the orb, fires takenByPlayer and, when Game.gate exists,
 * starts FlyToGateRoutine. That routine lerps the orb into the gate's orb slot, calls
 * Gate.ReceiveOrb and then hides the orb. FlyToPos instead arcs the orb onto a moving target and
 * then hands over to GetCaught. The flying flag blocks the squash animations while either flight
 * runs.
 */
using UnityEngine;

public class EnergyOrb : Collectible, ISquashable
{
    public event System.Action OnBeginMoveToGate;
    public event System.Action OnReachedGate;

    [SerializeField] protected float flyDuration = 1.5f;
    [SerializeField] protected UnityEngine.Events.UnityEvent eatenByGate;
    public bool flying { get; protected set; }
    /// <summary>
    /// First direct child whose name contains "Glow"; Disappear hides it.
    /// </summary>
    Transform glowObj;
    protected ParticleSystem particles;

    protected override void OnAwake()
    {
        base.OnAwake();
        particles = GetComponentInChildren<ParticleSystem>();

        for (int i = 0, count = transform.childCount; i < count; i++)
        {
            if (transform.GetChild(i).name.Contains("Glow"))
            {
                glowObj = transform.GetChild(i);
                break;
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected virtual System.Collections.IEnumerator FlyToGateRoutine(Transform target)
    {
        // flying stays set until half a second after the orb is hidden.
        flying = true;
        var gate = target.GetComponent<Gate>();
        // The begin event fires only when the target carries a Gate.
        if (gate != null && OnBeginMoveToGate != null)
        {
            OnBeginMoveToGate();
        }


        if (animator != null && animator.enabled)
        {
            animator.CrossFade("OrbGetTaken", 0.1f);
        }

        yield return new WaitForSeconds(0.25f);


        // Checked after the wait because the target may have been destroyed meanwhile; in that
        // case the orb skips the flight and the events but still disappears.
        if (target != null)
        {
            Vector3 fromPos = transform.position;
            Vector3 endPos = target.position;
            if (gate != null)
            {
                endPos = gate.getOrbSlotPos;
            }

            if (animator != null) animator.CrossFade("OrbIdle", 0.5f);

            float flyTimer = 0.0f;
            // Vector3.Lerp clamps its factor, so the last frame lands exactly on endPos; with
            // flyDuration 1.5 the orb is halfway there after 0.75 seconds.
            while (flyTimer < flyDuration)
            {
                flyTimer += Time.deltaTime;
                transform.position = Vector3.Lerp(fromPos, endPos, flyTimer / flyDuration);
                yield return null;
            }

            if (gate != null)
            {
                gate.ReceiveOrb();
                if (OnReachedGate != null)
                {
                    OnReachedGate();
                }
            }
            eatenByGate.Invoke();
        }

        Disappear();

        yield return new WaitForSeconds(0.5f);

        flying = false;
    }


    protected virtual System.Collections.IEnumerator FlyToPosRoutine(Transform target, Vector3 offset)
    {
        flying = true;
        Vector3 fromPos = transform.position;
        // The orb rises to two units above the target point, then drops onto it, each leg taking
        // 0.75 seconds with SmoothStep easing.
        Vector3 targetPos1 = target.position + offset + Vector3.up * 2;
        Vector3 targetPos2 = target.position + offset;

        float timer = 0.0f;
        float halfDuration = 0.75f;

        while (timer < halfDuration)
        {
            timer += Time.deltaTime;
            // Recomputed every frame so the orb follows a moving target.
            targetPos1 = target.position + offset + Vector3.up * 2;
            float smoothTimer = Mathf.SmoothStep(0.0f, 1.0f, timer / halfDuration);
            transform.position = Vector3.Lerp(fromPos, targetPos1, smoothTimer);
            yield return null;
        }

        timer = 0.0f;
        // The second leg starts from wherever the first leg ended.
        fromPos = transform.position;

        while (timer < halfDuration)
        {
            timer += Time.deltaTime;
            targetPos2 = target.position + offset;
            float smoothTimer = Mathf.SmoothStep(0.0f, 1.0f, timer / halfDuration);
            transform.position = Vector3.Lerp(fromPos, targetPos2, smoothTimer);
            yield return null;
        }

        // With a gate in the scene the gate flight that GetCaught starts invokes eatenByGate and
        // keeps flying set until it ends.
        if (Game.gate == null) eatenByGate.Invoke();

        flying = false;
        // GetCaught then starts the gate flight when a gate exists; the orb is also dropped from
        // the player's catchable list.
        GetCaught(null, 0.0f);
        CatchableInteractorPlayer.instance.RemoveFromCatchableList(this);
    }


    protected override void Disappear()
    {
        col.enabled = false;
        if (meshRend != null) meshRend.enabled = false;
        var light = GetComponentInChildren<Light>();

        if (light != null)
        {
            light.enabled = false;
        }

        if (glowObj != null)
        {
            glowObj.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The taken check makes repeated catches do nothing.
    /// </summary>
    public override void GetCaught(Transform parent, float offset)
    {
        if (taken) return;

        taken = true;
        ProximityCamera.instance.SetTarget(this, 1.5f);

        takenByPlayer.Invoke();

        if(Game.gate != null)
        {
            FlyToTarget(Game.gate.transform);
        }

        if(particles != null)
        {
            particles.Play();
        }
    }

    public void FlyToTarget(Transform target)
    {
        StartCoroutine(FlyToGateRoutine(target));
    }

    public void FlyToPos(Transform target, Vector3 offset)
    {
        StartCoroutine(FlyToPosRoutine(target, offset));
    }

    /// <summary>
    /// Only this orb's own GameObject restores it, and only while the orb is neither flying nor
    /// taken.
    /// </summary>
    public void RestoreSquashed(GameObject catchable)
    {
        if(flying)
        {
            return;
        }

        if(!taken)
        {
            if (catchable == gameObject)
            {
                animator.CrossFadeInFixedTime("OrbRestoreSquash", 0.15f);
            }
        }
    }

    public void GetSquashed()
    {
        if(flying)
        {
            return;
        }

        animator.CrossFadeInFixedTime("OrbSquash", 0.15f);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
