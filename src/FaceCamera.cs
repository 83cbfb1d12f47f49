/*
 * Each frame, sets the object's forward to the opposite of the main camera's forward, so it faces
 * the camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    private void Awake()
    {
        
    }

    void Start()
    {
        
    }

    void Update()
    {
        transform.forward = -Camera.main.transform.forward;
    }
}
