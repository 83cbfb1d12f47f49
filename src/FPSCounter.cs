/*
 * Every 0.1 seconds a coroutine started in Start writes one divided by the last frame's duration
 * into the UI text, so a 0.02-second frame shows as "(50 fps)".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    [SerializeField] private Text fpsText;

    private float deltaTime = 0.0f;

    void Awake()
    {

    }

    void Start()
    {
        StartCoroutine(FPSUpdate());
    }

    IEnumerator FPSUpdate()
    {
        while (true)
        {
            float fps = 1.0f / Time.deltaTime;

            fpsText.text = string.Format("({0:0} fps)", fps);
            yield return new WaitForSeconds(0.1f);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
