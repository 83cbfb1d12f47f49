/*
 * A tiny jelly boss that ignores water and, when caught, moves finishObject to its rounded tile
 * and destroys itself. Its chase takes the reversed offset to the player with no vision or falling
 * check, so it steps away from the player. A trigger enter while the player's hole is about to be
 * down freezes it in Caught, and a trigger exit frees it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TinyJellyBoss : JellyEnemy
{
    [SerializeField]
    GameObject finishObject;
    protected override void OnStart()
    {
        base.OnStart();
    }

    public override void OnEnterWater(Actor actor)
    {
    }

    public override void GetCaught(Transform parent, float offset)
    {
        // x and z are rounded to whole tiles and y comes from the mover; a boss at (3.4, y, -1.6)
        // places finishObject at (3, lastPos.y, -2).
        finishObject.transform.position = new Vector3(Mathf.Round(transform.position.x), mover.lastPos.y, Mathf.Round(transform.position.z));
        Destroy(gameObject);
    }

    /// <summary>
    /// Takeable while alive and the hole is not down past 0.98, or whenever the player's interactor
    /// already holds a caught enemy; otherwise not.
    /// </summary>
    public override bool CanBeTaken()
    {
        if (isDead == false && !Game.player.HoleIsDown(0.98f))
        {
            return true;
        }
        if (Game.player.GetComponent<CatchableInteractorPlayer>().caughtEnemy != null)
        {
            return true;
        }
        return false;
    }

    protected override void FindAndChasePlayer()
    {
        // The offset points from the player to the boss, the reverse of the base class. With the
        // player at the origin and the boss at (2, 0, 1), dir1 is (1, 0), which moves away.
        Vector3 distToPlayer = transform.position - player.transform.position;

        Vector2 dir1;
        Vector2 dir2;
        if (Mathf.Abs(distToPlayer.x) < Mathf.Abs(distToPlayer.z))
        {
            dir1 = new Vector2(0f, Mathf.Sign(distToPlayer.z));
            if (Mathf.Abs(distToPlayer.x) > 0.01f)
            {

                dir2 = new Vector2(Mathf.Sign(distToPlayer.x), 0f);
            }
            else
            {
                // Integer Range(-1, 1) gives -1 or 0 and Mathf.Sign maps 0 to 1, so this is a
                // random -1 or +1.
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
        // Moves are tried in the order dir1, dir2, then -dir2, with a random axis and sign as the
        // last resort.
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

    /// <summary>
    /// The base trigger handling is not called. Contact only freezes the boss, snapped to its tile,
    /// when the player's hole is about to be down.
    /// </summary>
    protected override void OnTriggerEnter(Collider col)
    {
        Player player = col.GetComponent<Player>();
        if (player != null)
        {

            if (player.HoleAboutToBeDown() == true)
            {
                StopMovement(true);
                mover.SetState(Move.MoveState.Stuck);
                state = State.Caught;
            }
        }
    }

    /// <summary>
    /// Left empty so that touching the boss never kills the player.
    /// </summary>
    protected override void OnTriggerStay(Collider col)
    {
        
    }

    void OnTriggerExit(Collider col)
    {
        Player player = col.GetComponent<Player>();
        if (player != null)
        {
            // Only a boss frozen by the trigger enter is released back to Idle and Free.
            if (state == State.Caught)
            {
                mover.SetState(Move.MoveState.Idle);
                state = State.Free;
                StopMovement(true);
            }
        }
    }

    public override void StopMovement(bool snapToTile = false)
    {
        mover.ForceStopMovement(snapToTile);
    }
}
