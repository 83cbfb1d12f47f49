/*
 * Keeps a flat list of claimed positions, each paired with the Wobbler that claimed it, and
 * answers occupancy queries against it. The Grid registers itself in Game.grid on Awake, and
 * positions match when every axis differs by less than 0.01.
 */
using UnityEngine;
using System.Collections.Generic;


public class GridSlot
{
    public Vector3 pos;
    public Wobbler owner;

    public GridSlot(Vector3 gridPos, Wobbler gridOwner)
    {
        pos = gridPos;
        owner = gridOwner;
    }

    public string Print()
    {
        return "GridSlot at pos " + pos.ToString("0.000") + " Owned by " + owner.name.ToString();
    }
}

public class Grid : MonoBehaviour
{
    public List<GridSlot> slot = new List<GridSlot>();

    void Awake()
    {
        Game.grid = this;
    }

    //Clean all tiles
    public void CleanAllTiles()
    {
        slot.Clear();
    }

    //Compare positions
    public static bool ComparePos(Vector3 pos1, Vector3 pos2)
    {
        // Example: (1, 0, 2.005) and (1, 0, 2) match because each difference is under 0.01.
        if (Mathf.Abs(pos1.x - pos2.x) < 0.01f && Mathf.Abs(pos1.y - pos2.y) < 0.01f && Mathf.Abs(pos1.z - pos2.z) < 0.01f)
        {
            return true;
        }
        return false;
    }

    //Check if a tile is occupied by a certain type.
    public bool CheckTile(Vector3 pos, Wobbler type)
    {                
        for (int i = 0; i < slot.Count; i++)
        {
            // Matches on the owner's runtime class, not the instance, so any Wobbler of the same
            // class counts.
            if (ComparePos(pos, slot[i].pos) && slot[i].owner.GetType() == type.GetType())
            {
                return true;
            }
        }
        return false;
    }

    //Check if a tile is occupied and by what
    public bool CheckTile(Vector3 pos, out Wobbler foundObj)
    {
        foundObj = null;
        for (int i = 0; i < slot.Count; i++)
        {
            // When several slots share a position, the first one in the list is returned.
            if (ComparePos(pos, slot[i].pos))
            {
                foundObj = slot[i].owner;
                return true;
            }
        }
        return false;
    }

    //Claim a position
    public void TakePos(Vector3 pos, Wobbler type)
    {
        GridSlot slotToAdd = new GridSlot(pos, type);
        // No occupancy check is made, so one position can hold several entries.
        slot.Add(slotToAdd);
    }

    //Free up a position
    public void FreePos(Vector3 pos, Wobbler type)
    {
        for (int i = 0; i < slot.Count; i++)
        {
            if (ComparePos(slot[i].pos, pos) && slot[i].owner == type)
            {
                slot.RemoveAt(i);
                // Steps back so the entry that shifted into index i is checked too; every matching
                // entry of that owner is removed.
                i--;
            }
        }
    }
}
