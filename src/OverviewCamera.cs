using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera that zooms in on a target: over the time given it moves onto the target's position plus
/// an offset, or onto a transform's pose, following the target while it moves.
/// </summary>
public class OverviewCamera : MonoBehaviour
{
    public static OverviewCamera instance;

    public List<CameraTarget> cameraTargets = new List<CameraTarget>();

    Coroutine zoomRoutine;

    void Awake()
    {
        instance = this;
        Game.overviewCamera = this;
    }

    /// <summary>
    /// Moves to distance units behind and height units above the target plus offset, looking at
    /// it.
    /// </summary>
    public void ZoomOnTarget(Transform target, Vector3 offset, float duration, float distance, float height)
    {
        Func<Vector3> endPos = () => target.position + offset - Vector3.forward * distance + Vector3.up * height;
        StartZoom(endPos, () => Quaternion.LookRotation(target.position + offset - endPos()), duration, 0f);
    }

    /// <summary>
    /// Moves onto the target's position and rotation, after delay seconds.
    /// </summary>
    public void ZoomMatchTarget(Transform target, float duration, float delay)
    {
        StartZoom(() => target.position, () => target.rotation, duration, delay);
    }

    void StartZoom(Func<Vector3> endPos, Func<Quaternion> endRot, float duration, float delay)
    {
        if (zoomRoutine != null)
        {
            StopCoroutine(zoomRoutine);
        }
        zoomRoutine = StartCoroutine(ZoomRoutine(endPos, endRot, duration, delay));
    }

    IEnumerator ZoomRoutine(Func<Vector3> endPos, Func<Quaternion> endRot, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;
        float timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            transform.position = Vector3.Lerp(startPos, endPos(), timer / duration);
            transform.rotation = Quaternion.Lerp(startRot, endRot(), timer / duration);
            yield return null;
        }
    }
}
