/*
 * An enemy that, while idle and not harmless, feeds its mover a grid direction toward the player
 * each frame the player is within vision range, kills the player on trigger contact, then hops to
 * a nearby tile and plays a celebration. When caught it enters the Caught state, loses its
 * collider and is eased into a parent transform. When sucked into a dump it sinks one unit and
 * releases an orb, then is either destroyed or falls as a harmless cylinder trap that settles on
 * ground or on a stacked cylinder item. Event subscriptions made in OnStart are dropped again in
 * OnDestroy or when the enemy becomes a cylinder trap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Enemy : Wobbler, ICatchable, IActivatable
{
    [SerializeField]
    UnityEvent onCaught;

    [SerializeField]
    protected float visionRange = 5f;
    [SerializeField]
    protected LayerMask layerMask;
    [SerializeField]
    AnimationCurve collisionCurve;

    [SerializeField]
    AnimationCurve suctionCurve;
    [SerializeField]
    GameObject orbObject;
    public bool harmless;

    Vector3 previousTile;
    protected Player player;
    /// <summary>
    /// Set the first time this enemy kills the player, so a trigger stay on later frames cannot
    /// call Die again.
    /// </summary>
    bool playerIsDead;

    /// <summary>
    /// Kept so that a second catch stops the earlier parenting lerp before starting a new one.
    /// </summary>
    Coroutine parentedRoutine;
    protected override void OnAwake()
    {
        base.OnAwake();
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Cached once here; FindAndChasePlayer and CollisionWithPlayerRoutine read this field,
        // while other methods go through Game.player.
        player = FindObjectOfType<Player>();

        // A level may have no Water instance, so the subscription is guarded.
        if (Water.instance != null)
        {
            Water.instance.OnEnterWater += OnEnterWater;
        }

        OnRoundedRotationEnd += EventOnRoundedRotationEnd;
        OnBecomeCylinderTrap += EventOnBecomeCylinderTrap;
        LevelManager.instance.OnLandAfterPunched += EventOnLandAfterPunched;
        
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The water and the level manager outlive an enemy destroyed on a dump.
        if (Water.instance != null)
        {
            Water.instance.OnEnterWater -= OnEnterWater;
        }
        LevelManager.instance.OnLandAfterPunched -= EventOnLandAfterPunched;
    }

    void EventOnLandAfterPunched(Transform inObj)
    {
        // The level manager raises this for every punched object, so only this enemy's own
        // transform is handled.
        if (inObj == transform)
        {
            if (mover != null)
            {
                // Resetting lastPos to the landing spot makes a later collision hop return here
                // rather than to the tile held before the punch.
                mover.lastPos = transform.position;
            }

            
            // The ray starts 0.1 above the feet and reaches 0.3 down, so it looks for support up
            // to 0.2 below the position; with none found the enemy starts falling.
            if (!Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, 0.3f, gameInfo.enemyDumpedFallRays))
            {
                StartFalling(Vector3.zero, 0f, true);
            }

        }
    }

    void EventOnRoundedRotationEnd(Transform inObj)
    {
        
        if (inObj == transform)
        {
            GetComponent<Collider>().enabled = true;
        }
    }
    void EventOnBecomeCylinderTrap()
    {
        // A cylinder trap no longer reacts to rotation ends or punch landings.
        OnRoundedRotationEnd -= EventOnRoundedRotationEnd;
        LevelManager.instance.OnLandAfterPunched -= EventOnLandAfterPunched;
    }

    public virtual void OnEnterWater(Actor actor)
    {
        if (actor == this)
        {
            DisableJoints();
            BecomeCylinderTrap();
            // Layer 0 is Unity's Default layer.
            gameObject.layer = 0;
        }
    }

    /// <summary>
    /// State is set to Caught first so OnTriggerStay ignores the enemy. OnGetCaught then puts the
    /// mover in Stuck, any running parenting lerp is stopped before listeners hear OnCaughtEvent,
    /// and the new lerp starts.
    /// </summary>
    public virtual void GetCaught(Transform parent, float offset)
    {
        state = State.Caught;
        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.enabled = false;
        }
        OnGetCaught();
        if (parentedRoutine != null)
        {
            StopCoroutine(parentedRoutine);
        }
        if (OnCaughtEvent != null) { OnCaughtEvent(); }
        parentedRoutine = StartCoroutine(GetParentedRoutine(parent, offset));
        if (mover != null)
        {
            mover.ForceStopMovement();
        }
    }

    IEnumerator GetParentedRoutine(Transform parent, float offset)
    {
        // SetParent runs while the player's rotation object is at its target rotation toRot. The
        // real rotation is put back right after, so only the parenting step sees the target pose.
        MoveAndRotate moveRotator = Game.player.GetComponent<MoveAndRotate>();
        Quaternion playerRot = moveRotator.rotationObj.rotation;
        moveRotator.rotationObj.rotation = moveRotator.toRot;
        transform.SetParent(parent);

        transform.localScale = parent.localScale;

        moveRotator.rotationObj.rotation = playerRot;

        Vector3 fromPos = transform.localPosition;
        Vector3 targetPos = Vector3.zero;
        // The resting offset is +0.5 on local z when the player is upside down past 0.7, otherwise
        // -0.5. It is flipped again if this enemy is upside down past 0.9, so with both upside
        // down it ends at -0.5.
        if (Game.player.UpsideDown(0.7f))
        {
            targetPos.z += .5f;

        }
        else
        {
            targetPos.z -= .5f;

        }

        if (UpsideDown(0.9f))
        {
            targetPos.z *= -1;

        }

        float lerpTimer = 0f;
        float targetZRot = 0f;
        float duration = 0.2f;
        // The move to the offset takes 0.2 seconds and is abandoned as soon as the state turns
        // Dead, as GetSuckedIntoDump sets it.
        while (lerpTimer < duration)
        {
            if (state == State.Dead)
            {
                yield break;
            }
            lerpTimer += Time.deltaTime;
            transform.localPosition = Vector3.Lerp(fromPos, targetPos, lerpTimer / duration);
            yield return null;
        }
        transform.localPosition = targetPos;
    }

    public virtual bool CanBeTaken()
    {
        // Takeable only while alive and while the player's hole is down beyond the 0.65 threshold.
        if (isDead == false && Game.player.HoleIsDown(0.65f))
        {
            return true;
        }
        return false;
    }

    protected override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);
    }
    protected virtual void OnTriggerStay(Collider col)
    {
        // Harmless, caught and dead enemies never kill.
        if (harmless == true || state == State.Caught || state == State.Dead)
        {
            return;
        }
        Player player = col.GetComponent<Player>();
        if (player != null)
        {
            // A kill needs a player who is not falling, whose hole is not about to be down, and
            // who is not flying from a punch.
            if (player.mover.moveState != Move.MoveState.Falling)
            {
                if (playerIsDead == false && player.HoleAboutToBeDown() == false && player.flyingFromPunch == false)
                {
                    playerIsDead = true;

                    player.Die(MethodOfDeath.EnemyTouch);
                    // The mover is disabled and its last and target positions are handed over, so
                    // the enemy hops back to the tile it came from or on to the one it was heading
                    // for.
                    mover.enabled = false;
                    StartCoroutine(CollisionWithPlayerRoutine(mover.lastPos, mover.targetPos));
                }
            }
        }
    }

    protected override void OnGetCaught()
    {
        base.OnGetCaught();
        if (mover != null)
        {
            mover.SetState(Move.MoveState.Stuck);
        }
        if (harmless == true)
        {
            // A harmless enemy gives up its grid cell when caught.
            Game.grid.FreePos(transform.position, this);
        }
    }
    IEnumerator CollisionWithPlayerRoutine(Vector3 dest, Vector3 altDest)
    {
        // After a 0.2 second pause the mover's coroutines are stopped, so none of them moves the
        // transform during the hop.
        yield return new WaitForSeconds(0.2f);
        mover.StopAllCoroutines();

        Vector3 startPos = transform.position;
        Vector3 startForward = transform.forward;
        float time = 0f;

        // If the enemy is more than 1.5 units from lastPos, it hops in place at the player's
        // height instead. For example, 2 units away gives dest equal to the current x and z with
        // the player's y.
        float distanceToLastPos = Vector3.Distance(transform.position, dest);
        if (distanceToLastPos > 1.5f)
        {
            dest = transform.position;
            dest.y = player.transform.position.y;
        }

        Vector3 pos;
        // If the player is heading to dest (within 0.1), the enemy uses the alternate position so
        // it does not land on the player's tile.
        if (Vector3.Distance(player.mover.targetPos, dest) < 0.1f)
        {
            pos = altDest;
        }
        else
        {
            pos = dest;
        }


        // Time runs from 0 to 1 over about one second. Position is lerped and raised by
        // collisionCurve, and facing turns toward the player on the horizontal plane only.
        while (time < 1f)
        {
            time += Time.deltaTime;

            transform.position = Vector3.Lerp(startPos, pos, time);

            float y = collisionCurve.Evaluate(time);

            transform.position = new Vector3(transform.position.x, transform.position.y + y, transform.position.z);

            Vector3 forward = player.transform.position - transform.position;
            forward.y = 0;
            transform.forward = Vector3.Lerp(startForward, forward, time);
            yield return null;
        }
        // The integer Range excludes its maximum, so this picks 1, 2 or 3 and plays Celebrate1 to
        // Celebrate3.
        int randNum = UnityEngine.Random.Range(1, 4);

        string anim = "Celebrate" + randNum.ToString();
        animator.CrossFade(anim, 0.25f);
    }

    protected virtual void FindAndChasePlayer()
    {

        Vector3 distToPlayer = player.transform.position - transform.position;
        float distToPlayerMag = distToPlayer.magnitude;
        if (distToPlayerMag < visionRange)
        {
            if (!Game.player.falling)
            {
                Ray ray = new Ray(transform.position + Vector3.up * 0.5f, distToPlayer + Vector3.up * 0.5f);
                RaycastHit hit;
                Physics.Raycast(ray, out hit, distToPlayerMag, layerMask);

                Vector2 dir1;
                Vector2 dir2;
                // The axis with the larger offset gives dir1 and the other axis gives dir2;
                // Vector2.y carries the z step. For an offset of (1, 0, 3), dir1 is (0, 1) and
                // dir2 is (1, 0).
                if (Mathf.Abs(distToPlayer.x) < Mathf.Abs(distToPlayer.z))
                {
                    dir1 = new Vector2(0f, Mathf.Sign(distToPlayer.z));
                    if (Mathf.Abs(distToPlayer.x) > 0.01f)
                    {

                        dir2 = new Vector2(Mathf.Sign(distToPlayer.x), 0f);
                    }
                    else
                    {
                        // When the minor offset is under 0.01, the integer Range(-1, 1) yields -1
                        // or 0, and Mathf.Sign turns 0 into 1, so dir2 is a random -1 or +1.
                        dir2 = new Vector2(Mathf.Sign(UnityEngine.Random.Range(-1, 1)), 0f);
                    }

                }
                else
                {
                    dir1 = new Vector2(Mathf.Sign(distToPlayer.x), 0f);
                    if (Mathf.Abs(distToPlayer.z) > 0.01f)
                    {

                        dir2 = new Vector2(0f, Mathf.Sign(distToPlayer.z));
                    }
                    else
                    {
                        dir2 = new Vector2(0f, Mathf.Sign(UnityEngine.Random.Range(-1, 1)));
                    }
                }
                Vector3 newTile;
                // Moves are tried in the order dir1, dir2, then -dir2; if none is open, a random
                // axis and sign is used.
                if (mover.CheckDir(dir1, out newTile))
                {
                    mover.SetInput((int)dir1.x, (int)dir1.y);

                }
                else if (mover.CheckDir(dir2, out newTile))
                {
                    mover.SetInput((int)dir2.x, (int)dir2.y);
                }
                else if (mover.CheckDir(-dir2, out newTile))
                {
                    mover.SetInput((int)-dir2.x, (int)-dir2.y);
                }
                else
                {
                    Vector2 randomDir;
                    if (UnityEngine.Random.Range(0, 2) > 0)
                    {
                        randomDir = new Vector2(Mathf.Sign(UnityEngine.Random.Range(-1, 1)), 0f);
                    }
                    else
                    {
                        randomDir = new Vector2(0f, Mathf.Sign(UnityEngine.Random.Range(-1, 1)));
                    }
                    mover.SetInput((int)randomDir.x, (int)randomDir.y);
                }
            }
        }
    }

    IEnumerator SuckedIntoDumpRoutine(DumpingSlab dumpingSlab)
    {
        Vector3 startPos = transform.position;
        Vector3 endPos = transform.position + Vector3.down;
        float timer = 0f;
        float speed = 4f;
        // Captured before sinking, because the fall that follows casts its rays from above or
        // below depending on it.
        bool isUpsideDown = UpsideDown(0.9f);
        // MoveTowards never passes endPos, so the loop ends only once suctionCurve reaches at
        // least 1, the full unit of descent. At speed 4 the curve is read at four times real time.
        while (transform.position.y > endPos.y)
        {
            Debug.DrawLine(startPos, endPos, Color.yellow);
            timer += Time.deltaTime * speed;
            transform.position = Vector3.MoveTowards(startPos, endPos, suctionCurve.Evaluate(timer));
            yield return null;
        }

        // The orb carried by the enemy is hidden and replaced by a spawned orb that flies to half
        // a unit above the player.
        if (orbObject != null)
        {
            orbObject.SetActive(false);
            GameObject spawnedOrb = Instantiate(gameInfo.orbPrefab, orbObject.transform.position, Quaternion.identity);
            EnergyOrb energyOrb = spawnedOrb.GetComponent<EnergyOrb>();
            energyOrb.transform.localScale = gameInfo.orbPrefab.transform.localScale;
            energyOrb.FlyToPos(Game.player.transform, Vector3.up * 0.5f);
        }

        // The slab decides whether the enemy is destroyed or stays behind as a trap.
        if (dumpingSlab.deleteOnDump)
        {
            Destroy(gameObject);
        }
        else
        {
            // The stay-behind enemy becomes a harmless trigger and falls.
            GetComponent<Collider>().enabled = true;
            GetComponent<Collider>().isTrigger = true;
            harmless = true;
            StartFalling(Vector3.zero, 0f, true);
            bool hitGround = false;
            bool foundEnemyUnder = false;

            // Rays start half a unit above the position, or below it when upside down, and reach
            // 0.51. A surface is therefore found within 0.01 of the position on the downward side.
            float searchDistance = 0.51f;

            useWaterOffset = isUpsideDown;
            while (hitGround == false)
            {
                Vector3 rayStartPos = transform.position;

                if (!isUpsideDown)
                {
                    rayStartPos += Vector3.up * 0.5f;
                }
                else
                {
                    rayStartPos += Vector3.down * 0.5f;
                }

                RaycastHit rayHit;
                Physics.Raycast(rayStartPos, Vector3.down, out rayHit, searchDistance, gameInfo.cylinderItemMask);
                // A cylinder item found underneath counts as ground and marks the trap as stacked
                // on it; ground found by the second raycast below takes its place as the snap
                // height.
                if (rayHit.transform != null)
                {
                    print("Found " + rayHit.transform.name);
                    hitGround = true;
                    foundEnemyUnder = true;
                    gameObject.layer = 0;
                }

                RaycastHit groundHit;
                Physics.Raycast(rayStartPos, Vector3.down, out groundHit, searchDistance, gameInfo.enemyDumpedFallRays);
                Debug.DrawRay(rayStartPos, Vector3.down * searchDistance, Color.red);
                if (groundHit.transform != null)
                {
                    rayHit = groundHit;
                    hitGround = true;
                }


                // On a hit, y snaps to the hit point, plus one unit when upside down. Without a
                // hit the loop waits a frame and tries again.
                if (hitGround == true)
                {
                    StopFallingState();
                    Vector3 pos = transform.position;
                    pos.y = rayHit.point.y;
                    if (isUpsideDown)
                    {
                        pos.y += 1;
                    }
                    transform.position = pos;
                }
                yield return null;
            }
            // Tells the trap whether it sits on a cylinder item.
            BecomeCylinderTrap(foundEnemyUnder);

            if (!isUpsideDown)
            {
                PlayLandingAnimation();
            }
            else
            {
                PlayLandingAnimation(true);
            }

            

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Plays "LandUp" for the upside-down case and "LandDown" otherwise, with a fixed 0.1 second
    /// blend.
    /// </summary>
    public void PlayLandingAnimation(bool up = false)
    {
        string landState = "LandDown";
        if (up)
        {
            landState = "LandUp";
        }
        animator.CrossFadeInFixedTime(landState, 0.1f);
    }
    /// <summary>
    /// The Dead state and StopAllCoroutines cancel any parenting or collision routine before the
    /// suction starts. OnGetDumped fires after the suction routine has started.
    /// </summary>
    public void GetSuckedIntoDump(DumpingSlab dumpingSlab)
    {
        isDumped = true;
        state = State.Dead;
        StopAllCoroutines();
        StartCoroutine(SuckedIntoDumpRoutine(dumpingSlab));
        if (OnGetDumped != null) { OnGetDumped(); }


    }

    /// <summary>
    /// Any actor may activate an enemy.
    /// </summary>
    bool IActivatable.CanActivate(Actor triggerToActivate)
    {
        return true;
    }

    /// <summary>
    /// snapToTile is not used here; TinyJellyBoss's override passes it on to the mover.
    /// </summary>
    public virtual void StopMovement(bool snapToTile = false)
    {
        if (mover != null)
        {
            mover.ForceStopMovement();
        }
    }

  

    protected override void OnUpdate()
    {
        // Chasing runs only while the mover is idle, so a new direction is chosen each time a move
        // finishes.
        if (harmless == false && mover.moveState == Move.MoveState.Idle)
        {
            FindAndChasePlayer();
        }
    }
}
