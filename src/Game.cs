using UnityEngine;
using UnityEngine.SceneManagement;

public static class Game
{
    public static Player player;
    public static OverviewCamera overviewCamera;
    public static UFO ufo;
    public static StartPos startPos;
    public static LevelEndScript levelEndScript;
    public static Grid grid = null;
    public static Gate gate;
    //Used for any effects that depend on the game state
    public static GameState gameState;

    public enum GameState
    {
        PreRound,
        RoundStarted,
        PlayerDead,
        FinishLevel
    }        

    public static void MainMenu()
    {
        // UnlockNewLevel is kept so that level selection can show the newly unlocked level.
        if (PlanetGroup.selectionState == PlanetGroup.SelectionState.UnlockNewLevel)
        {
            //Keep the unlock state so the level selection can show the new level
        }
        else if (PlanetGroup.selectionState != PlanetGroup.SelectionState.MainMenu)
        {
            //End up in the wanted planet
            PlanetGroup.levelSelected = LevelManager.instance.id - 101;
            PlanetGroup.selectionState = PlanetGroup.SelectionState.SelectLevel;
        }

        SceneManager.LoadScene("LevelSelect");
    }

    public static void NextLevel()
    {
        //Do nothing if unlocking a new level
        if (PlanetGroup.selectionState == PlanetGroup.SelectionState.UnlockNewLevel)
        {
            MainMenu();
        }              
        else
        {        
            //Loads next level based on positon in the load list. Level selection first.
            int requestedLevelIndex = SceneManager.GetActiveScene().buildIndex + 1;

            LevelManager.firstTimeEntering = true;
            //Loads the level if its there
            if (SceneManager.sceneCountInBuildSettings > requestedLevelIndex)
            {
                SceneManager.LoadScene(requestedLevelIndex);
            }
            else
            {
                //Or returns to the main menu
                MainMenu();
            }
        }
    }

    /// <summary>
    /// Use this to restart when a cube resets for instance, 
    /// so it doesnt interfere with the ad timer
    /// </summary>
    public static void RestartImmediately(bool showAd = true)
    {
        if (showAd)
        {
            AdManager.instance.ShowAdIfTime();
        }

        //Restart
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
    
}
