/*
 * Updates the step label whenever the player begins a move, reading the count from LevelManager
 * and crossfading into a short StepsBump animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StepCounter : MonoBehaviour 
{
    [SerializeField] private Text stepText;
    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start () 
	{
        Game.player.mover.OnMoveBeginEvent += IncreaseStepText;
	}
    
	void IncreaseStepText() 
	{
        stepText.text = LevelManager.instance.steps.ToString();
        animator.CrossFadeInFixedTime("StepsBump", 0.1f);
	}

    void Update()
    {
        
    }
}
