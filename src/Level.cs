/*
 * Encodes a campaign and a level number into one int id and back. The id is 100 times the campaign
 * plus the level index, and LevelInfo stores the two enums while deriving its id from them.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Level
{    
    /// <summary>
    /// Creates a complete level id.
    /// </summary>
    /// <param name="campaign"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public static int Id(Campaign campaign, Levelindex level)
    {        
        // Example: JellyLand (1) and Level3 (3) give 103.
        return (100 * (int)campaign) + (int)level;
    }
    
    public static void GetEnumsFromId(int id, out Campaign campaign, out Levelindex level)
    {
        // Example: 103 gives 3 for the level and (103 - 3) / 100 = 1 for the campaign.
        int last2Digits = id % 100;
        int first2Digits = (id - last2Digits) / 100;
        campaign = (Campaign)first2Digits;
        level = (Levelindex)last2Digits;
    }

    /// <summary>
    /// Contains name, availability
    /// </summary>
    [System.Serializable]
    public class LevelInfo
    {
        public Campaign campaign;
        public Levelindex level;
        public string sceneName;
        public bool unlocked;
        public string displayName;
        public Sprite image;
        public Highscores.Entry myscore = null;
        public List<Highscores.Entry> highscores = new List<Highscores.Entry>();

        public LevelInfo()
        { }

        public LevelInfo(int id, string sceneName, string displayName, bool unlocked)
        {
            // The id itself is not stored; the id property rebuilds it from these enums.
            Level.GetEnumsFromId(id, out this.campaign, out this.level);
            this.sceneName = sceneName;
            this.displayName = displayName;
            this.unlocked = unlocked;
        }

        public int id
        {
            get { return Level.Id(campaign, level); }
        }
    }

    public enum Campaign
    {
        /// <summary>
        /// None takes 0, so JellyLand is 1 and Forest is 2 in ids.
        /// </summary>
        None,
        JellyLand,
        Forest
    }

    //Level names
    public enum Levelindex
    {
        /// <summary>
        /// None takes 0, so Level1 through Level10 map to 1 through 10.
        /// </summary>
        None,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
        Level8,
        Level9,
        Level10
    }
}
