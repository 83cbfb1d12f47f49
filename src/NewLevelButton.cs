/*
 * Shows one level on a Unity level-select screen and starts that level, looking up its locked
 * state and scene name in LevelList.level by levelId. Starting hides the planet group, runs a
 * camera circle effect and then loads the scene, at most once per button. Hide and Show share a
 * single fade slot, so a new fade stops the running one. The unlock sequence shakes the button,
 * reveals it, notifies listeners and returns the planet group to level selection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class NewLevelButton : MonoBehaviour
{
    /// <summary>
    /// Recomputed from the serialized campaign and level on every read; it is the key for each
    /// LevelList.level lookup.
    /// </summary>
    public int levelId => Level.Id(campaign,level);

    [SerializeField] private Level.Campaign campaign = Level.Campaign.JellyLand;
    [SerializeField] private Level.Levelindex level;

    [SerializeField] private GameObject unlockParticleSystem;

    public AudioClip planetExplosionClip;
    public AudioClip lowRumblingClip;

    private SpriteRenderer spriteRenderer;
    private TextMesh lockedText;
    private MeshRenderer lockedMesh;

    private Coroutine levelStartRoutine;

    public System.Action<NewLevelButton, Level.Levelindex> OnLevelUnlocked;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        lockedText = GetComponentInChildren<TextMesh>();
        // Requires a child TextMesh, because its MeshRenderer is taken from that same child.
        lockedMesh = lockedText.GetComponent<MeshRenderer>();
    }

    private void Start()
    {
        // Locked levels are drawn black with the locked text shown; unlocked ones keep the
        // sprite's colour.
        if (!LevelList.level[levelId].unlocked)
        {
            spriteRenderer.color = Color.black;
            lockedMesh.enabled = true;
        }
    }

    private IEnumerator StartLevelRoutine()
    {
        PlanetGroup.instance.HideAll();
        // The scene loads about 1.5 s after StartLevel: 0.5 s after hiding, then 1 s for the
        // circle effect.
        yield return new WaitForSeconds(0.5f);

        CameraTransitionManager.instance.CircleEffect(true);
        yield return new WaitForSeconds(1f);

        RunLevel();
    }

    public void StartLevel()
    {
        Level.LevelInfo levelInfo = LevelList.level[levelId];
        if (levelInfo != null)
        {
            if (levelInfo.unlocked)
            {
                // levelStartRoutine is never reset, so repeated calls start the sequence only
                // once.
                if(levelStartRoutine == null)
                    levelStartRoutine = StartCoroutine(StartLevelRoutine());
            }
        }
    }

    private void RunLevel()
    {
        LevelManager.firstTimeEntering = true;
        SceneManager.LoadScene(LevelList.level[levelId].sceneName);
    }

    private Coroutine fadeCoroutine;
    public void Hide()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeRoutine(0f, 0.5f));
    }

    public void Show()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeRoutine(1f, 0.5f));
    }

    public void PlayUnlockSequence()
    {
        StartCoroutine(UnlockRoutine());
    }

    private IEnumerator FadeRoutine(float targetAlpha, float duration = 0.5f)
    {
        Color startColor = spriteRenderer.color;
        Color endColor = startColor;
        endColor.a = targetAlpha;

        Color startTextColor = lockedText.color;
        Color endTextColor = startTextColor;
        endTextColor.a = targetAlpha;

        float timer = 0f;
        // Color.Lerp clamps its fraction, so an overshooting last frame still ends on the exact
        // target alpha, e.g. timer 0.52 over 0.5 gives 1.04, used as 1.
        while (timer < duration)
        {
            timer += Time.deltaTime;
            spriteRenderer.color = Color.Lerp(startColor, endColor, timer / duration);
            lockedText.color = Color.Lerp(startTextColor, endTextColor, timer / duration);
            yield return null;
        }
    }

    private IEnumerator UnlockRoutine()
    {
        spriteRenderer.color = Color.black;
        lockedMesh.enabled = true;

        PlanetGroup.instance.titleText.text = "?";
        float shakeMultiplier = 0.1f;

        MusicManager.instance.soundFXPlayer.PlayOneShot(lowRumblingClip);
        Vector3 pos = transform.position;
        float timer = 0f;
        // Shake range grows with time, reaching ±0.2 on each axis at 2 s; each frame starts from
        // pos, so the button doesn't drift.
        while(timer < 2f)
        {
            timer += Time.deltaTime;

            transform.position = pos + transform.forward * Random.Range(-timer * shakeMultiplier, timer * shakeMultiplier);
            transform.position +=  transform.right * Random.Range(-timer * shakeMultiplier, timer * shakeMultiplier);
            yield return null;
        }
        transform.position = pos;

        MusicManager.instance.soundFXPlayer.PlayOneShot(planetExplosionClip);
        // Passes the level index, not levelId, before the particles and colour change.
        OnLevelUnlocked?.Invoke(this, level);
        GetComponentInChildren<ParticleSystem>().Play();
        spriteRenderer.color = Color.white;
        lockedMesh.enabled = false;

        yield return new WaitForSeconds(1);
        PlanetGroup.instance.SetState(PlanetGroup.SelectionState.SelectLevel, false);
    }

    public void Clicked()
    {

    }


}
