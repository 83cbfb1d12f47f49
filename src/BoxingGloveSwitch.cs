/*
 * Launches any IActivatable that stays in the trigger once the recharge time has passed. One
 * coroutine animates the glove: a punch upward, a wiggle driven by a curve, then a return. A
 * second coroutine carries the victim along an eased arc to the ground below endPosTransform. The
 * victim's flags (flyingFromPunch, trail, mover state, the player's collider) are set at launch
 * and restored on landing, and RunPunchLandEvent is raised last. lastActivationTime gates repeat
 * launches, and a cube that respawns mid-flight ends its carry through its OnRespawn event.
 */
using System.Collections;
using UnityEngine;

public class BoxingGloveSwitch : Actor
{
    [SerializeField] private float flyDuration = 1.5f;
    [SerializeField] private float rechargeTime = 1.75f;
    [SerializeField] private float glovePunchDistance = 1f;
    [SerializeField] private float glovePunchDuration = 0.5f;
    [SerializeField] private float gloveWiggleDuration = 1.5f;
    [SerializeField] private float gloveRechargeDuration = 1f;
    [SerializeField] private Transform boxingGloveObject;
    [SerializeField] private Transform endPosTransform;
    [SerializeField] private AnimationCurve gloveWiggleCurve;
    [SerializeField] private AnimationCurve playerFlyCurve;
    
    private System.Action OnActivate;
    private System.Action OnDeactivate;
    private ParticleSystem pSystem;
    private Vector3 gloveStartPos;
    private float lastActivationTime;
    [SerializeField] private AudioClip punchClip;

    private Coroutine punchRoutine;
    private Coroutine sendVictimRoutine;

    protected override void OnAwake()
    {
        base.OnAwake();
        // All glove motion is measured from this position, captured once, so the glove must be at
        // rest when Awake runs.
        gloveStartPos = boxingGloveObject.position;
        // The gate in OnTriggerStay adds rechargeTime, so with the defaults the first punch is
        // allowed once Time.time > -1.5 + 1.75 = 0.25 s.
        lastActivationTime = -flyDuration;
        // PunchRoutine calls Play on this without a null check, so a ParticleSystem must exist
        // among the children.
        pSystem = GetComponentInChildren<ParticleSystem>();
    }

    private IEnumerator PunchRoutine()
    {
        pSystem.Play();
        
        float punchTimer = 0f;
        // The end point is a fixed world-up offset from the start, so the punch always goes
        // straight up whatever the switch's rotation.
        Vector3 boxingGloveEndPos = gloveStartPos + Vector3.up * glovePunchDistance;

        if (punchClip != null) MusicManager.instance.soundFXPlayer.PlayOneShot(punchClip, 2f);

        // Each of the three phases resets its own timer. The last frame can overshoot the
        // duration, but Vector3.Lerp clamps t, so the glove lands exactly on the phase's end
        // point.
        while (punchTimer < glovePunchDuration)
        {
            punchTimer += Time.deltaTime;
            boxingGloveObject.position = Vector3.Lerp(gloveStartPos, boxingGloveEndPos, punchTimer / glovePunchDuration);
            yield return null;
        }

        punchTimer = 0f;
        while (punchTimer < gloveWiggleDuration)
        {
            punchTimer += Time.deltaTime;
            // The curve is sampled on normalized time 0..1 and scaled by 4 units above the punch
            // end. If the curve does not end at 0, the glove snaps back to the end point when the
            // return phase starts.
            boxingGloveObject.position = boxingGloveEndPos + Vector3.up * gloveWiggleCurve.Evaluate(punchTimer / gloveWiggleDuration) * 4f;
            yield return null;
        }

        punchTimer = 0f;
        while (punchTimer < gloveRechargeDuration)
        {
            punchTimer += Time.deltaTime;
            boxingGloveObject.position = Vector3.Lerp(boxingGloveEndPos, gloveStartPos, punchTimer / gloveRechargeDuration);
            yield return null;
        }
    }

    /// <summary>
    /// Hooked to cube.OnRespawn so a respawning cube stops being carried. It is unhooked on respawn
    /// or landing, so it fires at most once per launch.
    /// </summary>
    private void StopPunchRoutine(PushableCube cube)
    {
        // This stops only the carry. The glove animation in punchRoutine keeps running.
        if (sendVictimRoutine != null) StopCoroutine(sendVictimRoutine);
        cube.ActivateTrail(false);
        cube.OnRespawn -= StopPunchRoutine;
    }

