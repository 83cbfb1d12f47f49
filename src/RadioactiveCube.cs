/*
 * Radioactive cube collectible that ends the level when it is caught. Catching it runs the base
 * catch, then, if a LevelManager exists and the level is not already finishing, sets the
 * FinishLevel state, fires the static OnAllCubesTaken, plays the whistle and sets
 * LevelManager.firstTimeEntering. A PushableCube entering or leaving its trigger plays the squash
 * or restore animation.
 */
using UnityEngine;

public class RadioactiveCube : Collectible, ISquashable
{
    public static System.Action OnAllCubesTaken;

    public static RadioactiveCube instance;

    public AudioClip whistleSound;

    protected override void OnAwake()
    {
        base.OnAwake();
        // The static instance refers to whichever cube awoke last.
        instance = this;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public void GetSquashed()
    {
        animator.CrossFadeInFixedTime("RadioactiveCubeSquash", 0.15f);
    }

    public void RestoreSquashed(GameObject catchable)
    {
        if (!taken)
        {
            if (catchable == gameObject)
            {
                animator.CrossFadeInFixedTime("RadioactiveCubeRestoreSquash", 0.15f);
            }
        }
    }

    protected override void Disappear()
    {
        // Only this object's own renderer and collider are looked up, not the cached child
        // renderer.
        GetComponent<MeshRenderer>().enabled = false;
        GetComponent<Collider>().enabled = false;
    }

    public override void GetCaught(Transform parent, float offset)
    {
        // The base call hides the cube through the Disappear override and disables this component.
        base.GetCaught(parent, offset);

        // The FinishLevel check keeps the level-end steps from repeating once the state is set.
        if (LevelManager.instance != null && Game.gameState != Game.GameState.FinishLevel)
        {
            Game.gameState = Game.GameState.FinishLevel;

            if (OnAllCubesTaken != null)
            {
                OnAllCubesTaken();
            }

            MusicManager.instance.soundFXPlayer.PlayOneShot(whistleSound);
            LevelManager.firstTimeEntering = true;
        }

        ParticleSystem p = GetComponentInChildren<ParticleSystem>();
        if(p != null)
        {
            p.Play();
        }
    }

    protected void OnTriggerEnter(Collider col)
    {
        PushableCube pc = col.GetComponent<PushableCube>();
        if (pc != null)
        {
            GetSquashed();
        }
    }

    protected override void OnTriggerExit(Collider col)
    {
        // The base call keeps touchingPlayer updated when the player leaves.
        base.OnTriggerExit(col);

        PushableCube pc = col.GetComponent<PushableCube>();
        if (pc != null)
        {
            RestoreSquashed(gameObject);
        }
    }

}
