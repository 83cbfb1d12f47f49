/*
 * Keeps a list, without duplicates, of catchable objects overlapping this trigger, squashing
 * squashable ones as they enter and restoring them as they leave. Leaving objects are also
 * reported through OnExitCatchable. Start hooks CheckForCatchables to the end of each player move,
 * but it and OnMoveStart do nothing in this class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CatchableInteractor : MonoBehaviour
{
    /// <summary>
    /// Invoked with the leaving object's GameObject after it is removed from the list.
    /// </summary>
    public Action<GameObject> OnExitCatchable;
    protected List<ICatchable> touchingCatchables = new List<ICatchable>();

	protected virtual void Awake()
    {
	}


	protected virtual void Start()
	{
		// Reads Game.player's Move here, so the player must exist by the time Start runs.
		Game.player.GetComponent<Move>().OnMoveEndEvent += CheckForCatchables;
	}

	public virtual void OnMoveStart()
	{
    }

	public virtual void CheckForCatchables()
	{
	}

	private void OnTriggerEnter(Collider col)
	{
		ICatchable catchable = col.GetComponent<ICatchable>();
		if (catchable != null)
		{
			// The check keeps a repeated entry from being listed twice; squashing still runs on
			// every entry.
			if (!touchingCatchables.Contains(catchable))
			{
				//Track the objects in a list
				touchingCatchables.Add(catchable);
			}

            if (catchable is ISquashable)
            {
				(catchable as ISquashable).GetSquashed();
            }
		}
	}

	public void RemoveFromCatchableList(ICatchable obj)
	{
		// Objects not in the list are ignored.
		if (touchingCatchables.Contains(obj))
		{
			touchingCatchables.Remove(obj);
		}
	}

    private void OnTriggerExit(Collider col)
    {
		ICatchable catchable = col.GetComponent<ICatchable>();
		if (catchable != null)
        {
			RemoveFromCatchableList(catchable);

			if (OnExitCatchable != null)
			{
				OnExitCatchable(col.gameObject);
			}

			if (catchable is ISquashable)
			{
				(catchable as ISquashable).RestoreSquashed(col.gameObject);
			}
		}
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void Update()
	{
	}
}
