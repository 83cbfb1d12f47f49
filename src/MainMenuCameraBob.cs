/*
 * Moves the menu camera as the sum of two layers. The base pose in t_pos and t_rot is eased to one
 * of the positions transforms by SetTarget. On top of it, BobRoutine keeps drifting a random
 * offset toward a new random point every bobTime seconds. Update adds the position offset to the
 * base and multiplies the base rotation by the rotation offset each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuCameraBob : MonoBehaviour
{
    /// <summary>
    /// maxPosDelta is the largest offset per axis in world units, and maxRotDelta the largest Euler
    /// angle per axis in degrees.
    /// </summary>
    [SerializeField] private float maxPosDelta = 1.0f;
    [SerializeField] private float maxRotDelta = 1.0f;
    [SerializeField] private float bobTime = 2.0f;

    Vector3 startPos;
    Quaternion startRot;
    Vector3 targetPos;
    Quaternion targetRot;

    [SerializeField] private Transform[] positions;

    Vector3 posOffset = Vector3.zero;
    Quaternion rotOffset;

    Vector3 t_pos;
    Quaternion t_rot;

    public void SetTarget(int index)
    {
        // index must be within positions. The move always takes one second.
        StartCoroutine(MoveToRoutine(positions[index], 1.0f));
    }

	// Use this for initialization
	void Start ()
    {
        t_pos = transform.position;
        t_rot = transform.rotation;
        StartCoroutine(BobRoutine());
	}

    float RandomDir(float maxDelta)
    {
        return Random.Range(-maxDelta, maxDelta);
    }

    IEnumerator MoveToRoutine(Transform t, float time)
    {
        // The move starts from the current base pose, so a new target chosen mid-move carries on
        // from where the camera is.
        Vector3 fromPos = t_pos;
        Quaternion fromRot = t_rot;

        targetPos = t.position;
        targetRot = t.rotation;

        float timer = 0.0f;

        while (timer < time)
        {
            timer += Time.deltaTime;
            // Applying SmoothStep twice flattens both ends more than once would: at a quarter of
            // the time the first pass gives 0.156 and the second about 0.066.
            var smoothTimer = Mathf.SmoothStep(0.0f, 1.0f, (timer / time));
            var extraSmoothTimer = Mathf.SmoothStep(0.0f, 1.0f, smoothTimer);

            t_pos = Vector3.Lerp(fromPos, targetPos, extraSmoothTimer);
            t_rot = Quaternion.Lerp(fromRot, targetRot, extraSmoothTimer);
            yield return null;
        }
    }

    IEnumerator BobRoutine()
    {
        while(true)
        {
            // Each leg starts from the current offset, so the drift never jumps.
            Vector3 fromPos = posOffset;
            Quaternion fromRot = rotOffset;

            Vector3 randomDir = new Vector3(RandomDir(maxPosDelta), RandomDir(maxPosDelta), RandomDir(maxPosDelta));
            Quaternion randomRot = Quaternion.Euler(new Vector3(RandomDir(maxRotDelta), RandomDir(maxRotDelta), RandomDir(maxRotDelta)));

            Vector3 newPos = randomDir;
            Quaternion newRot = randomRot;

            // The clamp keeps bobTime above zero, so the division below is defined and the inner
            // loop ends.
            bobTime = Mathf.Clamp(bobTime, 0.00001f, float.MaxValue);

            float timer = 0.0f;

            while (timer < bobTime)
            {
                timer += Time.deltaTime;
                var smoothTimer = Mathf.SmoothStep(0.0f, 1.0f, (timer / bobTime));
                var extraSmoothTimer = Mathf.SmoothStep(0.0f, 1.0f, smoothTimer);

                posOffset = Vector3.Lerp(fromPos, newPos, smoothTimer);
                rotOffset = Quaternion.Lerp(fromRot, newRot, smoothTimer);
                yield return null;
            }
        }
    }

	// Update is called once per frame
	void Update ()
    {
        transform.position = t_pos + posOffset;
        transform.rotation = t_rot * rotOffset;
	}
}
