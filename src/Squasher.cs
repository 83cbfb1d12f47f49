/*
 * Animates a squash-and-stretch of the object's local scale in a coroutine. Both routines step
 * through keyframes: the current scale, a flattened pose, a tall pose, a wide pose and unit scale.
 * Each segment is eased with SmoothStep and lasts 1.3 times as long as the one before. Squash and
 * SquashSlowly stop any running routine first. inSquashSoYouCantFall stays true while a routine
 * started with that option runs. When bones are assigned, no scaling is done and the routine only
 * clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Squasher : MonoBehaviour {
	[SerializeField] Transform[] optionalBones = new Transform[0];
	int boneAmount;
	bool useBones = false;
	public bool inSquashSoYouCantFall { get; private set; }

	void Awake() {
		boneAmount = optionalBones.Length;
		if (boneAmount > 0) {
			useBones = true;
		}
	}

	IEnumerator SquashRoutine(float amount, bool prohibitFalling, bool recover = true) {
		if (prohibitFalling) {
			inSquashSoYouCantFall = true;
		}
		if (!useBones) {
			var targetScale = Vector3.one;
			targetScale *= (1+ amount);
			// Example: amount 0.2 gives a squashed pose of (1.2, 0.8, 1.2), tall (0.94, 1.06,
			// 0.94) and mid (1.06, 0.94, 1.06).
			targetScale.y = (1 * (1- amount) );
			
			var tall = Vector3.one * (1-amount*0.3f);
			tall.y = (1 * (1+ amount*0.3f) );

			var mid = Vector3.one * (1+amount*0.3f);
			mid.y = (1 * (1- amount*0.3f) );

			var scales = new Vector3[]{
				Vector3.one,
				targetScale, 
				tall,
				mid,
				Vector3.one
			};
			// Starting from the current scale lets an interrupted squash continue without a jump.
			scales[0] = transform.localScale;
			
			float squashTimer = 0;
			float squashDuration = 0.2f;

			int length = scales.Length-1;
			// With prohibitFalling only two segments run, squashed and then back to unit scale,
			// because scales[2] is overwritten.
			if (prohibitFalling) {
				length = 2; // final squash doesn't also mean the final pressed damage frame
				scales[2] = Vector3.one;
			}
			// Without recovery only the first segment runs, and the object stays squashed.
			if (recover == false) {
				length = 1;
			}
			for(int i = 0; i < length; i++) {
				squashTimer = 0;
				// Segments last 0.2, 0.26, 0.338 and 0.4394 seconds. SmoothStep clamps its input,
				// so the overshooting last frame lands exactly on the keyframe.
				while (squashTimer < squashDuration) {
					squashTimer += Time.deltaTime;
					float smoothTimer = Mathf.SmoothStep(0, 1, squashTimer/squashDuration);
					transform.localScale = Vector3.Lerp(scales[i], scales[i+1], smoothTimer );
					yield return null;
				}
				squashDuration *= 1.3f;
			}
		}
		// Reached only when the routine finishes; if a new squash stops it, the flag keeps its
		// value until the new routine ends.
		inSquashSoYouCantFall = false;
	}

	IEnumerator SquashSlowlyRoutine(float amount, bool lockedMovement, bool recover = true) {
		if (lockedMovement) {
			inSquashSoYouCantFall = true;
		}
		if (!useBones) {
			var targetScale = Vector3.one;
			targetScale *= (1 + amount*0.5f);
			targetScale.y = (1 * (1 - amount) );
			// Example: amount 0.2 gives (1.1, 0.8, 1.1), scaled by 0.9 to (0.99, 0.72, 0.99).
			targetScale *= 0.9f;
			
			var tall = Vector3.one * (1-amount*0.3f);
			tall.y = (1 * (1+ amount*0.3f) );

			var mid = Vector3.one * (1+amount*0.3f);
			mid.y = (1 * (1- amount*0.3f) );

			var scales = new Vector3[]{
				Vector3.one,
				targetScale, 
				tall,
				mid,
				Vector3.one
			};
			scales[0] = transform.localScale;

			float squashTimer = 0;
			float squashDuration = 1.3f;

			int length = scales.Length-1;
			if (lockedMovement) {
				length = 2; // final squash doesn't also mean the final pressed damage frame
				scales[2] = Vector3.one;
			}
			if (recover == false) {
				length = 1;
			}
			for(int i = 0; i < length; i++) {
				squashTimer = 0;
				while (squashTimer < squashDuration) {
					squashTimer += Time.deltaTime;
					float smoothTimer = Mathf.SmoothStep(0, 1, squashTimer/squashDuration);
					// SmoothStep is applied twice, giving a flatter start and end across the
					// 1.3-second first segment.
					float extraSmoothTimer = Mathf.SmoothStep(0, 1, smoothTimer);
					transform.localScale = Vector3.Lerp(scales[i], scales[i+1], extraSmoothTimer );
					yield return null;
				}
				squashDuration *= 1.3f;
			}
		}
		inSquashSoYouCantFall = false;
	}

	public void Squash(float amount, bool prohibitFalling = true, bool recover = true) {
		// Stopping every coroutine on this component means a new squash replaces the running one.
		StopAllCoroutines();
		StartCoroutine( SquashRoutine(amount, prohibitFalling, recover) );
	}

	public void SquashSlowly(float amount, bool prohibitFalling = true, bool recover = true) {
		StopAllCoroutines();
		StartCoroutine( SquashSlowlyRoutine(amount, prohibitFalling, recover) );
	}
}