    private IEnumerator SendVictimToTargetPosRoutine(Transform victim)
    {
        // The Actor is cast to each subtype. A victim that is none of them gets null there, and
        // that subtype's steps below are skipped.
        Actor probablyAnActor = victim.GetComponent<Actor>();
        Wobbler wobbler = probablyAnActor as Wobbler;
        Enemy enemy = probablyAnActor as Enemy;
        Player player = probablyAnActor as Player;
        PushableCube cube = probablyAnActor as PushableCube;
        Collider playerCollider = null;

        Vector3 startPos = victim.position;
        Vector3 endPos = endPosTransform.position;

        if (cube != null)
        {
            cube.OnRespawn += StopPunchRoutine;
        }

        // The ray starts 10 units above the target and runs 11 units, so it finds walkable ground
        // down to 1 unit below endPosTransform. If it finds nothing, the raw target position is
        // used.
        Vector3 rayStartPos = endPos + Vector3.up * 10f;

        if (Physics.Raycast(rayStartPos, Vector3.down, out RaycastHit rayHit, 11f, gameInfo.walkableMask))
        {
            endPos = rayHit.point;
        }

        if (player != null)
        {
            // The player's collider is off for the first 75% of the flight and is switched back on
            // inside the loop.
            playerCollider = player.GetComponent<Collider>();
            playerCollider.enabled = false;
        }

        if (probablyAnActor != null)
        {
            probablyAnActor.flyingFromPunch = true;
            probablyAnActor.ActivateTrail(true);
        }

        if (wobbler != null)
        {
            if (wobbler.mover != null)
            {
                // The mover is held in Stuck for the whole flight and set to Idle on landing.
                wobbler.mover.SetState(Move.MoveState.Stuck);
            }
        }

        float flyTimer = 0f;
        while (flyTimer < flyDuration)
        {
            flyTimer += Time.deltaTime;

            // Horizontal progress is eased by SmoothStep, while the height comes from
            // playerFlyCurve on linear time. At 0.75 s of 1.5 s, both t values are 0.5, so the
            // victim is halfway across at the curve's mid height.
            float smoothTimer = Mathf.SmoothStep(0f, 1f, flyTimer / flyDuration);

            Vector3 newPosition = Vector3.Lerp(startPos, endPos, smoothTimer);
            newPosition.y += playerFlyCurve.Evaluate(flyTimer / flyDuration);
            victim.position = newPosition;

            // From 75% of the flight (1.125 s with the defaults), the collider is re-enabled and
            // catchables are checked on every remaining frame.
            if (player != null && flyTimer > flyDuration * 0.75f)
            {
                playerCollider.enabled = true;
                CatchableInteractorPlayer.instance.CheckForCatchables();
            }
            yield return null;
        }

        if (player != null)
        {
            // One final catchables check runs at the exact landing position.
            CatchableInteractorPlayer.instance.CheckForCatchables();
        }

        if (enemy != null)
        {
            enemy.PlayLandingAnimation(false);
        }

        if (probablyAnActor != null)
        {
            if (probablyAnActor.squasher != null)
            {
                probablyAnActor.squasher.Squash(0.5f, true, true);
            }
            probablyAnActor.flyingFromPunch = false;
            probablyAnActor.ActivateTrail(false);
        }

        if (wobbler != null)
        {
            if (wobbler.mover != null)
            {
                wobbler.mover.SetState(Move.MoveState.Idle);
                WobblerSoundEffects.instance.PlayLandingSound(1f);
            } 
        }

        if (cube != null)
        {
            // Unhooked on a normal landing so that a later respawn does not call StopPunchRoutine.
            cube.OnRespawn -= StopPunchRoutine;
        }

        // Raised only after all victim state has been restored.
        LevelManager.instance.RunPunchLandEvent(victim);
    }

    private void OnTriggerStay(Collider other)
    {
        IActivatable activatable = other.GetComponent<IActivatable>();
        // CanActivate is evaluated last, so it is only asked once the recharge window has passed.
        if (activatable != null && Time.time > lastActivationTime + rechargeTime && activatable.CanActivate(this))
        {
            PunchImmediately(activatable);
        }
    }

    public void PunchImmediately(IActivatable activatable)
    {
        // Only the glove animation is restarted, and it snaps back to gloveStartPos. Any earlier
        // victim's carry keeps running alongside.
        if (punchRoutine != null) StopCoroutine(punchRoutine);

        activatable.StopMovement(false);

        PushableCube cube = activatable as PushableCube;
        if (cube != null)
        {
            // Falling lasts max(0.5, flyDuration − 0.5). With the default 1.5 s that is 1.0 s.
            cube.StartFalling(Vector3.zero, Mathf.Max(0.5f, flyDuration - 0.5f), true);
        }

        punchRoutine = StartCoroutine(PunchRoutine());
        // This assumes the activatable is an Actor. For any other implementer the cast gives null,
        // and reading .transform throws.
        sendVictimRoutine = StartCoroutine(SendVictimToTargetPosRoutine((activatable as Actor).transform));
        lastActivationTime = Time.time;
    }

    private void OnTriggerExit(Collider other)
    {
        IActivatable activatable = other.GetComponent<IActivatable>();
        if (activatable != null)
        {
            
        }
    }
}
