/*
 * Plays the player's animations by cross-fading its Animator to named states when the UFO, the
 * catch interactor or the cylinder trap interactor raise events. Awake caches components and sets
 * the static instance. Start subscribes the handlers, so it relies on
 * CatchableInteractorPlayer.instance having been set by that component's Awake. Landing picks an
 * upside-down variant when the player is flipped.
 */
using UnityEngine;

public class AnimationPlayer : MonoBehaviour
{
    public static AnimationPlayer instance;

    Animator animator;
    CylindertrapInteractor cylinderTrapInteractor;

    void Awake()
    {
        instance = this;

        // The Animator and the trap interactor are read from the hierarchy root rather than from
        // this object, so this component can sit on a child.
        animator = transform.root.GetComponent<Animator>();
        cylinderTrapInteractor = transform.root.GetComponent<CylindertrapInteractor>();
    }

    // Use this for initialization
    void Start()
    {
        // Only the UFO subscriptions are guarded; the catch and trap subscriptions below run
        // unconditionally.
        if (Game.ufo != null)
        {
            Game.ufo.OnPlayerLand += PlayLandingAnimation;
            Game.ufo.OnPlayerStartFall += PlayFallingAnimation;

        }

        CatchableInteractorPlayer.instance.OnCatchEnemy += PlayCatchAnimation;
        cylinderTrapInteractor.OnGetCylinderTrappedBegin += PlayFallingTrapAnimation;
        cylinderTrapInteractor.OnGetCylinderTrappedEnd += PlayLandingAnimation;
    }

    public void PlayCatchAnimation()
    {
        animator.CrossFade("PlayerCatchSomething", .1f);
    }

    public void PlayFallingAnimation()
    {
        animator.CrossFade("PlayerFalling", .25f);
    }

    public void PlayFallingTrapAnimation()
    {
        animator.CrossFade("PlayerFallingTrap", .25f);
    }

    public void PlayLandingAnimation(float volume)
    {
        // UpsideDown is checked with a 0.9 threshold to choose between "PlayerLand" and
        // "PlayerLand_UpsideDown", and both fade over 0.1 seconds.
        if (!Game.player.UpsideDown(0.9f))
        {
            animator.CrossFade("PlayerLand", .1f);

        }
        else
        {
            animator.CrossFade("PlayerLand_UpsideDown", .1f);
        }
    }
}
