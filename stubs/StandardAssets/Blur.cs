// Stand-in of the Standard Assets image effect Blur: a component with nothing to draw; the scripts
// only switch it on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
    }
}
