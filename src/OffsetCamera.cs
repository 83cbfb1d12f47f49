/*
 * Both lifecycle methods are empty, so the component adds no behaviour.
 */
using UnityEngine;

public class OffsetCamera : MonoBehaviour
{
    private void Awake()
    {
        
    }

    private void Update()
    {
        
    }
}
