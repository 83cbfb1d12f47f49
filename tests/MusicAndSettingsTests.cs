/*
 * Tests the music manager and the Settings component using the scene helpers from SceneTest.
 * MusicManager.instance is read directly to check that its player keeps running across a level
 * load, fades to the level's music type, and applies stored mute flags. MakeSettings builds a
 * Settings object with three toggles wired into its private fields. The tests then call its
 * handlers and check PlayerPrefs keys, mute state, held-swipe repetition, the progression reset
 * and the skin-removal messages. Where a test needs a second fresh start inside itself, it calls
 * EngineHost.Reset before building again.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J15 music and J20 settings.</summary>
public class MusicAndSettingsTests : SceneTest
{
    [Fact]
    public void TheMusicPlayerComesFromTheResourceAndSurvivesALoad()
    {
        // Before any level is loaded, the player's single played entry is already the
        // non-dangerous clip.
        MusicManager music = MusicManager.instance;
        Assert.Equal("Audio Player", music.name);
        Assert.Equal(new[] { music.nonDanger }, music.musicPlayer.played);
        Frames(1);

        StartArrival();

        // After the arrival load, the instance is the same object and still converts to true.
        // Unity objects convert to false once destroyed, so this shows it was neither replaced nor
        // destroyed.
        Assert.Same(music, MusicManager.instance);
        Assert.True(music);
    }

    /// <summary>Loads the example's level with dangerous music; returns the music player's source.</summary>
    static AudioSource DangerousLevel()
    {
        // musicType is set inside the load callback, right after the arrival scene is built, so
        // the loaded level asks for Dangerous music.
        Load(() =>
        {
            Scene.Arrival();
            LevelManager.instance.musicType = MusicManager.MusicType.Dangerous;
        });
        return MusicManager.instance.musicPlayer;
    }

    [Fact]
    public void TheLevelsMusicTypeFadesInOnce()
    {
        AudioSource player = DangerousLevel();
        // Half a second in, the switch is still fading the old clip. Volume is below full and only
        // the first clip has been played.
        Seconds(0.5f);
        Assert.True(player.volume < 1f);
        Assert.Single(player.played);

        // By 2.1 s in total, the clip has been swapped to danger and faded back to full volume.
        Seconds(1.6f);
        Assert.Same(MusicManager.instance.danger, player.clip);
        Assert.Equal(1f, player.volume, 3);

        // Asking again for the music that is already playing must not restart it, so the played
        // list still holds exactly two clips.
        MusicManager.instance.CheckSwitchMusic();
        Seconds(2.5f);
        Assert.Equal(new[] { MusicManager.instance.nonDanger, MusicManager.instance.danger }, player.played);
    }

    [Fact]
    public void ASwitchAskedForDuringAFadeEndsOnTheMusicAskedForAtFullVolume()
    {
        AudioSource player = DangerousLevel();
        Seconds(0.5f);
        // A restart half a second into the fade asks for the level's music again while the first
        // fade is still running. The player must still settle on danger at full volume.
        Game.RestartImmediately(false);
        Seconds(2.5f);
        Assert.Same(MusicManager.instance.danger, player.clip);
        Assert.Equal(1f, player.volume, 3);

        // Switching to non-dangerous and then checking against the level's Dangerous type 1.5 s
        // later must end back on danger at full volume, not stuck part way through a fade.
        MusicManager.instance.SwitchMusic(MusicManager.MusicType.NonDangerous);
        Seconds(1.5f);
        MusicManager.instance.CheckSwitchMusic();
        Seconds(2.5f);
        Assert.Same(MusicManager.instance.danger, player.clip);
        Assert.Equal(1f, player.volume, 3);
    }

    [Fact]
    public void StoredMuteSettingsApply()
    {
        // A stored 1 in each key means muted: the music source is muted and the sound-effects
        // mixer's current snapshot is the one named Off.
        PlayerPrefs.SetInt("music", 1);
        PlayerPrefs.SetInt("soundfx", 1);

        MusicManager music = MusicManager.instance;
        Frames(1);

        Assert.True(music.musicPlayer.mute);
        Assert.Equal("Off", music.soundFXMixer.current.name);
    }

    /// <summary>
    /// The three toggles are assigned before SetActive(true) so they are in place when the
    /// component starts. The frame after activation lets it copy the stored prefs onto them.
    /// </summary>
    static Settings MakeSettings(out Toggle music, out Toggle sound, out Toggle continuous)
    {
        GameObject go = Scene.Make("Settings");
        var settings = go.AddComponent<Settings>();
        Scene.Set(settings, "musicToggle", music = Scene.Make("Music", go.transform).AddComponent<Toggle>());
        Scene.Set(settings, "soundFXToggle", sound = Scene.Make("Sound", go.transform).AddComponent<Toggle>());
        Scene.Set(settings, "continousInput", continuous = Scene.Make("Continuous", go.transform).AddComponent<Toggle>());
        go.SetActive(true);
        Frames(1);
        return settings;
    }

    [Fact]
    public void TogglesShowWhatIsStored()
    {
        // With nothing stored, music and sound show off and continuous input shows on.
        MakeSettings(out Toggle music, out Toggle sound, out Toggle continuous);
        Assert.False(music.isOn);
        Assert.False(sound.isOn);
        Assert.True(continuous.isOn);

        EngineHost.Reset();
        // Storing 1 turns the music toggle on but turns the continuous toggle off. The
        // continuous-input key holds the inverse of its toggle, as SetContinuousInput(true)
        // storing 0 also shows.
        PlayerPrefs.SetInt("music", 1);
        PlayerPrefs.SetInt("continuous input", 1);
        MakeSettings(out music, out sound, out continuous);
        Assert.True(music.isOn);
        Assert.False(sound.isOn);
        Assert.False(continuous.isOn);
    }

    [Fact]
    public void MusicAndSoundTogglesStoreAndMute()
    {
        Settings settings = MakeSettings(out Toggle music, out Toggle sound, out _);
        MusicManager manager = MusicManager.instance;

        // On each pass, a toggle's isOn acts as the mute flag. True gives a muted player, the Off
        // snapshot and 1 in both keys; false undoes all three.
        foreach (bool on in new[] { true, false })
        {
            music.isOn = on;
            settings.ToggleMusic();
            sound.isOn = on;
            settings.ToggleSoundFX();
            Assert.Equal(on, manager.musicPlayer.mute);
            Assert.Equal(on ? "Off" : "On", manager.soundFXMixer.current.name);
            Assert.Equal(on ? 1 : 0, PlayerPrefs.GetInt("music"));
            Assert.Equal(on ? 1 : 0, PlayerPrefs.GetInt("soundfx"));
        }
    }

    /// <summary>
    /// Rows: continuous input on stores 0 and a held touch gives 2 steps; off stores 1 and gives 1
    /// step; on with a cancelled touch gives 1 step.
    /// </summary>
    [Theory]
    [InlineData(true, 0, 2, TouchPhase.Stationary)]
    [InlineData(false, 1, 1, TouchPhase.Stationary)]
    [InlineData(true, 0, 1, TouchPhase.Canceled)]
    public void ContinuousInputIsStoredAndHeldSwipesRepeatUntilCanceled(bool on, int stored, int steps, TouchPhase held)
    {
        Settings settings = MakeSettings(out _, out _, out _);
        settings.SetContinuousInput(on);
        Assert.Equal(stored, PlayerPrefs.GetInt("continuous input"));

        // With the keyboard off, the player is moved only by the touches set below. The test waits
        // for the round to start so the swipe is acted on.
        Load(() => Scene.Arrival(keyboard: false));
        Until(() => Game.gameState == Game.GameState.RoundStarted);
        // A touch that begins at x 100 and moves to x 150 is a 50-pixel horizontal swipe, which
        // makes the first step.
        Input.SetTouches(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Began });
        Frames(1);
        Input.SetTouches(new Touch { position = new Vector2(150, 100), phase = TouchPhase.Moved });
        Frames(1);
        // The third touch is either held still or cancelled. A cancel is followed by a frame with
        // no touches at all, so nothing is held during the wait.
        Input.SetTouches(new Touch { position = new Vector2(150, 100), phase = held });
        if (held == TouchPhase.Canceled)
        {
            Frames(1);
            Input.SetTouches();
        }
        // 0.45 s leaves room for one repeat of a held swipe, which is the second step counted when
        // continuous input is on.
        Seconds(0.45f);

        Assert.Equal(steps, LevelManager.instance.steps);
    }

    [Fact]
    public void ResetProgressionGoesBackToLevelOneAndTheMainMenu()
    {
        Settings settings = MakeSettings(out _, out _, out _);
        // A planet group is registered so the reset has one to disable. The unlock then gives the
        // reset progress to undo.
        PlanetGroup.instance = Scene.Make("Planets").AddComponent<PlanetGroup>();
        LevelList.LevelUnlocked(103);

        // After the reset and one frame, the unlocked key is back at 1, entry 102 is locked,
        // LevelSelect is the active scene and the planet group is disabled.
        settings.ResetLevelProgression();
        Frames(1);

        Assert.Equal(1, PlayerPrefs.GetInt("unlocked"));
        Assert.False(LevelList.level[102].unlocked);
        Assert.Equal("LevelSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.False(PlanetGroup.instance.enabled);
    }

    [Fact]
    public void ResetSkinsShowsAMessageForEachRemovedSkin()
    {
        Settings settings = MakeSettings(out _, out _, out _);
        // With no skin equipped, the only message is the one saying there is nothing to remove.
        settings.ResetSkins();
        Frames(1);
        Assert.Equal(new[] { "Nothing to remove." }, Messages());

        EngineHost.Reset();
        settings = MakeSettings(out _, out _, out _);
        PlayerPrefs.SetInt("Equipped Sunglasses", 1);
        PlayerPrefs.SetInt("Equipped A mustache", 1);
        // Messages for removed skins appear over time, so the test waits 1.1 s before reading all
        // three. Five seconds later, every message canvas is gone.
        settings.ResetSkins();
        Seconds(1.1f);

        Assert.Equal(new[] { "Removed Sunglasses.", "Removed Yellow goof paint.", "Removed A mustache." }, Messages());
        Assert.Equal(0, PlayerPrefs.GetInt("Equipped Sunglasses"));
        Assert.Equal(1, PlayerPrefs.GetInt("Equipped Yellow goof paint"));
        Seconds(5f);
        Assert.Null(GameObject.Find("Removed Item Canvas(Clone)"));
    }

    /// <summary>The texts of the removed-skin messages on screen, oldest first.</summary>
    static string[] Messages()
    {
        var texts = new System.Collections.Generic.List<string>();
        var seen = new System.Collections.Generic.List<GameObject>();
        GameObject canvas;
        // GameObject.Find returns one match at a time. Each canvas found is renamed so the next
        // search skips it.
        while ((canvas = GameObject.Find("Removed Item Canvas(Clone)")) != null)
        {
            texts.Add(canvas.GetComponentInChildren<Text>().text);
            canvas.name = "seen";
            seen.Add(canvas);
        }
        // The names are put back so later searches, such as the one for cleared canvases, still
        // find them.
        foreach (GameObject g in seen) g.name = "Removed Item Canvas(Clone)";
        return texts.ToArray();
    }
}
