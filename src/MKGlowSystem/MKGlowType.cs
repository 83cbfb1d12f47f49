/*
 * Enum choosing between selective and fullscreen glow.
 */
using UnityEngine;
namespace MKGlowSystem {
    public enum MKGlowType { Selective, Fullscreen }
}
