using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: plays JellyLand1 ("Arrival") through the scripts. It builds the scene's objects,
/// runs frames at a fixed step, and reads one move a line from standard input (left, right, up,
/// down), holding the axis until the move ends.
/// </summary>
public static class Program
{
    const int MaxFrames = 60 * 30;

    public static int Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene.Load("JellyLand1");
        RunUntil(() => Game.gameState == Game.GameState.RoundStarted);
        Console.WriteLine("Arrival: the round has started; the player stands on " + Tile());

        string line;
        while (Game.gameState == Game.GameState.RoundStarted && (line = Console.ReadLine()) != null)
        {
            if (!Play(line.Trim().ToLowerInvariant())) continue;
            Console.WriteLine("tile " + Tile() + "  steps " + LevelManager.instance.steps + "  timer " + LevelManager.instance.timer.ToString("0.00"));
        }

        if (Game.gameState == Game.GameState.FinishLevel)
        {
            RunUntil(() => FinishScreenManager.instance != null);
            RunSeconds(5f);
            var counter = FinishScreenManager.instance.GetComponent<ScoreCounter>();
            Console.WriteLine(((UnityEngine.UI.Text)Scene.Get(FinishScreenManager.instance, "titleText")).text);
            Console.WriteLine("steps " + Column(counter, "stepArray") + "  time " + Column(counter, "timerArray") + "  score " + Column(counter, "scoreArray"));
            Console.WriteLine("levels unlocked: " + LevelList.levelsUnlocked);
        }
        return 0;
    }

    /// <summary>Holds the axis of a move until the player has moved and stands still again.</summary>
    public static bool Play(string move)
    {
        string axis = move == "left" || move == "right" ? "Horizontal" : "Vertical";
        float value = move == "right" || move == "up" ? 1 : -1;
        if (move != "left" && move != "right" && move != "up" && move != "down")
        {
            Console.WriteLine("moves are left, right, up and down");
            return false;
        }
        int steps = LevelManager.instance.steps;
        Input.SetAxis(axis, value);
        RunUntil(() => LevelManager.instance.steps != steps || Game.gameState != Game.GameState.RoundStarted, 60);
        Input.SetAxis(axis, 0);
        RunUntil(() => Game.player.mover.moveState == Move.MoveState.Idle && !Game.player.falling);
        return true;
    }

    public static void RunUntil(Func<bool> done, int maxFrames = MaxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Frame();
    }

    public static void RunSeconds(float seconds)
    {
        for (float t = 0; t < seconds; t += EngineHost.step) EngineHost.Frame();
    }

    static string Tile()
    {
        Vector3 p = Game.player.transform.position;
        return "(" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.z) + ")";
    }

    static string Column(ScoreCounter counter, string column) => ((UnityEngine.UI.Text[])Scene.Get(counter, column))[1].text;
}
