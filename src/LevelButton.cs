/*
 * A level-select entry for levelId. It shows the level number, name and the player's best rank
 * from LevelList, and redraws them on every highscore return from the server. When clicked, it
 * asks LevelSelectManager to show this level's table and moves the yellow highlight from the
 * previously pressed button onto itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    public int levelId;
    /// <summary>
    /// Set by LevelSelectManager when it creates the button, and needed by ButtonClicked.
    /// </summary>
    [HideInInspector] public LevelSelectManager levelSelectManager;

    [Space(25f)]
    [SerializeField] private Text levelNumber;
    [SerializeField] private Text levelText;
    [SerializeField] private Text bestRank;

    public void SetText()
    {
        Level.LevelInfo levelInfo;
        // An id missing from LevelList leaves all three texts as they are.
        if (LevelList.level.TryGetValue(levelId, out levelInfo))
        {
            // The number shown drops the 100 offset, so id 107 shows "7.".
            levelNumber.text = (levelId % 100).ToString() + ".";
            levelText.text = levelInfo.displayName;
            if (levelInfo.myscore != null)
            {
                bestRank.text = "Rank " + levelInfo.myscore.rank.ToString();
            }
            else
            {
                // With no personal entry, only "Rank " is shown, with no number.
                bestRank.text = "Rank ";
            }
        }
    }

    public void SetColor(Color color)
    {
        GetComponent<Image>().color = color;
    }

    public void ButtonClicked()
    {
        // The previous button is reset to white before this one is recorded and turned yellow.
        if (levelSelectManager.lastLevelButtonPressed != null)
        {
            levelSelectManager.lastLevelButtonPressed.SetColor(Color.white);
        }

        levelSelectManager.ShowHighscoreTable(levelId);
        levelSelectManager.lastLevelButtonPressed = this;

        SetColor(Color.yellow);
    }

    private void Start()
    {
        // This subscription is removed in OnDestroy, so destroyed buttons are no longer called.
        HighscoreManager.instance.OnReturnFromServer += SetText;
        SetText();
    }

    private void OnDestroy()
    {
        HighscoreManager.instance.OnReturnFromServer -= SetText;
    }
}
