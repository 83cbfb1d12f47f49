/*
 * Declares an OnSkinUnlocked event; its constructor and Unity callbacks are empty.
 */
using UnityEngine;
using System;

public class SkinUnlocker : MonoBehaviour 
{    
    public System.Action OnSkinUnlocked;

    public SkinUnlocker()
    {
    }    

    void Awake()
    {
    }

	void Start ()
    {
	}

	void Update ()
    {
	}
}
