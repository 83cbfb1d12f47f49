/*
 * Base component whose move fields input readers fill each frame.
 */
using UnityEngine;

public class AbstractInput : MonoBehaviour
{
    public float moveX;
    public float moveY;

    public bool moveXDown;
    public bool moveYDown;
}
