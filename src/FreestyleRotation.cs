/*
 * Lets the player tilt the body freely from move input while falling or flying after a punch. It
 * snaps rotation back to 90° steps after a punched landing or the end of a fall. On a punched
 * landing with the hole down, it also looks for a `CylinderItem` below and catches it as the held
 * object. When rounding finishes on the player, it asks `CatchableInteractorPlayer` to check for
 * catchables.
 */
using UnityEngine;

public class FreestyleRotation : MonoBehaviour {

    public static FreestyleRotation instance;

    /// <summary>
    /// These are the smoothed input values in the range -1 to 1. `RoundRotation` zeroes them so the
    /// next airborne spin starts from rest.
    /// </summary>
    float xRot;
    float yRot;

    [SerializeField] float speed = 250f;
    [SerializeField] float lerpSpeed = 2f;

    Transform objectToRound;

    void Awake() {
        instance = this;
    }

    void Start() {

        objectToRound = Game.player.moveRotator.rotationObj;

        // Starting a new move stops any rounding that is still in progress.
        Game.player.mover.OnMoveBeginEvent += Game.player.StopRoundingRoutine;

        Game.player.WhileFalling += AllowAirRotation;

        LevelManager.instance.OnLandAfterPunched += RoundRotation;
        LevelManager.instance.OnLandAfterPunched += CheckForCylinderItem;


        // End of a fall rounds rotation the same way a punched landing does. The float argument is
        // ignored.
        Game.player.OnEndFall += FakeRoundingRotation;
        Game.player.OnRoundedRotationEnd += OnRoundedRotation;
    }

    void CheckForCylinderItem(Transform inObj) {
        RaycastHit hit;

        // Landings of anything other than the player are ignored.
        if (inObj.GetComponent<Player>() != null) {

            if (Game.player.HoleIsDown(0.75f)) {
                // The ray starts 0.9 above this object and is 1.1 long, so it reaches 0.2 below
                // the object's position.
                if (Physics.Raycast(transform.position + Vector3.up * 0.9f, Vector3.down, out hit, 1.1f, Game.player.gameInfo.cylinderItemMask)) {
                    CylinderItem cylinderItem = hit.transform.GetComponent<CylinderItem>();

                    Debug.Log("Found " + hit.transform, hit.transform);

                    if (cylinderItem != null) {

                        Game.player.UpdateRotatorTargetRotation();

                        // The catch offset is +0.005, or -0.005 when `UpsideDown(0.7)` reports
                        // true.
                        float rotationOffset = 0.005f;
                        if (Game.player.UpsideDown(0.7f)) {
                            rotationOffset = -0.005f;
                        }
                        cylinderItem.GetCaught(CatchableInteractorPlayer.instance.enemyCatcherObj, rotationOffset);

                        CatchableInteractorPlayer.instance.caughtEnemy = cylinderItem;

                        // Once the item is held, a fall is started with a zero vector.
                        Game.player.StartFalling(Vector3.zero, 0f, true);

                    }

                }
            }
        }
    }

    void RoundRotation(Transform inObj) {
        xRot = 0f;
        yRot = 0f;

        Player player = inObj.GetComponent<Player>();
        if (player != null) {
            objectToRound = player.moveRotator.rotationObj;

            player.RoundToClosestRotation(objectToRound, 0.25f);
        }
    }

    void FakeRoundingRotation(float timerlol) {
        RoundRotation(Game.player.transform);
    }

    void OnRoundedRotation(Transform inObj) {

        if (inObj.root.GetComponent<Player>()) {
            // `root` is used so that a rounded child of the player still counts.
            CatchableInteractorPlayer.instance.CheckForCatchables();
        }
    }

    void AllowAirRotation() {

        if (CylindertrapInteractor.instance.fallingIntoTrap) {
            return;
        }

        float moveX = Game.player.mover.input.moveX;
        float moveY = Game.player.mover.input.moveY;

        float lSpeed = lerpSpeed;

        // In water, this returns before any rotation is applied, so no air rotation happens there.
        if (Game.player.inWater) {
            moveX = 0f;
            moveY = 0f;
            lSpeed *= 0.15f;
            return;
        }

        // Input beyond the 0.01 dead zone speeds up the easing. With `lerpSpeed` 2, a
        // `HandheldInput` gives 14 per second, so `xRot` goes from 0 to 1 in about 0.07 s. Other
        // inputs give 6 per second.
        if (Mathf.Abs(moveX) > 0.01f || Mathf.Abs(moveY) > 0.01f) {


            if (Game.player.mover.input is HandheldInput) {
                lSpeed *= 7f;
            } else {
                lSpeed *= 3f;
            }
        }

        xRot = Mathf.MoveTowards(xRot, moveX, Time.deltaTime * lSpeed);
        yRot = Mathf.MoveTowards(yRot, moveY, Time.deltaTime * lSpeed);

        // This builds a world-space axis: vertical input turns about world x, and horizontal input
        // turns about world -z. The inverse rotation expresses that axis in local space, so the
        // post-multiplied Euler turns about the world axis. At full input, that is about 250° per
        // second.
        Vector3 rot = Quaternion.Inverse(objectToRound.rotation) * new Vector3(yRot, 0f, -xRot);
        objectToRound.rotation = objectToRound.rotation * Quaternion.Euler(rot * speed * Time.deltaTime);
    }

    void Update() {
        // The punched flight is driven here. Falling reaches `AllowAirRotation` through the
        // `WhileFalling` event instead.
        if (Game.player.flyingFromPunch) {
            AllowAirRotation();
        }
    }
}
