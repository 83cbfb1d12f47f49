/*
 * Contract for objects that report whether they can be taken and get caught given a parent
 * transform and offset.
 */
using UnityEngine;

public interface ICatchable 
{
    void GetCaught(Transform parent, float offset);
    bool CanBeTaken();
}
