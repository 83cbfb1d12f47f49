/*
 * Controls the level's UFO and registers it as Game.ufo. On a first entry without fastSpawn,
 * UFOEnter carries the player, parented to the UFO, down to a point above the start position.
 * StartRoundRoutine then unparents the player and drops them onto that position along curve;
 * otherwise the player is placed there directly. After that the round starts and the UFO drifts
 * away while its audio fades out. At the end of a level, MoveOverPlayer, BeamThePlayer and
 * ExitLevel fly the UFO over RadioactiveCube, lift the player into it and fly it off. The rotating
 * flag, set by these routines, decides in OnUpdate whether the mesh spins or settles to a 90°
 * heading.
 */
using System.Collections;
using UnityEngine;

public class UFO : Actor
{
    [SerializeField]
    private float ufoEnterDuration = 1f;
    [SerializeField]
    private float ufoEnterHeight = 7f;

    /// <summary>
    /// Height above RadioactiveCube that MoveOverPlayerRoutine flies to.
    /// </summary>
    [SerializeField]
    private float ufoExitHeight = 10f;
    [SerializeField]
   

    AudioSource audioSource;

    [SerializeField]
    private Transform beamTransform;
    [SerializeField]
    private float beamHeight = 1111f;
    [SerializeField]
    private AnimationCurve curve;
    [SerializeField]
    private float playerDropCurveDuration = .5f;
    [SerializeField]
    private float rotationSpeed = 1f;
    [SerializeField]
    private bool rotating = true;
    [SerializeField]
    private float stopRotationSpeed = 4f;

    /// <summary>
    /// Becomes true once UFOExit begins.
    /// </summary>
    public bool exitingLevel
    {
        get;
        private set;
    }

    public Transform cameraStart;
    public Transform cameraEnd;

    /// <summary>
    /// Raised when the entry drop begins. OnPlayerLand receives 1 as the landing volume.
    /// </summary>
    public System.Action OnPlayerStartFall;
    public System.Action<float> OnPlayerLand;
    /// <summary>
    /// Becomes true once the beam has lifted the player up to the UFO.
    /// </summary>
    public bool hasBeamedPlayer
    {
        get;private set;
    }

    [SerializeField]
    private Transform UFOMesh;

    public AudioClip beamUpClip;

