/*
 * Asset type, created from the ScriptableObjects/GameInfo menu entry, that bundles layer masks,
 * prefabs, an audio clip and sprites into one shared asset. It holds data only, filled in through
 * the Inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameInfo_SO", menuName = "ScriptableObjects/GameInfo")]
public class GameInfo_SO : ScriptableObject {
	public LayerMask defaultMask;
	public LayerMask boxMask;
	public LayerMask hackyBoxMask;
	public LayerMask walkableMask;
	public LayerMask pushableCollisionMask;
	public LayerMask enemyDumpedFallRays;
	public LayerMask wobblerMask;
	public LayerMask floorTriggerMask;
	public LayerMask cylinderItemMask;
	public LayerMask floorSwitchMask;

	public GameObject orbPrefab;
	
    public GameObject musicPlayerPrefab;
    
    public GameObject trailPrefab;
    
    public AudioClip water1;

    public Sprite sprite_sunglasses;
    public Sprite sprite_yellowColor;
    public Sprite sprite_redColor;
    public Sprite sprite_blueColor;
    public Sprite sprite_greenColor;
    public Sprite sprite_clownNose;
    public Sprite sprite_mustache;
    public Sprite sprite_headband;
}
