/*
 * Contract for movable objects an Actor may try to activate; stopping can optionally snap to a
 * tile.
 */
using UnityEngine;
public interface IActivatable
{
    void StopMovement(bool snapToTile = false);
    bool CanActivate(Actor triggerToActivate);
}
