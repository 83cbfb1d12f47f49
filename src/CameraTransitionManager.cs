/*
 * A singleton that finds the water, circle and blur effects on its own GameObject. It fades the
 * circle in at start and plays a death effect when the player dies. It also exposes toggles for
 * the circle and the blur.
 */
using UnityEngine;

public class CameraTransitionManager : MonoBehaviour
{
    public static CameraTransitionManager instance;

    public ClosingCircleEffect closingCircleEffect { get; private set; }
    private WaterDeathEffect waterDeathEffect;
    private UnityStandardAssets.ImageEffects.Blur blurEffect;

    private void Awake()
    {
        instance = this;
        waterDeathEffect = GetComponent<WaterDeathEffect>();
        closingCircleEffect = GetComponent<ClosingCircleEffect>();
        blurEffect = GetComponent<UnityStandardAssets.ImageEffects.Blur>();

        // Blur stays off until BlurEffect(true) is called.
        if (blurEffect != null) blurEffect.enabled = false;
    }

    private void Start()
    {
        closingCircleEffect.FadeIn(0f, 1f);
        // The death hook is only attached if the player already exists when Start runs.
        if (Game.player != null) Game.player.OnDeadEvent += PlayDeathEffect;
    }

    void PlayDeathEffect()
    {
        // In water, the water effect starts after 1 s and ramps to 0.2 while the fade runs over 1
        // s. Otherwise the circle closes after a 1 s delay.
        if (Game.player.inWater) waterDeathEffect.Run(1f, 0.2f, 1f);
        else closingCircleEffect.FadeOut(1f, 1f);
    }

    public void CircleEffect(bool fadeOut, float delay = 0f)
    {
        if (fadeOut == true)
        {
            closingCircleEffect.FadeOut(delay, 1f);
        }
        else
        {
            closingCircleEffect.FadeIn(delay, 1f);
        }
    }

    public void BlurEffect(bool enabled)
    {
        blurEffect.enabled = enabled;
    }

    private void Update()
    {
    }
}
