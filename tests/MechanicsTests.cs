/*
 * Drives the game's level mechanics end to end: pushing cubes, enemies, dumping slabs with their
 * orbs and gates, cylinder traps, floor switches, the boxing glove, water, falling rocks and the
 * pause menu. Every case builds its level through Round, which loads the scene, places the needed
 * pieces while the scene is being built and waits for the round to start. The case then acts
 * through Program.Play, Roll or direct calls on the pieces and lets time pass with Frames, Seconds
 * and Until before asserting. Helpers such as Lane, CatchAndDump and SwitchedGate stack on Round
 * to share layouts. Game, LevelManager.instance and CatchableInteractorPlayer.instance are read as
 * shared state after each step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Level mechanics on the example's level with the pieces each job needs.</summary>
public class MechanicsTests : SceneTest
{
    /// <summary>
    /// Pieces are added inside the scene builder, after Scene.Arrival, so they exist before the
    /// round begins. Round returns only once Game.gameState reaches RoundStarted, so callers can
    /// act on the pieces right away.
    /// </summary>
    static void Round(System.Action addPieces)
    {
        Load(() =>
        {
            Scene.Arrival();
            addPieces();
        });
        // Waiting here keeps input and direct calls from reaching the level while it is still
        // arriving.
        Until(() => Game.gameState == Game.GameState.RoundStarted);
    }

    /// <summary>Holds an axis for a few frames, long enough to start a move, without waiting for it to end.</summary>
    static void Roll(string axis, float value)
    {
        Input.SetAxis(axis, value);
        // Five frames is enough to begin a move; the axis is released before the move finishes, so
        // callers wait for the move themselves.
        Frames(5);
        Input.SetAxis(axis, 0);
    }

    /// <summary>
    /// Returns the same piece after switching its object on, so building and activating fit in one
    /// expression, e.g. cube = Live(Pieces.Cube(...)).
    /// </summary>
    static T Live<T>(T piece) where T : Component
    {
        piece.gameObject.SetActive(true);
        return piece;
    }

    // ---- J4 push cubes -------------------------------------------------------------------------

    [Fact]
    public void APushSlidesTheCubeOneTile()
    {
        // The player starts on the origin tile, so a cube at 1,0,0 is directly in the way of a
        // "right" move.
        PushableCube cube = null;
        Round(() => cube = Live(Pieces.Cube(new Vector3(1, 0, 0))));

        Program.Play("right");

        // One "right" moves the player from 0,0,0 to 1,0,0 and the cube from 1,0,0 to 2,0,0.
        Assert.Equal(new Vector3(1, 0, 0), PlayerTile());
        Assert.Equal(new Vector3(2, 0, 0), cube.transform.position);
        // Layer 19 is the layer the cube must be on once it has been pushed.
        Assert.Equal(19, cube.gameObject.layer);
        Assert.Contains(cube.pushedClip, MusicManager.instance.soundFXPlayer.played);
        Assert.Empty(EngineHost.exceptions);

        // The cube came to rest over the radioactive cube, squashing it until it is pushed off.
        Animator squashed = RadioactiveCube.instance.GetComponent<Animator>();
        Assert.Equal("RadioactiveCubeSquash", squashed.state);
        // A second push takes the cube from 2,0,0 to 3,0,0, off the radioactive cube, which must
        // switch to its restore animation.
        Program.Play("right");
        Assert.Equal(new Vector3(3, 0, 0), cube.transform.position);
        Assert.Equal("RadioactiveCubeRestoreSquash", squashed.state);
    }

    /// <summary>
    /// Three separate reasons must each stop the push, and in every case neither the player nor the
    /// cube moves.
    /// </summary>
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
            // For "blocked", a second cube on 2,0,0 fills the tile the first cube would slide
            // into.
            if (why == "blocked") Live(Pieces.Cube(new Vector3(2, 0, 0)));
        });
        // For "reserved", the target tile is taken in the grid once the round is running, so no
        // object stands there and only the reservation blocks the move.
        if (why == "reserved") Game.grid.TakePos(new Vector3(2, 0, 0), Game.player);

        if (why == "pusher above")
        {
            // The pusher one tile above the cube is checked directly through CanBePushed; the case
            // returns here and makes no move.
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
            // The cube starts at 0,0,1, so one "up" pushes it onto 0,0,2, where the floor tile
            // sits one unit lower.
            cube = Live(Pieces.Cube(new Vector3(0, 0, 1)));
            Scene.Activate(Scene.Floor(0, 2, -1f));
            enemy = Pieces.Enemy(0, 2, vision: 0f);
            // Pieces.Enemy takes only a column and row, so the enemy is lowered afterwards to y
            // -1, onto the sunken floor under the cube's landing tile.
            enemy.transform.position = new Vector3(0, -1, 2);
            Live(enemy);
        });

        Program.Play("up");
        // Two seconds covers the push, the drop from y 0 to y -1 and the hit on the enemy.
        Seconds(2f);

        Assert.True(enemy.isDead);
        Assert.False(enemy.GetComponent<Collider>().enabled);
        // The cube must have settled at y -1, the height of the sunken floor, to two decimal
        // places, and no longer be falling.
        Assert.Equal(-1f, cube.transform.position.y, 2);
        Assert.False(cube.falling);
    }

    [Fact]
    public void ACubeStackedOnAPushedCubeFallsOntoThePlayerUnderIt()
    {
        PushableCube bottom = null, top = null;
        Round(() =>
        {
            // The top cube sits on the bottom one; pushing the bottom to 0,0,2 takes the support
            // away while the player steps into 0,0,1.
            bottom = Live(Pieces.Cube(new Vector3(0, 0, 1)));
            top = Live(Pieces.Cube(new Vector3(0, 1, 1)));
            Scene.Activate(Scene.Floor(0, 2));
        });

        Program.Play("up");
        Seconds(2.5f);

        Assert.Equal(new Vector3(0, 0, 2), bottom.transform.position);
        // The top cube drops straight down to 0,0,1, the tile the player has just entered, so the
        // player is crushed and the game state becomes PlayerDead.
        Assert.Equal(new Vector3(0, 0, 1), top.transform.position);
        Assert.False(top.falling);
        Assert.True(Game.player.isDead);
        Assert.Equal(Game.GameState.PlayerDead, Game.gameState);
    }

    [Fact]
    public void TheSpawnerSpawnsColoursAndRespawnsItsCube()
    {
        ItemSpawner spawner = null;
        // The spawner at 3,1 is given a cube prefab. By the time the round starts it has already
        // placed its cube on 3,0,1.
        Round(() => spawner = Live(Pieces.Spawner(3, 1, Pieces.Cube(Vector3.zero, prefab: true).gameObject, true, true)));
        spawner.color = Color.red;
        var cube = Object.FindObjectOfType<PushableCube>();
        Assert.Equal(new Vector3(3, 0, 1), cube.transform.position);

        // Moving the cube away and calling Spawn must bring it back to the spawner's tile within
        // one frame.
        cube.transform.position = new Vector3(1, 0, 1);
        spawner.Spawn();
        Frames(1);
        Assert.Equal(new Vector3(3, 0, 1), cube.transform.position);

        // Destroying the cube must make the spawner produce a new instance within two frames. A
        // later Spawn then colours that instance's child Image with the spawner's red.
        Object.Destroy(cube.gameObject);
        Frames(2);
        PushableCube respawned = Object.FindObjectOfType<PushableCube>();
        Assert.NotNull(respawned);
        Assert.NotSame(cube, respawned);
        spawner.Spawn();
        Assert.Equal(Color.red, respawned.GetComponentInChildren<UnityEngine.UI.Image>().color);
    }

    // ---- J6 enemies ----------------------------------------------------------------------------

    [Fact]
    public void AnEnemyInSightStepsTowardThePlayerReservingItsTile()
    {
        JellyEnemy enemy = null;
        // With the default vision, an enemy at 4,1 sees the player at the origin and heads toward
        // it along the row.
        Round(() => enemy = Live(Pieces.Enemy(4, 1)));

        // Within three frames the enemy has reserved 3,0,1 in the grid as its own, before it has
        // moved there.
        Frames(3);
        Assert.True(Game.grid.CheckTile(new Vector3(3, 0, 1), out Wobbler owner));
        Assert.Same(enemy, owner);
        Until(() => enemy.transform.position == new Vector3(3, 0, 1), 60);

        Assert.Equal(new Vector3(3, 0, 1), enemy.transform.position);
        // Once the enemy has arrived, its old tile 4,0,1 is no longer held in the grid.
        Assert.False(Game.grid.CheckTile(new Vector3(4, 0, 1), out _));
    }

    [Fact]
    public void AnEnemyOutOfSightStaysPut()
    {
        JellyEnemy enemy = null;
        // With vision 3, the same enemy at 4,1 must not move at all over two seconds.
        Round(() => enemy = Live(Pieces.Enemy(4, 1, vision: 3f)));
        Seconds(2f);
        Assert.Equal(new Vector3(4, 0, 1), enemy.transform.position);
    }

    [Fact]
    public void AnEnemyGoesAroundACubeToThePlayerKillsItAndTheLevelRestarts()
    {
        Round(() =>
        {
            Live(Pieces.Enemy(4, 1));
            // The cube on 3,0,1 blocks the enemy's direct path along the row, so the enemy has to
            // go around it to reach the player.
            Live(Pieces.Cube(new Vector3(3, 0, 1)));
        });
        Player player = Game.player;

        Until(() => player.isDead, 300);
        Assert.Equal(Game.GameState.PlayerDead, Game.gameState);
        // After the death, 3.5 seconds is enough for the level to restart. The restart creates a
        // new Player instance and resets the step counter to 0.
        Seconds(3.5f);

        Assert.NotSame(player, Game.player);
        Assert.Equal(0, LevelManager.instance.steps);
    }

    /// <summary>The example's level with the floor two tiles longer up the middle, and a piece at 0,2.</summary>
    static void Lane(System.Action more = null, bool floorAt2 = true)
    {
        // The extra floor tiles at 0,2 and 0,3 extend the level up the middle column. floorAt2
        // false leaves 0,2 bare so the case can put its own piece there.
        if (floorAt2) Scene.Activate(Scene.Floor(0, 2));
        Scene.Activate(Scene.Floor(0, 3));
        more?.Invoke();
    }

    [Fact]
    public void RollingTheHoleDownOverAnEnemyCatchesAndCarriesIt()
    {
        JellyEnemy enemy = null;
        // The enemy stands on 0,2, two "up" moves ahead of the player.
        Round(() => Lane(() => enemy = Live(Pieces.Enemy(0, 2, vision: 0f))));

        Program.Play("up");
        Program.Play("up");

        Assert.False(Game.player.isDead);
        // After the two moves the enemy is held by the player's catcher, is in the Caught state,
        // and the player is unharmed.
        Assert.Same(enemy, CatchableInteractorPlayer.instance.caughtEnemy);
        Assert.Equal(Wobbler.State.Caught, enemy.state);
        Program.Play("down");
        Seconds(0.3f);
        Assert.Equal(new Vector3(0, 0, 1), PlayerTile());
        // Moving back down to 0,0,1 carries the enemy along as a child of the catcher object, 0.5
        // units from the rotating part of the player.
        Assert.Same(CatchableInteractorPlayer.instance.enemyCatcherObj, enemy.transform.parent);
        Assert.Equal(0.5f, Vector3.Distance(Game.player.moveRotator.rotationObj.position, enemy.transform.position), 2);
    }

    // ---- J7 dumping, orbs and the gate ---------------------------------------------------------

    static JellyEnemy CatchAndDump(bool doorsClosed, bool deleteOnDump, out Gate gate, out DumpingSlab slab, float pit = -1f, System.Action more = null)
    {
        // Separate locals are needed because C# does not let a lambda assign the out parameters
        // gate and slab directly.
        JellyEnemy enemy = null;
        Gate g = null;
        DumpingSlab s = null;
        Round(() => Lane(() =>
        {
            enemy = Live(Pieces.Enemy(0, 2, vision: 0f));
            // The slab sits at 0,4, the end of the four "up" moves. deleteOnDump and pit are
            // passed through so that cases can choose whether the enemy is deleted and how deep
            // the pit under the slab is.
            s = Live(Pieces.Slab(0, 4, deleteOnDump, pit));
            // The gate at 3,1 opens after a single orb.
            g = Live(Pieces.Gate(3, 1, 1));
            more?.Invoke();
        }));
        // Closing the doors right after the round starts, with zero duration, means they are
        // already shut when the player arrives with the enemy.
        if (doorsClosed) s.CloseDoors(0f);
        gate = g;
        slab = s;
        // The first moves catch the enemy at 0,2, and the rest carry it onto the slab at 0,0,4.
        foreach (string move in new[] { "up", "up", "up", "up" }) Program.Play(move);
        return enemy;
    }

    [Fact]
    public void ADumpedEnemySinksItsOrbFliesToThePlayerThenOpensTheGate()
    {
        // Neither door closing nor deletion is asked for, so the enemy is dumped normally.
        JellyEnemy enemy = CatchAndDump(false, false, out Gate gate, out DumpingSlab slab);
        Assert.Equal(new Vector3(0, 0, 4), PlayerTile());
        Assert.Null(CatchableInteractorPlayer.instance.caughtEnemy);
        Assert.Equal(1, Game.player.kills);
        Assert.True(slab.doorsClosed);
        Assert.Contains(enemy.GetComponent<AudioSource>().played, clip => clip.name == "fall");
        // Half a second later the orb is flying and the enemy has sunk below y -0.5 into the pit.
        Seconds(0.5f);
        var orb = Object.FindObjectOfType<EnergyOrb>();
        Assert.True(orb.flying);
        Assert.True(enemy.transform.position.y < -0.5f);

        Seconds(1.5f);
        // After 1.5 seconds more, the orb is within 0.1 of the point half a unit above the player.
        Assert.Equal(0f, Vector3.Distance(Game.player.transform.position + Vector3.up * 0.5f, orb.transform.position), 1);
        Seconds(2f);

        // Two seconds later the orb has reached the gate, which plays its door sound; the enemy
        // has become harmless.
        Assert.Equal(1, gate.orbsCollected);
        Assert.True(enemy.harmless);
        Assert.Contains(gate.GetComponent<AudioSource>().played, clip => clip.name == "door");
        Seconds(2f);
        // Another two seconds later the gate's collider is disabled, so the gate is open, and the
        // enemy has stopped falling.
        Assert.False(gate.GetComponent<Collider>().enabled);
        Assert.False(enemy.falling);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void AnOrbWithoutAnAnimatorStillFliesIntoTheGate()
    {
        // The orb prefab lives on the shared GameInfo_SO asset. It is swapped for a plain orb with
        // no animator, and the finally block puts the original back so the swap does not outlast
        // this case.
        GameInfo_SO info = Resources.Load<GameInfo_SO>("GameInfo_SO");
        GameObject animatedOrb = info.orbPrefab;
        try
        {
            CatchAndDump(false, false, out Gate gate, out _, more: () =>
            {
                // The plain orb has only a box, a MeshRenderer and EnergyOrb. It is turned into a
                // prefab inside the scene builder so that it is in place before any dump creates
                // an orb.
                GameObject plainOrb = Scene.Make("Plain Orb", null, Vector3.zero, 10);
                Scene.Box(plainOrb, new Vector3(0, 0.5f, 0), new Vector3(0.5f, 0.5f, 0.5f), true);
                plainOrb.AddComponent<MeshRenderer>();
                plainOrb.AddComponent<EnergyOrb>();
                info.orbPrefab = EngineHost.MakePrefab(plainOrb);
                info.orbPrefab.SetActive(true);
            });
            // 5.5 seconds covers the dump, the flight to the player and the flight on into the
            // gate, as timed in the previous case.
            Seconds(5.5f);

            Assert.Equal(1, gate.orbsCollected);
            // The one orb must have arrived: not flying any more, counted by the gate, and with no
            // exceptions along the way.
            Assert.False(Object.FindObjectOfType<EnergyOrb>().flying);
            Assert.Empty(EngineHost.exceptions);
        }
        finally
        {
            info.orbPrefab = animatedOrb;
        }
    }

    [Fact]
    public void ADumpCheckOfSeveralRaysDumpsOnTheSlabItsFirstRayFinds()
    {
        CatchAndDump(false, false, out _, out _, more: () =>
        {
            // Each dump check keeps its first ray and gains a short second ray reaching 0.1 up
            // from its origin; the dump must still happen through the first ray's hit.
            foreach (Raycaster check in new[] { Game.player.getTopDumpCheck, Game.player.getBottomDumpCheck })
                check.rays = new[] { check.rays[0], Scene.Ray(Vector3.zero, new Vector3(0, 0.1f, 0)) };
        });
        Assert.Null(CatchableInteractorPlayer.instance.caughtEnemy);
        Assert.Equal(1, Game.player.kills);

        // The slab this frame's cast found is no answer to a cast for enemies.
        Raycaster dumpCheck = Game.player.RaycasterToUse(Player.RaycasterType.Dump);
        Assert.True(dumpCheck.Raycast());
        // The same check, cast with a mask of layer 21 only, must find nothing.
        Assert.False(dumpCheck.Raycast(out _, Scene.Layers(21)));
    }

    [Fact]
    public void ADumpedEnemyLandingOnACylinderItemInThePitStandsOnIt()
    {
        // The item stands on a plate a little way down a deep pit; the enemy's box is centred on its pivot.
        JellyEnemy enemy = CatchAndDump(false, false, out _, out _, pit: -5f, more: () =>
        {
            // This runs before the cylinder item is created, so the only JellyEnemy found is the
            // lane enemy that will be dumped.
            var box = Object.FindObjectOfType<JellyEnemy>().GetComponent<BoxCollider>();
            box.center = Vector3.zero;
            // A centred box 1.2 tall puts the enemy's bottom 0.6 below its pivot.
            box.size = new Vector3(0.8f, 1.2f, 0.8f);
            CylinderItem item = Pieces.Enemy<CylinderItem>(0, 4, vision: 0f);
            item.transform.position = new Vector3(0, -2.8f, 4);
            GameObject plate = Scene.Make("Plate", null, new Vector3(0, -2.8f, 4), 11);
            // The plate's box spans y -2.9 to -2.8, so its top is level with the item's base at
            // -2.8.
            Scene.Box(plate, new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1));
            Scene.Activate(item.gameObject, plate);
        });
        Seconds(2f);

        Assert.NotNull(enemy.GetComponent<CylinderTrap>());
        // The dumped enemy must turn into a cylinder trap and stop with its pivot at y -2, which
        // puts the bottom of its 1.2-tall box at -2.6.
        Assert.Equal(-2f, enemy.transform.position.y, 2);
    }

    [Fact]
    public void TheGateCountsOrbsAndOpensAtTheRequiredCount()
    {
        Gate gate = null;
        // This gate needs two orbs, so the first orb alone must not open it.
        Round(() => gate = Live(Pieces.Gate(3, 1, 2)));
        bool opened = false;
        gate.OnGateOpen += () => opened = true;

        gate.ReceiveOrb();
        Seconds(1f);
        Assert.False(opened);
        Assert.True(gate.GetComponent<Collider>().enabled);

        gate.ReceiveOrb();
        // 1.2 seconds after the second orb the OnGateOpen event has fired, but the collider is
        // still on. It goes off only about 0.2 seconds later, so the event comes before the
        // passage is clear.
        Seconds(1.2f);
        Assert.True(opened);
        Assert.True(gate.GetComponent<Collider>().enabled);
        Seconds(0.2f);
        Assert.False(gate.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void ADumpingSlabDeletesTheEnemyWhenSetTo()
    {
        // With deleteOnDump set, the dumped enemy is destroyed within a second. The == null check
        // uses Unity's overload, which treats a destroyed object as null.
        JellyEnemy enemy = CatchAndDump(false, true, out _, out _);
        Seconds(1f);
        Assert.True(enemy == null);
        // GoneObjectListens, given OnLandAfterPunched, must report false once the enemy is gone.
        Assert.False(GoneObjectListens(LevelManager.instance.OnLandAfterPunched));
    }

    [Fact]
    public void ClosedDoorsKeepTheEnemyCaught()
    {
        // The doors were shut before arrival, so nothing is dumped: the enemy stays caught, no
        // kill is counted and the gate gets no orb.
        JellyEnemy enemy = CatchAndDump(true, false, out Gate gate, out _);
        Seconds(2f);
        Assert.Same(enemy, CatchableInteractorPlayer.instance.caughtEnemy);
        Assert.Equal(0, Game.player.kills);
        Assert.Equal(0, gate.orbsCollected);
    }

    // ---- J8 cylinder traps and items -----------------------------------------------------------

    [Fact]
    public void TheHoleComingDownOnATrapDropsThePlayerInAndTheLevelRestarts()
    {
        Round(() => Lane(() =>
        {
            // Here 0,2 holds a slab that keeps its enemies, with a trap one unit below it, instead
            // of a plain floor tile.
            Live(Pieces.Slab(0, 2, false));
            Live(Pieces.Trap(0, -1f, 2));
        }, floorAt2: false));
        Player player = Game.player;

        Program.Play("up");
        Program.Play("up");
        // After the two moves the player is falling into the trap, caught and already below y
        // -0.5. Three seconds later the level has restarted with a new Player.
        Seconds(0.5f);

        Assert.True(CylindertrapInteractor.instance.fallingIntoTrap);
        Assert.Equal(Wobbler.State.Caught, player.state);
        Assert.True(player.transform.position.y < -0.5f);
        Seconds(3f);
        Assert.NotSame(player, Game.player);
    }

    [Fact]
    public void AnEnemyBecomesACylinderTrap()
    {
        JellyEnemy enemy = null;
        Round(() => enemy = Live(Pieces.Enemy(4, 1, vision: 0f)));

        // After one frame the object carries a CylinderTrap and is on layer 0. The JellyEnemy
        // component itself compares equal to null, because it has been removed.
        enemy.BecomeCylinderTrap();
        Frames(1);

        Assert.NotNull(enemy.GetComponent<CylinderTrap>());
        Assert.True(enemy == null);
        Assert.Equal(0, enemy.gameObject.layer);
    }

    [Fact]
    public void ACylinderItemIsCaughtOnAPunchLanding()
    {
        CylinderItem item = null;
        Round(() => item = Live(Pieces.Enemy<CylinderItem>(0, 0, vision: 0f)));

        // The punch landing is raised directly at the player's transform, on the same tile as the
        // item at 0,0.
        LevelManager.instance.RunPunchLandEvent(Game.player.transform);
        Seconds(0.5f);

        Assert.Same(item, CatchableInteractorPlayer.instance.caughtEnemy);
        Assert.Equal(Wobbler.State.Caught, item.state);
    }

    // ---- J9 floor switches ---------------------------------------------------------------------

    static Gate SwitchedGate(out FloorSwitch floorSwitch, bool toggle = false, bool once = false)
    {
        Gate gate = null;
        FloorSwitch s = null;
        Round(() =>
        {
            // The gate needs five orbs, so in these cases it moves only through the switch's
            // OpenGate and CloseGate calls.
            gate = Live(Pieces.Gate(3, 1, 5));
            // The switch at 1,0 names the methods it calls on the gate by string, one for pressing
            // and one for release; toggle and once change how presses are reported.
            s = Live(Pieces.Switch(1, 0, gate, "OpenGate", "CloseGate", toggle, once));
        });
        floorSwitch = s;
        return gate;
    }

    static List<string> Watch(Gate gate)
    {
        // The list records the gate's open and close events in the order they fire.
        var events = new List<string>();
        gate.OnGateOpen += () => events.Add("open");
        gate.OnGateClose += () => events.Add("close");
        return events;
    }

    /// <summary>
    /// Stepping on, off and on again gives open,close,open for a plain switch, open,close with
    /// toggle, and only one open with once.
    /// </summary>
    [Theory]
    [InlineData(false, false, "open,close,open")]
    [InlineData(true, false, "open,close")]
    [InlineData(false, true, "open")]
    public void ASwitchActivatesOnEnteringAndDeactivatesOnLeaving(bool toggle, bool once, string expected)
    {
        List<string> events = Watch(SwitchedGate(out FloorSwitch floorSwitch, toggle, once));

        foreach (string move in new[] { "right", "left", "right" }) Program.Play(move);

        Assert.Equal(expected, string.Join(",", events));
        Assert.Contains(floorSwitch.switchPressed, MusicManager.instance.soundFXPlayer.played);
    }

    [Fact]
    public void TheHoleDownDoesNotPressASwitch()
    {
        List<string> events = Watch(SwitchedGate(out _));
        // The path 0,0,1, then 1,0,1, then 1,0,0 ends on the switch tile, but arriving with the
        // hole down must fire no gate event.
        Program.Play("up");
        Program.Play("right");
        Program.Play("down");
        Assert.Empty(events);
    }

    [Fact]
    public void ASpawnerTakingItsCubeOffASwitchReleasesIt()
    {
        Gate gate = null;
        ItemSpawner spawner = null;
        FloorSwitch colour = null;
        Round(() =>
        {
            // The gate at 3,-1 is worked by the switch at 1,1. A second switch at 4,-1 calls Spawn
            // on the spawner when pressed and calls nothing on release.
            gate = Live(Pieces.Gate(3, -1, 5));
            spawner = Live(Pieces.Spawner(3, 1, Pieces.Cube(Vector3.zero, prefab: true).gameObject, true, false));
            Live(Pieces.Switch(1, 1, gate, "OpenGate", "CloseGate"));
            colour = Live(Pieces.Switch(4, -1, spawner, "Spawn", null));
        });
        List<string> events = Watch(gate);
        // The spawner's colour must be pure green when the round starts.
        Assert.Equal(new Color(0, 1, 0), spawner.color);
        var cube = Object.FindObjectOfType<PushableCube>();

        // Putting the spawned cube onto the switch at 1,1 presses it, opening the gate.
        cube.transform.position = new Vector3(1, 0, 1);
        Frames(2);
        // Spawn pulls the cube back to 3,0,1, which releases the switch and closes the gate,
        // giving exactly open,close.
        spawner.Spawn();
        Frames(2);

        Assert.Equal("open,close", string.Join(",", events));
        Assert.Equal(new Vector3(3, 0, 1), cube.transform.position);
    }

    // ---- J10 boxing glove ----------------------------------------------------------------------

    [Fact]
    public void TheGlovePunchesThePlayerAlongTheArcToItsTarget()
    {
        BoxingGloveSwitch glove = null;
        // The glove at 1,0 punches toward 3,0,-1. Rolling right puts the player on the glove's
        // tile.
        Round(() => glove = Live(Pieces.Glove(1, 0, new Vector3(3, 0, -1))));
        Transform landed = null;
        // The handler keeps the transform that LevelManager reports on landing, which must be the
        // player's.
        LevelManager.instance.OnLandAfterPunched += t => landed = t;

        Roll("Horizontal", 1);
        Seconds(0.2f);
        Assert.True(Game.player.flyingFromPunch);
        Seconds(0.6f);
        // 0.8 seconds after the roll the player is above y 1, on the arc, and not yet at the
        // target.
        Assert.True(Game.player.transform.position.y > 1f);
        Seconds(1.2f);

        Assert.Equal(new Vector3(3, 0, -1), PlayerTile());
        Assert.False(Game.player.flyingFromPunch);
        Assert.Same(Game.player.transform, landed);
        // One punch plays the glove's particles exactly once.
        Assert.Equal(1, glove.GetComponentInChildren<ParticleSystem>().plays);
    }

    [Fact]
    public void TheGloveRechargesBeforePunchingAgain()
    {
        BoxingGloveSwitch glove = null;
        // The target 1,0,0 is the glove's own tile, so the player lands back on the glove and is
        // punched again.
        Round(() => glove = Live(Pieces.Glove(1, 0, new Vector3(1, 0, 0))));
        ParticleSystem particles = glove.GetComponentInChildren<ParticleSystem>();

        Roll("Horizontal", 1);
        Seconds(1.6f);
        // Within 1.6 seconds there has been only one punch; half a second later a second punch
        // shows the recharge time has passed.
        Assert.Equal(1, particles.plays);
        Seconds(0.5f);
        Assert.Equal(2, particles.plays);
    }

    [Fact]
    public void ACarriedEnemyIsPunchedInsteadOfThePlayer()
    {
        JellyEnemy enemy = null;
        Round(() => Lane(() =>
        {
            enemy = Live(Pieces.Enemy(0, 2, vision: 0f));
            // A floor tile at 0,4 and a glove on it, aimed at 3,0,1, end the lane; the four "up"
            // moves catch the enemy and reach the glove.
            Scene.Activate(Scene.Floor(0, 4));
            Live(Pieces.Glove(0, 4, new Vector3(3, 0, 1)));
        }));

        foreach (string move in new[] { "up", "up", "up", "up" }) Program.Play(move);
        Seconds(2f);

        Assert.Equal(new Vector3(0, 0, 4), PlayerTile());
        Assert.Null(CatchableInteractorPlayer.instance.caughtEnemy);
        // The glove launches the carried enemy instead: the player stays on 0,0,4, the catcher is
        // empty, and the enemy lands alive on 3,0,1.
        Assert.Equal(new Vector3(3, 0, 1), enemy.transform.position);
        Assert.False(enemy.isDead);
    }

    // ---- J11 water -----------------------------------------------------------------------------

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ThePlayerDriftingFromTheWaterlineDrownsAndTheLevelRestarts(bool effectMaterial)
    {
        // The water volume at 0,-1,-3 with size 3,5,3 lies just below the player's start.
        Round(() => Live(Pieces.Water(new Vector3(0, -1, -3), new Vector3(3, 5, 3))));
        Player player = Game.player;
        var effect = Object.FindObjectOfType<WaterDeathEffect>();
        // With effectMaterial false, the death effect's mat field is cleared by reflection; the
        // drowning and restart must still go through without exceptions.
        if (!effectMaterial) Scene.Set(effect, "mat", null);

        Program.Play("down");
        // After one "down", holding the vertical axis at -1 for five frames moves the player on
        // into the water.
        Roll("Vertical", -1);
        Until(() => player.isDead, 300);

        Assert.True(player.inWater);
        Assert.Contains(player.gameInfo.water1, MusicManager.instance.soundFXPlayer.played);
        Seconds(2.1f);
        // Two seconds into the death, the water effect value must have climbed above 0.1.
        Assert.True(effect.waterEffect > 0.1f);
        Seconds(1.5f);
        Assert.NotSame(player, Game.player);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void ACubeFloatsAtTheSurfaceAndLeavesTheWaterWhenRespawned()
    {
        ItemSpawner spawner = null;
        Round(() =>
        {
            Live(Pieces.Water(new Vector3(0, -1, -3), new Vector3(3, 5, 3)));
            spawner = Live(Pieces.Spawner(3, 1, Pieces.Cube(Vector3.zero, prefab: true).gameObject, true, false));
        });
        var cube = Object.FindObjectOfType<PushableCube>();
        cube.transform.position = new Vector3(0, 0, -3);
        // The cube is put over the water and dropped with no sideways motion.
        cube.StartFalling(Vector3.zero, 0f);
        Seconds(6f);

        Assert.True(cube.inWater);
        // After six seconds the cube is in the water and floating between y -2 and -0.5.
        Assert.InRange(cube.transform.position.y, -2f, -0.5f);

        spawner.Spawn();
        // Spawn must take the cube out of the water at once, without a frame passing, and put it
        // back on 3,0,1.
        Assert.False(cube.inWater);
        Assert.Equal(new Vector3(3, 0, 1), cube.transform.position);
    }

    [Fact]
    public void AnEnemyEnteringWaterBecomesATrap()
    {
        JellyEnemy enemy = null;
        Round(() =>
        {
            Live(Pieces.Water(new Vector3(0, -1, -3), new Vector3(3, 5, 3)));
            enemy = Live(Pieces.Enemy(0, -3, vision: 0f));
        });

        // Dropping the enemy into the water must turn it into a cylinder trap on layer 0 within a
        // second.
        enemy.StartFalling(Vector3.zero, 0f);
        Seconds(1f);

        Assert.NotNull(enemy.GetComponent<CylinderTrap>());
        Assert.Equal(0, enemy.gameObject.layer);
    }

    // ---- J12 falling rocks ---------------------------------------------------------------------

    [Fact]
    public void ARockKillsThePlayerUntilItFades()
    {
        FallingRock rock = null;
        Round(() => rock = Live(Pieces.Rock(new Vector3(1, 0.5f, 1))));
        // The rock is set to fade before it is moved onto the player's tile, so it is harmless
        // there.
        rock.fadeOut = true;
        rock.transform.position = new Vector3(0, 0.5f, 0);
        Seconds(1f);
        Assert.False(Game.player.isDead);
        // One second in, the player is alive and the rock's alpha is about 0.5. About a second
        // later the rock has been destroyed.
        Assert.Equal(0.5f, rock.GetComponent<MeshRenderer>().material.color.a, 1);
        Seconds(1.1f);
        Assert.True(rock == null);

        // A fresh rock, not fading, put on the player's tile kills the player within two frames.
        rock = Live(Pieces.Rock(new Vector3(0, 0.5f, 0)));
        Frames(2);
        Assert.True(Game.player.isDead);
    }

    // ---- J16 pause -----------------------------------------------------------------------------

    [Theory]
    [InlineData("ResumeButtonPressed", "JellyLand2")]
    [InlineData("RestartButtonPressed", "JellyLand2")]
    [InlineData("MainMenuButtonPressed", "LevelSelect")]
    public void EscapePausesAndTheMenuButtonsDoWhatTheySay(string button, string scene)
    {
        Round(() => { });
        Player player = Game.player;
        // Escape is held for a single frame, which is enough to open the pause menu.
        Input.SetKey(KeyCode.Escape, true);
        Frames(1);
        Input.SetKey(KeyCode.Escape, false);

        PauseMenu menu = PauseButton.pauseMenuInstance;
        // Pausing sets the time scale to 0, shows the menu's canvas group at full alpha and turns
        // on the Blur effect.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1f, ((CanvasGroup)Scene.Get(menu, "canvasGroup")).alpha);
        Assert.True(Object.FindObjectOfType<UnityStandardAssets.ImageEffects.Blur>().enabled);

        // The button handler is looked up and called by name, so each row exercises one public
        // method of PauseMenu.
        typeof(PauseMenu).GetMethod(button).Invoke(menu, null);
        Frames(2);

        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Unity's bool conversion of a component is false once its object is destroyed. Only
        // Resume must leave the original player in place; Restart and Main Menu replace it through
        // a scene load.
        Assert.Equal(button == "ResumeButtonPressed", (bool)player);
    }
}
