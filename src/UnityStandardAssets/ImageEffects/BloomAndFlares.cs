/*
 * Option enums for bloom and lens-flare image effects, each option given an explicit integer
 * value.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public enum LensflareStyle34
    {
        Ghosting = 0,
        Anamorphic = 1,
        Combined = 2
    }

    public enum TweakMode34
    {
        Basic = 0,
        Complex = 1
    }

    public enum HDRBloomMode
    {
        Auto = 0,
        On = 1,
        Off = 2
    }
   
    public enum BloomScreenBlendMode { 
    	Screen = 0,
    	Add = 1
    }
}
