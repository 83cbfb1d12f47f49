/*
 * Animates the renderer's main texture offset each frame: both axes sway by a sine scaled by
 * scrollAmount and drift at scrollSpeed, so at time 10 with defaults the offset is about 2.95 on
 * each axis.
 */
using UnityEngine;

public class WaterScroll : MonoBehaviour {
    Material mat;
    [SerializeField]
    private float scrollAmount = 0.1f;
    [SerializeField]
    private float sinusSpeed = 1f;
    [SerializeField]
    private float scrollSpeed = 0.3f;

    void Awake()
    {
        mat = GetComponent<Renderer>().material;

    }
    void Update()
    { 
        Vector2 offset = new Vector2(Mathf.Sin(Time.time * sinusSpeed) * scrollAmount, Mathf.Sin(Time.time * sinusSpeed) * scrollAmount);
        offset += Vector2.one * Time.time * scrollSpeed;
        mat.SetTextureOffset(Shader.PropertyToID("_MainTex"), offset);
    }
}
