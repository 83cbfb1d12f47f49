/*
 * A jelly variant of Enemy that plays Jump when its mover begins a move. When caught it returns to
 * Idle and plays particles detached from itself. An Impact death squashes and stops it, then fades
 * its materials.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class JellyEnemy : Enemy
{

    [SerializeField]
    Renderer mesh;
    [SerializeField]
    ParticleSystem pSystem;

    [SerializeField]
    Material eyeFadeMat;
    protected override void OnAwake()
    {
        base.OnAwake();
    }

    protected override void OnStart()
    {
        base.OnStart();
        mover.OnMoveBeginEvent += PlayJumpAnim;
    }

    void PlayJumpAnim()
    {
        animator.CrossFade("Jump", 0.1f);
    }

    protected override void OnGetCaught()
    {
        base.OnGetCaught();
        animator.CrossFade("Idle", 0.25f);
        StartCoroutine(ParticleSystemPlayRoutine());
    }

    IEnumerator ParticleSystemPlayRoutine()
    {
        // The particles are unparented for 1.5 seconds so they stay where the catch happened while
        // the jelly is carried. They are then reattached with their saved local position and a
        // fixed 90 degree x rotation.
        Vector3 lastLocalPos = pSystem.transform.localPosition;
        pSystem.transform.SetParent(null);
        pSystem.Play();
        yield return new WaitForSeconds(1.5f);
        pSystem.transform.SetParent(transform);
        pSystem.transform.localPosition = lastLocalPos;
        pSystem.transform.localRotation = Quaternion.Euler(90, 0, 0);
    }

    public override void Die(MethodOfDeath methodOfDeath)
    {
        if (isDead == false)
        {
            // EnemyTouch and Water add nothing here; base.Die runs for every method, even when the
            // jelly is already dead.
            switch (methodOfDeath)
            {
                case MethodOfDeath.EnemyTouch:
                case MethodOfDeath.Water:
                    break;
                case MethodOfDeath.Impact:

                    // The squash runs only with a squasher present, but the fade starts either
                    // way, after 0.5 seconds and lasting 1 second.
                    if (squasher != null)
                    {
                        squasher.Squash(0.8f, false, false);
                        animator.CrossFadeInFixedTime("Squashed", 0.1f);
                        DisableJoints(true);
                        mover.ForceStopMovement();
                        GetComponent<Collider>().enabled = false;
                    }
                    StartCoroutine(FadeOutMaterialRoutine(1f, 0.5f));
                    break;
                default:
                    break;
            }
        }
        base.Die(methodOfDeath);
    }

    IEnumerator FadeOutMaterialRoutine(float duration = 1f, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        // Needs a child named "JellyEnemy" whose renderer holds at least two materials; slot 1 is
        // swapped for eyeFadeMat.
        Transform objWithRenderer = transform.Find("JellyEnemy");
        Renderer rndr = objWithRenderer.GetComponent<Renderer>();
        Material[] mats = rndr.materials;
        mats[1] = eyeFadeMat;
        rndr.materials = mats;
        print(eyeFadeMat.name);
        Color materialColor = rndr.material.color;
        float materialAlpha = 1f;

        // Alpha drops by deltaTime / duration each frame, using slot 0's colour for both slots; at
        // duration 1 it reaches zero after about one second.
        while (materialAlpha > 0f)
        {
            materialAlpha -= Time.deltaTime / duration;
            materialColor.a = materialAlpha;
            for (int i = 0; i < 2; i++)
            {
                rndr.materials[i].color = materialColor;
            }
            yield return null;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
