/*
 * The level-select screen. Start asks for a highscore refresh, creates ten LevelButtons and, one
 * frame later, switches off their layout group. Choosing a level stores its id and rebuilds the
 * highscore list from LevelList. Each server return redraws the table for the stored id, and Play
 * loads that level's scene. Update polls Auth.online to swap the login and logout buttons, and the
 * login screen is toggled through its CanvasGroup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelSelectManager : MonoBehaviour
{
    [SerializeField] private GameObject levelButtonPrefab;
    [SerializeField] private GameObject HighscoreEntryPrefab;

    [Space(10f)]
    [SerializeField] private Transform levelContent;
    [SerializeField] private Transform highscoreContent;

    [Space(10f)]
    [SerializeField] private Text levelInfo;

    [Space(10f)]
    [SerializeField] private CanvasGroup loginScreen;
    [SerializeField] private GameObject loginButton;
    [SerializeField] private GameObject logoutButton;

    /// <summary>
    /// Read and written by LevelButton.ButtonClicked to move the yellow highlight.
    /// </summary>
    public LevelButton lastLevelButtonPressed;

    /// <summary>
    /// A value of 0 means no level is chosen yet, and OnHighscoreUpdate and PlayButtonPressed do
    /// nothing until one is.
    /// </summary>
    int levelId;

    // Use this for initialization
    void Start ()
    {
        HighscoreManager.Refresh();
        HighscoreManager.instance.OnReturnFromServer += OnHighscoreUpdate;

        for (int i = 0; i < 10; i++)
        {
            GameObject g = Instantiate(levelButtonPrefab, levelContent);
            LevelButton levelButton = g.GetComponent<LevelButton>();
            levelButton.levelSelectManager = this;
            // i runs from 0 to 9, giving ids 101 to 110.
            levelButton.levelId = 100 + (i + 1);
            levelButton.SetText();
        }

        // Waiting one frame lets the layout group place the buttons first; after it is disabled,
        // their positions stay where it put them.
        StartCoroutine(DisableVerticalLayoutGroup());
    }

    /// <summary>
    /// Unsubscribes so the long-lived manager does not redraw the table of a destroyed list.
    /// </summary>
    private void OnDestroy()
    {
        HighscoreManager.instance.OnReturnFromServer -= OnHighscoreUpdate;
    }

    IEnumerator DisableVerticalLayoutGroup()
    {
        yield return null;
        levelContent.GetComponent<VerticalLayoutGroup>().enabled = false;
    }

    public void LoginButtonPressed()
    {
        loginScreen.alpha = 1;
        loginScreen.interactable = true;
        loginScreen.blocksRaycasts = true;
    }

    public void HideLoginScreen()
    {
        loginScreen.alpha = 0;
        loginScreen.interactable = false;
        loginScreen.blocksRaycasts = false;
    }

    public void LogoutButtonPressed()
    {
        // The login and logout buttons are not changed here; Update picks up the new state on the
        // next frame.
        Auth.Logout();
    }

    void OnHighscoreUpdate()
    {
        if(levelId != 0)
        {
            ShowHighscoreTable(levelId);
        }
    }

    public void PlayButtonPressed()
    {
        if (levelId != 0)
        {
            SceneManager.LoadScene(LevelList.level[levelId].sceneName);
        }
    }

    public void ShowHighscoreTable(int levelId)
    {
        // The id is stored even when it is not in LevelList, so Play and later refreshes use it as
        // well.
        this.levelId = levelId;

        Level.LevelInfo levelInfo;
        if(LevelList.level.TryGetValue(levelId, out levelInfo))
        {
            this.levelInfo.text = levelInfo.displayName;

            // GetComponentsInChildren also returns the container's own transform, which is skipped
            // here. Destroy takes effect at the end of the frame, so the old rows are still there
            // while the new ones are added.
            Transform[] children = highscoreContent.GetComponentsInChildren<Transform>();

            for(int i = 0; i < children.Length; i++)
            {
                if (children[i] != highscoreContent.transform)
                {
                    Destroy(children[i].gameObject);
                }
            }

            // The player's row is marked only if a personal entry exists and its rank is above 0.
            bool myscore = levelInfo.myscore != null;

            if (myscore)
            {
                if (levelInfo.myscore.rank <= 0)
                {
                    myscore = false;
                }
            }

            bool found = false;

            int count = 0;
            // Rows follow the server order. A row whose username matches the personal entry is
            // marked green. If no match turns up in the first nine rows, the tenth row shows the
            // personal entry instead and the loop stops. For example, with rank 25 and 20 entries,
            // rows 1 to 9 are normal and row 10 shows rank 25. With fewer than ten entries and no
            // match, the player's row is not added.
            foreach (Highscores.Entry e in levelInfo.highscores)
            {
                GameObject g = Instantiate(HighscoreEntryPrefab, highscoreContent);
                HighscoreButton highscoreButton = g.GetComponent<HighscoreButton>();
                highscoreButton.entry = e;

                count++;
                if (myscore)
                {
                    if (!found)
                    {
                        if (e.username == levelInfo.myscore.username)
                        {
                            highscoreButton.MyScore(true);
                            found = true;
                        }
                        else
                        {
                            if (count == 10)
                            {
                                highscoreButton.entry = levelInfo.myscore;
                                highscoreButton.MyScore(true);
                                // SetText is called here because the break skips the SetText at
                                // the end of the loop.
                                highscoreButton.SetText();
                                break;
                            }
                        }
                    }
                }

                highscoreButton.SetText();
            }
        }
    }
    private void Update()
    {
        // Polled every frame, so a login or logout anywhere updates the buttons without an event.
        if (Auth.online)
        {
            loginButton.SetActive(false);
            logoutButton.SetActive(true);
        }
        else
        {
            loginButton.SetActive(true);
            logoutButton.SetActive(false);
        }
    }
}
