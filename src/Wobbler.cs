/*
 * Base class for wobbly characters that other code casts to Player and Enemy. Awake gathers the
 * Move, Rigidbody, CameraTarget and Animator components, adds a Squasher if none exists, and
 * switches off the joint colliders. Die marks the wobbler dead only once and raises both the C#
 * and the Unity death events. Collectible touches reach the TouchCollectible hook and then
 * OnCatchCollectible. BecomeCylinderTrap either restores a dumped wobbler or turns it into a
 * CylinderTrap on the same object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Wobbler : Actor
{
    public enum MethodOfDeath
    {
        //How it killed us
        EnemyTouch,
        Water,
        Impact
    }

    public enum State
    {
        Free,
        Caught,
        Dead
    }

    protected Animator animator;
    protected Player catcher;

    protected CameraTarget camTarget;

    [SerializeField]
    public LayerMask groundMask;

    public UnityEvent OnDeadUnityEvent;
    public Action OnDeadEvent;
    public Action OnCaughtEvent;
    public Action OnGetDumped;

    [SerializeField]
    protected HingeJoint[] joints;

    /// <summary>
    /// Local axis that UpsideDown compares against world up.
    /// </summary>
    [SerializeField]
    protected Vector3 upVector = new Vector3(0, 0, 1);

    public Move mover { get; protected set; }

    public Rigidbody rb { get; private set; }
    public State state { get; protected set; }
    public bool isDumped { get; protected set; }
    public bool isDead
    {
        get;
        //can revive
        set;
    }

    


    public Action OnCatchCollectible;
    public Action OnBecomeCylinderTrap;
    protected override void OnAwake()
    {
        base.OnAwake();
        mover = GetComponent<Move>();
        rb = GetComponent<Rigidbody>();
        camTarget = GetComponent<CameraTarget>();
        animator = GetComponent<Animator>();
        squasher = GetComponent<Squasher>();

        if (!squasher)
        {
            squasher = this.gameObject.AddComponent<Squasher>();
        }

        DisableJoints(false, false);
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    /// <summary>
    /// Calls after the first are ignored because isDead is already set.
    /// </summary>
    public virtual void Die(MethodOfDeath methodOfDeath)
    {
        if (!isDead)
        {
            isDead = true;
            state = State.Dead;
            RunOnDeadEvent();
        }
    }

    protected void RunOnDeadEvent()
    {
        if (OnDeadEvent != null)
        {
            OnDeadEvent();
        }

        OnDeadUnityEvent.Invoke();
    }

    public virtual bool UpsideDown(float threshold = 0.9f)
    {
        // Returns true when the transformed upVector is within about 26° of world up at the
        // default threshold of 0.9.
        float dotFromUp = Vector3.Dot(transform.TransformDirection(upVector), Vector3.up);

        return dotFromUp > threshold;
    }

    public void DisableJoints(bool truth = false, bool kinematic = false)
    {
        // truth only enables or disables the joint colliders. kinematic can make their rigidbodies
        // kinematic but never reverts them.
        for (int i = 0; i < joints.Length; i++)
        {
            joints[i].GetComponent<Collider>().enabled = truth;
            if (kinematic)
            {
                joints[i].GetComponent<Collider>().attachedRigidbody.isKinematic = true;
            }
        }
    }

    protected void CheckForCollectible(Collider col = null, Collectible touchedCollectible = null)
    {
        if (state == State.Caught)
        {
            return;
        }

        Collectible collectible = touchedCollectible;

        // A collider, when given, takes precedence over touchedCollectible.
        if (col)
        {
            collectible = col.GetComponent<Collectible>();
        }

        //The only guy who can actually touch collectibles is the player - everything jumps off the Player script though..

        if (collectible)
        {
            TouchCollectible();
  
            if (OnCatchCollectible != null)
            {
                OnCatchCollectible();
            }
        }
    }

    protected virtual void TouchCollectible()
    {

    }

    protected virtual void OnTriggerEnter(Collider col)
    {
        // Trigger contacts check for collectibles only on a Player.
        if (this is Player)
        {
            CheckForCollectible(col, null);
        }
    }

    public void SetState(State newState)
    {
        state = newState;
    }

    protected virtual void OnGetCaught()
    {

    }

    public void ActivateGravity(bool truth = true)
    {
        // Enabling gravity also adds a downward impulse of 5 so the body starts moving at once.
        rb.isKinematic = !truth;
        rb.useGravity = truth;

        if (truth)
            rb.AddForce(Vector3.down * 5, ForceMode.Impulse);
    }

    public void BecomeCylinderTrap(bool actuallyBecomeIt = true)
    {
        if (!actuallyBecomeIt)
        {
            // The undo path re-enables the collider, and enemies return to layer 21.
            isDumped = false;
            GetComponent<Collider>().enabled = true;

            if (this is Enemy)
            {

                gameObject.layer = 21;
            }
            return;

        }
        else
        {
            print("Became more");
            gameObject.layer = 0;
            // The CylinderTrap takes over this object: it copies the water offset and moves into
            // the water list in the wobbler's place.
            CylinderTrap cylinderTrap = gameObject.AddComponent<CylinderTrap>();
            //Copy data to cyliundertrap
            cylinderTrap.useWaterOffset = useWaterOffset;
            if (inWater)
            {
                cylinderTrap.actorState = ActorState.SubjectToVelocity;
                Water.instance.AddActorToWater(cylinderTrap);
                Water.instance.RemoveActorFromWater(this);
            }

            if (this is CylinderItem)
            {
                Destroy(GetComponent<CylinderItem>());
            }
            else if (this is JellyEnemy)
            {
                Destroy(GetComponent<JellyEnemy>());
            }

            if (isDumped)
            {
                // A dumped wobbler is removed from the catchable list. The cast is null for
                // anything that is not an Enemy.
                CatchableInteractorPlayer.instance.RemoveFromCatchableList(this as Enemy);
            }

            if(OnBecomeCylinderTrap != null)
            {
                OnBecomeCylinderTrap();
            }
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
