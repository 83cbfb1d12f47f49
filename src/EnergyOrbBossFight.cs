/*
 * Boss-fight variant of the energy orb: when caught it flies into the boss instead of the gate.
 * FlyToBoss lifts the orb one unit, then chases a point one unit above the boss, calls Boss.GetOrb
 * and hides the orb. Hitting a boss collider on the way triggers a single particle burst and a
 * sound.
 */
using UnityEngine;
using System.Collections;

public class EnergyOrbBossFight : EnergyOrb, ISquashable
{

    public Boss boss;
    public ParticleSystem particles_energyHit;

    private ParticleSystem particleInstance;
    private bool hasHitBoss;
    private Vector3 restingPos;

    public AudioClip hitBossClip;

    protected override void OnAwake()
    {
        base.OnAwake();

        // One particle instance is created per orb and kept inactive until the hit.
        particleInstance = Instantiate(particles_energyHit);
        particleInstance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same guard, camera and event as the base version, but the gate flight is replaced by
    /// FlyToBoss.
    /// </summary>
    public override void GetCaught(Transform parent, float offset)
    {
        if (taken) return;

        taken = true;
        ProximityCamera.instance.SetTarget(this, 1.5f);

        takenByPlayer.Invoke();

        if (particles != null)
        {
            particles.Play();
        }

        StartCoroutine(FlyToBoss());
    }

    IEnumerator FlyToBoss()
    {
        //move up then fly to boss

        restingPos = transform.position;
        Vector3 fromPos = transform.position;
        animator.CrossFadeInFixedTime("OrbRestoreSquash", 0.15f);

        float timer = 0.0f;
        while(timer < 0.5f)
        {
            timer += Time.deltaTime;
            // timer * 2 maps the 0.5 second rise onto a lerp factor from 0 to 1.
            transform.position = Vector3.Lerp(fromPos, fromPos + Vector3.up, timer * 2);
            yield return null;
        }


        fromPos = transform.position;
        timer = 0.0f;
        float maxTime = 1f;
        while (timer < maxTime)
        {
            timer += Time.deltaTime;
            // The boss position is read every frame, so the orb tracks a moving boss for the full
            // second.
            transform.position = Vector3.Lerp(fromPos, boss.transform.position + Vector3.up, timer / maxTime);
            yield return null;
        }

        boss.GetOrb();
        Disappear();
    }

    void EmitParticles()
    {
        // The burst faces from the hit point back toward where the orb rose from.
        Vector3 side = restingPos - transform.position;
        particleInstance.transform.forward = side;
        particleInstance.transform.position = transform.position;

        particleInstance.gameObject.SetActive(true);
        particleInstance.Emit(50);

        // The instance is destroyed after two seconds; hasHitBoss keeps this from running a second
        // time.
        StartCoroutine(DestroyAfterSeconds(particleInstance.gameObject, 2f));
    }

    IEnumerator DestroyAfterSeconds(GameObject obj, float time)
    {
        yield return new WaitForSeconds(time);
        Destroy(obj);
    }


    void OnTriggerEnter(Collider other)
    {
        // Only a caught orb reacts, and only to its first boss hit.
        if (!taken || hasHitBoss)
        {
            return;
        }

        // The Boss is looked up on the hierarchy root, so any child collider of the boss counts.
        Boss b = other.transform.root.GetComponent<Boss>();
        if(b != null)
        {
            hasHitBoss = true;
            EmitParticles();
            MusicManager.instance.soundFXPlayer.PlayOneShot(hitBossClip, 2);
        }
    }

}
