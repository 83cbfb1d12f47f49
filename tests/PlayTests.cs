/*
 * Plays the level through a simulated engine. Each test either loads the example level JellyLand1
 * or builds a scene in code through Load. It waits until the round has started, then feeds
 * keyboard axes, touches or Program.Play moves, and advances time with Frames or Seconds. It then
 * checks the player's tile, LevelManager's steps and timer, saved PlayerPrefs, the cameras and the
 * HUD text. Game.player, LevelManager.instance and the other game statics are shared by all tests;
 * SceneTest's constructor resets the engine and these statics, so each test begins in PreRound.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Playing the example's level: J1 roll, J2 swipe, J3 steps and falls, J5 start and finish, J14 cameras, J17 HUD.</summary>
public class PlayTests : SceneTest
{
    /// <summary>
    /// The forward axis of the player's rotating object, used as the direction of the cube's hole.
    /// A roll turns it a quarter, which the first test checks by how it lines up with the world's z
    /// axis.
    /// </summary>
    static Vector3 HoleAxis() => Game.player.moveRotator.rotationObj.forward;

    [Fact]
    public void ARollMovesOneTileAndAQuarterTurnAndCountsTheStep()
    {
        StartArrival();
        Seconds(0.5f);
        // After half a second of standing still the timer is still zero, yet after one roll it is
        // above 0.25 s, so the timer starts with the first move.
        Assert.Equal(0f, LevelManager.instance.timer);
        Assert.True(Game.player.HoleIsDown());

        Program.Play("up");

        Assert.Equal(new Vector3(0, 0, 1), PlayerTile());
        Assert.Equal(1, LevelManager.instance.steps);
        Assert.True(LevelManager.instance.timer > 0.25f);
        // The hole faced down before the roll. Rolling up along z turns it a quarter, so its axis
        // lies along z and the dot product's magnitude is 1 to three decimals, whichever way it
        // points.
        Assert.Equal(1f, Mathf.Abs(Vector3.Dot(HoleAxis(), Vector3.forward)), 3);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void DiagonalInputGivesNoMove()
    {
        StartArrival();
        // Both axes held at once for a full second give neither a move nor a step, so two-axis
        // input is not turned into either direction.
        Input.SetAxis("Horizontal", 1);
        Input.SetAxis("Vertical", 1);
        Seconds(1f);

        Assert.Equal(Vector3.zero, PlayerTile());
        Assert.Equal(0, LevelManager.instance.steps);
    }

    [Fact]
    public void APressDuringAMoveIsTakenAfterIt()
    {
        StartArrival();
        Input.SetAxis("Vertical", 1);
        Frames(5);
        // Five frames into the up roll the step is already counted, so steps rise when a move
        // starts. The left press lasts only one frame during the roll, yet it is kept and carried
        // out once the roll ends, giving (-1, 0, 1) and two steps.
        Input.SetAxis("Vertical", 0);
        Input.SetAxis("Horizontal", -1);
        Frames(1);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(1, LevelManager.instance.steps);

        Seconds(1f);

        Assert.Equal(new Vector3(-1, 0, 1), PlayerTile());
        Assert.Equal(2, LevelManager.instance.steps);
    }

    /// <summary>
    /// Feeds one touch over three frames: Began at from, then Moved and Ended at to. It then clears
    /// the touches and runs half a second so any roll the swipe starts can finish.
    /// </summary>
    static void Swipe(Vector2 from, Vector2 to)
    {
        Input.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
        Frames(1);
        Input.SetTouches(new Touch { position = to, phase = TouchPhase.Moved });
        Frames(1);
        Input.SetTouches(new Touch { position = to, phase = TouchPhase.Ended });
        Frames(1);
        Input.SetTouches();
        Seconds(0.5f);
    }

    [Fact]
    public void ASwipePastFortyPixelsStepsAlongItsDominantAxis()
    {
        // The setting is stored before Load so it is already in place when the scene starts.
        PlayerPrefs.SetInt("continuous input", 1);
        Load(() => Scene.Arrival(keyboard: false));
        Until(() => Game.gameState == Game.GameState.RoundStarted);

        // A 30 px swipe is under the 40 px threshold, so no step is taken.
        Swipe(new Vector2(300, 300), new Vector2(330, 300));
        Assert.Equal(0, LevelManager.instance.steps);

        // dx 20 and dy -50: the vertical axis dominates and points down the screen, so the player
        // rolls to z -1.
        Swipe(new Vector2(300, 300), new Vector2(320, 250));
        Assert.Equal(new Vector3(0, 0, -1), PlayerTile());

        // dx -50 and dy 10: the horizontal axis dominates, so the player rolls to x -1 while z
        // stays at -1.
        Swipe(new Vector2(300, 300), new Vector2(250, 310));
        Assert.Equal(new Vector3(-1, 0, -1), PlayerTile());
    }

    [Fact]
    public void StepsUpAndDownWithinStepHeightThenFallsOffTheEdgeAndLands()
    {
        Load(() =>
        {
            Scene.Arrival();
            // Floors are given as x, z and height: (0,2) at 0.25, (0,3) at 0, (0,4) at -3, and
            // (1,2) at 0.6, which is 0.35 above (0,2).
            Scene.Activate(Scene.Floor(0, 2, 0.25f), Scene.Floor(0, 3), Scene.Floor(0, 4, -3f), Scene.Floor(1, 2, 0.6f));
        });
        Until(() => Game.gameState == Game.GameState.RoundStarted);

        Program.Play("up");
        Program.Play("up");
        // PlayerTile rounds y to hundredths, so the 0.25 height compares exactly.
        Assert.Equal(new Vector3(0, 0.25f, 2), PlayerTile());

        // From (0,2) the floor to the right is 0.35 higher and the player stays put. The 0.25 rise
        // before it was allowed, so the step height lies between 0.25 and 0.35.
        Program.Play("right");
        Assert.Equal(new Vector3(0, 0.25f, 2), PlayerTile());

        // Stepping down 0.25 to (0,3) is within the step height and ends on height 0.
        Program.Play("up");
        Assert.Equal(new Vector3(0, 0, 3), PlayerTile());

        var sounds = Game.player.GetComponent<AudioSource>();
        // The 3-unit drop to (0,4) is a fall. A second later the player has landed at y -3, is no
        // longer falling and has played the land clip.
        Program.Play("up");
        Seconds(1f);

        Assert.Equal(new Vector3(0, -3, 4), PlayerTile());
        Assert.False(Game.player.falling);
        Assert.Contains(sounds.played, clip => clip.name == "land");
        Assert.Empty(Game.grid.slot);
        Assert.Empty(EngineHost.exceptions);
    }

    /// <summary>
    /// Reads the finish screen ScoreCounter's Text array of the given name through Scene.Get and
    /// returns the text of its second entry.
    /// </summary>
    static string Column(string column) =>
        ((Text[])Scene.Get(FinishScreenManager.instance.GetComponent<ScoreCounter>(), column))[1].text;

    [Fact]
    public void TheUfoBringsThePlayerInAndCatchingTheCubeFinishesTheLevel()
    {
        // Loaded directly, not through StartArrival, so the PreRound state can be checked before
        // the UFO delivers the player. Once the round starts the player stands at the origin with
        // no parent.
        Scene.Load("JellyLand1");
        Assert.Equal(Game.GameState.PreRound, Game.gameState);
        Until(() => Game.gameState == Game.GameState.RoundStarted);
        Assert.Equal(Vector3.zero, Game.player.transform.position);
        Assert.Null(Game.player.transform.parent);

        // load: false keeps the scene already loaded and only makes the two rolls onto the cube.
        FinishScreenManager finish = Finish(load: false);

        Assert.Equal("1. Arrival Complete!", ((Text)Scene.Get(finish, "titleText")).text);
        // Two steps come from the two rolls. The score is saved under score101, the id of level
        // one, and unlocked rises to 2, which opens level 102.
        Assert.Equal("2", Column("stepArray"));
        Assert.Equal(LevelManager.instance.timer.ToString("0.000"), Column("timerArray"));
        Assert.Equal(LevelManager.instance.CalculateScore().ToString(), Column("scoreArray"));
        Assert.Equal(LevelManager.instance.CalculateScore(), PlayerPrefs.GetInt("score101"));
        Assert.Equal(2, PlayerPrefs.GetInt("unlocked"));
        Assert.True(LevelList.level[102].unlocked);
        Assert.True(Game.ufo.hasBeamedPlayer);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void AWorseReplayKeepsTheLocalBest()
    {
        // A saved 9999 cannot be beaten: with at least two steps the score is at most 10000 - 20 =
        // 9980, so the saved best must stay.
        PlayerPrefs.SetInt("score101", 9999);
        Finish();
        Assert.Equal(9999, PlayerPrefs.GetInt("score101"));
    }

    [Theory]
    [InlineData("NextLevel", "JellyLand2")]
    [InlineData("PlayAgain", "JellyLand1")]
    [InlineData("MainMenu", "LevelSelect")]
    public void TheFinishScreenButtonsLoadTheirScene(string button, string scene)
    {
        FinishScreenManager finish = Finish();
        PlanetGroup.selectionState = PlanetGroup.SelectionState.SelectLevel;

        // Calls the handler whose name matches the button, then waits 1.6 s for the new scene to
        // become active.
        typeof(FinishScreenManager).GetMethod(button).Invoke(finish, null);
        Seconds(1.6f);

        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        // After the scene change, no destroyed object may still be subscribed to
        // HighscoreManager's OnReturnFromServer.
        Assert.False(GoneObjectListens(HighscoreManager.instance.OnReturnFromServer));
    }

    [Fact]
    public void OnTheLastLevelNextLevelStaysDisabled()
    {
        Load(() =>
        {
            Scene.Arrival();
            // Set while the scene is built, so the finished level is level ten, the last of the
            // ten. NextLevel then stays disabled while PlayAgain is enabled.
            LevelManager.instance.levelIndex = Level.Levelindex.Level10;
        });
        Until(() => Game.gameState == Game.GameState.RoundStarted);
        FinishScreenManager finish = Finish(load: false);

        finish.EnableNavigationButtons();

        Assert.False(((Button)Scene.Get(finish, "btnNextLevel")).interactable);
        Assert.True(((Button)Scene.Get(finish, "btnPlayAgain")).interactable);
    }

    [Fact]
    public void TheCameraBlendsBetweenProximityPointsAndGoesToADeathCamera()
    {
        StartArrival();
        var circle = Object.FindObjectOfType<ClosingCircleEffect>();
        // The closing circle starts fully open at 1 and has closed to 0 once the death camera has
        // taken over.
        Assert.Equal(1f, circle.circle);
        Program.Play("left");
        Seconds(5f);

        Transform cam = ProximityCamera.instance.transform;
        // After rolling left to (-1, 0, 0) and settling for 5 s, the camera sits at (-1, 6.75,
        // -3), an offset of 0, 6.75, -3 from the player.
        Assert.Equal(-1f, cam.position.x, 2);
        Assert.Equal(6.75f, cam.position.y, 2);
        Assert.Equal(-3f, cam.position.z, 2);

        Player dead = Game.player;
        // One frame after death the camera is in its Death state. 2.2 s later it has chosen the
        // far death camera and looks straight at the player, since a 100-unit ray along its
        // forward hits the player.
        dead.Die(Wobbler.MethodOfDeath.EnemyTouch);
        Frames(1);
        Assert.Equal(ProximityCamera.CameraState.Death, ProximityCamera.instance.cameraState);
        Seconds(2.2f);

        Assert.Equal("Death Camera Far", ((Transform)Scene.Get(ProximityCamera.instance, "chosenDeathCam")).name);
        Assert.True(Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 100f) && hit.transform == Game.player.transform);
        Assert.Equal(0f, circle.circle);

        // A second later a new player object has replaced the dead one at the origin.
        Seconds(1f);
        Assert.NotSame(dead, Game.player);
        Assert.Equal(Vector3.zero, PlayerTile());
    }

    [Fact]
    public void TheStepTextFollowsTheStepsAndTheFpsTextTheFrameRate()
    {
        StartArrival();
        Program.Play("up");
        Program.Play("left");

        Assert.Equal("2", GameObject.Find("Steps").GetComponent<Text>().text);
        Text fps = GameObject.Find("FPS").GetComponent<Text>();
        // With a 1/60 s step the HUD shows 60 fps. Four frames at 1/30 s change it to 30, and the
        // step is set back before the assert.
        Assert.Equal("(60 fps)", fps.text);
        EngineHost.step = 1f / 30f;
        Frames(4);
        EngineHost.step = 1f / 60f;
        Assert.Equal("(30 fps)", fps.text);
    }

    [Fact]
    public void TheOverviewCameraFollowsTheUfoInAndZoomsOnTheDeadPlayer()
    {
        OverviewCamera overview = null;
        Load(() =>
        {
            Scene.Arrival();
            // The overview camera is added while the scene is built, at (0, 20, -20).
            GameObject go = Scene.Make("Overview Camera", null, new Vector3(0, 20, -20));
            go.AddComponent<UnityEngine.Camera>();
            overview = go.AddComponent<OverviewCamera>();
            go.SetActive(true);
        });
        // Within a second the camera has become Game.overviewCamera and holds the player's
        // CameraTarget. Another 1.5 s brings it within 0.1 of the UFO's cameraStart point.
        Seconds(1f);
        Assert.Same(overview, Game.overviewCamera);
        Assert.Contains(Game.player.GetComponent<CameraTarget>(), overview.cameraTargets);
        Seconds(1.5f);
        Assert.InRange(Vector3.Distance(Game.ufo.cameraStart.position, overview.transform.position), 0f, 0.1f);

        Game.player.Die(Wobbler.MethodOfDeath.Impact);
        Seconds(1.4f);

        // 1.4 s after an impact death the camera sits 4.75 above and 4 behind the player and looks
        // at a point 0.75 above the player. These are checked to two and three decimals.
        Vector3 expected = Game.player.transform.position + new Vector3(0, 4.75f, -4);
        Assert.Equal(0f, Vector3.Distance(expected, overview.transform.position), 2);
        Vector3 toPlayer = (Game.player.transform.position + Vector3.up * 0.75f - overview.transform.position).normalized;
        Assert.Equal(1f, Vector3.Dot(overview.transform.forward, toPlayer), 3);
    }
}
