using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flies in an arc toward the world origin, then lingers one second before being destroyed.
/// </summary>
public class CannonProjectile : MonoBehaviour
{
	[SerializeField]
	AnimationCurve hightCurve;
	[SerializeField]
	float duration = 1;
	private void Start()
	{
		StartCoroutine(FiredRoutine());
	}

	IEnumerator FiredRoutine()
    {
		var startPos = transform.position;
		var endPos = Vector3.zero;

		float timer = 0;
		while(timer < duration)
        {
			timer += Time.deltaTime;
			// The flight reaches the origin after duration seconds, with the height curve sampled
			// from 0 to 1.
			transform.position = Vector3.Lerp(startPos, endPos, timer / duration) + Vector3.up * hightCurve.Evaluate(timer / duration);
			yield return null;
        }

		yield return new WaitForSeconds(1);

		Destroy(gameObject);
    }
}
