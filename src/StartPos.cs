/*
 * A `Slab` that registers itself as `Game.startPos` when it wakes.
 */
using UnityEngine;

public class StartPos : Slab {

    protected override void OnAwake() {
        base.OnAwake();
        Game.startPos = this;
    }
}
