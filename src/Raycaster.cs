/*
 * Casts configurable chains of rays from this object and records whether any of them hit. Each
 * QuackRay gives an offset and a length along the transform's right, up and forward axes. When a
 * ray misses, each of its chained rays starts where it ended; a hit ends that branch. Update
 * recasts every frame with the serialized mask unless disabled, and the Raycast overloads run the
 * same search on demand, optionally with another mask.
 */
using System;
using UnityEngine;

[Serializable]
public class QuackRay {
	public Vector3 startOffset;
	public Vector3 length;
	public QuackRay[] chain;
}

public class Raycaster : MonoBehaviour {
	public QuackRay[] rays;
	[SerializeField] LayerMask layerMask;
	public RaycastHit rayHit;
	public bool hit { get; private set; }
	public bool debug;
	[SerializeField] bool disabled = false;

	// Use this for initialization
	void Start () {
		
	}
	
	void RaycastRecursive(QuackRay quackRay, Vector3 startPos, LayerMask newLayerMask) {
		// Example: offset (0,1,0) and length (0,-2,0) start one unit above the object along its up
		// axis and cast two units down it.
		startPos +=  transform.right * quackRay.startOffset.x + transform.up * quackRay.startOffset.y + transform.forward * quackRay.startOffset.z;

		var right = transform.right * quackRay.length.x;
		var up = transform.up * quackRay.length.y;
		var forward = transform.forward * quackRay.length.z;
		var totalLength = right + up + forward;

		var endPos = startPos + totalLength;
		var ray = new Ray(startPos, totalLength);

		RaycastHit newRayHit;
		if (Physics.Raycast(ray, out newRayHit, totalLength.magnitude, newLayerMask)) {
			hit = true;
			// A later hit in another branch overwrites this one, so rayHit holds the last hit
			// found in traversal order.
			rayHit = newRayHit;
		} else {
			foreach(QuackRay chainedRay in quackRay.chain) {
				RaycastRecursive(chainedRay, endPos, newLayerMask );
			}
		}
	}

	public void Enable(bool truth) {
		disabled = !truth;
	}

	public bool Raycast(LayerMask newLayerMask) {
		// hit and rayHit are reset before each search so that a previous result can't carry into
		// this one.
		hit = false;
		rayHit = new RaycastHit();
		foreach(QuackRay ray in rays) {
			RaycastRecursive(ray, transform.position, newLayerMask );
		}
		return hit;
	}

	public bool Raycast() {
		hit = false;
		rayHit = new RaycastHit();
		foreach(QuackRay ray in rays) {
			RaycastRecursive(ray, transform.position, layerMask );
		}
		return hit;
	}
	public bool Raycast(out RaycastHit foundRayHit) {
		hit = false;
		rayHit = new RaycastHit();
		foreach(QuackRay ray in rays) {
			RaycastRecursive(ray, transform.position, layerMask );
		}
		foundRayHit = rayHit;
		return hit;
	}

	public bool Raycast(out RaycastHit foundRayHit, LayerMask newLayerMask) {
		hit = false;
		rayHit = new RaycastHit();
		foreach(QuackRay ray in rays) {
			RaycastRecursive(ray, transform.position, newLayerMask );
		}
		foundRayHit = rayHit;
		return hit;
	}
	

	void Update () {
		// hit is cleared even when disabled, so it reads false rather than keeping the last
		// result.
		hit = false;
		if (disabled) {
			return;
		}
		Raycast(layerMask);
	}
}
