/*
 * Base for items the player can pick up. Awake caches the collider, the animator and a mesh
 * renderer, taken from this object or else its first child that has one. CanBeTaken defers to
 * Game.player.HoleIsDown with 0.98. GetCaught marks the item taken, hides it through Disappear,
 * fires the takenByPlayer event and disables this component. The trigger callbacks keep
 * touchingPlayer up to date while a collider with a Player component overlaps.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Collectible : Actor, ICatchable
{
    protected bool taken = false;
    protected MeshRenderer meshRend;

    protected Collider col;
    protected Animator animator;

    [SerializeField] protected UnityEngine.Events.UnityEvent takenByPlayer;

    protected bool touchingPlayer;

    public System.Action OnGetTaken;

    protected override void OnAwake()
    {
        base.OnAwake();

        meshRend = GetComponent<MeshRenderer>();
        col = GetComponent<Collider>();
        animator = GetComponent<Animator>();
        if (!meshRend)
        {
            meshRend = GetComponentInChildren<MeshRenderer>();
            if (!meshRend)
            {
                Debug.LogWarning("No mesh renderer in this hierarchy.", this);
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public virtual bool CanBeTaken()
    {
        if (Game.player.HoleIsDown(0.98f))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The base ignores parent and offset. Disappear runs before the event, so listeners see the
    /// item already hidden.
    /// </summary>
    public virtual void GetCaught(Transform parent, float offset)
    {
        taken = true;
        Disappear();
        takenByPlayer.Invoke();
        enabled = false;
    }

    protected virtual void OnTriggerStay(Collider col)
    {
        // Any collider carrying Player counts, so child colliders of the player without that
        // component are ignored.
        Player p = col.GetComponent<Player>();
        if (p != null)
        {
            touchingPlayer = true;
        }
    }

    protected virtual void OnTriggerExit(Collider col)
    {
        Player p = col.GetComponent<Player>();
        if (p != null)
        {
            touchingPlayer = false;
        }
    }

    /// <summary>
    /// RequireComponent guarantees a collider, so only the renderer needs a null check.
    /// </summary>
    protected virtual void Disappear()
    {
        if (meshRend != null) meshRend.enabled = false;
        col.enabled = false;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
