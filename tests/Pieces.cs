/*
 * Builds the level pieces that the mechanics tests add to a scene. Each factory makes a GameObject
 * with Scene.Make at a tile position and layer, gives it colliders through Scene.Box, adds the
 * gameplay component, and fills its serialized fields by name through Scene.Set. Those fields get
 * curves, named empty clips and child transforms. Cube, Spawner and Slab activate the extra
 * objects they create (a prefab copy, particle prefabs and a floor). Every piece is returned as
 * built, for the caller to place and activate.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>The level pieces the mechanics tests add to the example's scene, with the values a scene would give them.</summary>
public static class Pieces
{
    /// <summary>
    /// Empty clips that differ only by name, so sound components always have something to play.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>A jelly enemy that chases the player a tile at a time.</summary>
    public static JellyEnemy Enemy(int x, int z, float vision = 5f) => Enemy<JellyEnemy>(x, z, vision);

    /// <summary>An enemy, or a cylinder item, on the enemy layer with its own mover and sounds.</summary>
    public static T Enemy<T>(int x, int z, float vision = 5f) where T : Enemy
    {
        // Enemies sit at height 0 on the tile (x, z) on layer 21, the same layer the wobble caster
        // below looks for.
        GameObject go = Scene.Make("Enemy " + x + "," + z, null, new Vector3(x, 0, z), 21);
        // Kinematic, so physics never moves the body; its movement comes only from Move.
        go.AddComponent<Rigidbody>().isKinematic = true;
        Scene.Box(go, new Vector3(0, 0.4f, 0), new Vector3(0.8f, 0.8f, 0.8f));
        go.AddComponent<Animator>();
        // The enemy comes before its mover, so its Update chooses each step's input first.
        var enemy = go.AddComponent<T>();
        var mover = go.AddComponent<Move>();
        // The mover ignores player input and moves only when the enemy picks a step. Each step
        // lasts 0.5 s along a linear curve.
        Scene.Set(mover, "useInput", false);
        Scene.Set(mover, "moveDuration", 0.5f);
        Scene.Set(mover, "moveCurve", Scene.Linear());
        // The ground caster sees layers 0, 11 and 19. Slab plates are built on 11 and cubes on 19,
        // so both count as ground for enemies.
        int ground = Scene.Layers(0, 11, 19);
        Scene.Set(mover, "groundCaster", Scene.GroundCaster(go.transform, ground));
        Scene.Set(mover, "wobbCaster", Scene.Caster("Wobbler Caster", go.transform, Vector3.zero, new Vector3(0, 0.5f, 1), new Vector3(0, -3f, 0), Scene.Layers(21)));
        Scene.Set(enemy, "visionRange", vision);
        Scene.Set(enemy, "layerMask", (LayerMask)Scene.Layers(0, 8));
        // The collision curve goes from 0 up to 0.5 at the midpoint and back to 0, a bump out and
        // back over the move.
        Scene.Set(enemy, "collisionCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 0)));
        Scene.Set(enemy, "suctionCurve", Scene.Linear());
        Scene.Set(enemy, "orbObject", Scene.Make("Orb", go.transform, new Vector3(0, 0.5f, 0)));
        go.AddComponent<AudioSource>();
        var sounds = go.AddComponent<EnemySoundEffects>();
        Scene.Set(sounds, "fallingSounds", new[] { Clip("fall") });
        Scene.Set(sounds, "caughtSounds", new[] { Clip("caught") });
        Scene.Set(sounds, "footSteps", new[] { Clip("step") });
        // The body child is given two materials. Only JellyEnemy also gets the mesh, particle and
        // eye-fade fields; other Enemy types such as cylinder items skip them.
        var body = Scene.Make("JellyEnemy", go.transform).AddComponent<MeshRenderer>();
        body.materials = new[] { new Material(), new Material() };
        if (enemy is JellyEnemy)
        {
            Scene.Set(enemy, "mesh", body);
            Scene.Set(enemy, "pSystem", Scene.Make("Particles", go.transform).AddComponent<ParticleSystem>());
            Scene.Set(enemy, "eyeFadeMat", new Material());
        }
        return enemy;
    }

    /// <summary>A cube that slides a tile when pushed, with its letter circle.</summary>
    public static PushableCube Cube(Vector3 pos, bool prefab = false)
    {
        // Layer 19 is one of the layers the enemy ground caster sees, so enemies can stand on
        // cubes.
        GameObject go = Scene.Make("Cube", null, pos, 19);
        go.AddComponent<Rigidbody>().isKinematic = true;
        Scene.Box(go, new Vector3(0, 0.5f, 0), new Vector3(0.98f, 1f, 0.98f));
        go.AddComponent<MeshRenderer>();
        Scene.Make("Circle", go.transform).AddComponent<Image>();
        var cube = go.AddComponent<PushableCube>();
        cube.pushedClip = Clip("push");
        cube.landedClip = Clip("landed");
        // When a prefab is asked for, the object EngineHost.MakePrefab returns for this cube is
        // activated. The PushableCube returned is still the one on this object.
        if (prefab) EngineHost.MakePrefab(go).SetActive(true);
        return cube;
    }

    public static ItemSpawner Spawner(int x, int z, GameObject prefab, bool onStart, bool respawn)
    {
        GameObject go = Scene.Make("Spawner", null, new Vector3(x, 0, z));
        var spawner = go.AddComponent<ItemSpawner>();
        Scene.Set(spawner, "prefab", prefab);
        Scene.Set(spawner, "spawnOnStart", onStart);
        Scene.Set(spawner, "respawnOnDestroy", respawn);
        // Each of the two particle fields gets its own active prefab holding a ParticleSystem.
        foreach (string field in new[] { "spawnParticles", "spawnParticles2" })
        {
            GameObject particles = EngineHost.MakePrefab(Scene.Make(field));
            Scene.Set(spawner, field, particles.AddComponent<ParticleSystem>());
            particles.SetActive(true);
        }
        spawner.boxSpawn = Clip("spawn");
        return spawner;
    }

    /// <summary>A dumping slab: a plate over a hole, one deep unless a deeper pit is given, with its doors on child 0.</summary>
    public static DumpingSlab Slab(int x, int z, bool deleteOnDump, float pit = -1f)
    {
        // The slab is on layer 11, which the enemy ground caster sees. The plate is 0.1 thick and
        // centred at -0.05, so its top is level with y 0.
        GameObject go = Scene.Make("Dumping Slab", null, new Vector3(x, 0, z), 11);
        Scene.Box(go, new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1));
        GameObject doors = Scene.Make("Doors", go.transform);
        doors.AddComponent<AudioSource>();
        doors.AddComponent<Animator>();
        var slab = go.AddComponent<DumpingSlab>();
        slab.deleteOnDump = deleteOnDump;
        Scene.Set(slab, "dumpSounds", new[] { Clip("dump") });
        Scene.Set(slab, "coinSounds", new[] { Clip("coin") });
        // The floor under the slab is built with the given pit depth (default -1) and activated
        // here, unlike the slab itself.
        Scene.Activate(Scene.Floor(x, z, pit));
        return slab;
    }

    /// <summary>A gate of two doors that opens when it has counted its orbs.</summary>
    public static Gate Gate(int x, int z, int orbsRequired)
    {
        GameObject go = Scene.Make("Gate", null, new Vector3(x, 0, z));
        Scene.Box(go, new Vector3(0, 0.5f, 0), new Vector3(1, 1, 1));
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        var gate = go.AddComponent<Gate>();
        gate.orbsRequired = orbsRequired;
        // The two doors sit half a tile either side of the centre. The orb slot and indicator sit
        // 2 units above it.
        Scene.Set(gate, "gate1", Scene.Make("Door 1", go.transform, new Vector3(-0.5f, 0, 0)).transform);
        Scene.Set(gate, "gate2", Scene.Make("Door 2", go.transform, new Vector3(0.5f, 0, 0)).transform);
        Scene.Set(gate, "orbSlotPos", Scene.Make("Orb Slot", go.transform, new Vector3(0, 2, 0)).transform);
        GameObject indicator = Scene.Make("Orb Indicator", go.transform, new Vector3(0, 2, 0));
        indicator.AddComponent<MeshRenderer>();
        Scene.Set(gate, "orbIndicator", indicator.transform);
        Scene.Set(go.AddComponent<GateSounds>(), "doorOpen", new[] { Clip("door") });
        return gate;
    }

    /// <summary>A pressure switch whose first listener gets OnActivate, the second OnDeactivate.</summary>
    public static FloorSwitch Switch(int x, int z, Object target, string onActivate, string onDeactivate, bool toggle = false, bool once = false)
    {
        // Switches are placed on layer 9 with a flat 0.4 by 0.1 by 0.4 box at floor level.
        GameObject go = Scene.Make("Switch", null, new Vector3(x, 0, z), 9);
        Scene.Box(go, new Vector3(0, 0.05f, 0), new Vector3(0.4f, 0.1f, 0.4f), true);
        Scene.Make("Image", go.transform).AddComponent<Image>().color = new Color(0, 1, 0);
        var floorSwitch = go.AddComponent<FloorSwitch>();
        floorSwitch.switchPressed = Clip("pressed");
        floorSwitch.switchReleased = Clip("released");
        Scene.Set(floorSwitch, "toggle", toggle);
        Scene.Set(floorSwitch, "triggerOnce", once);
        ((UnityEvent)Scene.Get(floorSwitch, "OnActivate")).AddPersistentListener(target, onActivate);
        if (onDeactivate != null) ((UnityEvent)Scene.Get(floorSwitch, "OnDeactivate")).AddPersistentListener(target, onDeactivate);
        return floorSwitch;
    }

    /// <summary>A boxing glove on a tile that punches what stands on it to the target tile.</summary>
    public static BoxingGloveSwitch Glove(int x, int z, Vector3 target)
    {
        // Gloves are on layer 2. The glove starts half a unit below the tile, and the target
        // transform sits at the given world position with no parent.
        GameObject go = Scene.Make("Boxing Glove", null, new Vector3(x, 0, z), 2);
        Scene.Box(go, new Vector3(0, 0.05f, 0), new Vector3(0.4f, 0.1f, 0.4f), true);
        var glove = go.AddComponent<BoxingGloveSwitch>();
        Scene.Set(glove, "boxingGloveObject", Scene.Make("Glove", go.transform, new Vector3(0, -0.5f, 0)).transform);
        Scene.Set(glove, "endPosTransform", Scene.Make("Target", null, target).transform);
        Scene.Set(glove, "gloveWiggleCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)));
        // The fly curve rises to 3 at the halfway point and comes back to 0, an arc over the
        // punch.
        Scene.Set(glove, "playerFlyCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 3f), new Keyframe(1, 0)));
        Scene.Set(glove, "punchClip", Clip("punch"));
        Scene.Make("Particles", go.transform).AddComponent<ParticleSystem>();
        return glove;
    }

    /// <summary>A water surface at the given height over an area of tiles.</summary>
    public static Water Water(Vector3 center, Vector3 size)
    {
        GameObject go = Scene.Make("Water", null, center, 4);
        // The box is moved down by half its height, so its top face is at the given centre height.
        // For example, a size.y of 2 spans from -2 to 0 relative to the water's position.
        Scene.Box(go, new Vector3(0, -size.y / 2, 0), size, true);
        return go.AddComponent<Water>();
    }

    public static FallingRock Rock(Vector3 pos)
    {
        GameObject go = Scene.Make("Rock", null, pos);
        go.AddComponent<Rigidbody>().isKinematic = true;
        // The rock's 0.8 box is centred on its position. The Rigidbody is kinematic, so physics
        // does not move it.
        Scene.Box(go, Vector3.zero, new Vector3(0.8f, 0.8f, 0.8f), true);
        go.AddComponent<MeshRenderer>();
        go.AddComponent<Animator>();
        return go.AddComponent<FallingRock>();
    }

    /// <summary>A cylinder trap standing at the given height, as a dumped enemy becomes one.</summary>
    public static CylinderTrap Trap(int x, float y, int z)
    {
        GameObject go = Scene.Make("Trap", null, new Vector3(x, y, z));
        go.AddComponent<Rigidbody>().isKinematic = true;
        // The trap's box is centred half a unit up, so it spans from the given height y to y + 1.
        Scene.Box(go, new Vector3(0, 0.5f, 0), new Vector3(0.8f, 1f, 0.8f), true);
        return go.AddComponent<CylinderTrap>();
    }
}
