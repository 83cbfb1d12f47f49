/*
 * Moves a grid cube one tile when an actor pushes it. CanBePushed runs its checks in order and
 * returns false at the first failure: the cube must not be falling, it must be grounded, the
 * pusher must not stand too high, and the pusher's move must have ended at the cube. The target
 * tile must also not be reserved in Game.grid, and no collider may block the way. GetPushedTo then
 * starts a coroutine that slides the cube over the player's move duration and can hand off to
 * Actor's falling. The fall callbacks switch the layer between 20 and 19, play a landing sound,
 * and kill a player or enemy the cube lands on.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PushableCube : Actor, IActivatable, ISpawnable
{
    public AudioClip pushedClip;
    public AudioClip landedClip;

    private bool gettingPushed;
    /// <summary>
    /// Handle of the push coroutine that is running. Each new push, StopMovement and OnSpawn stop
    /// it first, so two lerps never drive the transform at once.
    /// </summary>
    private Coroutine getPushedRoutine;

    /// <summary>
    /// First Image in the children, looked up once in OnAwake and recoloured by SetLetter.
    /// </summary>
    private Image circleImage;

    protected override void OnAwake()
    {
        base.OnAwake();

        circleImage = GetComponentInChildren<Image>();
    }

    protected override void OnStart()
    {
        base.OnStart();

        // These handlers are attached in OnStart after base setup, so the callbacks Actor raises
        // while falling reach the cube.
        OnBeginFall += OnBeginFallCube;
        OnEndFall += OnEndFallCube;
        OnLandOnWobbler += OnCubeLandOnWobbler;
    }

    private void OnBeginFallCube(Vector3 dir)
    {
        // Layer 20 is kept for the whole fall. OnEndFallCube and the end of a push restore 19.
        SetLayer(20);
    }

    private void OnEndFallCube(float timer)
    {

        SetLayer(19);

        // The landing clip plays only for falls whose timer passed 0.2, so short settles stay
        // silent.
        if(timer > 0.2f)
        {
            MusicManager.instance.soundFXPlayer.PlayOneShot(landedClip, 1.5f);
        }
        
    }

    private void OnCubeLandOnWobbler(Wobbler wobbler, float timer)
    {
        // Both casts may be null. A wobbler of another kind is ignored.
        Player player = wobbler as Player;
        Enemy enemy = wobbler as Enemy;

        // A player is hit only while alive. Drag 10 is set before the kill so the cube's rigidbody
        // slows sharply.
        if (player != null && !player.isDead)
        {
            rbody.drag = 10f;

            player.Die(Wobbler.MethodOfDeath.Impact);
        }

        // Enemies are killed without a state check. Wobbler.Die ignores any call after the first.
        if (enemy != null)
        {
            enemy.Die(Wobbler.MethodOfDeath.Impact);
        }
    }

    public void SetLayer(int layer)
    {
        gameObject.layer = layer;
    }

    public bool CanBePushed(Vector3 dir, Transform pusher)
    {
        if (falling)
        {
            return false;
        }

        //Check that it is grounded
        if (!Physics.Raycast(transform.position + Vector3.up * .1f, Vector3.down, .3f, gameInfo.pushableCollisionMask | gameInfo.hackyBoxMask))
        {
            // The ray starts 0.1 above the pivot and reaches 0.3 down, so ground on either mask
            // must lie within 0.2 below the pivot.
            return false;
        }

        // The push direction is flattened, so the destination and the blocking ray stay at the
        // cube's own height.
        dir.y = 0;

        //Check that pusher is at the same height
        float heightDifference = pusher.position.y - transform.position.y;

        // Only a pusher standing higher is limited. For example, a pusher at y 1.0 and a cube at
        // 0.5 give 0.5 and pass, and any pusher lower than the cube passes.
        if (heightDifference > 0.54f)
        {
            return false;
        }

        //Check outer edge of the platform
        if (inWater && !Physics.Raycast(transform.position + Vector3.up * .5f,
            Vector3.down, 1, gameInfo.hackyBoxMask))
        {
            // In water the cube also needs box-mask support within 0.5 below its pivot (a ray from
            // 0.5 up, length 1), so it cannot be pushed off the platform's outer edge.
            return false;
        }

        Wobbler wobbler = pusher.GetComponent<Wobbler>();

        if(wobbler != null)
        {
            //Player should not keep moving while pushing this guy
            Vector3 targetPos = wobbler.mover.targetPos;
            targetPos.y = transform.position.y;

            // The push is allowed only when the pusher's mover target lies within 0.01
            // horizontally of the cube.
            float distToTarget = (targetPos - transform.position).magnitude;
            if(distToTarget > 0.01f)
            {
                return false;
            }
        }

        Vector3 rayPos = transform.position + Vector3.up * .1f;
        // The destination is one dir away from the current position.
        Vector3 newPos = transform.position + dir;

        Wobbler foundWobbler = null;
        // A wobbler that has reserved the destination tile blocks the push.
        if (Game.grid.CheckTile(newPos, out foundWobbler))
        {
            print("That pos is reserved by " + foundWobbler.name);
            return false;
        }


        // The ray starts 0.1 up and reaches 1 along dir on the pushable mask. No hit means the
        // next tile is free. Holding F pauses the editor when a push is allowed.
        if (!Physics.Raycast(rayPos, dir, 1, gameInfo.pushableCollisionMask))
        {
            if (Input.GetKey(KeyCode.F))
            {
                Debug.Break();
            }
            
            Debug.DrawRay(rayPos, dir, Color.blue);
            return true;
        }
        else
        {
            Debug.DrawRay(rayPos, dir * 1, Color.blue);
            return false;
        }
    }


    void OnTriggerStay(Collider col)
    {
        if (gettingPushed)
        {
            return;
        }
    }

    /// <summary>
    /// The previous slide is stopped before a new one starts. ignoreY is passed on explicitly, so
    /// the routine's own default never applies.
    /// </summary>
    public void GetPushedTo(Vector3 pos, bool ignoreY = true)
    {
        if(getPushedRoutine != null)
        {
            StopCoroutine(getPushedRoutine);
        }

        getPushedRoutine = StartCoroutine(GetPushedToPosRoutine(pos, ignoreY));
    }

    void OnCollisionStay(Collision collision)
    {
        if(gettingPushed)
        {
            return;
        }
    }

    IEnumerator GetPushedToPosRoutine(Vector3 pos, bool ignoreY = false)
    {
        MusicManager.instance.soundFXPlayer.PlayOneShot(pushedClip, 1f);

        RaycastHit boxAboveMeHit;

        // Whatever box sits within 1.5 above is recorded before moving, because once the cube has
        // slid away the ray would no longer find it.
        Physics.Raycast(transform.position, Vector3.up, out boxAboveMeHit, 1.5f, gameInfo.hackyBoxMask);

        PushableCube boxAbove = null;
        if (boxAboveMeHit.transform != null)
        {
            boxAbove = boxAboveMeHit.transform.GetComponent<PushableCube>();
        }

        gettingPushed = true;
        Vector3 fromPos = transform.position;
        Vector3 targetPos = pos;

        if (ignoreY)
        {
            targetPos.y = transform.position.y;
        }

        float timer = 0f;
        // The slide time is taken from the player's mover, so the cube and the player finish the
        // step together.
        float duration = Game.player.mover.getMoveDuration;

        // This normalized direction is the fall direction if the cube loses support partway
        // through.
        Vector3 dir = (pos - transform.position).normalized;

        while (timer < duration)
        {
            timer += Time.deltaTime;

            if (ignoreY)
            {
                targetPos.y = transform.position.y;
            }

            // The last frame can push timer / duration past 1. Vector3.Lerp clamps its factor, so
            // the cube ends exactly on the target.
            transform.position = Vector3.Lerp(fromPos, targetPos, timer / duration);

            //check if I must fall
            if(!Physics.Raycast(transform.position + Vector3.up * 0.5f,
                Vector3.down,
                out RaycastHit hit, 0.51f, gameInfo.pushableCollisionMask))
            {
                // Support must lie within 0.01 below the pivot (a ray from 0.5 up, length 0.51).
                // The fall starts once, with half the push duration; for example, a duration of
                // 0.2 gives 0.1.
                if(!falling)
                StartFalling(dir, duration /2f, true);
            }
            yield return null;
        }

        gettingPushed = false;

        if (boxAbove != null)
        {
            // The box above drops straight down, with a zero direction, only after this cube has
            // finished moving.
            boxAbove.StartFalling(Vector3.zero ,0, true);
            print("Cube above me should fall: " + boxAbove.name);
        }

        //Set base layer

        if (!falling)
        {
            // A cube that is still falling keeps layer 20 until OnEndFallCube resets it.
            SetLayer(19);
        }
    }

    /// <summary>
    /// Listeners receive this cube just before it respawns.
    /// </summary>
    public Action<PushableCube> OnRespawn;

    public void OnAboutToRespawn()
    {
        if (OnRespawn != null)
        {
            OnRespawn(this);
        }
        

        // Runs after the OnRespawn listeners, so anything resting on top is released before the
        // cube moves.
        MakeAboveThingFall();
    }

    /// <summary>
    /// On respawn the push is cancelled, the cube leaves the water list, physics is re-enabled with
    /// a solid collider, and it drops in place.
    /// </summary>
    public void OnSpawn()
    {
        if(getPushedRoutine != null)
        {
            StopCoroutine(getPushedRoutine);
        }

        if(Water.instance != null)
        {
            Water.instance.RemoveActorFromWater(this);
        }

        rbody.isKinematic = false;
        GetComponent<Collider>().isTrigger = false;
        StartFalling(Vector3.zero, 0, true);
    }

    bool IActivatable.CanActivate(Actor triggerToActivate)
    {
        return true;
    }

    public void StopMovement(bool snapToTile = false)
    {
        if (getPushedRoutine != null)
        {
            StopCoroutine(getPushedRoutine);
        }
        
    }

    /// <summary>
    /// Recolours the child circle image found in OnAwake.
    /// </summary>
    public void SetLetter(char newLetter, Color newColor)
    {
        circleImage.color = newColor;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
