using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Level mechanics on the example's level with the pieces each job needs.</summary>
public class MechanicsTests : SceneTest
{
    static void Round(System.Action addPieces)
    {
        Load(() =>
        {
            Scene.Arrival();
            addPieces();
        });
        Until(() => Game.gameState == Game.GameState.RoundStarted);
    }

    static T Live<T>(T piece) where T : Component
    {
        piece.gameObject.SetActive(true);
        return piece;
    }

    // ---- J4 push cubes -------------------------------------------------------------------------

    [Fact]
    public void APushSlidesTheCubeOneTile()
    {
        PushableCube cube = null;
        Round(() => cube = Live(Pieces.Cube(new Vector3(1, 0, 0))));

        Program.Play("right");

        Assert.Equal(new Vector3(1, 0, 0), PlayerTile());
        Assert.Equal(new Vector3(2, 0, 0), cube.transform.position);
        Assert.Equal(19, cube.gameObject.layer);
        Assert.Contains(cube.pushedClip, MusicManager.instance.soundFXPlayer.played);
        Assert.Empty(EngineHost.exceptions);
    }

    [Theory]
    [InlineData("blocked")]
    [InlineData("reserved")]
    [InlineData("pusher above")]
    public void APushIsRefused(string why)
    {
        PushableCube cube = null;
        Round(() =>
        {
            cube = Live(Pieces.Cube(new Vector3(1, 0, 0)));
            if (why == "blocked") Live(Pieces.Cube(new Vector3(2, 0, 0)));
        });
        if (why == "reserved") Game.grid.TakePos(new Vector3(2, 0, 0), Game.player);

        if (why == "pusher above")
        {
            Assert.False(cube.CanBePushed(Vector3.right, Scene.Make("Above", null, new Vector3(0, 1, 0)).transform));
            return;
        }
        Program.Play("right");

        Assert.Equal(Vector3.zero, PlayerTile());
        Assert.Equal(new Vector3(1, 0, 0), cube.transform.position);
    }

    [Fact]
    public void APushedCubeFallsOffTheEdgeAndCrushesTheEnemyBelow()
    {
        PushableCube cube = null;
        JellyEnemy enemy = null;
        Round(() =>
        {
            cube = Live(Pieces.Cube(new Vector3(0, 0, 1)));
            Scene.Activate(Scene.Floor(0, 2, -1f));
            enemy = Pieces.Enemy(0, 2, vision: 0f);
            enemy.transform.position = new Vector3(0, -1, 2);
            Live(enemy);
        });

        Program.Play("up");
        Seconds(2f);

        Assert.True(enemy.isDead);
        Assert.False(enemy.GetComponent<Collider>().enabled);
        Assert.Equal(-1f, cube.transform.position.y, 2);
        Assert.False(cube.falling);
    }

    [Fact]
    public void ACubeLandingOnThePlayerKillsIt()
    {
        PushableCube cube = null;
        Round(() => cube = Live(Pieces.Cube(new Vector3(0, 3, 0))));

        cube.StartFalling(Vector3.zero, 0f);
        Seconds(1.5f);

        Assert.True(Game.player.isDead);
        Assert.Equal(Game.GameState.PlayerDead, Game.gameState);
    }

    [Fact]
    public void TheSpawnerSpawnsColoursAndRespawnsItsCube()
    {
        ItemSpawner spawner = null;
        Round(() => spawner = Live(Pieces.Spawner(3, 1, Pieces.Cube(Vector3.zero, prefab: true).gameObject, true, true)));
        spawner.color = Color.red;
        var cube = Object.FindObjectOfType<PushableCube>();
        Assert.Equal(new Vector3(3, 0, 1), cube.transform.position);

        cube.transform.position = new Vector3(1, 0, 1);
        spawner.Spawn();
        Frames(1);
        Assert.Equal(new Vector3(3, 0, 1), cube.transform.position);

        Object.Destroy(cube.gameObject);
        Frames(2);
        PushableCube respawned = Object.FindObjectOfType<PushableCube>();
        Assert.NotNull(respawned);
        Assert.NotSame(cube, respawned);
        spawner.Spawn();
        Assert.Equal(Color.red, respawned.GetComponentInChildren<UnityEngine.UI.Image>().color);
    }
}
