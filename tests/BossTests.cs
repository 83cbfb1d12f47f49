using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>J13 the boss fight: Boss, BossCannon, CannonProjectile, EnergyOrbBossFight and TinyJellyBoss in an arena built on the example's pieces.</summary>
public class BossTests : SceneTest
{
    /// <summary>The boss's loop, in index order: from the origin up, right, down and back.</summary>
    static readonly Vector3[] loop = { new Vector3(0, 0, 0), new Vector3(0, 0, 3), new Vector3(3, 0, 3), new Vector3(3, 0, 0) };

    static T Prefab<T>(T piece) where T : Component
    {
        // MakePrefab's result is switched on, but the piece is handed back, so the call can sit
        // inline where a prefab's game object is assigned.
        EngineHost.MakePrefab(piece.gameObject).SetActive(true);
        return piece;
    }

    /// <summary>
    /// Static so the Load lambda in Fight can fill them and every test can read them after the
    /// load.
    /// </summary>
    static Boss boss;
    static BossCannon cannon;
    static TinyJellyBoss tiny;
    static GameObject finish;

    /// <summary>JellyLand10's arena: one wide floor, the player at -4,0, the boss on its loop, the cannon, the water and the tiny boss under it.</summary>
    static void Arena()
    {
        GameObject floor = Scene.Make("Arena Floor");
        // A 17 by 12 box centred at 0,-0.5,0.5 spans x -8.5 to 8.5 and z -5.5 to 6.5, with its top
        // at y 0.
        Scene.Box(floor, new Vector3(0, -0.5f, 0.5f), new Vector3(17, 1, 12));
        LevelManager manager = Scene.Manager(Level.Levelindex.Level10, MusicManager.MusicType.Boss);
        Player player = Scene.Player(new Vector3(-4, 0, 0));
        GameObject start = Scene.Make("Start", null, new Vector3(-4, 0, 0));
        start.AddComponent<StartPos>();
        Transform water = Pieces.Water(new Vector3(0, 0.5f, 6), Vector3.one).transform;

        // The boss starts on loop[0], the first waypoint.
        GameObject go = Scene.Make("Boss", null, loop[0], 2);
        Scene.Box(go, new Vector3(0, 1, 0), new Vector3(1.8f, 2, 1.8f), true);
        go.AddComponent<Animator>();
        boss = go.AddComponent<Boss>();
        // A hop rises to 0.5 at half time and lands at height 0; the mega jump below peaks at 2,
        // and thrown items follow that same arc.
        boss.stepCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 0));
        boss.megaJumpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 2f), new Keyframe(1, 0));
        boss.projectileCurve = boss.megaJumpCurve;
        boss.jumpLandClip = new AudioClip { name = "jump land" };
        boss.throwItemClip = new AudioClip { name = "throw" };
        JellyEnemy thrown = Pieces.Enemy(0, 0);
        thrown.harmless = true;
        boss.enemyProjectile = Prefab(thrown).gameObject;
        boss.nonEnemyProjectile = Prefab(Pieces.Rock(Vector3.zero)).gameObject;
        // Layer 10 is the layer the orb test's raycast mask 1 << 10 looks on.
        GameObject orb = Scene.Make("Boss Orb", null, Vector3.zero, 10);
        Scene.Box(orb, new Vector3(0, 0.25f, 0), new Vector3(0.5f, 0.5f, 0.5f), true);
        orb.AddComponent<Animator>();
        orb.AddComponent<MeshRenderer>();
        var orbScript = orb.AddComponent<EnergyOrbBossFight>();
        orbScript.particles_energyHit = Prefab(Scene.Make("Energy Hit").AddComponent<ParticleSystem>());
        orbScript.hitBossClip = new AudioClip { name = "hit boss" };
        boss.energyOrbProjectile = Prefab(orbScript).gameObject;
        GameObject indicator = Scene.Make("Spawn Indicator");
        indicator.AddComponent<LineRenderer>();
        indicator.AddComponent<ParticleSystem>();
        boss.enemySpawnIndicatorParticles = Prefab(indicator.transform).gameObject;
        var points = new Transform[loop.Length];
        for (int i = 0; i < loop.Length; i++) points[i] = Scene.Make("Waypoint " + i, null, loop[i]).transform;
        // targetPoints is set through Scene.Set, and the waypoints are switched on only after the
        // arena is activated.
        Scene.Set(boss, "targetPoints", points);
        boss.water = water;

        tiny = Pieces.Enemy<TinyJellyBoss>(0, 0);
        finish = Scene.Make("Finish", null, new Vector3(0, -5, 0));
        Scene.Set(tiny, "finishObject", finish);
        boss.tinyBoss = tiny.transform;

        GameObject cannonObject = Scene.Make("Cannon", null, new Vector3(7, 0, 0));
        cannonObject.AddComponent<Animator>();
        Scene.Make("Smoke", cannonObject.transform).AddComponent<ParticleSystem>();
        cannon = cannonObject.AddComponent<BossCannon>();
        var shot = cannonObject.AddComponent<AudioSource>();
        shot.clip = new AudioClip { name = "shot" };
        Scene.Set(cannon, "shootSound", shot);
        Scene.Set(cannon, "spawnPoint", Scene.Make("Muzzle", cannonObject.transform, new Vector3(0, 1, 0)).transform);
        GameObject projectile = Scene.Make("Cannon Ball");
        Scene.Box(projectile, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f), true);
        Scene.Set(projectile.AddComponent<CannonProjectile>(), "hightCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 3), new Keyframe(1, 1)));
        Scene.Set(cannon, "cannonProjectile", Prefab(projectile.transform).gameObject);
        cannon.reloadClip = new AudioClip { name = "reload" };

        Scene.Activate(floor, manager.gameObject, player.gameObject, start, Scene.Ufo(new Vector3(-8, 7, 0)).gameObject, water.gameObject, go, cannonObject, Scene.Camera(new Vector3(-4, 6, -3), new Vector3(-4, 0, 0), new Vector3(4, 0, 0)).gameObject);
        foreach (Transform point in points) point.gameObject.SetActive(true);
        finish.SetActive(true);
    }

    static void Fight(int hp = 3)
    {
        // Fast spawning holds only while the scene loads; it is off again before the wait for the
        // round to start.
        QuackTools.fastSpawn = true;
        Load(() =>
        {
            Arena();
            boss.hp = hp;
        });
        QuackTools.fastSpawn = false;
        Until(() => Game.gameState == Game.GameState.RoundStarted);
    }

    /// <summary>
    /// pointIndex is the waypoint the boss is heading for, read through Scene.Get.
    /// </summary>
    static int Index() => (int)Scene.Get(boss, "pointIndex");

    [Theory]
    [InlineData(3, 1)]
    [InlineData(2, 3)]
    public void TheBossWalksItsLoopOneTileAStepTheWayItsHpSays(int hp, int firstWaypoint)
    {
        Fight(hp);
        var tiles = new List<Vector3>();
        // Stops after 600 frames or after four resting positions; a position counts only while not
        // moving and differs from the last one recorded.
        for (int i = 0; i < 600 && tiles.Count < 4; i++)
        {
            EngineHost.Frame();
            Vector3 p = boss.transform.position;
            if (!(bool)Scene.Get(boss, "moving") && (tiles.Count == 0 || tiles[tiles.Count - 1] != p)) tiles.Add(p);
        }

        // With hp 3 the boss heads for loop[1], so a step is (0,0,3)/3 = (0,0,1) and the turn
        // leads on to loop[2], giving (1,0,0). With hp 2 it heads for loop[3] and the turn leads
        // back to loop[2].
        Vector3 step = (loop[firstWaypoint] - loop[0]) / 3;
        Vector3 turn = (loop[(firstWaypoint + (hp == 3 ? 1 : 3)) % 4] - loop[firstWaypoint]) / 3;
        Assert.Equal(new[] { step, step * 2, step * 3, step * 3 + turn }, tiles);
        // After the turn the boss faces the way it last stepped; the last argument is a precision
        // of one decimal place.
        Assert.Equal(Quaternion.LookRotation(turn).eulerAngles.y, boss.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void TheBossScattersAnOrbAWaypointAndNewOnesOnlyWhenAllAreTaken()
    {
        Fight();
        Seconds(1.1f);
        var orbs = new List<EnergyOrbBossFight>();
        foreach (Transform point in (Transform[])Scene.Get(boss, "targetPoints"))
        {
            // A ray from 2 above each waypoint, reaching 3 down on the orb layer, must find an orb
            // there.
            Assert.True(Physics.Raycast(point.position + Vector3.up * 2, Vector3.down, out RaycastHit hit, 3f, 1 << 10));
            orbs.Add(hit.transform.GetComponent<EnergyOrbBossFight>());
        }
        Assert.Equal(4, boss.orbsLeft);

        orbs[0].GetCaught(null, 0f);
        Seconds(1.6f);
        Assert.Equal(3, boss.orbsLeft);
        // The caught orb ends within rounding of one unit above the boss.
        Assert.Equal(0f, Vector3.Distance(orbs[0].transform.position, boss.transform.position + Vector3.up), 1);

        // Forcing a new round of ranging while orbs are still out must not scatter fresh ones.
        boss.state = Boss.State.Ranging;
        Until(() => boss.state == Boss.State.Chase);
        Assert.Equal(3, boss.orbsLeft);

        boss.GetOrb();
        boss.GetOrb();
        Assert.NotEqual(Boss.State.Ranging, boss.state);
        // Only the third call, which takes the count from 3 to 0, starts ranging.
        boss.GetOrb();
        Assert.Equal(Boss.State.Ranging, boss.state);
    }

    [Theory]
    [InlineData(3, 1)]
    [InlineData(2, 3)]
    [InlineData(1, 5)]
    public void WhileRangingTheBossThrowsOnceAHopThenChases(int hp, int throws)
    {
        Fight(hp);
        boss.state = Boss.State.Ranging;
        Until(() => boss.state == Boss.State.Chase);
        Until(() => !(bool)Scene.Get(boss, "moving"));
        // The thrown enemies are then found by a grid of rays over the whole floor on layer 21.
        Seconds(1.1f);

        var thrown = new List<JellyEnemy>();
        for (int x = -8; x <= 8; x++)
        {
            for (int z = -5; z <= 5; z++)
            {
                if (Physics.Raycast(new Vector3(x, 3, z), Vector3.down, out RaycastHit hit, 3f, 1 << 21)) thrown.Add(hit.transform.GetComponent<JellyEnemy>());
            }
        }
        // The throw count grows as hp falls: 1 at hp 3, 3 at hp 2, 5 at hp 1.
        Assert.Equal(throws, MusicManager.instance.soundFXPlayer.played.FindAll(c => c == boss.throwItemClip).Count);
        Assert.NotEmpty(thrown);
        // Every thrown enemy lands on the player's tile at -4,0,0, and none costs the boss hp.
        Assert.All(thrown, e => Assert.Equal(new Vector3(-4, 0, 0), e.transform.position));
        Assert.Equal(hp, boss.hp);
        Assert.All(thrown, e => Assert.True(e.mover.enabled));
    }

    [Fact]
    public void APlayerBeyondSixGetsRocksThatFadeAway()
    {
        Fight();
        // At 7,0,2 the player is about 7.3 from the boss's start at the origin.
        Game.player.transform.position = new Vector3(7, 0, 2);
        boss.state = Boss.State.Ranging;
        Seconds(1.5f);
        var rock = Object.FindObjectOfType<FallingRock>();
        Assert.NotNull(rock);
        Seconds(1.2f);

        Assert.Equal(new Vector3(7, 0, 2), rock.transform.position);
        Assert.True(rock.fadeOut);
        Seconds(2.1f);
        // Unity's == reports a destroyed object as null although the C# reference still exists, so
        // Assert.Null would fail here.
        Assert.True(rock == null);
    }

    [Fact]
    public void ChasingTheBossStepsTowardTheWaypointNearestThePlayer()
    {
        Fight();
        // From 5,0,-1 the nearest waypoint is loop[3] at 3,0,0, about 2.2 away; from -1,0,-1 below
        // it is loop[0], about 1.4 away.
        Game.player.transform.position = new Vector3(5, 0, -1);
        boss.state = Boss.State.Chase;
        Frames(1);
        Assert.Equal(3, Index());

        Until(() => boss.transform.position == loop[3]);
        Game.player.transform.position = new Vector3(-1, 0, -1);
        Until(() => !(bool)Scene.Get(boss, "moving"));
        Frames(1);
        // The boss picks a new target only once it has stopped on loop[3].
        Assert.Equal(0, Index());
    }

    [Fact]
    public void TheCannonsHitCostsAHpShrinksAndKnocksBackTheBoss()
    {
        Fight();
        // Firing an unloaded cannon launches nothing.
        cannon.Fire();
        Frames(1);
        Assert.Null(Object.FindObjectOfType<CannonProjectile>());

        boss.gameObject.SetActive(false);
        boss.transform.position = new Vector3(2, 0, 0);
        boss.gameObject.SetActive(true);
        cannon.LoadCannon();
        Assert.True(cannon.loaded);
        cannon.Fire();
        Assert.False(cannon.loaded);
        Assert.NotNull(Object.FindObjectOfType<CannonProjectile>());
        Seconds(1f);

        Assert.Equal(2, boss.hp);
        Assert.Null(Object.FindObjectOfType<CannonProjectile>());
        Assert.Equal(0.75f, boss.transform.localScale.x, 3);
        // The hit takes hp from 3 to 2 and scale to 0.75, and knocks the boss from x 2 to x 1,
        // away from the cannon at x 7.
        Assert.Equal(new Vector3(1, 0, 0), boss.transform.position);
    }

    [Fact]
    public void TouchingTheBossKillsThePlayer()
    {
        Fight();
        boss.gameObject.SetActive(false);
        boss.transform.position = Game.player.transform.position;
        boss.gameObject.SetActive(true);
        Frames(2);
        Assert.True(Game.player.isDead);
    }

    [Fact]
    public void AtNoHpTheBossSinksTheWaterDropsAndTheTinyBossFleesUntilCaught()
    {
        // At hp 1 a single cannon hit brings the boss to zero.
        Fight(hp: 1);
        Seconds(2.5f);
        Vector3 waterStart = boss.water.position;
        boss.gameObject.SetActive(false);
        boss.transform.position = new Vector3(2, 0, 0);
        boss.gameObject.SetActive(true);
        cannon.LoadCannon();
        cannon.Fire();
        Seconds(4f);

        Assert.False(boss.gameObject.activeInHierarchy);
        // The water ends 1.5 lower than where it stood before the hit.
        Assert.Equal(waterStart.y - 1.5f, boss.water.position.y, 2);
        Assert.True(tiny.gameObject.activeInHierarchy);
        float before = Vector3.Distance(tiny.transform.position, Game.player.transform.position);
        Seconds(2f);
        Assert.True(Vector3.Distance(tiny.transform.position, Game.player.transform.position) > before);
        Assert.Same(MusicManager.instance.nonDanger, MusicManager.instance.musicPlayer.clip);

        // The finish object is expected at the tiny boss's rounded x and z, at the height its
        // mover last stood on.
        Vector3 tile = new Vector3(Mathf.Round(tiny.transform.position.x), tiny.mover.lastPos.y, Mathf.Round(tiny.transform.position.z));
        tiny.GetCaught(CatchableInteractorPlayer.instance.enemyCatcherObj, 0f);
        Frames(1);

        Assert.Equal(tile, finish.transform.position);
        Assert.True(tiny == null);
    }
}
