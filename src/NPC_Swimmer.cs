/*
 * Holds a set of waypoint transforms and picks the next target either at random, avoiding the
 * current point, or in array order with wrap-around.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class NPC_Swimmer : MonoBehaviour
{
	public Transform[] waypoints;
	protected Transform nextTarget;

	public Action OnReachedWaypoint;

	protected Transform GetRandomWaypoint(Transform currentPoint)
	{
		Transform waypoint = null;
		if (waypoints.Length == 0)
			return waypoint;
		// Random picks are rerolled until they give a non-null waypoint that differs from
		// currentPoint; the difference is not required when there is only one waypoint.
		while (waypoint == null || (waypoint == currentPoint && waypoints.Length > 1))
		{
			waypoint = waypoints[UnityEngine.Random.Range(0, waypoints.Length)];
		}
		return waypoint;
	}

	protected Transform GetNextWaypoint(Transform currentPoint)
	{
		Transform nextWaypoint = null;
		int len = waypoints.Length;

		// A null currentPoint starts from waypoints[0], so the result is waypoints[1]. A
		// currentPoint that is not in the array yields null.
		if (currentPoint == null) { currentPoint = waypoints[0]; }

		for (int i = 0; i < len; i++)
		{
			if (waypoints[i] == currentPoint)
			{
				int index = i + 1;
				// The index wraps: with three waypoints and the current one at index 2, the next
				// is index 0.
				if ((i + 1) == waypoints.Length) { index = 0; }
				nextWaypoint = waypoints[index];
				break;
			}
		}
		return nextWaypoint;
	}
}
