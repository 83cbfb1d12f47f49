/*
 * Single water volume that keeps a list of the actors inside it. Trigger entry and exit, or the
 * public add and remove methods, keep that list and each actor's inWater flag in step; only the
 * trigger paths raise OnEnterWater or OnExitWater, and entry also plays a sound. Each frame every
 * tracked actor's velocity is pulled toward the surface height, and the player dies if it strays
 * too far from it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Water : MonoBehaviour
{
    public static Water instance;
    List<Actor> bodiesInWater = new List<Actor>();

    public System.Action<Actor> OnEnterWater;
    public System.Action<Actor> OnExitWater;

    void Awake()
    {
        instance = this;
    }

    void OnTriggerEnter(Collider other)
    {
        Actor actor = other.GetComponent<Actor>();
        if(actor != null)
        {
            if(actor.GetComponent<Collider>())
            {
                actor.GetComponent<Collider>().isTrigger = false;
            }
            
            // Re-entry by an actor already tracked is ignored, so the event and sound fire once
            // per stay.
            if(!bodiesInWater.Contains(actor))
            {
                actor.inWater = true;
                if(OnEnterWater != null) { OnEnterWater(actor); }
                MusicManager.instance.soundFXPlayer.PlayOneShot(Game.player.gameInfo.water1, 0.85f);
                bodiesInWater.Add(actor);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        Actor actor = other.GetComponent<Actor>();
        if(actor != null)
        {
            actor.inWater = false;
            if(OnExitWater != null) { OnExitWater(actor); }
            RemoveActorFromWater(actor);
        }
    }

    public void AddActorToWater(Actor actor)
    {
        // Unlike trigger entry, this adds silently, with no event or sound.
        if (!bodiesInWater.Contains(actor))
        {
            actor.inWater = true;
            bodiesInWater.Add(actor);
        }
    }

    public void RemoveActorFromWater(Actor actor)
    {
        if (bodiesInWater.Contains(actor))
        {
            actor.inWater = false;
            bodiesInWater.Remove(actor);
        }
    }


    void Update()
    {
        foreach (Actor actor in bodiesInWater)
        {
            Vector3 waterLine = actor.transform.position;
            waterLine.y = transform.position.y;
            Vector3 standingPoint = actor.transform.position;
            if(actor.useWaterOffset)
            {
                standingPoint -= Vector3.up;
            }
            // Spring-like pull: an actor 0.2 above the surface loses 0.2 * 20 = 4 units per second
            // of velocity each second; a Player more than 0.4 off the surface, measured from its
            // offset standing point, dies.
            Vector3 wobblingTowardsWater = waterLine - standingPoint;
            actor.rbody.velocity += wobblingTowardsWater * Time.deltaTime * 20;

            //Death?
            if(actor is Player && Mathf.Abs(wobblingTowardsWater.y) > 0.4f)
            {
                (actor as Player).Die(Wobbler.MethodOfDeath.Water);
            }
        }
    }
}
