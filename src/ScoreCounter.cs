/*
 * Fills and animates the finish screen's score table. Play saves the run to PlayerPrefs if it
 * beats the stored local best, then RefreshInfo fills the personal-best column (index 2) and the
 * world-best column (index 3). After that, RefreshInfoRoutine counts steps, time and score up from
 * zero into column 1 one at a time, making each row taller while it counts. RefreshInfo is called
 * again on highscore returns, and PostFix updates the cached personal entry after a successful
 * post.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScoreCounter : MonoBehaviour
{
    [Space(5f)]
    [SerializeField] private Text[] titleArray;
    [SerializeField] private Text[] stepArray;
    [SerializeField] private Text[] timerArray;
    [SerializeField] private Text[] scoreArray;

    [Space(5f)]
    [SerializeField] private LayoutElement stepLayout;
    [SerializeField] private LayoutElement timerLayout;
    [SerializeField] private LayoutElement scoreLayout;

    public AudioClip countScoreClip;
    public AudioClip countScoreDoneClip;

    [Tooltip("Duration of each of the three items counting")]
    [SerializeField] private float countItemDuration = 0.5f;

    void IsNewLocalScoreBetter()
    {
        LevelManager manager = LevelManager.instance;
        int levelNo = manager.id;

        // Keys join a name and the level id, as in "score103". A missing key counts as 0, so any
        // positive first score is saved, while an equal score is not. The yellow colour marks the
        // personal column as a new best.
        if (LevelManager.instance.CalculateScore() > PlayerPrefs.GetInt("score" + levelNo, 0))
        {
            PlayerPrefs.SetInt("step" + levelNo, manager.steps);
            PlayerPrefs.SetFloat("time" + levelNo, manager.timer);
            PlayerPrefs.SetInt("score" + levelNo, manager.CalculateScore());
            PlayerPrefs.Save();
            titleArray[2].color = Color.yellow;
            stepArray[2].color = Color.yellow;
            timerArray[2].color = Color.yellow;
            scoreArray[2].color = Color.yellow;
        }
    }

    public void Play()
    {
        // The run is saved first so that RefreshInfo's local-best fallback already reads the new
        // values.
        IsNewLocalScoreBetter();
        RefreshInfo();
        StartCoroutine(RefreshInfoRoutine());
    }

    public void RefreshInfo()
    {
        Level.LevelInfo levelInfo;
        int levelNo = LevelManager.instance.id;
        if (LevelList.level.TryGetValue(LevelManager.instance.id, out levelInfo))
        {
            if (levelInfo.myscore != null)
            {
                // A personal score of 0 or less falls back to the PlayerPrefs values and retitles
                // the column "Local Best". When there is no personal entry at all, the column is
                // left untouched.
                if (levelInfo.myscore.score <= 0)
                {
                    stepArray[2].text = PlayerPrefs.GetInt("step" + levelNo, 0).ToString();
                    timerArray[2].text = PlayerPrefs.GetFloat("time" + levelNo, 0).ToString("0.000");
                    scoreArray[2].text = PlayerPrefs.GetInt("score" + levelNo, 0).ToString();
                    titleArray[2].text = "Local Best";
                }
                else
                {
                    stepArray[2].text = levelInfo.myscore.steps.ToString();
                    timerArray[2].text = levelInfo.myscore.timer.ToString("0.000");
                    scoreArray[2].text = levelInfo.myscore.score.ToString();
                }
            }

            //world best
            if (levelInfo.highscores != null)
            {
                // An empty list shows dashes, while a null list shows zeros.
                if (levelInfo.highscores.Count > 0)
                {
                    stepArray[3].text = levelInfo.highscores[0].steps.ToString();
                    timerArray[3].text = levelInfo.highscores[0].timer.ToString("0.000");
                    scoreArray[3].text = levelInfo.highscores[0].score.ToString();
                }
                else
                {
                    stepArray[3].text = "-";
                    timerArray[3].text = "-";
                    scoreArray[3].text = "-";
                }
            }
            else
            {
                stepArray[3].text = "0";
                timerArray[3].text = "0.000";
                scoreArray[3].text = "0";
            }
        }
    }

    /// <summary>
    /// A level with no personal entry yet is left to the highscore refresh that follows the post.
    /// </summary>
    public void PostFix()
    {
        Level.LevelInfo levelInfo;
        if (LevelList.level.TryGetValue(LevelManager.instance.id, out levelInfo))
        {
            Highscores.Entry myscore = levelInfo.myscore;
            int score = LevelManager.instance.CalculateScore();
            // The cached entry is raised only when the new score is higher, so RefreshInfo can
            // show the new best before the server refresh arrives.
            if (myscore != null && score > myscore.score)
            {
                myscore.score = score;
                myscore.timer = LevelManager.instance.timer;
                myscore.steps = LevelManager.instance.steps;
            }
        }
    }

    IEnumerator RefreshInfoRoutine()
    {
        float stepsCounter = 0;
        float timerCounter = 0;
        int scoreCounter = 0;

        //initial size
        stepLayout.flexibleHeight = 1;
        timerLayout.flexibleHeight = 1;
        scoreLayout.flexibleHeight = 1;

        // Timeline per row: grow the row to flexible height 2, wait 0.25 s, count for
        // countItemDuration, wait 0.25 s, then shrink it back to 1 while the next row grows.
        yield return new WaitForSeconds(1);

        StartCoroutine(LerpLayoutElementHeight(stepLayout, 2, 0.5f));

        yield return new WaitForSeconds(0.25f);

        float lerpTimer = 0;
        float targetStepAmount = LevelManager.instance.steps;

        if (QuackTools.cheatScoreboard)
        {
            targetStepAmount = QuackTools.cheatSteps;
        }

        while (lerpTimer < countItemDuration)
        {
            lerpTimer += Time.deltaTime;
            // Lerp clamps a factor past 1, so the final frame shows exactly the target; RoundToInt
            // keeps the step count whole.
            stepsCounter = Mathf.RoundToInt(Mathf.Lerp(0, targetStepAmount, (lerpTimer / countItemDuration)));
            stepArray[1].text = stepsCounter.ToString();
            // The tick clip is started on every frame of the count, not once.
            MusicManager.instance.soundFXPlayer.PlayOneShot(countScoreClip);
            yield return null;
        }

        MusicManager.instance.soundFXPlayer.PlayOneShot(countScoreDoneClip);

        yield return new WaitForSeconds(0.25f);

        StartCoroutine(LerpLayoutElementHeight(stepLayout, 1, 0.5f));
        StartCoroutine(LerpLayoutElementHeight(timerLayout, 2, 0.5f));

        yield return new WaitForSeconds(0.25f);

        lerpTimer = 0;

        // The timer target stays at 0 when there is neither a cheat board nor a player.
        float targetTimerAmount = 0;

        if (QuackTools.cheatScoreboard)
        {
            targetTimerAmount = QuackTools.cheatBonus;
        }
        else if (Game.player)
        {
            targetTimerAmount = LevelManager.instance.timer;
        }

        while (lerpTimer < countItemDuration)
        {
            lerpTimer += Time.deltaTime;
            timerCounter = Mathf.Lerp(0, targetTimerAmount, (lerpTimer / countItemDuration));
            MusicManager.instance.soundFXPlayer.PlayOneShot(countScoreClip);
            timerArray[1].text = timerCounter.ToString("0.000");
            yield return null;
        }

        MusicManager.instance.soundFXPlayer.PlayOneShot(countScoreDoneClip);

        yield return new WaitForSeconds(0.25f);

        StartCoroutine(LerpLayoutElementHeight(timerLayout, 1, 0.5f));
        StartCoroutine(LerpLayoutElementHeight(scoreLayout, 2, 0.5f));

        yield return new WaitForSeconds(0.25f);

        lerpTimer = 0;

        int targetScoreAmount = 0;

        if(QuackTools.cheatScoreboard)
        {
            targetScoreAmount = QuackTools.cheatScore;
        }
        else
        {
            targetScoreAmount = LevelManager.instance.CalculateScore();
        }

        while (lerpTimer < countItemDuration)
        {
            lerpTimer += Time.deltaTime;
            // The cast truncates: a target of 1000 at factor 0.4995 shows 499, and the last frame
            // reaches 1000.
            scoreCounter = (int)Mathf.Lerp(0, targetScoreAmount, (lerpTimer / countItemDuration));
            scoreArray[1].text = scoreCounter.ToString();
            MusicManager.instance.soundFXPlayer.PlayOneShot(countScoreClip);
            yield return null;
        }

        MusicManager.instance.soundFXPlayer.PlayOneShot(countScoreDoneClip);

        yield return null;
    }

    /// <summary>
    /// The height animates from the current flexibleHeight, not from a fixed start.
    /// </summary>
    IEnumerator LerpLayoutElementHeight(LayoutElement target, float height, float duration)
    {
        float t = 0;
        float startHeight = target.flexibleHeight;
        while (t < duration)
        {
            t += Time.deltaTime;
            target.flexibleHeight = Mathf.Lerp(startHeight, height, t / duration);
            yield return null;
        }
    }
}
