/*
 * Extends `Move` so that each started move also rolls `rotationObj` a quarter turn around the
 * horizontal axis perpendicular to the move direction. The roll is eased with `moveCurve` over the
 * move duration, or twice that while falling. `toRot` exposes the roll target, which `Player`
 * reads and overwrites.
 */
using System.Collections;
using UnityEngine;

public class MoveAndRotate : Move {

    [SerializeField] public Transform rotationObj;
    public Quaternion toRot { get; set; }

    /// <summary>
    /// Static, so it survives across instances. `hasSetFirstRotation` ensures it is initialised to
    /// (-90, 180, 0) only once per run.
    /// </summary>
    public static Quaternion endLevelRotation;

    static bool hasSetFirstRotation = false;

    Coroutine rotateRoutine;

    protected override void OnAwake() {
        if (!rotationObj) {
            Debug.LogError("No rotation object assigned.", this);
        }

        if (!hasSetFirstRotation) {
            endLevelRotation = Quaternion.Euler(-90f, 180f, 0f);
            hasSetFirstRotation = true;
        }
    }

    IEnumerator RotateRoutine() {

        //Making sure the current rotation is a multiple of 90 degrees
        Vector3 rot = rotationObj.rotation.eulerAngles;
        // The rotation is snapped to the nearest quarter turn. For example, 89.6° becomes 90° and
        // 46° becomes 90°.
        rot.x = Mathf.Round(rot.x / 90f) * 90f;
        rot.y = Mathf.Round(rot.y / 90f) * 90f;
        rot.z = Mathf.Round(rot.z / 90f) * 90f;

        Quaternion fromRot = Quaternion.Euler(rot);
        // The lerp starts from the exact current rotation, while the target is built from the
        // snapped one. Any small drift is therefore absorbed during this roll.
        Quaternion initialRot = rotationObj.rotation;

        Vector3 rotDir = moveDir;
        rotDir.y = 0f;

        // `moveDir` is turned 90° about y. A move along +z gives the axis +x, so the body rolls
        // forward over that edge.
        Vector3 rotationAxis = Quaternion.Euler(0f, 90f, 0f) * rotDir;
        toRot = Quaternion.AngleAxis(90f, rotationAxis) * fromRot;

        float lerpTimer = 0f;

        float duration = moveDuration;
        if (moveState == MoveState.Falling) {
            duration = moveDuration * 2f;
        }

        while (lerpTimer < duration) {
            lerpTimer += Time.deltaTime;
            rotationObj.rotation = Quaternion.Lerp(initialRot, toRot, moveCurve.Evaluate(lerpTimer / duration));
            yield return null;
        }

        // The rotation is set exactly to `toRot` because the last lerp frame can stop short of the
        // curve's end.
        rotationObj.rotation = toRot;
    }

    protected override void OnStartMove() {
        base.OnStartMove();
        // Restarting the routine means a new move always rolls from the current rotation, not from
        // a half-finished one.
        if (rotateRoutine != null) {
            StopCoroutine(rotateRoutine);
        }
        rotateRoutine = StartCoroutine(RotateRoutine());
    }

    protected override void OnUpdate() {

    }
}
