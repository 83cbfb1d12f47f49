/*
 * Registers itself as `Game.player` and holds four pairs of top and bottom raycasters, choosing
 * the lower one of a pair for each query. It tests whether the hole faces down now, at the end of
 * the current roll, or after a hypothetical roll. The hole is the forward axis of the rotation
 * object, with either end counting in most tests. It also runs the death sequence and decides
 * whether an `IActivatable` may trigger. While an enemy is held, touching a boxing glove punches
 * that enemy instead.
 */
using UnityEngine;
using System.Collections;

public class Player : Wobbler, IActivatable {

    /// <summary>
    /// This is the same component that `HoleIsDown` fetches again with `GetComponent` on every
    /// call.
    /// </summary>
    public MoveAndRotate moveRotator { get; private set; }
    public CatchableInteractor enemyInteractor { get; private set; }
    public CylindertrapInteractor cylindertrapInteractor { get; private set; }

	/// <summary>
	/// Each top and bottom pair sits on opposite sides of the body. `RaycasterToUse` picks
	/// whichever one is currently lower.
	/// </summary>
	[SerializeField] private Raycaster currentTileCaster;
    [SerializeField] private Raycaster topCheck;
	[SerializeField] private Raycaster bottomCheck;
	[SerializeField] private Raycaster topDumpCheck;
	[SerializeField] private Raycaster bottomDumpCheck;
    [SerializeField] private Raycaster topExitSlabCheck;
    [SerializeField] private Raycaster bottomExitSlabCheck;
	[SerializeField] private Raycaster topEnemyCheck;
	[SerializeField] private Raycaster bottomEnemyCheck;

	private bool touchingCollectible = false;

	private Collectible collectibleThatITouch;

	public int kills = 0;

	public Raycaster getCurrentTileCaster { get { return currentTileCaster; } }
	public Raycaster getTopCheck { get { return topCheck; } }
	public Raycaster getBottomCheck { get { return bottomCheck; } }
	public Raycaster getTopDumpCheck { get { return topDumpCheck; } }
	public Raycaster getBottomDumpCheck { get { return bottomDumpCheck; } }
    public Raycaster getTopExitSlabCheck { get { return topExitSlabCheck; } }
    public Raycaster getBottomExitSlabCheck { get { return bottomExitSlabCheck; } }
	public Raycaster getTopEnemyCheck { get { return topEnemyCheck; } }
	public Raycaster getBottomEnemyCheck { get { return bottomEnemyCheck; } }


	protected override void OnAwake() {
        base.OnAwake();

        InitComponents();

        // Other components read `Game.player` from their own Start methods, so this assignment
        // must happen during Awake.
        Game.player = this;
		moveRotator = GetComponent<MoveAndRotate>();

		if (!currentTileCaster) {
			Debug.LogError("No Current Tile Caster on " + name, this);
		}

        enemyInteractor = GetComponent<CatchableInteractor>();
        cylindertrapInteractor = GetComponent<CylindertrapInteractor>();


		Game.gameState = Game.GameState.PreRound;

	}

    void InitComponents() {
        // A `HandheldInput` component is added each time the player wakes.
        gameObject.AddComponent<HandheldInput>();
    }

    /// <summary>
    /// Returns true when `upVector`, as turned by the rotation object, lies within the threshold of
    /// world up. A threshold of 0.9 allows about 26° of tilt.
    /// </summary>
    public override bool UpsideDown(float threshold = 0.9f) {
        float dot = Vector3.Dot(moveRotator.rotationObj.TransformDirection(upVector), Vector3.up);

        if (dot > threshold) {
            return true;
        } else {
            return false;
        }
    }

    protected override void OnTriggerEnter(Collider col) {
    }

