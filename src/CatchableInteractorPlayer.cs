/*
 * Decides which touching catchables the player catches, and runs the check on every WhileFalling
 * tick and whenever R is pressed. Each candidate is filtered by its state and by its horizontal
 * distance. When the hole is not down, only a TinyJellyBoss is handed to the catcher transform.
 * When the hole is down, anything that CanBeTaken is caught, and an Enemy among them is remembered
 * in caughtEnemy. FreeCaughtObj and ReleaseEnemy detach that enemy and clear the field, so both
 * need it to be non-null.
 */
using UnityEngine;
using System;

public class CatchableInteractorPlayer : CatchableInteractor {

	public static CatchableInteractorPlayer instance;

	public Action OnCatchEnemy;

	[SerializeField] public Transform enemyCatcherObj = null;

	public Enemy caughtEnemy { get; set; }

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	// Use this for initialization
	protected override void Start () {
		base.Start();

		if (!Game.player.getTopCheck)
			Debug.LogError("No top check on " + name, this);
		if (!Game.player.getBottomCheck)
			Debug.LogError("No bottom check on " + name, this);
		if (!enemyCatcherObj)
			Debug.LogError("No enemy catcher object on " + name, this);

		// Subscribing in Start ties catching to the player's falling ticks.
		Game.player.WhileFalling += CheckForCatchables;
	}
	
	public override void CheckForCatchables()
	{
		if (Game.player.isDead)
			return;

		// After each Remove, i is decremented so the element that shifts into slot i is not
		// skipped.
		for (int i = 0; i < touchingCatchables.Count; i++)
		{
			//Prevent from catching two enemies at once
			if (caughtEnemy && touchingCatchables[i] is Enemy && !(touchingCatchables[i] is TinyJellyBoss))
				continue;

			if(touchingCatchables[i] is Actor)
            {
				if((touchingCatchables[i] as Actor).falling)
                {
					print("Can't catch something that is falling.");
					continue;
				}

                // Actors on layer 2, Unity's Ignore Raycast layer, are never caught.
                if((touchingCatchables[i] as Actor).gameObject.layer == 2)
                {
                    continue;
                }

                //Check if we're punched
                if(Game.player.flyingFromPunch && touchingCatchables[i] is CylinderItem)
                {
                    continue;
                }

				if (touchingCatchables[i] is Enemy && (touchingCatchables[i] as Enemy).isDumped)
				{
					continue;
				}

            }

			// Non-Actor catchables are skipped here, because the distance test needs an Actor's
			// transform.
			if ((touchingCatchables[i] as Actor) == null)
				continue;

			//Check the catchable is close enough to the player
			//clamp the height, so only x / z matters

			Vector3 playerPos = Game.player.transform.position;
			Vector3 catchablePos = (touchingCatchables[i] as Actor).transform.position;

			// Height is flattened before measuring. For example, a player at (0,1,0) and a
			// catchable at (0.1,0,0.1) are about 0.141 apart, which is within 0.2, so the
			// catchable is kept.
			catchablePos.y = playerPos.y;

			float distance = Vector3.Distance(playerPos, catchablePos);

			if (distance > 0.2f)
				continue;

			//Slipping hat logic, if we're in the hole
			if (!Game.player.HoleIsDown(threshold: 0.75f))
			{
				if (touchingCatchables[i] is TinyJellyBoss)
				{
					touchingCatchables[i].GetCaught(enemyCatcherObj, 0f);
					touchingCatchables.Remove(touchingCatchables[i]);
					--i;
				}
			}
			else if (touchingCatchables[i].CanBeTaken())
			{
				// targetMod is passed to GetCaught: it is +0.005 if the top check hits, or -0.005
				// if only the bottom check hits. The top check wins when both hit.
				float targetMod = 0;

				if (Game.player.getTopCheck.Raycast())
				{
					targetMod = 0.005f;
				}
				else if (Game.player.getBottomCheck.Raycast())
				{
					targetMod = -0.005f;
				}

				if ((touchingCatchables[i] as Actor) == null)
					continue;

				if (touchingCatchables[i] is Enemy)
				{
					// Only enemies are stored here; other actors are caught without setting
					// caughtEnemy.
					caughtEnemy = touchingCatchables[i] as Enemy;
				}

				Game.player.UpdateRotatorTargetRotation();
				touchingCatchables[i].GetCaught(enemyCatcherObj, targetMod);
				touchingCatchables.Remove(touchingCatchables[i]);
				--i;
			}
		}
	}

	public void FreeCaughtObj()
	{
		caughtEnemy.transform.SetParent(null);
		caughtEnemy.SetState(Wobbler.State.Free);
		caughtEnemy = null;
	}

	public void ReleaseEnemy(DumpingSlab dumpingSlab)
	{
		caughtEnemy.transform.SetParent(null);
		caughtEnemy.GetSuckedIntoDump(dumpingSlab);
		// Releasing into a dump increments the player's kill count, whereas FreeCaughtObj only
		// returns the enemy to the Free state.
		++Game.player.kills;
		caughtEnemy = null;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.R))
		{
			CheckForCatchables();
		}
	}
}