    Coroutine volumeRoutine;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Registered in Awake so that other objects' Start methods, such as WobblerSoundEffects,
        // can find Game.ufo and subscribe.
        Game.ufo = this;
    }

    protected override void OnStart()
    {
        base.OnStart();

        // On a first entry with no start position, neither routine runs.
        if (!QuackTools.fastSpawn && LevelManager.firstTimeEntering)
        {
            if(Game.startPos != null)
            {
                StartCoroutine(UFOEnter());
            }
        }
        else
        {
            StartCoroutine(StartRoundRoutine());
        }
    }

    public void ExitLevel(Vector3 dirToFly)
    {
        StartCoroutine(UFOExit(dirToFly));
    }

    IEnumerator UFOExit(Vector3 dirToFly)
    {
        float duration = 5f;
        float timer = 0f;

        Vector3 startPos = transform.position;
        // The UFO flies 50 units along dirToFly over 5 seconds, and rotating stays on.
        Vector3 endPos = startPos + dirToFly * 50f;

        exitingLevel = true;
        rotating = true;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            transform.position = 
                Vector3.Lerp(startPos, endPos, timer / duration);
            yield return null;
        }
    }

    IEnumerator UFOEnter()
    {
        //set parents
        Game.player.transform.SetParent(transform);
        // The player sits at the UFO's origin and faces the rotation that BeamThePlayerRoutine
        // stored when a level was last finished.
        Game.player.transform.localPosition = Vector3.zero;
        Game.player.moveRotator.rotationObj.rotation = 
            MoveAndRotate.endLevelRotation;

        Vector3 ufoStartPos = transform.position;
        Vector3 ufoEndPos = Game.startPos.transform.position +
            Vector3.up * ufoEnterHeight;

        if(Game.overviewCamera != null && Game.overviewCamera.enabled)
        {
           
            // The camera zoom runs only if an overview camera exists and is enabled.
            Game.overviewCamera.ZoomMatchTarget
                (cameraStart, 2.5f, 0f);
        }

        float timer = 0f;
        rotating = true;
        while (timer < ufoEnterDuration)
        {
            timer += Time.deltaTime;
            transform.position = Vector3.Lerp(ufoStartPos, 
                ufoEndPos, timer / ufoEnterDuration);
            yield return null;
        }

        rotating = false;
        // Entry and drop are chained, so the round starts only after the UFO has arrived.
        StartCoroutine(StartRoundRoutine());
    }

    IEnumerator StartRoundRoutine()
    {
        float timer = 0f;

        Player player = Game.player;

        Vector3 startPos = player.transform.position;

        Vector3 endPos = Game.startPos.transform.position;

        // The player is unparented so the drop moves them in world space.
        player.transform.SetParent(null);

        if(!QuackTools.fastSpawn && LevelManager.firstTimeEntering)
        {
            if(OnPlayerStartFall != null)
            {
                OnPlayerStartFall();
            }
            while (timer < playerDropCurveDuration)
            {
                timer += Time.deltaTime;

                float curveValue = curve.Evaluate(timer / playerDropCurveDuration);

                Vector3 pos = player.transform.position;

                // Only y is blended, so the player keeps the x and z they had under the UFO.
                pos.y = Mathf.Lerp(startPos.y, endPos.y, curveValue);

                player.transform.position = pos;
                yield return null;
            }

            rotating = true;

            if (OnPlayerLand != null)
            {
                OnPlayerLand(1f);
            }
        }
        else
        {
            // The fast path places the player on the start position at once.
            player.transform.position = endPos;
        }

        // Cleared so that later restarts of the level skip the entry sequence.
        LevelManager.firstTimeEntering = false;
        ProximityCamera.instance.cameraState = ProximityCamera.CameraState.ProximityPoints;

        Game.gameState = Game.GameState.RoundStarted;

        StartCoroutine(MoveAwayABitRoutine(3f));
    }

    IEnumerator MoveAwayABitRoutine(float duration)
    {
        float timer = 0f;
        Vector3 startPos = transform.position + Vector3.forward * 0f;
        // The UFO moves 10 units along world forward while the volume fades to 0 over the same
        // time.
        Vector3 endPos = transform.position + Vector3.forward * 10f;

        SetVolume(0f, duration);

        while (timer < duration)
        {
            timer += Time.deltaTime;

            transform.position = 
                Vector3.Lerp(startPos, endPos, timer / duration);

            yield return null;
        }

        rotating = false;
        
    }

    public void MoveOverPlayer(float duration)
    {
        // Every running routine on the UFO, including drift, volume fades and beams, is cancelled
        // before it flies over the cube.
        StopAllCoroutines();
        StartCoroutine(MoveOverPlayerRoutine(duration));
    }

    public void BeamThePlayer(float duration = 1.5f)
    {
        StartCoroutine(BeamThePlayerRoutine(duration));
    }

    IEnumerator BeamThePlayerRoutine(float duration = 1.5f)
    {
        float timer = 0f;

        Vector3 startScale = beamTransform.localScale;
        // The beam opens over a fixed 0.5 seconds, whatever duration is passed. Only the lift and
        // the closing use duration.
        startScale.z = 0f;
        Vector3 endScale = startScale;
        endScale.z = beamHeight;

        float durationToUse = .5f;
        while (timer < durationToUse)
        {
            timer += Time.deltaTime;
            beamTransform.localScale =
                Vector3.Lerp(startScale, endScale, timer / durationToUse);

            yield return null;
        }

        MusicManager.instance.soundFXPlayer.PlayOneShot(beamUpClip, 2f);

        //Short delay before getting beamed
        yield return new WaitForSeconds(0.5f);

        timer = 0f;

        Vector3 playerStartPos = Game.player.transform.position;

        // The UFO's position is read once, so the lift aims at where the UFO hangs when it starts.
        Vector3 playerEndPos = transform.position;

        durationToUse = duration;

        bool droppedEnemy = false;
        while (timer < durationToUse)
        {
            timer += Time.deltaTime;

            Game.player.transform.position = 
                Vector3.Lerp(playerStartPos, playerEndPos, timer / durationToUse);

            // Past 84% of the lift, a caught enemy is freed and dropped. For example, a duration
            // of 1.5 drops it after about 1.26 seconds.
            if(!droppedEnemy && 
                timer > durationToUse * .84f && 
                CatchableInteractorPlayer.instance.caughtEnemy != null)
            {
                droppedEnemy = true;
                Enemy enemy = CatchableInteractorPlayer.instance.caughtEnemy;
                CatchableInteractorPlayer.instance.FreeCaughtObj();
                CatchableInteractorPlayer.instance.caughtEnemy = null;
                enemy.StartFalling(Vector3.zero, 0.25f, true);
            }
                

            yield return null;
        }

        //moving player up to ufo is the victory!
        hasBeamedPlayer = true;

        // Stored so that the next level's UFOEnter gives the player the same facing.
        MoveAndRotate.endLevelRotation = Game.player.moveRotator.rotationObj.transform.rotation;

        // Parented to the mesh, so the player turns with it as it rotates.
        Game.player.transform.SetParent(UFOMesh.transform);

        //afterwards, close the beam
        timer = 0f;
        // The beam closes in half the lift time; a duration of 1.5 gives 0.75.
        durationToUse *= .5f;
        while (timer < durationToUse)
        {
            timer += Time.deltaTime;
            beamTransform.localScale =
                Vector3.Lerp(endScale, startScale, timer / durationToUse);

            yield return null;
        }
    }

    IEnumerator MoveOverPlayerRoutine(float duration)
    {
        rotating = true;
        float timer = 0f;

        Vector3 startPos = transform.position;

        Vector3 endPos = RadioactiveCube.instance.transform.position + Vector3.up * ufoExitHeight;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            transform.position = 
                Vector3.Lerp(startPos, endPos, timer / duration);

            yield return null;
        }

        rotating = false;
    }

    public void SetVolume(float volume, float time)
    {
        if(volumeRoutine != null)
        {
            StopCoroutine(volumeRoutine);
        }

        volumeRoutine = StartCoroutine(SetVolumeRoutine(volume, time));
    }

    IEnumerator SetVolumeRoutine(float volume, float time)
    {
        float timer = 0f;
        // With a time of 0 the loop is skipped and the volume stays unchanged.
        float startVolume = audioSource.volume;
        while (timer < time)
        {
            timer += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume,volume,timer / time);
            yield return null;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // While rotating, the mesh spins rotationSpeed degrees per second about world up.
        if(rotating)
        UFOMesh.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
        else
        {
            //Rotate to nearest 90 
            float currentAngle = UFOMesh.rotation.eulerAngles.y;
            // The mesh always turns forward to the next multiple of 90. For example, 100° gives a
            // fract of 10 and a distance of 80, so the target is 180. It stops once the remaining
            // distance fits within one frame's spin.
            float fract = currentAngle % 90;
            //find direction
            float distFromTarget = Mathf.Abs(90f - fract);

            if(distFromTarget > rotationSpeed * Time.deltaTime)
            {
                UFOMesh.rotation = Quaternion.Lerp(UFOMesh.rotation,
                    UFOMesh.rotation * Quaternion.Euler(0f,distFromTarget,0f), Time.deltaTime * stopRotationSpeed);
            }
        }
    }
}
