/*
 * Builds the level select scene in code and drives its menus through their button handlers.
 * LevelSelect registers a builder under "LevelSelect" and loads that scene: Planets builds the
 * ring of ten planets, with the camera, panels and highscore rows, and List builds the flat level
 * list. Static state is set before loading so the scene starts from it:
 * PlanetGroup.selectionState, levelSelected and cameFromBossFight, unlocked levels, PlayerPrefs
 * values and per-level highscore tables filled by Table. The cases then call handlers such as
 * SelectButtonPressed and let time pass so that panel fades and scene changes can finish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J18 the level select (PlanetGroup, NewLevelButton) and J19 the level list (LevelSelectManager, LevelButton, HighscoreButton, HighscoreInfo), on a "LevelSelect" scene.</summary>
public class MenuTests : SceneTest
{
    static RectTransform Rect(string name, Transform parent) => Scene.Make(name, parent).AddComponent<RectTransform>();

    static CanvasGroup Group(string name, Transform parent) => Scene.Make(name, parent).AddComponent<CanvasGroup>();

    /// <summary>
    /// Each of the row's rank, username and score fields is given its own child Text, assigned by
    /// field name.
    /// </summary>
    static HighscoreButton Row(string name, Transform parent)
    {
        GameObject go = Scene.Make(name, parent);
        var row = go.AddComponent<HighscoreButton>();
        foreach (string field in new[] { "rank", "username", "score" }) Scene.Set(row, field, Scene.Text(field, go.transform));
        return row;
    }

    static HighscoreInfo Info(Transform parent)
    {
        // The CanvasGroup is what the highscore detail view fades; its texts and click sound are
        // assigned by field name.
        GameObject go = Scene.Make("Highscore Info", parent);
        go.AddComponent<CanvasGroup>();
        var info = go.AddComponent<HighscoreInfo>();
        foreach (string field in new[] { "user", "rank", "score", "time", "steps" }) Scene.Set(info, field, Scene.Text(field, go.transform));
        Scene.Set(info, "clickSound", go.AddComponent<AudioSource>());
        return info;
    }

    /// <summary>The level select: the camera in the middle of ten planets, the menus' panels, the highscore rows.</summary>
    static PlanetGroup Planets()
    {
        GameObject canvas = Scene.Make("Canvas");
        Info(canvas.transform);
        GameObject camera = Scene.Make("Main Camera");
        var cam = camera.AddComponent<UnityEngine.Camera>();
        camera.AddComponent<ClosingCircleEffect>();
        // A new Material is set on the WaterDeathEffect so that the camera effect has a material
        // to use.
        Scene.Set(camera.AddComponent<WaterDeathEffect>(), "mat", new Material());
        camera.AddComponent<CameraTransitionManager>();

        GameObject go = Scene.Make("Planets");
        var group = go.AddComponent<PlanetGroup>();
        Scene.Set(group, "positionPlacer", Scene.Make("Placer", go.transform).transform);
        // With distance 10, every planet must end up 10 units from the origin.
        Scene.Set(group, "distance", 10f);
        Scene.Set(group, "cam", cam);
        var planets = new NewLevelButton[10];
        for (int i = 0; i < 10; i++)
        {
            GameObject planet = Scene.Make("Planet " + (i + 1));
            planet.AddComponent<SpriteRenderer>();
            Scene.Box(planet, Vector3.zero, new Vector3(2, 2, 0.2f));
            planets[i] = planet.AddComponent<NewLevelButton>();
            // The enum is cast from i + 1, so planet index 0 is level 1 and index 9 is level 10.
            Scene.Set(planets[i], "level", (Level.Levelindex)(i + 1));
            GameObject locked = Scene.Make("Locked", planet.transform);
            locked.AddComponent<TextMesh>();
            // The lock label starts hidden.
            locked.AddComponent<MeshRenderer>().enabled = false;
            Scene.Make("Explosion", planet.transform).AddComponent<ParticleSystem>();
            planets[i].planetExplosionClip = new AudioClip { name = "explosion" };
            planets[i].lowRumblingClip = new AudioClip { name = "rumbling" };
            planet.SetActive(true);
        }
        Scene.Set(group, "planets", planets);
        group.titleText = Scene.Text("Title", canvas.transform);
        foreach (string field in new[] { "loginButton", "logoutButton", "titleBox", "highscorePanel", "largeTitleBox", "smallTitleBox", "selectButton", "startButton" })
        {
            // These fields take plain RectTransforms, each a child of the canvas.
            Scene.Set(group, field, Rect(field, canvas.transform));
        }
        foreach (string field in new[] { "topPanelGroup", "botPanelGroup", "mainMenuPanelGroup", "levelInspectionPanel", "loginPanel", "settingsPanel" })
        {
            // These panels take CanvasGroups; the cases read their alpha through Panel to see
            // which menu is showing.
            Scene.Set(group, field, Group(field, canvas.transform));
        }
        var panel = (RectTransform)Scene.Get(group, "highscorePanel");
        // Ten rows under highscorePanel are the table's ten visible places; the separate local row
        // holds the locally stored best.
        for (int i = 0; i < 10; i++) Row("Row " + i, panel);
        Scene.Set(group, "localEntry", Row("Local", canvas.transform));
        Scene.Set(group, "endCampaignPopupPanel", Scene.Make("Campaign End", canvas.transform));
        Scene.Set(group, "butHowPanel", Scene.Make("But How", canvas.transform));
        ((GameObject)Scene.Get(group, "endCampaignPopupPanel")).SetActive(false);
        ((GameObject)Scene.Get(group, "butHowPanel")).SetActive(false);
        // Everything is switched on together only after every field is set.
        Scene.Activate(canvas, camera, go);
        return group;
    }

    static void LevelSelect(System.Action build)
    {
        // The builder replaces any earlier one under the same name, and Load then builds the scene
        // from it. One frame lets it start.
        Scene.builders["LevelSelect"] = build;
        Scene.Load("LevelSelect");
        Frames(1);
    }

    static CanvasGroup Panel(string field) => (CanvasGroup)Scene.Get(PlanetGroup.instance, field);

    [Fact]
    public void FromTheMainMenuToInspectingALevelAndStartingIt()
    {
        LevelList.LevelUnlocked(101);
        PlanetGroup.selectionState = PlanetGroup.SelectionState.MainMenu;
        LevelSelect(() => Planets());
        PlanetGroup group = PlanetGroup.instance;
        var planets = (NewLevelButton[])Scene.Get(group, "planets");
        for (int i = 0; i < 10; i++)
        {
            Vector3 p = planets[i].transform.position;
            // Ten planets spaced evenly round a circle of radius 10, each 36 degrees further on;
            // index 2, for example, faces 72 degrees.
            Assert.Equal(10f, p.magnitude, 3);
            Assert.Equal(i * 36f, Quaternion.LookRotation(p).eulerAngles.y, 1);
        }
        Seconds(1f);
        Assert.Equal(1f, Panel("mainMenuPanelGroup").alpha);

        // After LevelUnlocked(101), starting the selection lands on level 2 and shows its title.
        group.StartLevelSelection();
        Seconds(0.5f);
        Assert.Equal(PlanetGroup.SelectionState.SelectLevel, PlanetGroup.selectionState);
        Assert.Equal("2. Fate of Friction", group.titleText.text);

        group.SelectButtonPressed();
        Seconds(0.6f);
        Assert.Equal(PlanetGroup.SelectionState.InspectLevel, PlanetGroup.selectionState);
        Assert.Equal(1f, Panel("levelInspectionPanel").alpha, 2);

        group.StartLevel();
        Seconds(1.6f);
        Assert.Equal("JellyLand2", SceneManager.GetActiveScene().name);
        // Starting the level loads JellyLand2 as a first visit. GoneObjectListens, given
        // OnReturnFromServer, must report false.
        Assert.True(LevelManager.firstTimeEntering);
        Assert.False(GoneObjectListens(HighscoreManager.instance.OnReturnFromServer));
    }

    [Fact]
    public void ALockedLevelShowsAQuestionMarkAndDoesNotStart()
    {
        // Index 4 is the fifth planet, which is still locked.
        PlanetGroup.levelSelected = 4;
        PlanetGroup.selectionState = PlanetGroup.SelectionState.SelectLevel;
        LevelSelect(() => Planets());
        Frames(2);
        Assert.Equal("?", PlanetGroup.instance.titleText.text);
        var planets = (NewLevelButton[])Scene.Get(PlanetGroup.instance, "planets");
        // A locked planet shows "?" as its title and is drawn black. StartLevel must leave the
        // active scene unchanged after two seconds.
        Assert.Equal(Color.black, planets[4].GetComponent<SpriteRenderer>().color);

        PlanetGroup.instance.StartLevel();
        Seconds(2f);
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BackGoesBackFromEachState()
    {
        PlanetGroup.selectionState = PlanetGroup.SelectionState.SelectLevel;
        LevelSelect(() => Planets());
        PlanetGroup group = PlanetGroup.instance;
        var states = new List<PlanetGroup.SelectionState>();
        // Each step calls a handler, waits 0.6 seconds for the transition and records the state it
        // leads to.
        void Step(System.Action act)
        {
            act();
            Seconds(0.6f);
            states.Add(PlanetGroup.selectionState);
        }

        Step(group.SelectButtonPressed);
        Step(group.BackButtonPressed);
        Step(group.LoginButtonPressed);
        Assert.Equal(1f, Panel("loginPanel").alpha, 2);
        Step(group.BackButtonPressed);
        Step(group.BackButtonPressed);
        Step(group.SettingsButtonPressed);
        Assert.Equal(1f, Panel("settingsPanel").alpha, 2);
        Step(group.BackButtonPressed);

        // From InspectLevel and LoginScreen, Back returns to SelectLevel; from SelectLevel and
        // Settings, it returns to MainMenu.
        Assert.Equal(new[]
        {
            PlanetGroup.SelectionState.InspectLevel, PlanetGroup.SelectionState.SelectLevel,
            PlanetGroup.SelectionState.LoginScreen, PlanetGroup.SelectionState.SelectLevel,
            PlanetGroup.SelectionState.MainMenu, PlanetGroup.SelectionState.Settings,
            PlanetGroup.SelectionState.MainMenu,
        }, states);
    }

    /// <summary>
    /// Scores fall as rank rises; rank 11, for example, scores 9890, and steps and timer both equal
    /// the rank.
    /// </summary>
    static Highscores.Entry Entry(string user, int rank) =>
        new Highscores.Entry { username = user, rank = rank, score = 10000 - rank * 10, steps = rank, timer = rank };

    static void Table(int id, int rows, int myRank)
    {
        Level.LevelInfo level = LevelList.level[id];
        level.highscores.Clear();
        // The row at myRank is named "me". myscore is set only when myRank is positive and is null
        // otherwise.
        for (int i = 1; i <= rows; i++) level.highscores.Add(Entry(i == myRank ? "me" : "player" + i, i));
        level.myscore = myRank > 0 ? Entry("me", myRank) : null;
    }

    [Fact]
    public void InspectingFillsTheTenRowsAndTheLocalBest()
    {
        // Twelve entries with "me" at rank 11; PlayerPrefs "score101" gives the local best for the
        // level at index 0.
        Table(101, 12, 11);
        PlayerPrefs.SetInt("score101", 9321);
        PlanetGroup.levelSelected = 0;
        PlanetGroup.selectionState = PlanetGroup.SelectionState.SelectLevel;
        LevelSelect(() => Planets());

        PlanetGroup.instance.SelectButtonPressed();

        var panel = (RectTransform)Scene.Get(PlanetGroup.instance, "highscorePanel");
        HighscoreButton[] rows = panel.GetComponentsInChildren<HighscoreButton>();
        // Only ten rows are shown: places 1 to 9 fill the first nine rows, and the tenth row shows
        // "me" at rank 11 instead of place 10.
        Assert.Equal("player9", rows[8].entry.username);
        Assert.Equal("me", rows[9].entry.username);
        Assert.Equal("11", ((Text)Scene.Get(rows[9], "rank")).text);
        // The player's own row has a coloured username, while the others stay black.
        Assert.NotEqual(Color.black, ((Text)Scene.Get(rows[9], "username")).color);
        Assert.Equal(Color.black, ((Text)Scene.Get(rows[0], "username")).color);
        var local = (HighscoreButton)Scene.Get(PlanetGroup.instance, "localEntry");
        Assert.Equal("9321", ((Text)Scene.Get(local, "score")).text);
    }

    [Fact]
    public void AfterAnUnlockTheNewPlanetsSequencePlays()
    {
        // Unlocking 102 and then loading puts the group straight into UnlockNewLevel.
        LevelList.LevelUnlocked(102);
        LevelSelect(() => Planets());
        var planets = (NewLevelButton[])Scene.Get(PlanetGroup.instance, "planets");
        var unlocked = new List<Level.Levelindex>();
        PlanetGroup.instance.OnLevelUnlocked += unlocked.Add;
        Assert.Equal(PlanetGroup.SelectionState.UnlockNewLevel, PlanetGroup.selectionState);

        Seconds(2.2f);
        // After 2.2 seconds the unlock event has named Level3, planet index 2 has played its
        // explosion once and turned white. One more second returns the group to SelectLevel on
        // that level.
        Assert.Equal(new[] { Level.Levelindex.Level3 }, unlocked);
        Assert.Equal(1, planets[2].GetComponentInChildren<ParticleSystem>().plays);
        Assert.Equal(Color.white, planets[2].GetComponent<SpriteRenderer>().color);
        Seconds(1f);

        Assert.Equal(PlanetGroup.SelectionState.SelectLevel, PlanetGroup.selectionState);
        Assert.Equal("3. Snug Fit", PlanetGroup.instance.titleText.text);
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void ComingBackFromTheBossFightOffersTheSunglassesThenTheCampaignEndOnce(bool equip, int stored)
    {
        // Both flags are set before loading, so the scene starts on the return from the boss
        // fight.
        PlanetGroup.cameFromBossFight = true;
        PlayerPrefs.SetInt("Complete First Time", 1);
        LevelSelect(() => Planets());
        var popup = (GameObject)Scene.Get(PlanetGroup.instance, "endCampaignPopupPanel");

        Object.FindObjectOfType<EquipPanel>().ClickEquipButton(equip);

        // Equip stores 1 and Decline stores 0. Either way the campaign end popup appears, and
        // "Complete First Time" becomes -1 so the popup is shown only once.
        Assert.Equal(stored, PlayerPrefs.GetInt("Equipped Sunglasses"));
        Assert.True(popup.activeInHierarchy);
        Assert.Equal(-1, PlayerPrefs.GetInt("Complete First Time"));
        // The "But how" choice hides the popup, shows its panel and clears cameFromBossFight.
        PlanetGroup.instance.CampaignEndButtonClicked("But how");
        Assert.False(popup.activeInHierarchy);
        Assert.True(((GameObject)Scene.Get(PlanetGroup.instance, "butHowPanel")).activeInHierarchy);
        Assert.False(PlanetGroup.cameFromBossFight);
    }

    // ---- J19 the level list --------------------------------------------------------------------

    static LevelSelectManager List(out Transform highscores)
    {
        GameObject canvas = Scene.Make("Canvas");
        Info(canvas.transform);
        var manager = canvas.AddComponent<LevelSelectManager>();
        // The level button becomes a prefab carrying an Image and three Text fields; the manager
        // creates one copy per level.
        GameObject button = EngineHost.MakePrefab(Scene.Make("Level Button"));
        button.AddComponent<Image>();
        var levelButton = button.AddComponent<LevelButton>();
        foreach (string field in new[] { "levelNumber", "levelText", "bestRank" }) Scene.Set(levelButton, field, Scene.Text(field, button.transform));
        // The highscore row prefab is made from the same Row helper used by the level select.
        GameObject row = EngineHost.MakePrefab(Row("Highscore Row", null).gameObject);
        row.SetActive(true);
        Scene.Set(manager, "levelButtonPrefab", button);
        Scene.Set(manager, "HighscoreEntryPrefab", row);
        GameObject content = Scene.Make("Level Content", canvas.transform);
        content.AddComponent<VerticalLayoutGroup>();
        Scene.Set(manager, "levelContent", content.transform);
        Scene.Set(manager, "highscoreContent", highscores = Scene.Make("Highscore Content", canvas.transform).transform);
        Scene.Set(manager, "levelInfo", Scene.Text("Level Info", canvas.transform));
        Scene.Set(manager, "loginScreen", Group("Login Screen", canvas.transform));
        Scene.Set(manager, "loginButton", Scene.Make("Login", canvas.transform));
        Scene.Set(manager, "logoutButton", Scene.Make("Logout", canvas.transform));
        button.SetActive(true);
        Scene.Activate(canvas);
        return manager;
    }

    [Fact]
    public void TheListShowsTenLevelsAndAClickShowsThatLevelsTable()
    {
        // Level id 103 is shown on the third button, the one at index 2.
        Table(103, 12, 11);
        LevelSelectManager manager = null;
        Transform highscores = null;
        LevelSelect(() => manager = List(out highscores));
        LevelButton[] buttons = manager.GetComponentsInChildren<LevelButton>();
        Assert.Equal(10, buttons.Length);
        Assert.Equal("3.", ((Text)Scene.Get(buttons[2], "levelNumber")).text);
        Assert.Equal("Snug Fit", ((Text)Scene.Get(buttons[2], "levelText")).text);
        // The best rank comes from myscore, here rank 11.
        Assert.Equal("Rank 11", ((Text)Scene.Get(buttons[2], "bestRank")).text);

        buttons[0].ButtonClicked();
        // Clicking one button and then another moves the highlight: the first goes back to white
        // and only the last clicked is yellow.
        buttons[2].ButtonClicked();
        Frames(1);

        Assert.Equal(Color.white, buttons[0].GetComponent<Image>().color);
        Assert.Equal(Color.yellow, buttons[2].GetComponent<Image>().color);
        HighscoreButton[] rows = highscores.GetComponentsInChildren<HighscoreButton>();
        // Of the twelve entries, ten rows are shown, with "me" at rank 11 in the last row, marked
        // in colour.
        Assert.Equal(10, rows.Length);
        Assert.Equal("me", rows[9].entry.username);
        Assert.NotEqual(Color.black, ((Text)Scene.Get(rows[9], "username")).color);

        // Pressing the second row opens the detail view for player2. After 0.6 seconds its canvas
        // group has faded fully in.
        rows[1].ButtonPressed();
        Seconds(0.6f);
        Assert.Equal("player2", ((Text)Scene.Get(HighscoreInfo.instance, "user")).text);
        Assert.Equal(1f, HighscoreInfo.instance.GetComponent<CanvasGroup>().alpha);

        // Play loads the selected level's scene, JellyLand3. GoneObjectListens, given
        // OnReturnFromServer, must again report false.
        manager.PlayButtonPressed();
        Frames(1);
        Assert.Equal("JellyLand3", SceneManager.GetActiveScene().name);
        Assert.False(GoneObjectListens(HighscoreManager.instance.OnReturnFromServer));
    }

    [Fact]
    public void TheOwnRowIsMarkedInPlaceAndTheButtonsFollowTheLogin()
    {
        // With only five entries, all five are shown, and "me" is marked where it stands at rank
        // 2.
        Table(104, 5, 2);
        LevelSelectManager manager = null;
        Transform highscores = null;
        LevelSelect(() => manager = List(out highscores));
        manager.ShowHighscoreTable(104);
        Frames(1);

        HighscoreButton[] rows = highscores.GetComponentsInChildren<HighscoreButton>();
        Assert.Equal(5, rows.Length);
        Assert.NotEqual(Color.black, ((Text)Scene.Get(rows[1], "username")).color);
        var login = (GameObject)Scene.Get(manager, "loginButton");
        Assert.True(login.activeInHierarchy);

        // Giving Auth a session makes the manager swap the buttons on the next frame: Login is
        // hidden and Logout is shown.
        Auth._session = "session=x";
        Frames(1);
        Assert.False(login.activeInHierarchy);
        Assert.True(((GameObject)Scene.Get(manager, "logoutButton")).activeInHierarchy);
    }
}
