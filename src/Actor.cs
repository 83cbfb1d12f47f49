/*
 * Runs a physics fall for game pieces. StartFalling ends any running fall and starts FallRoutine.
 * FallRoutine hands the rigidbody the stored velocity, ignores the ground colliders under a player
 * for a while, and after moveDuration casts a short ray down each frame until it finds ground. It
 * then snaps to the hit height and makes the body kinematic again. Callbacks report the start, a
 * landing on a wobbler or another actor, and the end of the fall. Other coroutines fade a punch
 * trail and ease a transform to a rounded or given rotation, and subclasses hook OnAwake, OnStart
 * and OnUpdate.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class Actor : MonoBehaviour
{
    /// <summary>
    /// Set when FallRoutine begins and cleared on landing, in StopFallingState, or early when the
    /// fall lands on another actor while the loop keeps running.
    /// </summary>
    public bool falling { get; private set; }

    [HideInInspector]

    public GameInfo_SO gameInfo;

    public Action<Vector3> OnBeginFall;
    public Action<float> OnEndFall;
    public Action<Wobbler, float> OnLandOnWobbler;

    [HideInInspector]
    public Vector3 velocity;
    [HideInInspector]
    public Rigidbody rbody;
    [HideInInspector]
    public Squasher squasher;

    public Action<Actor> OnLandedOnSomethingPhysics;
    public Action WhileFalling;

    public enum ActorState
    {
        None = 0,
        SubjectToVelocity = 1,
    }

    /// <summary>
    /// SubjectToVelocity only while FallRoutine runs; StopFallingState and the end of a fall reset
    /// it to None.
    /// </summary>
    public ActorState actorState { get; set; }

    Coroutine fallRoutine;
    Coroutine roundingRoutine;
    Coroutine fadeTrailRoutine;
    /// <summary>
    /// Parallel with prevColliderLayers: entry i holds the layer ignoredColliders[i] had before it
    /// was moved, and restores use that index.
    /// </summary>
    List<Collider> ignoredColliders = new List<Collider>( );
    List<int> prevColliderLayers = new List<int>( );

    public Action<Transform> OnRoundedRotationEnd;

    protected TrailRenderer punchTrail;
    public bool inWater { get; set; }
    public bool useWaterOffset { get; set; }
    public bool flyingFromPunch { get; set; }
    protected virtual void Awake( )
    {
        rbody = GetComponent<Rigidbody>( );
        // Resources.Load with "as" gives null if the asset is missing or of another type.
        gameInfo = Resources.Load( "GameInfo_SO" ) as GameInfo_SO;
        OnAwake( );
    }

    protected virtual void Start( )
    {
        OnStart( );
        // A global setting: from here on, failed Unity assertions throw in every script.
        Assert.raiseExceptions = true;
    }

    protected virtual void OnAwake( ) { }

    protected virtual void OnStart( ) { }

    //----------------------------------------------------------------------------------------------------

    public void StartFalling( Vector3 dir, float moveDuration, bool fakeFallingInStart = true )
    {
        if( OnBeginFall != null )
        {
            OnBeginFall( dir );
        }
        // A fall still running is ended first, so one routine moves the actor and can be stopped.
        StopFallingState( );
        fallRoutine = StartCoroutine( FallRoutine( moveDuration, fakeFallingInStart ) );
    }

    protected virtual void OnDestroy( )
    {
        if( inWater ) Water.instance.RemoveActorFromWater( this );
    }


    /// <summary>
    /// Creates the trail once, as a child at local origin. Passing true cancels a fade and shows
    /// the trail with time 1, and passing false starts a new 0.5 s fade.
    /// </summary>
    public void ActivateTrail( bool truth = true )
    {
        if( punchTrail == null )
        {
            punchTrail = Instantiate( gameInfo.trailPrefab, transform ).GetComponent<TrailRenderer>( );
            punchTrail.transform.localPosition = Vector3.zero;
        }

        if( !truth )
        {
            if( fadeTrailRoutine != null )
            {
                StopCoroutine( fadeTrailRoutine );
            }
            fadeTrailRoutine = StartCoroutine( FadeTrailRoutine( 0.5f ) );
        }
        else
        {
            if( fadeTrailRoutine != null )
            {
                StopCoroutine( fadeTrailRoutine );
            }
            punchTrail.gameObject.SetActive( true );
            punchTrail.time = 1;
        }
    }

    /// <summary>
    /// Shrinks trail time linearly, then hides it; with duration 0.5, after 0.25 s time is 0.5.
    /// </summary>
    IEnumerator FadeTrailRoutine( float duration = 1 )
    {
        float timer = duration;
        while( timer > 0 )
        {
            timer -= Time.deltaTime;
            punchTrail.time = timer / duration;
            yield return null;
        }
        punchTrail.gameObject.SetActive( false );
    }

    /// <summary>
    /// Also called by StartFalling, which leaves the body kinematic so FallRoutine's first frame
    /// reapplies velocity.
    /// </summary>
    public void StopFallingState( )
    {
        actorState = ActorState.None;
        rbody.isKinematic = true;
        if( fallRoutine != null )
        {
            StopCoroutine( fallRoutine );
        }
        // A fall stopped midway gives back the ground colliders it still ignores.
        if( falling )
        {
            for( int i = 0; i < ignoredColliders.Count; i++ )
            {
                Physics.IgnoreCollision( GetComponent<Collider>( ), ignoredColliders[i], false );
                ignoredColliders[i].gameObject.layer = prevColliderLayers[i];
            }
        }
        falling = false;
    }

    IEnumerator FallRoutine( float moveDuration, bool fakeFallingInStart = true )
    {
        actorState = ActorState.SubjectToVelocity;
        falling = true;

        float t = 0;
        bool hasLandedOnPhysicsThing = false;

        RaycastHit hit;
        // The ray starts half the scaled height up and reaches 0.01 below the pivot when scale.y
        // is 1; a miss leaves hit.transform null.
        Physics.Raycast( transform.position + transform.up * 0.5f * transform.localScale.y, Vector3.down, out hit, 0.51f, gameInfo.walkableMask );

        // New lists each fall, so StopFallingState restores only the latest fall's colliders.
        ignoredColliders = new List<Collider>( );
        prevColliderLayers = new List<int>( );

        bool resetIgnore = false;
        if( hit.transform != null && this is Player )
        {
            Transform trans = hit.transform;
            // With more than one sibling, the walk starts at the first child, so every sibling's
            // collider is ignored; otherwise only the hit object.
            if( trans.parent != null && trans.parent.childCount > 1 )
            {
                trans = trans.parent.GetChild( 0 );
            }

            do
            {
                var c = trans.GetComponent<Collider>( );
                if( c != null )
                {
                    ignoredColliders.Add( c );
                    prevColliderLayers.Add( c.gameObject.layer );
                    Physics.IgnoreCollision( GetComponent<Collider>( ), c );
                    // Layer 2 is Unity's built-in Ignore Raycast layer.
                    c.gameObject.layer = 2;
                }

                if( trans.parent != null && trans.parent.childCount > 1 && trans.GetSiblingIndex( ) < trans.parent.childCount - 1 )
                {
                    var index = trans.GetSiblingIndex( );
                    trans = trans.parent.GetChild( index + 1 );
                }
                else
                {
                    trans = null;
                }
            }
            while( trans != null );
        }

        RaycastHit adjustedHitInfo;

        while( true )
        {
            // Once the fall lands on an actor, t freezes, but the ground checks below still run
            // each frame.
            if( !hasLandedOnPhysicsThing )
            {
                t += Time.deltaTime;
                if( WhileFalling != null ) WhileFalling( );
            }

            // True on the first frame after StopFallingState, or if something else made the body
            // kinematic mid-fall.
            if( rbody.isKinematic )
            {
                rbody.isKinematic = false;

                rbody.velocity = velocity;
            }

            Debug.DrawRay( transform.position + transform.up, Vector3.down * 1.1f, Color.blue );
            // With moveDuration 0.3, ground rays start after 0.3 s and the ignored colliders
            // return after 0.6 s; resetIgnore makes that happen once.
            if( t > moveDuration * 2 )
            {
                if( !resetIgnore )
                {
                    int ignoredColliderCount = ignoredColliders.Count;
                    for( int i = 0; i < ignoredColliderCount; i++ )
                    {
                        Physics.IgnoreCollision( GetComponent<Collider>( ), ignoredColliders[i], false );
                        ignoredColliders[i].gameObject.layer = prevColliderLayers[i];
                    }
                    resetIgnore = true;
                }

                RaycastHit info;

                // Uses the player's tile caster, whichever actor is falling.
                if( !hasLandedOnPhysicsThing && Game.player.getCurrentTileCaster.Raycast( out info ) )
                {
                    Actor a = null;
                    if( info.transform != null )
                    {
                        a = info.transform.GetComponent<Actor>( );
                    }

                    if( a != null )
                    {
                        if( OnLandedOnSomethingPhysics != null ) OnLandedOnSomethingPhysics( a );
                        hasLandedOnPhysicsThing = true;
                        falling = false;
                    }
                }

            }
            if( t > moveDuration )
            {

                // Holding T pauses the editor for the player in this phase.
                if( this is Player && Input.GetKey( KeyCode.T ) )
                {
                    Debug.Break( );
                }

                var pos = transform.position + transform.up * 0.5f * transform.localScale.y;
                // Can fire on several frames if the ground ray does not end the fall on the same
                // frame.
                if( Physics.Raycast( pos, Vector3.down, out adjustedHitInfo, 0.51f, gameInfo.wobblerMask ) )
                {
                    var w = adjustedHitInfo.transform.GetComponent<Wobbler>( );
                    if( w != null )
                    {
                        if( OnLandOnWobbler != null ) OnLandOnWobbler( w, t );
                    }
                }

                var mask = gameInfo.walkableMask;
                if( this is Enemy )
                {
                    mask = gameInfo.enemyDumpedFallRays;
                }

                Debug.DrawRay( pos, Vector3.down * 0.51f, Color.red );

                // Same ray as at the start. The loop breaks only after this hit, so
                // adjustedHitInfo ends up holding this ground hit.
                if( Physics.Raycast( pos, Vector3.down, out adjustedHitInfo, 0.51f, mask ) )
                {
                    bool skip = false;
                    Actor adjFalling = adjustedHitInfo.transform.GetComponent<Actor>( );
                    // An actor that is still falling does not count as ground.
                    if( adjFalling != null && adjFalling.falling )
                    {
                        skip = true;
                    }

                    // A player over an enemy keeps falling while HoleIsDown(0.7f) is true.
                    if( adjFalling is Enemy )
                    {
                        var player = this as Player;
                        if( player != null && player.HoleIsDown( 0.7f ) )
                        {
                            skip = true;
                        }
                    }

                    if( !skip )
                    {
                        if( OnEndFall != null ) OnEndFall( t );
                        // Restores the ignored colliders again, which covers falls that end before
                        // 2 × moveDuration.
                        int ignoredColliderCount = ignoredColliders.Count;
                        for( int i = 0; i < ignoredColliderCount; i++ )
                        {
                            Physics.IgnoreCollision( GetComponent<Collider>( ), ignoredColliders[i], false );
                            ignoredColliders[i].gameObject.layer = prevColliderLayers[i];
                        }
                        break;
                    }
                }
            }
            yield return null;
        }

        var offset = Vector3.zero;
        if( this is Enemy )
        {
            if( ( this as Enemy ).UpsideDown( 0.9f ) )
                offset = Vector3.up;
        }
        Vector3 finalPos = transform.position;
        // Only y snaps: a position at y 0.97 over a hit at 1.0 ends at 1.0, or 2.0 for an
        // upside-down enemy.
        finalPos.y = adjustedHitInfo.point.y;
        transform.position = finalPos + offset;

        falling = false;
        actorState = ActorState.None;

        velocity = Vector3.zero;
        // Kinematic again, so the next StartFalling reapplies velocity from rest.
        rbody.isKinematic = true;

    }

    /// <summary>
    /// Starts a 0.05 s fall for whatever wobbler or box lies within one unit above, then repeats
    /// from it up the stack until nothing is found.
    /// </summary>
    public void MakeAboveThingFall( )
    {
        RaycastHit upInfo;
        Physics.Raycast( transform.position + Vector3.up * 0.1f, Vector3.up, out upInfo, 1, gameInfo.wobblerMask | gameInfo.boxMask );

        if( upInfo.transform != null )
        {
            print( "Found something above: " + upInfo.transform.name );
            var a = upInfo.transform.GetComponent<Actor>( );
            a.StartFalling( Vector3.zero, 0.05f );
            a.MakeAboveThingFall( );
        }
    }

    public void RoundToClosestRotation(Transform inObj, float duration, bool identity = false)
    {
        // A target with x below -800 is the signal to round; only the newest routine is kept for
        // StopRoundingRoutine.
        roundingRoutine = StartCoroutine(RoundingRoutine(inObj, duration, -Vector3.one * 900));
    }

    public void RoundToRotation(Transform inObj, float duration, Vector3 rotation)
    {
        // A rotation whose x is below -800 is treated as the rounding signal, not as a target.
        roundingRoutine = StartCoroutine(RoundingRoutine(inObj, duration, rotation));
    }

    public void StopRoundingRoutine()
    {
        if(roundingRoutine != null)
        {
            StopCoroutine(roundingRoutine);
        }
    }

    IEnumerator RoundingRoutine(Transform objToRound, float duration, Vector3 alternateRot)
    {
        Vector3 rot = objToRound.rotation.eulerAngles;
        if(alternateRot.x < -800)
        {
            // Each angle snaps to the nearest multiple of 90: 134 gives 90, and 135 gives 180
            // because Mathf.Round rounds .5 to even.
            rot.x = Mathf.Round(rot.x / 90f) * 90;
            rot.y = Mathf.Round(rot.y / 90f) * 90;
            rot.z = Mathf.Round(rot.z / 90f) * 90;
        }
        else
        {
            rot = alternateRot;
        }

        Quaternion toRot = Quaternion.Euler(rot);
        Quaternion initialRot = objToRound.rotation;
        float timer = 0;

        while(timer < duration)
        {
            timer += Time.deltaTime;
            // Quaternion.Lerp clamps its fraction, so the last frame's overshoot lands exactly on
            // target. With zero duration no rotation is set, but the callback still fires.
            objToRound.rotation = Quaternion.Lerp(initialRot, toRot, timer / duration);
            yield return null;
        }

        if(OnRoundedRotationEnd != null)
        {
            OnRoundedRotationEnd(objToRound);
        }
    }

    void Update( )
    {
        OnUpdate( );
    }

    protected virtual void OnUpdate( ) { }
}
