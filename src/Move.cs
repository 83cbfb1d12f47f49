using UnityEngine;
using System.Collections;
using UnityEngine.Events;


/// <summary>
/// Steps a wobbler one grid tile at a time, handling pushable boxes, small step ups/downs and falls
/// off edges, and keeps grid tile reservations in sync with the move.
/// </summary>
public class Move : MonoBehaviour
{
	//--------------------------------------------------------------------------------
	//	Members
	//--------------------------------------------------------------------------------

	private Wobbler wobbler;

	[SerializeField] bool useInput = true;
	[SerializeField] Raycaster groundCaster = null;
	[SerializeField] Raycaster wobbCaster = null;
	[SerializeField] protected float moveDuration = 1.0f;
	[SerializeField] protected AnimationCurve moveCurve = null;
	[SerializeField] bool faceMoveDir = false;
	[SerializeField] LayerMask overlappableMask = 0;

	[SerializeField] UnityEvent onMoveStart = null;
	[SerializeField] UnityEvent onMoveEnd = null;

	public enum MoveState { Idle, Moving, Falling, Stuck };
	[SerializeField] float stepHeight = 0.25f;

	public float lerpTimer { get; private set; }
	public Vector3 targetPos { get; protected set; }
	public Vector3 lastPos { get; set; }
	public bool moving { get; protected set; }
	public bool walkingOnBox { get; protected set; }

	public float getMoveDuration { get { return moveDuration; } }

	protected Vector3 moveDir = Vector3.zero;

	Coroutine moveRoutine = null;

	[SerializeField] float boxcastHeight = 0.62f;

	Vector2 nextDirDown = Vector2.zero;
	Vector2 nextDir;
	float inputX;
	float inputY;
	public AbstractInput input { get; set; }

	public MoveState moveState { get; protected set; }
	bool disabled = false;

	//For checking what happens when moving to tile
	public delegate void MoveEnd();
	public event MoveEnd OnMoveEndEvent;
	public event MoveEnd OnMoveBeginEvent;


	public Vector3 GetMoveDir()
	{
		return moveDir;
	}

	protected virtual void Awake()
	{
		wobbler = GetComponent<Wobbler>();

		if (!groundCaster)
			Debug.LogError("No raycaster assigned.", this);

		// Dereferenced even when the error above was logged, so a missing ground caster still
		// throws here.
		groundCaster.Enable(false);

		OnAwake();
	}

