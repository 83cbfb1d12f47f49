/*
 * Opens the pause menu from a button or the Escape key. The prefab is created only when no live
 * instance is held in the static field, and that instance is reused after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseButton : MonoBehaviour
{
    public static PauseMenu pauseMenuInstance;
    [SerializeField] private GameObject pauseMenuPrefab;

    public void ShowPauseMenu()
    {
        if (pauseMenuInstance == null)
        {
            GameObject g = Instantiate(pauseMenuPrefab);
            pauseMenuInstance = g.GetComponentInChildren<PauseMenu>();
        }

        pauseMenuInstance.ShowPauseMenu();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ShowPauseMenu();
        }
    }
}
