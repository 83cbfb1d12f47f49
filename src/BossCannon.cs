/*
 * A cannon actor that fires only when loaded. Fire plays a sound, triggers the fire animation,
 * clears loaded, spawns the projectile at the spawn point with the prefab's own rotation and plays
 * particles. LoadCannon sets loaded and triggers reload; Fire while unloaded does nothing.
 */
using UnityEngine;

public class BossCannon : Actor
{
    public bool loaded;
    [SerializeField] AudioSource shootSound;
    [SerializeField] GameObject cannonProjectile;
    [SerializeField] Transform spawnPoint;
    public AudioClip reloadClip;

    ParticleSystem pSystem;
    Animator animator;
    int fire;
    int reload;

    protected override void OnAwake()
    {
        animator = GetComponent<Animator>( );
        // Hashed once here, so each trigger skips the string lookup.
        fire = Animator.StringToHash( "fire" );
        reload = Animator.StringToHash( "reload" );
        pSystem = GetComponentInChildren<ParticleSystem>( );
    }

    public void Fire()
    {
        if( loaded )
        {
            AudioClip clip = shootSound.clip;
            shootSound.PlayOneShot( clip, 3f );
            animator.SetTrigger( fire );
            loaded = false;

            Instantiate( cannonProjectile, spawnPoint.position, cannonProjectile.transform.rotation );
            pSystem.Play();
        }
    }

    public void LoadCannon()
    {
        MusicManager.instance.soundFXPlayer.PlayOneShot( reloadClip );
        loaded = true;
        animator.SetTrigger( reload );
    }
}
