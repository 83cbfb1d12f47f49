/*
 * Throttles highscore downloads. Refresh fetches only once 30 seconds have passed since the last
 * fetch, while ForceRefresh always fetches and restarts that delay. The fetch is Auth.GetRQ, run
 * as a coroutine on a HighscoreManager object that survives scene loads. Highscores describes the
 * JSON that GetRQ parses.
 */
using UnityEngine;
using System;

public class HighscoreManager : MonoBehaviour {
    static float refreshDelay= 30;
    public static float nextUpdate { get; private set; }
    static HighscoreManager _instance;
    public Action OnReturnFromServer;

    public static HighscoreManager instance { 
        get {
            if (_instance == null) {
                var instanceObject = new GameObject("HighscoreManager");
                _instance = instanceObject.AddComponent<HighscoreManager>();
                DontDestroyOnLoad(instanceObject);
                return _instance;
            } else {
                return _instance;
            }
        }
    }

    public static bool alive {
        get { return _instance != null; }
    }

    /// <summary>
    /// nextUpdate starts at zero, so the first Refresh always fetches. Example: ForceRefresh at 10
    /// s sets nextUpdate to 40; a Refresh at 25 s returns early, and one at 40 s fetches.
    /// </summary>
    public static void Refresh() {
        if (!(nextUpdate <= Time.time)) {
            return;
        }
        ForceRefresh();
    }

    public static void ForceRefresh() {
        nextUpdate = Time.time + refreshDelay;
        instance.StartCoroutine(Auth.GetRQ());
    }
}

/// <summary>
/// Serializable so that JsonUtility can fill it; the field names are the JSON keys.
/// </summary>
[Serializable]
public class Highscores {
    [Serializable]
    public class Level {
        public int index;
        public Entry personalBest;
        public Entry[] highscores;
    }
    [Serializable]
    public class Entry {
        public string username;
        public int rank;
        public float timer;
        public int steps;
        public int score;
    }
    public Level[] levels;
}
