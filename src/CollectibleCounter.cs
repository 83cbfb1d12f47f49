/*
 * Registers itself as the static instance in Awake, so the most recently awakened counter wins,
 * and caches its Animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectibleCounter : MonoBehaviour {
    [SerializeField] Text cubeTextCounter;
    [SerializeField] Text orbTextCounter;
    public static CollectibleCounter instance;
    Animator animator;

    // Use this for initialization
    void Awake() {
        animator = GetComponent<Animator>();
        instance = this;
    }

    void Start() {
    }
}
