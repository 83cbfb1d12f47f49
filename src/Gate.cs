/*
 * Gate that opens once enough orbs have been delivered and registers itself as Game.gate. Each
 * ReceiveOrb raises the orb indicator toward collected divided by required and blinks the gate;
 * the orb that makes the two counts equal opens the gate. OpenGate and CloseGate stop any running
 * swing and indicator routine before starting new ones, so reversing mid-swing continues from the
 * current rotations. Open, opened, close and closed callbacks mark the start and end of each
 * swing.
 */
using UnityEngine;
using System.Collections;

public class Gate : Actor
{
    [SerializeField] Transform orbSlotPos;

    [SerializeField] Transform gate1;
    [SerializeField] Transform gate2;

    [SerializeField] Transform orbIndicator;

    [SerializeField] float duration = 2;
    [SerializeField] float indicatorSpeed = 1;

    [SerializeField] Vector3 gate1ToRot = new Vector3(-90, 0, 90);
    [SerializeField] Vector3 gate2ToRot = new Vector3(-90, 0, -180);

    Quaternion gate1StartRot;
    Quaternion gate2StartRot;

    Quaternion gate1EndRot;
    Quaternion gate2EndRot;

    Animator animator;

    public int orbsRequired;
    public int orbsCollected;

    public System.Action OnReceiveOrb;

    public System.Action OnGateOpen;
    public System.Action OnGateOpened;

    public System.Action OnGateClose;
    public System.Action OnGateClosed;

    Coroutine gateCoroutine;
    Coroutine orbIndicatorCoroutine;



    /// <summary>
    /// Point the energy orbs fly to.
    /// </summary>
    public Vector3 getOrbSlotPos { get { return orbSlotPos.position; } }

    protected override void OnAwake()
    {
        base.OnAwake();
        animator = GetComponent<Animator>();

        // A later-awakening Gate would replace this one as Game.gate.
        Game.gate = this;

        gate1StartRot = gate1.localRotation;
        gate2StartRot = gate2.localRotation;

        // The open rotation turns each leaf 90 degrees about its own local Z, in opposite
        // directions.
        gate1EndRot = gate1StartRot * Quaternion.Euler(0, 0, 90);
        gate2EndRot = gate2StartRot * Quaternion.Euler(0, 0, -90);
    }

    public void ReceiveOrb()
    {
        if(OnReceiveOrb != null)
        {
            OnReceiveOrb();
        }

        orbsCollected += 1;
        // With orbsRequired 4, the second orb grows the indicator toward a height of 0.5.
        orbIndicatorCoroutine = StartCoroutine(SetOrbIndicator(indicatorSpeed, (float)orbsCollected / orbsRequired));

        animator.CrossFadeInFixedTime("GateBlink", 0.1f);

        // Only exact equality opens the gate, so orbs beyond the required count do not reopen it.
        if (orbsCollected == orbsRequired)
        {
            OpenGate();
        }
    }

    public void OpenGate()
    {
        // Stopping the running routine means an interrupted swing never fires its finished
        // callback.
        if (gateCoroutine != null)
        {
            StopCoroutine(gateCoroutine);

        }

        gateCoroutine = StartCoroutine(OpenGateRoutine(duration));

        if (orbIndicatorCoroutine != null)
        {
            StopCoroutine(orbIndicatorCoroutine);
        }

        orbIndicatorCoroutine = StartCoroutine(SetOrbIndicator(indicatorSpeed, 1));
    }

    public void CloseGate()
    {
        if (gateCoroutine != null)
        {
            StopCoroutine(gateCoroutine);

        }

        gateCoroutine = StartCoroutine(CloseGateRoutine(duration));

        if (orbIndicatorCoroutine != null)
        {
            StopCoroutine(orbIndicatorCoroutine);
        }

        orbIndicatorCoroutine = StartCoroutine(SetOrbIndicator(indicatorSpeed, 0));
    }

    IEnumerator SetOrbIndicator(float duration, float height)
    {
        float timer = 0.0f;
        Vector3 startScale = orbIndicator.transform.localScale;
        Vector3 endScale = startScale;
        // Only the local Z scale changes; X and Y keep their current values.
        endScale.z = height;
        Renderer rend = orbIndicator.GetComponent<Renderer>();
        while (timer < duration)
        {
            timer += Time.deltaTime;
            orbIndicator.transform.localScale = Vector3.Lerp(startScale, endScale, timer / duration);
            // Horizontal texture tiling grows with height: a Z scale of 0.5 gives 1 + 4 × 0.5 = 3
            // tiles across, with a fixed 5 vertically.
            rend.material.mainTextureScale = new Vector2(1 + 4 * orbIndicator.transform.localScale.z, 5);
            yield return null;
        }
    }

    IEnumerator OpenGateRoutine(float duration)
    {
        if (OnGateOpen != null)
        {
            OnGateOpen();
        }

        float timer = 0.0f;

        Quaternion gate1FromRot = gate1.localRotation;
        Quaternion gate2FromRot = gate2.localRotation;

        Collider col = GetComponent<Collider>();
        while (timer < duration)
        {
            timer += Time.deltaTime;
            float lerp = Mathf.SmoothStep(0.0f, 1.0f, timer / duration);
            gate1.localRotation = Quaternion.Lerp(gate1FromRot, gate1EndRot, lerp);
            gate2.localRotation = Quaternion.Lerp(gate2FromRot, gate2EndRot, lerp);

            // The collider stays on until the eased progress reaches 0.75, so the way through
            // stays blocked until the leaves are mostly open.
            if (lerp >= 0.75f)
            {
                col.enabled = false;
            }

            yield return null;
        }

        if (OnGateOpened != null)
        {
            OnGateOpened();
        }
    }

    IEnumerator CloseGateRoutine(float duration)
    {
        if (OnGateClose != null)
        {
            OnGateClose();
        }

        float timer = 0.0f;

        Quaternion gate1FromRot = gate1.localRotation;
        Quaternion gate2FromRot = gate2.localRotation;

        Collider col = GetComponent<Collider>();
        // The collider comes back at the start of closing, before the leaves move.
        col.enabled = true;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            // SmoothStep eases the swing in and out over the duration.
            float lerp = Mathf.SmoothStep(0.0f, 1.0f, timer / duration);
            gate1.localRotation = Quaternion.Lerp(gate1FromRot, gate1StartRot, lerp);
            gate2.localRotation = Quaternion.Lerp(gate2FromRot, gate2StartRot, lerp);

            yield return null;
        }

        if (OnGateClosed != null)
        {
            OnGateClosed();
        }
    }
}
