/*
 * Contract for objects that can be squashed and later restored, given a catchable GameObject.
 */
using UnityEngine;

public interface ISquashable
{
    void GetSquashed();
    void RestoreSquashed(GameObject catchable);
}
