/*
 * Shows the pause overlay by turning on its canvas group, setting Time.timeScale to 0 and
 * switching on the camera blur, and hides it by reversing all three. The main menu and restart
 * buttons set timeScale back to 1 first, so the next scene does not start frozen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;

    public void ShowPauseMenu()
    {
        canvasGroup.alpha = 1.0f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        Time.timeScale = 0.0f;
        CameraTransitionManager.instance.BlurEffect(true);
    }

    public void HidePauseMenu()
    {
        canvasGroup.alpha = 0.0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        Time.timeScale = 1.0f;
        CameraTransitionManager.instance.BlurEffect(false);
    }

    public void MainMenuButtonPressed()
    {
        Time.timeScale = 1.0f;
        Game.MainMenu();
    }

    public void RestartButtonPressed()
    {
        Time.timeScale = 1.0f;
        Game.RestartImmediately(true);
    }

    public void ResumeButtonPressed()
    {
        HidePauseMenu();
    }
}
