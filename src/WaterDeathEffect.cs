/*
 * A full-screen effect driven by two shader floats, water amount and fade. Run starts two
 * coroutines after the same delay: water ramps from 0 to endValue over 1 s, and fade ramps from 0
 * to 1 over fadeDuration. Both write the material and the matching field. Update pushes the fields
 * to the material every frame, and OnDisable zeroes the material's parameters.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class WaterDeathEffect : MonoBehaviour
{
    [SerializeField] Material mat = null;

    private int waterEffectID;
    private int fadeID;

    [Range(0f, 1f)] public float waterEffect;
    [Range(0f, 1f)] public float fadeEffect;

    private void Start()
    {
        waterEffectID = Shader.PropertyToID("_WaterEffectAmount");
        fadeID = Shader.PropertyToID("_Fade");
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if(mat != null) Graphics.Blit(source, destination, mat);
    }

    public void Run(float delay = 0f, float endValue = 1f, float fadeDuration = 1f)
    {
        // The water ramp always lasts 1 s. endValue applies only to water, and the fade uses its
        // default of 1.
        StartCoroutine(RunRoutine((float returnedWaterValue) => { waterEffect = returnedWaterValue; }, 1f, waterEffectID, delay, endValue));
        StartCoroutine(RunRoutine((float returnedFadeValue) => { fadeEffect = returnedFadeValue; }, fadeDuration, fadeID, delay));
    }
    IEnumerator RunRoutine(System.Action<float> value, float duration, int id, float delay = 0f, float endValue = 1f)
    {
        yield return new WaitForSeconds(delay);
        
        float timer = 0f;
        while(timer < duration)
        {
            timer += Time.deltaTime;
            // With Run(1, 0.2, 1), after 1 s water goes 0 → 0.2 over 1 s while fade goes 0 → 1
            // over 1 s.
            float effect = Mathf.Lerp(0f, endValue, timer / duration);
            if (mat != null) mat.SetFloat(id, effect);
            value(effect);
            yield return null;
        }
    }

    

    private void OnDisable()
    {
        if (mat == null) return;
        // Zeroes both parameters so the material does not keep the last values once the effect is
        // disabled.
        mat.SetFloat(waterEffectID, 0f);
        mat.SetFloat(fadeID, 0f);
    }

    private void Update()
    {
        // R runs the effect with defaults: no delay, and water and fade both go 0 → 1 over 1 s.
        if (Input.GetKeyDown(KeyCode.R))
        {
            Run();
        }

        // The fields drive the material every frame, in edit mode too, when one is assigned.
        if (mat == null) return;
        mat.SetFloat(waterEffectID, waterEffect);
        mat.SetFloat(fadeID, fadeEffect);
    }
}
