/*
 * Obstacle whose collider can be switched off and on through TurnOffCollision.
 */
using UnityEngine;

public class CylinderTrap : Actor
{
    private Collider col;

    protected override void OnAwake()
    {
        base.OnAwake();
        col = GetComponent<Collider>();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public void TurnOffCollision(bool truth = true)
    {
        // Passing true disables the collider, and passing false enables it again.
        col.enabled = !truth;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
