using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera that zooms in on a target: it moves onto the target's position plus an offset, or onto a
/// transform's pose, over the time given.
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
    /// Moves over duration to distance units back and height units up from the target plus offset,
    /// looking at it.
    /// </summary>
    public void ZoomOnTarget(Transform target, Vector3 offset, float duration, float distance, float height)
    {
        Vector3 lookAt = target.position + offset;
        Vector3 endPos = lookAt - Vector3.forward * distance + Vector3.up * height;
        Quaternion endRot = Quaternion.LookRotation(lookAt - endPos);
        StartZoom(endPos, endRot, duration, 0f);
    }

    /// <summary>
    /// Moves onto the target's position and rotation over duration, after delay seconds.
    /// </summary>
    public void ZoomMatchTarget(Transform target, float duration, float delay)
    {
        StartZoom(target.position, target.rotation, duration, delay);
    }

    void StartZoom(Vector3 endPos, Quaternion endRot, float duration, float delay)
    {
        if (zoomRoutine != null)
        {
            StopCoroutine(zoomRoutine);
        }
        zoomRoutine = StartCoroutine(ZoomRoutine(endPos, endRot, duration, delay));
    }

    IEnumerator ZoomRoutine(Vector3 endPos, Quaternion endRot, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;
        float timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            transform.position = Vector3.Lerp(startPos, endPos, timer / duration);
            transform.rotation = Quaternion.Lerp(startRot, endRot, timer / duration);
            yield return null;
        }
    }
}
