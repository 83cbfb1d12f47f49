/*
 * After each player move, this checks whether the hole faces down while an enemy is held. If so,
 * it casts the lower dump ray. When the ray finds a `DumpingSlab` whose doors are open, it plays
 * the thump sound, releases the enemy to the slab and makes the slab dump.
 */
using UnityEngine;

public class DumpingSlabInteractor : MonoBehaviour {

    CatchableInteractor catchableInteractor;

    DumpingSlab currentSlab;

    void Awake() {
        catchableInteractor = GetComponent<CatchableInteractor>();
    }

    void Start() {
        // These checks only log an error. Start still goes on to subscribe to the mover.
        if (!Game.player.getTopCheck) {
            Debug.LogError("No top check on " + name, this);
        }

        if (!Game.player.getBottomCheck) {
            Debug.LogError("No bottom check on " + name, this);
        }

        Game.player.mover.OnMoveEndEvent += OnMoveEnd;
    }

    public void OnMoveEnd() {
        Raycaster ray = null;

        if (Game.player.HoleIsDown() && CatchableInteractorPlayer.instance.caughtEnemy != null) {
            ray = Game.player.RaycasterToUse(Player.RaycasterType.Dump);
            RaycastHit hit;

            if (ray.Raycast(out hit)) {
                if (hit.transform != null) {

                    // The slab is read from the raycaster's own stored hit (`rayHit`), not from
                    // the local `hit`.
                    currentSlab = ray.rayHit.transform.GetComponent<DumpingSlab>();

                    if (!currentSlab.doorsClosed) {
                        currentSlab.PlayThumpSound();
                        DropEnemy(currentSlab);
                        // The slab reference is kept only for the duration of one dump.
                        currentSlab = null;
                    }


                }
            }
        }
    }

    void DropEnemy(DumpingSlab ds) {
        // The enemy is handed to the slab through `ReleaseEnemy` before `Dump` is called on it.
        CatchableInteractorPlayer.instance.ReleaseEnemy(ds);
        ds.Dump();
    }

    void Update() {

    }
}
