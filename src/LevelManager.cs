/*
 * Holds the current level's settings, step count and play timer behind a static instance set in
 * Awake. Start builds the GUI, hooks the player's move-begin event to count steps and start the
 * timer, sets the music and may show an ad; Update advances the timer, and CalculateScore turns
 * steps and time into points.
 */
using UnityEngine;
using System.Collections;
using System;

public class LevelManager : MonoBehaviour
{
	public static LevelManager instance;
    public static bool firstTimeEntering = true;

    public Level.Campaign campaign;
    public Level.Levelindex levelIndex;
    public MusicManager.MusicType musicType;
    public bool timerRunning;
    public float timer;
    public int steps;

    [SerializeField]
    GameObject gui;
    GameObject guiInstance;

    public int id
    {
        get
        {
            return Level.Id(campaign, levelIndex);
        }
    }

    void Awake()
	{               
        LevelManager.instance = this;
	}

    private GameInfo_SO gameInfo;
    void Start()
	{
        gameInfo = Resources.Load<GameInfo_SO>("GameInfo_SO");
        HighscoreManager.Refresh();

        if (gui != null)
        {
		    guiInstance = Instantiate(gui, Vector3.zero, Quaternion.identity);
        }
        else
        {
            Debug.LogError("No GUI assigned");
        }

        //Count steps and start the timer when the player moves
        if (Game.player != null)
        {
            // Subscribed only when Game.player is set by the time this Start runs; otherwise steps
            // and the timer never change.
            Game.player.mover.OnMoveBeginEvent += IncreaseStepAmount;
            Game.player.mover.OnMoveBeginEvent += OnPlayerMoveBegin;
        }

        if (MusicManager.instance != null)
        {
            //Set music and soundfx constantly
            MusicManager.instance.CheckSwitchMusic();
        }                

        // Goes through ShowAdIfTime, so an ad plays only once the AdManager's interval has passed.
        AdManager.instance.ShowAdIfTime();
    }

    public System.Action<Transform> OnLandAfterPunched;

    #region NumberOfSteps
    void IncreaseStepAmount()
    {
        steps++;
    }
    #endregion

    public void ShowGUI(bool truth)
    {
        guiInstance.SetActive(truth);
    }

    #region Score
    public int CalculateScore()
    {
        int score = 10000;

        // Example: 50 steps and 30.4 seconds give 10000 - 500 - 304 = 9196; the result is floored
        // at 0.
        score -= steps * 10;
        score -= Mathf.RoundToInt(timer * 10);

        return Mathf.Max(0, score);
    }
    #endregion
    
    /// <summary>
    /// Restarts the current scene (after any given amount of seconds. Default = 0)
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    IEnumerator RestartAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // RestartImmediately is called with its default, so it may also show an ad.
        Game.RestartImmediately();
    }
    
    public void RestartLevel(float delay = -1)
    {
        // The default of -1, and any delay up to 0.001, restart at once.
        if (delay > 0.001f)
        {
            StartCoroutine(RestartAfterDelay(delay));
        }
        else
        {
            Game.RestartImmediately();
        }        
    }

    public void RunPunchLandEvent(Transform objThatLanded)
    {
        if (OnLandAfterPunched != null)
        {
            OnLandAfterPunched(objThatLanded);
        }
    }

    void OnPlayerMoveBegin()
    {
        // The timer starts only on a move made while the round is running; nothing here stops it.
        if (Game.gameState == Game.GameState.RoundStarted)
        {
            if (!timerRunning)
            {
                timerRunning = true;
            }
        }
    }

    void Update()
	{
        if (timerRunning)
        {
            timer += Time.deltaTime;
        }
    }
}