    /// <summary>
    /// Snaps the rotation, applies the roll for `dir`, tests `HoleIsDown`, then writes back
    /// `fromRot`. The object is left on the snapped rotation, not its exact previous one. Because
    /// `dir` is a `Vector2`, zeroing y leaves `(x, 0, 0)`, which gives an axis of `(0, 0, -x)`.
    /// </summary>
    public bool HoleWouldBeDown(Vector2 dir) {
        Vector3 rot = moveRotator.rotationObj.rotation.eulerAngles;
        rot.x = Mathf.Round(rot.x / 90f) * 90f;
        rot.y = Mathf.Round(rot.y / 90f) * 90f;
        rot.z = Mathf.Round(rot.z / 90f) * 90f;

        Quaternion fromRot = Quaternion.Euler(rot);

        dir.y = 0f;

        Vector3 rotationAxis = Quaternion.Euler(0f, 90f, 0f) * (Vector3)dir;
        Quaternion toRot = Quaternion.AngleAxis(90f, rotationAxis) * fromRot;

        moveRotator.rotationObj.rotation = toRot;


        bool whatToReturn;
        if (HoleIsDown()) {
            whatToReturn = true;
        } else {
            whatToReturn = false;
        }

        moveRotator.rotationObj.rotation = fromRot;

        return whatToReturn;
    }

    /// <summary>
    /// Only answers while `Moving`. It swaps in the roll target `toRot`, tests the back axis
    /// against world up within about 26° at either end, and then restores the real rotation.
    /// </summary>
    public bool HoleAboutToBeDown() {
        if (mover.moveState != Move.MoveState.Moving) {
            return false;
        }
        bool whatToReturn = false;

       Quaternion origRot = moveRotator.rotationObj.rotation;

        moveRotator.rotationObj.rotation = moveRotator.toRot;

        float dot = Vector3.Dot(-moveRotator.rotationObj.forward, Vector3.up);
        if (Mathf.Abs(dot) > 0.9f) {
            whatToReturn = true;
        }

        moveRotator.rotationObj.rotation = origRot;

        return whatToReturn;

    }

    /// <summary>
    /// Either end of the forward axis counts, because the absolute value of the dot product is
    /// used. The default of 0.98 allows about 11.5° of tilt.
    /// </summary>
    public bool HoleIsDown(float threshold = 0.98f) {
        MoveAndRotate tr = GetComponent<MoveAndRotate>();

        float dot = Vector3.Dot(Vector3.up, tr.rotationObj.forward);

        if (Mathf.Abs(dot) > threshold) {
            return true;
        } else {
            return false;
        }
    }

    public enum RaycasterType {
        Ground,
        Dump,
        Enemy,
        ExitSlab
    }

    /// <summary>
    /// When both raycasters of a pair are at the same height, the bottom one is returned. `null` is
    /// returned only for a value outside the four listed types.
    /// </summary>
    public Raycaster RaycasterToUse(RaycasterType type) {
        switch (type) {
            case RaycasterType.Dump:
                if (topDumpCheck.transform.position.y < bottomDumpCheck.transform.position.y) {
                    return topDumpCheck;
                } else {
                    return bottomDumpCheck;
                }
            case RaycasterType.Ground:
                if (topCheck.transform.position.y < bottomCheck.transform.position.y) {
                    return topCheck;
                } else {
                    return bottomCheck;
                }
            case RaycasterType.Enemy:
                if (topEnemyCheck.transform.position.y < bottomEnemyCheck.transform.position.y) {
                    return topEnemyCheck;
                } else {
                    return bottomEnemyCheck;
                }
            case RaycasterType.ExitSlab:
                if (topExitSlabCheck.transform.position.y < bottomExitSlabCheck.transform.position.y) {
                    return topExitSlabCheck;
                } else {
                    return bottomExitSlabCheck;
                }
        }
        return null;
    }

    public bool HoleTowardsExitSlab() {
        // True if either exit-slab check hits, regardless of which one is lower.
        return topExitSlabCheck.Raycast() || bottomExitSlabCheck.Raycast();
    }

