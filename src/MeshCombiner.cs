/*
 * Forces a MeshFilter and a MeshRenderer onto any GameObject it is added to.
 */
using UnityEngine;

[ RequireComponent ( typeof(MeshFilter) ) ]
[ RequireComponent ( typeof(MeshRenderer) ) ]
public class MeshCombiner : MonoBehaviour {
    
    public void CombineMeshes () {
    }

}
