using UnityEngine;
using System.Collections.Generic;

public static class LevelList
{    
    public static Dictionary<int, Level.LevelInfo> level;
    public static int levelsUnlocked;

    static LevelList()
    {
        level = new Dictionary<int, Level.LevelInfo>();
        levelsUnlocked = 1;
        Init();
    }    

    public static void Init()
    {        
        //Overwrite with what the user has earned so far
        levelsUnlocked = PlayerPrefs.GetInt("unlocked", 1);

        //Make sure the current progression position is shown
        PlanetGroup.levelSelected = levelsUnlocked - 1;

        //Check through the progression how many levels are unlocked
        AddScene(101, "JellyLand1", "Arrival", true);
        AddScene(102, "JellyLand2", "Fate of Friction",     (levelsUnlocked >= 2));
        AddScene(103, "JellyLand3", "Snug Fit",             (levelsUnlocked >= 3));
        AddScene(104, "JellyLand4", "New Pairs of Eyes",    (levelsUnlocked >= 4));
        AddScene(105, "JellyLand5", "Surf",                 (levelsUnlocked >= 5));
        AddScene(106, "JellyLand6", "Helping Hand",         (levelsUnlocked >= 6));
        AddScene(107, "JellyLand7", "Tower",                (levelsUnlocked >= 7));
        AddScene(108, "JellyLand8", "Sudoku",               (levelsUnlocked >= 8));
        AddScene(109, "JellyLand9", "Highway",              (levelsUnlocked >= 9));
        AddScene(110, "JellyLand10", "Jelly Showdown",      (levelsUnlocked >= 10));
    }

    /// <summary>
    /// Check through the progression if a level should be unlocked. Also saves the progression.
    /// </summary>
    /// <param name="completedLevelId"></param>
    public static void LevelUnlocked(int completedLevelId)
    {
        //Remove the "campaign" part of the id (first 0-2 numbers)
        int levelId = completedLevelId - 100;

        // Replaying an earlier level never lowers progress or sets the unlock state.
        if (levelId >= levelsUnlocked)
        {
            //Servers as a memory latch that a NEW level is unlocked so the planet gm can decide the selection state on next load
            PlanetGroup.selectionState = PlanetGroup.SelectionState.UnlockNewLevel;

            //If we passed a new level id, set that each level 1-11 unlocks the next level
            levelsUnlocked = Mathf.Min(11, levelId + 1);

            //Stay in the last position when you return home after unlocking a new level
            PlanetGroup.levelSelected = levelsUnlocked - 1;

            //Make the wanted level appear
            if (level.ContainsKey(completedLevelId + 1))
            {
                Level.LevelInfo levelinfo = level[completedLevelId + 1];
                if (levelinfo != null)
                {
                    levelinfo.unlocked = true;
                }
            }

            // The progress is written and flushed to disk immediately.
            PlayerPrefs.SetInt("unlocked", levelsUnlocked);
            PlayerPrefs.Save();
        }
    }

    public static void ResetLevelProgression()
    {
        //Set selection state to mainmenu to remove any leftovers of "from boss fight" type flow
        PlanetGroup.selectionState = PlanetGroup.SelectionState.MainMenu;

        PlanetGroup.levelSelected = 0;
        levelsUnlocked = 1;
        PlayerPrefs.SetInt("unlocked", levelsUnlocked);
        PlayerPrefs.Save();
        //Back to base
        PlayerPrefs.SetInt("Complete First Time", 0);        

        //Display the correct unlock status in the user interface
        foreach (KeyValuePair<int, Level.LevelInfo> keyPair in level)
        {
            // The first level always stays unlocked after a reset.
            if (keyPair.Key != 101)
                keyPair.Value.unlocked = false;
            else
                keyPair.Value.unlocked = true;
        }
    }


    public static string CampaignName(Level.Campaign campaign)
    {
        switch (campaign)
        { 
            case Level.Campaign.JellyLand:
                return "Jelly Land";
            case Level.Campaign.Forest:
                return "Forests of Uzar";
            default:
                return string.Empty;
        }
    }

    private static void AddScene(int key, string sceneName, string displayName, bool unlocked)
    {        
        level.Add(key, new Level.LevelInfo(key, sceneName, displayName, unlocked));
    }
}