	/// <summary>
	/// The camera zoom runs only if an overview camera exists. Water adds a 0.2 s pause after the
	/// slow squash. Two 1.5 s waits follow, so the restart comes 3 s after the squash, or 3.2 s for
	/// water.
	/// </summary>
	IEnumerator DeathRoutine(MethodOfDeath methodOfDeath) {

        float zoomTime = 1.3f;

        if (Game.overviewCamera) {
            Game.overviewCamera.ZoomOnTarget(transform, Vector3.up * 0.75f, zoomTime, 4f, 4f);

        }

        switch (methodOfDeath) {
            case MethodOfDeath.Water:
                squasher.SquashSlowly(0.8f);
                yield return new WaitForSeconds(0.2f);
                break;
            case MethodOfDeath.Impact:
                squasher.Squash(0.5f, true);
                break;
        }



        yield return new WaitForSeconds(1.5f);

        yield  return new WaitForSeconds(1.5f);

		Game.RestartImmediately(true);
	}

	/// <summary>
	/// The `isDead` guard makes the state change, camera switch and coroutine run once. `base.Die`
	/// is still called on every call.
	/// </summary>
	public override void Die(MethodOfDeath methodOfDeath) {
		if (!isDead) {
			Game.gameState = Game.GameState.PlayerDead;
            ProximityCamera.instance.cameraState = ProximityCamera.CameraState.Death;

			StartCoroutine(DeathRoutine(methodOfDeath));
		}

        base.Die(methodOfDeath);
	}

    public void UpdateRotatorTargetRotation() {

        // The target becomes the current rotation snapped to 90° steps.
        Vector3 rot = Game.player.moveRotator.rotationObj.eulerAngles;

        rot.x = Mathf.Round(rot.x / 90f) * 90f;
        rot.y = Mathf.Round(rot.y / 90f) * 90f;
        rot.z = Mathf.Round(rot.z / 90f) * 90f;

        // This changes only the roll target. The rotation object itself is not moved here.
        Game.player.moveRotator.toRot = Quaternion.Euler(rot);
    }

    /// <summary>
    /// While an enemy is held, a `BoxingGloveSwitch` met with the hole down now or at the end of
    /// the roll gets the enemy instead. The enemy is freed, reset, punched, marked alive and
    /// dropped from the catchable list. The method then returns false so the player is not used.
    /// Any other trigger while holding returns true.
    /// </summary>
    bool IActivatable.CanActivate(Actor triggerToActivate) {

        bool bothHolesDown = HoleAboutToBeDown() || HoleIsDown();




        if (CatchableInteractorPlayer.instance.caughtEnemy) {
            if (bothHolesDown) {
                BoxingGloveSwitch glove = triggerToActivate as BoxingGloveSwitch;
                if (glove != null) {
                    Enemy caughtEnemy = CatchableInteractorPlayer.instance.caughtEnemy;

                    CatchableInteractorPlayer.instance.FreeCaughtObj();
                    caughtEnemy.transform.localScale = Vector3.one;
                    caughtEnemy.transform.localEulerAngles = Vector3.zero;
                    glove.PunchImmediately(caughtEnemy);

                    caughtEnemy.RoundToRotation(caughtEnemy.transform, 0.25f, new Vector3(0f, 0f, 0f));
                    caughtEnemy.isDead = false;

                    CatchableInteractorPlayer.instance.RemoveFromCatchableList(caughtEnemy);

                    return false;
                }
            }

            return true;
        }


        Vector3 pPos = mover.targetPos;
        Vector3 objectPos = triggerToActivate.transform.position;
        // The y values are levelled so only horizontal distance counts. Without an enemy, the
        // player activates only with the hole up and the trigger within 0.1 of the move target.
        objectPos.y = pPos.y;

        if (!bothHolesDown && Vector3.Distance(pPos, objectPos) < 0.1f) { return true; }
        return false;
    }

    public void StopMovement(bool snapToTile = false) {
        mover.ForceStopMovement(snapToTile);
    }

	protected override void OnUpdate() {

	}
}
