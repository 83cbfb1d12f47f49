/*
 * A popup with the full details of one highscore entry: user, rank, score, time and steps.
 * HighscoreButton reaches it through the static instance set in Awake. ShowInfo fills the texts,
 * plays a click sound and fades the CanvasGroup in over half a second. Hide fades it out, and
 * Awake calls Hide once so the panel starts hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HighscoreInfo : MonoBehaviour
{
    [SerializeField] private Text user;
    [SerializeField] private Text rank;
    [SerializeField] private Text score;
    [SerializeField] private Text time;
    [SerializeField] private Text steps;

    private CanvasGroup canvasGroup;

    [SerializeField] private AudioSource clickSound;

    public static HighscoreInfo instance;

	public HighscoreInfo ()
	{
	}

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        instance = this;
        // This fade starts from whatever alpha the CanvasGroup has in the scene, but input is
        // blocked at once.
        Hide();
    }

    public void ShowInfo(Highscores.Entry entry)
    {
        user.text = entry.username;
        rank.text = entry.rank.ToString();
        score.text = entry.score.ToString();
        time.text = entry.timer.ToString();
        steps.text = entry.steps.ToString();

        clickSound.Play();

        StartCoroutine(VisibilityRoutine(1.0f, 0.5f));
    }

    public void Hide()
    {
        StartCoroutine(VisibilityRoutine(0.0f, 0.5f));
    }

    IEnumerator VisibilityRoutine(float targetAlpha, float duration=0.5f)
    {
        // Interactivity is switched at the start of the fade, not the end: a panel being hidden
        // stops taking clicks at once, and a panel being shown takes them before it is fully
        // visible.
        if (targetAlpha <= 0.0f)
        {
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        else
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        float alpha = canvasGroup.alpha;
        float timer = 0.0f;

        // The do-while runs at least one step, and Lerp clamps any factor above 1, so the last
        // step sets alpha exactly to the target.
        do
        {
            timer += Time.deltaTime;
            float lerper = timer / duration;
            canvasGroup.alpha = Mathf.Lerp(alpha, targetAlpha, lerper);
            yield return null;
        } while (timer < duration);
    }
}
