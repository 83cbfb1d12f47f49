using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

//Sets letter+color of a new item, or moves the existing item back to the spawner with particles
//Instantiates particle effects when cube spawns but doesnt attatch.
public class ItemSpawner : Actor
{
    /// <summary>
    /// Prefab that is instantiated the first time, and again whenever no spawned object exists.
    /// </summary>
    [SerializeField]
    GameObject prefab;    

    [SerializeField]
    private bool limitOne = true;

    [SerializeField]
    private bool spawnOnStart;

    [SerializeField]
    private bool respawnOnDestroy;

    [SerializeField]
    char letter = 'A';

    [SerializeField]
    public Color color = Color.white;

    [SerializeField]
    ParticleSystem spawnParticles;
    [SerializeField]
    ParticleSystem spawnParticles2;

    public AudioClip boxSpawn;

    GameObject spawnedObject;

    ParticleSystem particleInstance1, particleInstance2;

    /// <summary>
    /// The two particle systems are instantiated once here and reused for every spawn and respawn.
    /// They must exist before Spawn runs below.
    /// </summary>
    protected override void OnStart()
    {        
        //Instantiate particle systems
        particleInstance1 = Instantiate(spawnParticles);
        particleInstance2 = Instantiate(spawnParticles2);

        if (spawnOnStart)
        {
            Spawn();
        }
    }

    /// <summary>
    /// Places the particle system at the given position and plays it, along with its sound if it has one.
    /// </summary>
    /// <param name="particleInstance"></param>
    /// <param name="count"></param>
    /// <param name="pos"></param>
    void SpawnParticlesAt(ParticleSystem particleInstance, int count, Vector3 pos)
    {
        particleInstance.transform.position = pos;                
        particleInstance.Play(true);

        AudioSource a = particleInstance.GetComponent<AudioSource>();
        if (a != null)
        {
            a.Play();
        }
    }

    /// <summary>
    /// Destroys the spawned object in this item spawner if it is in the scene.
    /// </summary>
    public void Despawn()
    {
        if (spawnedObject != null)
        {
            Destroy(spawnedObject);
        }
    }  

    public void Spawn()
    {
        ISpawnable spawnable = null;

        // With limitOne set, an existing object is moved back rather than duplicated. A destroyed
        // object compares equal to null in Unity, so that case takes the fresh-instance branch
        // instead.
        if (limitOne && spawnedObject != null)
        {
            //Compare positions ignoring height
            Vector3 posChange = spawnedObject.transform.position;
            // Height is taken from the spawner, so an object standing over the spawner at a
            // different height still counts as already home.
            posChange.y = transform.position.y;

            //If the spawned object is already at the spawner, return.
            if (Vector3.Distance(posChange, transform.position) < 0.01f)
            {
                return;
            }

            RaycastHit hitinfo;
            // The ray starts half a unit above the object and reaches 0.75 down, so it only finds
            // a switch directly beneath it. The switch is told the object left because the
            // teleport below raises no trigger exit.
            if (Physics.Raycast(spawnedObject.transform.position + Vector3.up * 0.5f, -Vector3.up, out hitinfo, 0.75f, gameInfo.floorSwitchMask))
            {
                FloorSwitch floorSwitch = hitinfo.transform.GetComponent<FloorSwitch>();
                if (floorSwitch != null)
                {
                    floorSwitch.ForceOnTriggerExit(spawnedObject.transform);
                }
            }

            spawnable = spawnedObject.GetComponent<ISpawnable>();

            if (spawnable != null)
            {
                // Runs while the object is still at its old position.
                spawnable.OnAboutToRespawn();
            }

            // The first system plays where the object disappears, and the second plays where it
            // reappears.
            SpawnParticlesAt(particleInstance1, 20, spawnedObject.transform.position);

            //Move!
            spawnedObject.GetComponent<Collider>().enabled = false;
            spawnedObject.transform.position = transform.position;
            spawnedObject.GetComponent<Collider>().enabled = true;


            SpawnParticlesAt(particleInstance2, 20, spawnedObject.transform.position);

            if (spawnable != null)
            {
                spawnable.OnSpawn();
            }

            //Spawned cube!
            MusicManager.instance.soundFXPlayer.PlayOneShot(boxSpawn);
        }
        else
        {
            spawnedObject = Instantiate(prefab, transform.position, prefab.transform.rotation);
            SpawnParticlesAt(particleInstance2, 20, spawnedObject.transform.position);
           
            spawnable = spawnedObject.GetComponent<ISpawnable>();

            // Only pushable cubes carry a letter and color. Other spawnables keep their prefab
            // look.
            if (spawnable is PushableCube)
            {
                (spawnable as PushableCube).SetLetter(letter, color);
            }

            if (spawnable != null)
            {
                spawnable.OnSpawn();
            }

            //Spawned cube!
            MusicManager.instance.soundFXPlayer.PlayOneShot(boxSpawn);
        }
    }

    /// <summary>
    /// Grows the object from zero to full scale over 0.5 seconds. Lerp clamps its factor, so the
    /// last frame ends exactly at one.
    /// </summary>
    IEnumerator ScaleSpawnedObj(Transform obj)
    {
        Vector3 startScale = Vector3.zero;
        Vector3 endScale = Vector3.one;
        float duration = 0.5f;
        float timer = 0;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            obj.localScale = Vector3.Lerp(startScale, endScale, (timer) / duration);
            yield return null;
        }
    }


    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Checked every frame, so a destroyed object is replaced on the next update.
        if (respawnOnDestroy)
        {
            if(spawnedObject == null)
            {
                Spawn();
            }
        }
    }
}
