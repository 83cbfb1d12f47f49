using UnityEngine;

/// <summary>
/// Overrides only to call the base, so Actor's setup still runs.
/// </summary>
public class Slab : Actor {
	// Use this for initialization
	protected override void OnAwake () {
      	base.OnAwake();
	}
}
