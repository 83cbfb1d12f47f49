/*
 * When the player finishes a move or is falling, this casts the lower of the player's two dump
 * rays against `mask` and looks for an enemy or a cylinder trap under the hole. If the hole faces
 * down and an enemy is already held, the hit enemy is turned into a cylinder trap. If a
 * `CylinderTrap` is hit, the player is put into the Caught state and a coroutine drops the body
 * onto the ground. That coroutine fires the begin, halfway and end actions and then restarts the
 * level. `trapped` latches after the first trap, and `fallingIntoTrap` is read by
 * `FreestyleRotation` to block air rotation during the drop.
 */
using System.Collections;
using UnityEngine;

public class CylindertrapInteractor : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so the last instance to wake wins; `FreestyleRotation` reads it through
    /// this field.
    /// </summary>
    public static CylindertrapInteractor instance;

    Move mover;

    /// <summary>
    /// Set to true when the fall routine starts; nothing in this class sets it back to false.
    /// </summary>
    public bool fallingIntoTrap { get; private set; }

    public System.Action OnGetCylinderTrappedBegin;
    public System.Action OnGetCylinderTrappedHalfway;
    public System.Action<float> OnGetCylinderTrappedEnd;

    /// <summary>
    /// Latched to true on entering a trap; nothing here clears it, so any later check skips all
    /// three trap cases.
    /// </summary>
    bool trapped = false;

    [SerializeField] AnimationCurve fallCurve;
    [SerializeField] LayerMask mask;

    void Awake() {
        instance = this;
        // Searched from the root down, so the `Move` component may sit on any object in the same
        // hierarchy.
        mover = transform.root.GetComponentInChildren<Move>();
    }

    void Start() {

        // `Game.player` is assigned in `Player.OnAwake`, so it is read here in Start rather than
        // in Awake.
        mover.OnMoveEndEvent += CheckForCylinderTrap;
        Game.player.WhileFalling += CheckForCylinderTrap;
    }

    void CheckForCylinderTrap() {
        RaycastHit hit;
        // `RaycasterToUse(Dump)` returns whichever of the two dump checks is lower in world y at
        // this moment.
        Raycaster ray = Game.player.RaycasterToUse(Player.RaycasterType.Dump);

        if (ray.Raycast(out hit, mask)) {
            if (hit.transform != null) {
                CylinderTrap cylinderTrap = hit.transform.GetComponent<CylinderTrap>();
                IOverlappable overlappableEnemy = hit.transform.GetComponent<IOverlappable>();
                Enemy enemy = hit.transform.GetComponent<Enemy>();

                if (!trapped) {
                    if (cylinderTrap != null || overlappableEnemy != null || enemy != null) {
                        if (Game.player.HoleIsDown()) {
                            //Get trapped by "normal" enemy
                            if (overlappableEnemy != null && overlappableEnemy is Enemy && CatchableInteractorPlayer.instance.caughtEnemy != null) {
                                print("Got trapped because already had enemy");
                                (overlappableEnemy as Enemy).BecomeCylinderTrap();
                            }

                            //Get trapped by cylinder trap enemy
                            if (enemy != null  && CatchableInteractorPlayer.instance.caughtEnemy != null) {
                                print("Got trapped because already had enemy (2)");
                                enemy.BecomeCylinderTrap();
                            }

                            //Get trapped because fall in cylinder trap
                            if (cylinderTrap != null) {
                                trapped = true;
                                cylinderTrap.TurnOffCollision();
                                FallIntoTrap(cylinderTrap);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For the first `duration` seconds, the height follows `startY` plus `fallCurve`. After that
    /// it drops at 2 units per second. The loop ends as soon as the ground probe hits. `distance`
    /// and `trap` do not affect the motion.
    /// </summary>
    IEnumerator FallIntoTrapRoutine(float distance, CylinderTrap trap) {
        fallingIntoTrap = true;

        if (OnGetCylinderTrappedBegin != null) { OnGetCylinderTrappedBegin(); }

        //Drop enemy if you have one
        if (CatchableInteractorPlayer.instance.caughtEnemy) {
            CatchableInteractorPlayer.instance.FreeCaughtObj();
        }

        //fall
        Vector3 fromPos = transform.position;
        Vector3 toPos = fromPos + Vector3.down * distance;

        float startY = transform.position.y;

        float fallTimer = 0f;
        float duration = 0.3f;

        bool gotHalfWay = false;
        bool hasHitGround = false;

        float yPos = startY;

        while (!hasHitGround) {
            fallTimer += Time.deltaTime;

            // With `duration` 0.3, at `fallTimer` 0.15 the curve is sampled at 0.5. On that same
            // frame, the halfway action fires below.
            if (fallTimer / duration < 1f && !hasHitGround) {
                yPos = startY + fallCurve.Evaluate(fallTimer / duration);
            }

            // Once past 0.3 s, the height keeps falling from wherever the curve left it, at 2
            // units per second. For example, 0.5 s later it is 1 unit lower.
            if (fallTimer / duration > 1f) {
                yPos -= Time.deltaTime * 2f;
            }

            Vector3 pos = transform.position;
            pos.y = yPos;
            transform.position = pos;

            // The ray starts 0.5 above the player's pivot and is 0.51 long. It therefore hits only
            // ground that lies within 0.01 below the pivot. The probe runs during the curve phase
            // too, so a landing can end the loop early.
            if (Physics.Raycast(Game.player.transform.position + Vector3.up * 0.5f, Vector3.down, 0.51f, Game.player.gameInfo.defaultMask)) {
                hasHitGround = true;
            }

            if (!gotHalfWay && fallTimer > duration / 2f) {
                gotHalfWay = true;
                if (OnGetCylinderTrappedHalfway != null) { OnGetCylinderTrappedHalfway(); }
            }

            yield return null;
        }


        // The end action always receives -1 from this path.
        if (OnGetCylinderTrappedEnd != null) { OnGetCylinderTrappedEnd(-1f); }

        LevelManager.instance.RestartLevel(2f);

    }

    /// <summary>
    /// The Caught state is set first. `StopAllCoroutines` cancels any fall already running, and the
    /// trap's local z scale becomes the fall distance.
    /// </summary>
    void FallIntoTrap(CylinderTrap trap) {
        Game.player.SetState(Wobbler.State.Caught);
        StopAllCoroutines();
        StartCoroutine(FallIntoTrapRoutine(trap.transform.localScale.z, trap));
    }

    void Update() {

    }
}
