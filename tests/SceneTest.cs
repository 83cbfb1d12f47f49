using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>A clean world for each test: no objects, fresh PlayerPrefs, the game's statics as at launch.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest()
    {
        EngineHost.Reset();
        EngineHost.step = 1f / 60f;
        PlayerPrefs.folder = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid());
        Game.gameState = Game.GameState.PreRound;
        LevelManager.firstTimeEntering = true;
        MoveAndRotate.endLevelRotation = Quaternion.Euler(-90f, 180f, 0f);
        PlanetGroup.selectionState = PlanetGroup.SelectionState.MainMenu;
        PlanetGroup.cameFromBossFight = false;
        Auth._session = string.Empty;
        UnityEngine.Advertisements.Advertisement.result = UnityEngine.Advertisements.ShowResult.Finished;
        LevelList.level.Clear();
        LevelList.Init();
    }

    public virtual void Dispose() => EngineHost.Reset();

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.Frame();
    }

    protected static void Seconds(float seconds) => Program.RunSeconds(seconds);

    protected static void Until(Func<bool> done, int maxFrames = 60 * 30) => Program.RunUntil(done, maxFrames);

    /// <summary>Loads a scene built by the given code, as the scene JellyLand2; a restart builds it again.</summary>
    protected static void Load(Action build)
    {
        Scene.builders["JellyLand2"] = build;
        Scene.Load("JellyLand2");
    }

    /// <summary>Loads the example's level and waits for the UFO to bring the player in.</summary>
    protected static void StartArrival()
    {
        Scene.Load("JellyLand1");
        Until(() => Game.gameState == Game.GameState.RoundStarted);
    }

    /// <summary>Rolls right twice onto the radioactive cube, which comes in with the hole down, and waits for the finish screen to count.</summary>
    protected static FinishScreenManager Finish(bool load = true)
    {
        if (load) StartArrival();
        Program.Play("right");
        Program.Play("right");
        Assert.Equal(Game.GameState.FinishLevel, Game.gameState);
        Until(() => FinishScreenManager.instance != null);
        Seconds(5f);
        return FinishScreenManager.instance;
    }

    /// <summary>Whether an object that is gone still listens to the event, such as the highscores' answer.</summary>
    protected static bool GoneObjectListens(Delegate handlers) =>
        Array.Exists(handlers?.GetInvocationList() ?? new Delegate[0], d => d.Target is UnityEngine.Object o && !o);

    protected static Vector3 PlayerTile()
    {
        Vector3 p = Game.player.transform.position;
        return new Vector3(Mathf.Round(p.x), Mathf.Round(p.y * 100) / 100, Mathf.Round(p.z));
    }
}
