/*
 * Checks progression without loading a scene. LevelList.LevelUnlocked raises the count of unlocked
 * levels and saves it in PlayerPrefs under unlocked, LevelList.Init rebuilds the ten-level list
 * from that save, and LevelManager.CalculateScore turns steps and time into a score. Each test
 * starts from SceneTest's fresh PlayerPrefs folder and a newly built list. These statics are
 * shared by all tests, so the assembly attribute turns off parallel test runs.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>J21: progression through Level and LevelList, and LevelManager's score.</summary>
public class ProgressionTests : SceneTest
{
    [Fact]
    public void CompletingALevelUnlocksTheNextAndSavesIt()
    {
        // Finishing level 101 makes two levels unlocked, opens only 102 and switches the selection
        // state to UnlockNewLevel.
        LevelList.LevelUnlocked(101);

        Assert.Equal(2, LevelList.levelsUnlocked);
        Assert.True(LevelList.level[102].unlocked);
        Assert.False(LevelList.level[103].unlocked);
        Assert.Equal(PlanetGroup.SelectionState.UnlockNewLevel, PlanetGroup.selectionState);

        // Read back from the saved file, as the next run of the game does.
        PlayerPrefs.folder = PlayerPrefs.folder;
        // The count survives a rebuild of the list: after Init, level 102 is unlocked again and
        // levelSelected is 1, one less than the two unlocked levels.
        Assert.Equal(2, PlayerPrefs.GetInt("unlocked"));
        LevelList.level.Clear();
        LevelList.Init();
        Assert.True(LevelList.level[102].unlocked);
        Assert.Equal(1, PlanetGroup.levelSelected);
    }

    [Fact]
    public void ReplayingAnEarlierLevelNeverLowersProgress()
    {
        LevelList.LevelUnlocked(104);
        PlanetGroup.selectionState = PlanetGroup.SelectionState.MainMenu;

        // Finishing 104 unlocks five levels. Replaying 102 would give three, so the count stays at
        // five in memory and in the save, and the selection state is left as it was.
        LevelList.LevelUnlocked(102);

        Assert.Equal(5, LevelList.levelsUnlocked);
        Assert.Equal(5, PlayerPrefs.GetInt("unlocked"));
        Assert.Equal(PlanetGroup.SelectionState.MainMenu, PlanetGroup.selectionState);
    }

    [Fact]
    public void TheLastLevelCapsProgressAtEleven()
    {
        // Finishing 110 gives 11 although only ten levels exist, and levelSelected is 10, again
        // one less than the count.
        LevelList.LevelUnlocked(110);

        Assert.Equal(11, LevelList.levelsUnlocked);
        Assert.Equal(10, PlanetGroup.levelSelected);
    }

    [Fact]
    public void ResetKeepsTheFirstLevelUnlocked()
    {
        LevelList.LevelUnlocked(105);

        // Reset brings the count back to 1 and locks every level from 102 to 110.
        LevelList.ResetLevelProgression();

        Assert.Equal(1, LevelList.levelsUnlocked);
        Assert.Equal(1, PlayerPrefs.GetInt("unlocked"));
        Assert.True(LevelList.level[101].unlocked);
        for (int id = 102; id <= 110; id++) Assert.False(LevelList.level[id].unlocked);
    }

    [Fact]
    public void IdsAndCampaignNames()
    {
        // JellyLand ids are 100 plus the level number, so Level3 gives 103 and 110 decodes to
        // Level10.
        Assert.Equal(103, Level.Id(Level.Campaign.JellyLand, Level.Levelindex.Level3));
        Level.GetEnumsFromId(110, out Level.Campaign campaign, out Level.Levelindex index);
        Assert.Equal(Level.Campaign.JellyLand, campaign);
        Assert.Equal(Level.Levelindex.Level10, index);

        Assert.Equal(10, LevelList.level.Count);
        Assert.Equal("JellyLand1", LevelList.level[101].sceneName);
        Assert.Equal("Jelly Showdown", LevelList.level[110].displayName);
        Assert.Equal(110, LevelList.level[110].id);
        Assert.Equal("Jelly Land", LevelList.CampaignName(Level.Campaign.JellyLand));
        Assert.Equal("Forests of Uzar", LevelList.CampaignName(Level.Campaign.Forest));
        Assert.Equal(string.Empty, LevelList.CampaignName(Level.Campaign.None));
    }

    [Theory]
    [InlineData(50, 30.04f, 9200)]
    [InlineData(900, 200f, 0)]
    public void ScoreIsTenThousandLessTenAStepAndTenASecond(int steps, float timer, int score)
    {
        // The manager is created on a bare GameObject without loading a scene.
        var manager = new GameObject("LevelManager").AddComponent<LevelManager>();
        manager.steps = steps;
        manager.timer = timer;

        Assert.Equal(score, manager.CalculateScore());
    }
}
