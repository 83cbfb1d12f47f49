/*
 * One row in a highscore table. LevelSelectManager assigns its entry, SetText copies the rank,
 * name and score into the row, MyScore tints the row to mark the player's own score, and a press
 * opens the shared HighscoreInfo panel for that entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighscoreButton : MonoBehaviour
{
    public int levelId;
    public Highscores.Entry entry;

    [Space(25f)]
    [SerializeField] private Text rank;
    [SerializeField] private Text username;
    [SerializeField] private Text score;

    public void SetText()
    {
        if (entry != null)
        {
            // A rank of 0 leaves the rank cell blank instead of showing "0".
            if(entry.rank != 0)
            {
                rank.text = entry.rank.ToString();
            }
            else
            {
                rank.text = string.Empty;
            }

            username.text = entry.username;
            score.text = entry.score.ToString();
        }
        else
        {
            rank.text = string.Empty;
            username.text = string.Empty;
            score.text = string.Empty;
        }
    }

    public void MyScore(bool truth=false)
    {
        if (truth)
        {
            Color g;
            // The colour comes from parsing a fixed hex string, and a failed parse leaves the
            // colours unchanged.
            if (ColorUtility.TryParseHtmlString("#25BA00FF", out g))
            {
                username.color = g;
                rank.color = g;
                score.color = g;
            }
        }
        else
        {
            // Passing false resets the row to black, which clears an earlier highlight.
            username.color = Color.black;
            rank.color = Color.black;
            score.color = Color.black;
        }
    }

    public void ButtonPressed()
    {
        // Empty rows with no entry ignore the press.
        if (entry != null)
        {
            HighscoreInfo.instance.ShowInfo(entry);
        }
    }
}
