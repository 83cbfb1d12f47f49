/*
 * A node in the camera graph that holds its connections and offsets and caches its distance to the
 * player. SlowConnectedDistance refreshes one connection per call in round robin.
 * FullConnectedDistance calls it connectionLength times to refresh all of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProximityPoint : MonoBehaviour
{
    [HideInInspector] public int index = -1;
    [HideInInspector] public int localIndex;

    [Space(10)]
    public List<ProximityPoint> connections = new List<ProximityPoint>();
    [HideInInspector] public int connectionLength;

    public ProximityOffsets offsets;
    /// <summary>
    /// This is -1 until CalculatePlayerDistance first runs.
    /// </summary>
    [HideInInspector] public float playerDistance = -1f;
    private int slowIndex;

    private void Awake()
    {
        // The count is fixed in Awake, so entries added to connections later are not visited.
        connectionLength = connections.Count;
    }

    public void CalculatePlayerDistance()
    {
        playerDistance = Vector3.Distance(transform.position, Game.player.transform.position);
    }

    public void SlowConnectedDistance()
    {
        // Needs at least one connection, since index 0 is read even when the list is empty.
        connections[slowIndex].CalculatePlayerDistance();
        if (slowIndex < connectionLength - 1)
        {
            slowIndex++;
        } 
        else
        {
            slowIndex = 0;
        }
    }

    public void FullConnectedDistance()
    {
        for(int i = 0; i < connectionLength; i++)
        {
            SlowConnectedDistance();
        }
    }

    private void Update()
    {
        
    }
}