	void Start()
	{
		input = GetComponent<AbstractInput>();
		// Subscribed in Start rather than Awake so the Wobbler has finished its own Awake first.
		wobbler.OnCaughtEvent += FreePositions;
		wobbler.OnDeadEvent += FreePositions;
		wobbler.OnBeginFall += OnBeginFall;
		wobbler.OnEndFall += OnEndFall;
		wobbler.OnLandedOnSomethingPhysics += OnLandedOnSomethingPhysics;

	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnLandedOnSomethingPhysics(Actor actor)
	{
		moveState = MoveState.Idle;
		wobbler.squasher.Squash(0.15f, prohibitFalling: true, recover: true);
		WobblerSoundEffects.instance.PlayLandingSound(1);
	}

	//--------------------------------------------------------------------------------
	//	Methods
	//--------------------------------------------------------------------------------

	void FreePositions()
	{
		// Both tiles are freed because mid-move the wobbler may still hold the old tile and
		// already hold the target one.
		Game.grid.FreePos(lastPos, wobbler);
		Game.grid.FreePos(targetPos, wobbler);
	}

	/// <summary>
	/// With snapBack the wobbler eases back to the rounded x/z of where it stands, at the height of
	/// lastPos, at half the normal duration with no easing.
	/// </summary>
	public void ForceStopMovement(bool snapBack = false)
	{
		FreePositions();
		// Idle is set before stopping the coroutine, then overwritten with Moving when snapping
		// back.
		SetState(MoveState.Idle);
		if (moveRoutine != null)
			StopCoroutine(moveRoutine);

		if (snapBack)
		{
			SetState(MoveState.Moving);
			moveRoutine = StartCoroutine(MoveToPos(new Vector3(Mathf.Round(transform.position.x), lastPos.y, Mathf.Round(transform.position.z)), 0.5f, false, true));
		}
	}

	/// <summary>
	/// Returns zero for diagonal input, e.g. (1, 1) gives no move while (1, 0) passes through
	/// unchanged.
	/// </summary>
	Vector2 GetValidMovementDir(Vector2 inputDir)
	{
		//restrict the direction, since we don't want to move diagonal
		if (Mathf.Abs(inputDir.x) > 0.001f && Mathf.Abs(inputDir.y) > 0.001f)
			return Vector2.zero;

		return inputDir;
	}

	/// <summary>
	/// Returns false only when an overlappable is hit within one tile and cannot be entered; no hit
	/// at all counts as free to move.
	/// </summary>
	bool CanOverlapObject(Vector3 inputDir, out Actor overlappableObj)
	{
		overlappableObj = null;
		RaycastHit hit;
		Ray ray = new Ray(Game.player.transform.position + Vector3.up * 0.5f, inputDir);

		float distanceAllowed = 1.0f;

		if (Physics.Raycast(ray, out hit, distanceAllowed, overlappableMask))
		{
			IOverlappable iOverlappable = hit.transform.GetComponent<IOverlappable>();

			if (iOverlappable != null)
			{
				overlappableObj = iOverlappable as Actor;

				// An overlappable can never be entered while an enemy is already caught.
				if (CatchableInteractorPlayer.instance.caughtEnemy != null)
				{
					return false;
				}

				// Whichever enemy check ray sits closer to the hit object decides which one must
				// confirm it.
				float distanceToTop = Vector3.Distance(Game.player.getTopEnemyCheck.transform.position, hit.transform.position);
				float distanceToBottom = Vector3.Distance(Game.player.getBottomEnemyCheck.transform.position, hit.transform.position);

				Raycaster rayToCheck = Game.player.getBottomEnemyCheck;
				if (distanceToTop < distanceToBottom)
				{
					rayToCheck = Game.player.getTopEnemyCheck;
				}

				print("Checking");

				Vector3 posToCheck = overlappableObj.transform.position;

				CylinderItem cylinderItem = overlappableObj as CylinderItem;
				// Probes start just below an upside-down cylinder and just above any other, so the
				// upward ray starts outside the item itself.
				if (cylinderItem != null && cylinderItem.UpsideDown())
				{
					posToCheck -= Vector3.up * 0.1f;
					print("Found cylinder item at least");

				}
				else
				{
					posToCheck += Vector3.up * 0.1f;
				}




				RaycastHit holeHit;
				if (Physics.Raycast(posToCheck, Vector3.up, out holeHit, 1.25f, wobbler.gameInfo.defaultMask))
				{

					CylinderTrap cylinderTrap = holeHit.transform.GetComponent<CylinderTrap>();
					if (cylinderTrap != null)
					{
						return false;
					}
				}

				RaycastHit rayHit;
				if (rayToCheck.Raycast(out rayHit))
				{
					Vector3 vecAround = rayHit.transform.position - Game.player.transform.position;
					vecAround.y = 0;

					// The overlappable must lie almost exactly along the input direction; with a
					// unit input a dot below 0.9 means it is off to the side.
					float dotProduct = Vector3.Dot(vecAround, inputDir);

					if (dotProduct < 0.9f)
					{
						return false;
					}
				}
				else
				{
					return false;
				}

			}
		}

		return true;
	}

	/// <summary>
	/// Returns false for enemies facing a pushable cube and for cubes that refuse the push;
	/// anything else in the way does not block here.
	/// </summary>
	bool CanMoveToBox(Vector3 inputDir, out PushableCube cubeITriedToPush)
	{
		cubeITriedToPush = null;

		RaycastHit hit;
		Vector3 halfExtents = wobbler.GetComponent<BoxCollider>().size / 2;
		// Shrinks the cast height to 70% so the box cast does not catch the floor or the tile
		// above.
		halfExtents.y *= 0.7f;
		Vector3 orig = wobbler.transform.position + Vector3.up * boxcastHeight;

		ExtDebug.DrawBoxCastBox(orig, halfExtents, Quaternion.identity, inputDir, 1.0f, Color.red);

		if (Physics.BoxCast(orig, halfExtents, inputDir, out hit, Quaternion.identity, 1.0f, wobbler.gameInfo.hackyBoxMask))
		{
			cubeITriedToPush = hit.transform.GetComponent<PushableCube>();

			if (cubeITriedToPush != null)
			{
				if (wobbler is Enemy)
					return false;

				float heightDifference = cubeITriedToPush.transform.position.y - (transform.position.y);

				if (!cubeITriedToPush.CanBePushed(inputDir, transform))
				{
					return false;
				}

				//add height offset, if we move from a cube that is higher/lower than the other one
				if (Mathf.Abs(heightDifference) > 0.01f)
				{
					cubeITriedToPush.SetLayer(20);
				}
			}
		}

		return true;
	}

	//target is not freed yet, so we can hack the checks
	public bool CheckDir(Vector2 dir, out Vector3 destinationPos)
	{
		walkingOnBox = false;
		destinationPos = transform.position;

		Vector3 inputDir = new Vector3(dir.x, 0, dir.y);
		// targetPos is set before any check so the pushed cube below can be sent one tile beyond
		// it.
		targetPos = destinationPos + inputDir;

		//Set the raycasts forward, and do the wiggle!
		groundCaster.transform.forward = inputDir;

		wobbCaster.transform.forward = inputDir;

		Actor overlappableObj = null;
		if (!CanOverlapObject(inputDir, out overlappableObj))
			return false;


		//HACKY: CHECK if we can move to the cube wobbler tried to move, true out parameter "cube"
		PushableCube cubeITriedToPush;
		if (!CanMoveToBox(inputDir, out cubeITriedToPush))
			return false;

		//HACKY: Check if we're walking on top of a box
		PushableCube currentPushable = null;

		//Do the forward line check
		if (groundCaster.Raycast())
		{
			if (wobbler is Enemy && groundCaster.rayHit.transform == null)
			{
				return false;
			}

			RaycastHit hitInfo = groundCaster.rayHit;

			float dirY = hitInfo.point.y - (transform.position.y);

			//calculate next height level, if we are walking to a cube
			if (hitInfo.transform != null)
			{
				currentPushable = hitInfo.transform.GetComponent<PushableCube>();
			}

			if (currentPushable != null)
			{
				//do step up
				if (Vector3.Dot(hitInfo.normal, Vector3.up) < 0.9f)
				{
					dirY = 0;    // a wall-ish hit, no height change
				}
				else
				{
					walkingOnBox = true;


					Debug.DrawLine(transform.position, hitInfo.point, Color.blue);
				}
			}

			//Step up / down
			if (dirY > stepHeight)
				Debug.DrawLine(hitInfo.point, transform.position, Color.black);

			// The small epsilon keeps a step of exactly stepHeight (0.25 by default) walkable
			// despite float error.
			if (Mathf.Abs(dirY) <= stepHeight + 0.001f)
			{
				//get the two points for the direction (one on current height, one on target height)
				Vector3 correctedDestPos = transform.position + (inputDir);
				correctedDestPos.y = hitInfo.point.y;
				destinationPos = correctedDestPos;

				Debug.DrawLine(transform.position, correctedDestPos, Color.red);
				if (Input.GetKey(KeyCode.R))
				{
					Debug.Break();
					Debug.DrawLine(transform.position, correctedDestPos, Color.red);
				}

				if (currentPushable != null && !walkingOnBox)
				{
					//Hack to make sure we don't jump when we hit a box beneath us
					destinationPos.y = transform.position.y;
				}




				//HACKY: don't move if there is anything, that fits the mask
				if (wobbler is Enemy && Game.grid != null && Game.grid.CheckTile(correctedDestPos, wobbler))
					return false;


				if (cubeITriedToPush != null)
					cubeITriedToPush.GetPushedTo(targetPos + inputDir, true);

				return true;
			}

			//step down too far - fall down
			if (dirY < 0 && moveState != MoveState.Falling && !(wobbler is Enemy))
			{
				if (wobbler.squasher != null && wobbler.squasher.inSquashSoYouCantFall)
					return false;

				// Falling is started for non-enemies only, and not while the squasher forbids
				// falling.
				wobbler.StartFalling(inputDir, moveDuration, true);

				if (cubeITriedToPush != null)
					cubeITriedToPush.GetPushedTo(targetPos + inputDir, true);
			}
		}
		else
		{
			//fall down from the edge!
			if (moveState != MoveState.Falling && wobbler is Player)
			{
				if (wobbler.squasher != null && wobbler.squasher.inSquashSoYouCantFall)
					return false;

				RaycastHit wobbHit;
				wobbCaster.Raycast(out wobbHit);

				if (wobbHit.transform != null)
				{
					destinationPos = wobbHit.point;

					// When the hole would not be down the move counts as a normal step onto the
					// point hit below.
					if (!Game.player.HoleWouldBeDown(inputDir))
						return true;

					print("Hole is about to be down");

					if (CatchableInteractorPlayer.instance.caughtEnemy != null)
					{
						Enemy enemy = wobbHit.transform.GetComponent<Enemy>();
						if (enemy != null)
						{
							enemy.BecomeCylinderTrap(true);
							print("Turned " + enemy.name + " into cylinder trap (from CheckDir)");
						}
					}
				}

				wobbler.StartFalling(inputDir, moveDuration, true);

				//push out of the way when we program the falling to ignore
				if (cubeITriedToPush != null)
					cubeITriedToPush.GetPushedTo(targetPos + inputDir, true);
			}
		}
		return false;
	}

	/// <summary>
	/// Frees the tile first so others can enter it while this wobbler falls.
	/// </summary>
	void OnBeginFall(Vector3 dir)
	{
		if (Game.grid != null)
			Game.grid.FreePos(transform.position, wobbler);

		moveState = MoveState.Falling;

		// Dumped enemies only change state; no fall movement is started for them.
		if (wobbler is Enemy && (wobbler as Enemy).isDumped)
			return;

		moveDir = dir;
		if (moveRoutine != null)
			StopCoroutine(moveRoutine);

		bool canPushBox = true;
		RaycastHit hit;

		if (groundCaster.Raycast(out hit, wobbler.gameInfo.hackyBoxMask) && hit.transform != null)
		{
			PushableCube cube = hit.transform.GetComponent<PushableCube>();
			if (cube != null && cube.inWater)
				canPushBox = false;

		}

		// Falls move one tile along dir over twice the move duration without easing; canPushBox is
		// passed as ignoreY, so y stays unlocked only above a cube in water.
		moveRoutine = StartCoroutine(MoveToPos(transform.position + dir, 2.0f, canPushBox, true));
	}

	void OnEndFall(float timer)
	{
		GetComponent<Collider>().enabled = true;

		if (wobbler is Player)
		{
			wobbler.squasher.Squash(timer * 0.5f, prohibitFalling: true, recover: true);
			WobblerSoundEffects.instance.PlayLandingSound(timer);
		}

		if (wobbler is Player && !moving)
		{
			moveState = MoveState.Idle;
		}

		//check current position
		Vector3 pos = transform.position;
		// x/z are rounded so the tile freed matches the grid cell even if the landing drifted.
		pos.x = Mathf.Round(pos.x);
		pos.z = Mathf.Round(pos.z);

		if (Game.grid != null)
			Game.grid.FreePos(pos, wobbler);
	}

	/// <summary>
	/// durationModifier scales moveDuration, e.g. 1.0 seconds times 0.995 gives 0.995 seconds.
	/// </summary>
	IEnumerator MoveToPos(Vector3 newPos, float durationModifier = 0.995f, bool ignoreY = false, bool noEasing = false)
	{
		moving = true;

		targetPos = newPos;
		lastPos = transform.position;

		Vector3 fromOrientation = transform.forward;

		lerpTimer = 0.0f;
		bool freedPos = false;

		OnStartMove();

		onMoveStart.Invoke();
		if (OnMoveBeginEvent != null)
			OnMoveBeginEvent();

		// Only enemies reserve the destination tile; players do not use grid reservations here.
		if (Game.grid != null && wobbler is Enemy)
			Game.grid.TakePos(newPos, wobbler);

		float duration = moveDuration * durationModifier;
		while (lerpTimer < duration)
		{
			lerpTimer += Time.deltaTime;

			//if needed when calling the move - force no change in y, for step ups/downs
			if (ignoreY)
			{
				// With ignoreY both ends follow the current height every frame, so outside physics
				// like falling controls y.
				lastPos = new Vector3(lastPos.x, transform.position.y, lastPos.z);
				newPos.y = transform.position.y;
			}

			//do the lerp
			float lerp = moveCurve.Evaluate(lerpTimer / duration);
			if (noEasing)
			{
				lerp = lerpTimer / duration;
			}
			// MoveTowards with a 0..1 lerp moves at most that many units, which equals the path
			// fraction only because steps are one unit long.
			transform.position = Vector3.MoveTowards(lastPos, newPos, lerp);

			//do the rotation, if necessary
			if (faceMoveDir)
			{
				Vector3 faceDir = moveDir;
				faceDir.y = 0;
				transform.forward = Vector3.Slerp(fromOrientation, faceDir, moveCurve.Evaluate(lerpTimer / duration));
			}

			//free up the old tile, when we reached halfway
			if (lerpTimer > duration / 2 && !freedPos)
			{
				if (Game.grid != null)
					Game.grid.FreePos(lastPos, wobbler);

				freedPos = true;
			}
			yield return null;
		}

		//final position, ignores easing, to always end up somewhat where we need to be
		transform.position = newPos;

		//make sure state is always idle, when finishing - unless it's the box, which shouldn't change to idle
		if (!wobbler.falling)
		{
			moveState = MoveState.Idle;
		}

		if (OnMoveEndEvent != null)
			OnMoveEndEvent();

		onMoveEnd.Invoke();
		moving = false;
	}

	public void SetInput(int x, int y)
	{
		inputX = x;
		inputY = y;
	}

	public void SetState(MoveState newState)
	{
		moveState = newState;
	}

	protected virtual void OnStartMove()
	{
	}

	protected virtual void OnUpdate()
	{

	}

	protected virtual void Update()
	{
		if (wobbler.state == Wobbler.State.Dead || wobbler.state == Wobbler.State.Caught || (Game.gameState != Game.GameState.RoundStarted && LevelManager.instance != null))
			return;

		if (!wobbler.falling && !wobbler.flyingFromPunch)
		{
			if (useInput)
			{
				inputX = input.moveX;
				inputY = input.moveY;

				// Buffered presses are only taken when one axis is zero, keeping the buffer free
				// of diagonals.
				if (Mathf.Abs(inputX) <= 0 || Mathf.Abs(inputY) <= 0)
				{
					if (input.moveXDown)
						nextDirDown = new Vector2(inputX, 0);
					else if (input.moveYDown)
						nextDirDown = new Vector2(0, inputY);
				}
			}
		}

		inputX = Mathf.Clamp(inputX, -1, 1);
		inputY = Mathf.Clamp(inputY, -1, 1);
		Vector2 inputDir = new Vector2(inputX, inputY);


		switch (moveState)
		{
			case MoveState.Idle:

				moveDir = GetValidMovementDir(inputDir);

				if (!wobbler.falling)
				{
					//Make sure we walk in the right order - first the last pushed direction, than the hold one
					if (nextDirDown.sqrMagnitude > 0.001f)
					{
						moveDir = GetValidMovementDir(nextDirDown);
						nextDirDown = Vector2.zero;
					}

					if (nextDir.sqrMagnitude > 0.001f)
					{
						moveDir = nextDir;
						nextDir = Vector2.zero;
					}
				}

				//move, if we have a proper direction
				if (moveDir.magnitude > 0.001f)
				{
					Vector3 posToMoveTo = Vector3.zero;

					if (CheckDir(moveDir, out posToMoveTo))
					{
						moveState = MoveState.Moving;

						//the actual move direction to use
						moveDir = new Vector3(moveDir.x, 0, moveDir.y);
						// moveDir.y holds the height difference to the ground hit, used as a step
						// up or step down amount.
						moveDir.y = groundCaster.rayHit.point.y - transform.position.y; //height diff, for eventual height step / step downs

						//Make sure no floats end up, where we don't want them
						posToMoveTo.x = Mathf.Round(posToMoveTo.x);
						posToMoveTo.z = Mathf.Round(posToMoveTo.z);

						//Stop eventual other normal movement, that once made us go to the wrong place!
						if (moveRoutine != null)
							StopCoroutine(moveRoutine);

						moveRoutine = StartCoroutine(MoveToPos(posToMoveTo));

					}
				}

				break;

			case MoveState.Moving:
				//get pressed down input
				if (!wobbler.falling && useInput)
				{
					float pressedDownX = 0;
					float pressedDownY = 0;

					if (input.moveXDown)
						pressedDownX = inputX;

					if (input.moveYDown)
						pressedDownY = inputY;

					Vector2 nextDownDir = new Vector2(pressedDownX, pressedDownY);

					nextDownDir = GetValidMovementDir(nextDownDir);

					//make sure we get regular input, also when no input choice specific

					if (nextDownDir.sqrMagnitude > 0.001f)
					{
						nextDir = nextDownDir;
					}
				}

				break;
			case MoveState.Stuck:
				break;
		}

		OnUpdate();
	}

}
