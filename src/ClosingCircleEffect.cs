/*
 * A full-screen image effect that blits through a material whose _Slider1 and _Distortion are fed
 * each frame from the circle and distortion fields. FadeIn and FadeOut animate circle between 0
 * and 1 in a coroutine, then fire OnFadedIn or OnFadedOut.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class ClosingCircleEffect : MonoBehaviour
{
    [SerializeField] Material mat = null;

    private int circleID;
    private int distortionID;

    public System.Action OnFadedOut, OnFadedIn;

    [Range(0f, 1.5f)] public float circle = 1f;
    [Range(0f, 1f)] public float distortion = 0.07f;

    private void Start()
    {
        // Property IDs are resolved in Start, and Update depends on them.
        circleID = Shader.PropertyToID("_Slider1");
        distortionID = Shader.PropertyToID("_Distortion");
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }

    public void FadeIn(float delay = 0f, float duration = 1f)
    {
        StartCoroutine(FadeRoutine(0f, 1f, duration, delay));
    }

    public void FadeOut(float delay = 0f, float duration = 1f)
    {
        StartCoroutine(FadeRoutine(1f, 0f, duration, delay));
    }

    IEnumerator FadeRoutine(float startValue, float endValue, float duration, float delay = 0f)
    {
        // circle jumps to the start value before the delay, so FadeOut shows a full circle
        // immediately. Fades running at the same time are not cancelled and all write to circle.
        circle = startValue;

        yield return new WaitForSeconds(delay);

        float timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            circle = Mathf.Lerp(startValue, endValue, timer / duration);
            yield return null;
        }

        // An end value below 0.01 counts as faded out. FadeOut ends at 0 and fires OnFadedOut;
        // FadeIn ends at 1 and fires OnFadedIn.
        if (endValue < 0.01f)
        {
            if (OnFadedOut != null) OnFadedOut();
        } 
        else
        {
            if (OnFadedIn != null) OnFadedIn();
        }
    }

    private void Update()
    {
        if(mat != null)
        {
            mat.SetFloat(circleID, circle);
            mat.SetFloat(distortionID, distortion);
        }
    }
}
