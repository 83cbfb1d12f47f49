/*
 * On start, if enable is set, ORs Depth into the attached camera's depthTextureMode, keeping modes
 * already requested.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableDepthBuffer : MonoBehaviour
{
    public bool enable = true;

    void Start()
    {
        Set();
    }

    void Set()
    {
        if (enable)
        {
            GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
        }
    }
}
