/*
 * A spawnable, activatable ball actor. On spawn it leaves the water list and its rigidbody's
 * linear and angular velocity are zeroed. Its respawn and stop hooks do nothing, and it always
 * allows activation.
 */
using UnityEngine;

public class RollingBall : Actor, IActivatable, ISpawnable
{
    Rigidbody rb;
    protected override void OnAwake()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void OnAboutToRespawn()
    {
        
    }

    public void OnSpawn()
    {
        Water.instance.RemoveActorFromWater(this);
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    bool IActivatable.CanActivate(Actor triggerToActivate)
    {
        return true;
    }

    public void StopMovement(bool snapToTile = false)
    {
        
    }
}
