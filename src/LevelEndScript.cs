using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

//Triggers the emergency exit after the mission is completed
public class LevelEndScript : MonoBehaviour
{
    public System.Action OnPlayerReachedUFO;
    [SerializeField]
    GameObject endScreen;

	// Use this for initialization
	void Awake () 
	{        
        // Registered in Awake so that Start methods elsewhere can already reach it.
        Game.levelEndScript = this;
	}

    void Start()
    {
        OnPlayerReachedUFO += HideGUI;

        // This is a static event that outlives the scene, so OnDestroy must remove this handler.
        RadioactiveCube.OnAllCubesTaken += PlayEndRoutine;
    }

    void HideGUI()
    {
        LevelManager.instance.ShowGUI(false);
    }

    /// <summary>
    /// Signs up in the level list that this level is complete
    /// Refreshes the highscore list
    /// Starts the Endroutine
    /// </summary>
    private void PlayEndRoutine()
    {
        LevelList.LevelUnlocked(LevelManager.instance.id);

        HighscoreManager.Refresh();

        StartCoroutine(EndRoutine());        
    }

    #region MenuRelated
    //End Screen Buttons
    void OnMenuButtonClicked(FinishScreenManager.ButtonToClick buttonThatWasClicked)
    {
        //Anim the UFO according to the button clicked
        Vector3 exitDir = Vector3.left;
        // Restart keeps the default left exit.
        switch (buttonThatWasClicked)
        {
            case FinishScreenManager.ButtonToClick.MainMenu:
                exitDir = Vector3.up;
                break;
            case FinishScreenManager.ButtonToClick.NextLevel:
                exitDir = Vector3.right;
                break;
        }

        //Save if completing world tour to show credits once
        if (LevelManager.instance.levelIndex == Level.Levelindex.Level10)
        {
            PlanetGroup.cameFromBossFight = true;

            //Memory of having done the first time. Determines the flow of the following scenes at PlanetGroup
            if (PlayerPrefs.GetInt("Complete First Time") != -1)
            {
                PlayerPrefs.SetInt("Complete First Time", 1);
            }
        }

        //Anim away the ufo
        Game.ufo.ExitLevel(exitDir);

        //Remove menu screen (no postfx)
        FinishScreenManager.instance.Deactivate();

        //Circletransition and load level
        CameraTransitionManager.instance.CircleEffect(true, 0.25f);

        // Loading waits in the coroutine so the circle transition can play first.
        StartCoroutine(EndSceneRoutine(buttonThatWasClicked));        
    }

    //Wait for the transitioncircle to complete and load the required level
    IEnumerator EndSceneRoutine(FinishScreenManager.ButtonToClick buttonThatWasClicked)
    {
        yield return new WaitForSeconds(1.5f);

        switch (buttonThatWasClicked)
        {
            case FinishScreenManager.ButtonToClick.MainMenu:
                Game.MainMenu();
                break;
            case FinishScreenManager.ButtonToClick.NextLevel:
                Game.NextLevel();
                break;
            case FinishScreenManager.ButtonToClick.PlayAgain:
                Game.RestartImmediately(false);
                break;
        }
    }
    #endregion

    //Unsubscribing
    void OnDestroy()
    {        
        RadioactiveCube.OnAllCubesTaken -= PlayEndRoutine;
    }

    ///Activate Game State end of level. Set runtime timer to false. Set UFO to be louder, move over the player, beam the player and show the endscreen. Subscribe to button presses for control.
    IEnumerator EndRoutine()
    {
        // The state switches before anything else so that effects keyed on game state react at
        // once.
        Game.gameState = Game.GameState.FinishLevel;

        LevelManager.instance.timerRunning = false;

        //Turn the UFO up to max volume
        Game.ufo.SetVolume(0.3f, 3);

        float ufoWaitTime = 0.5f;
        Game.ufo.MoveOverPlayer(ufoWaitTime);
        yield return new WaitForSeconds(ufoWaitTime);
        //UFO Beams the player up
        Game.ufo.BeamThePlayer(1f);

        //Zoom the camera
        float cameraZoomExtraTime = 1.5f;
        ProximityCamera.instance.cameraState = ProximityCamera.CameraState.Intro;
        yield return new WaitForSeconds(cameraZoomExtraTime);

        //Wait for the UFO to finish beaming us up.
        while (!Game.ufo.hasBeamedPlayer)
            yield return null;
        yield return new WaitForSeconds(0.5f);

        if (OnPlayerReachedUFO != null)
        {            
            OnPlayerReachedUFO();
        }

        //SHOW THE END SCREEN
        Instantiate(endScreen, Vector3.zero, Quaternion.identity);

        //Find the finish screen manager.
        FinishScreenManager.instance.OnButtonClicked += OnMenuButtonClicked;

        //Turn off ufo sound
        Game.ufo.SetVolume(0, 3);               
    }

    void Update () 
	{
	
	}
}
