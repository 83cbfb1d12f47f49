/*
 * A singleton camera with three states. In ProximityPoints it keeps mainNode as the node nearest
 * the player among mainNode's connections and nextNode as the runner-up. It blends their
 * ProximityOffsets by the player's distance to mainNode and eases toward the midpoint of the
 * player and target. In Death it picks a child camera with line of sight to the player, or falls
 * back to ProximityPoints. A target set by SetTarget reverts to the player when its duration runs
 * out.
 */
using UnityEngine;

public class ProximityCamera : MonoBehaviour
{
    public static ProximityCamera instance;
    public CameraState cameraState;
    [SerializeField] private LayerMask deathRaycastMask;
    [SerializeField] private Transform deathCamParent;
    private Transform[] deathCams;
    private Transform chosenDeathCam;

    [Space(10)]
    public ProximityPoint mainNode;
    public ProximityPoint nextNode;
    
    [SerializeField] ProximityOffsets camOffsets = new ProximityOffsets();
    private Actor target;
    private float targetTimeout;

    public enum CameraState
    {
        Intro = 0, ProximityPoints = 1, Death = 2
    }

    private bool distChecked;
    private float _distance;

    /// <summary>
    /// The distance between the two nodes is cached until either setter changes a node and clears
    /// distChecked.
    /// </summary>
    private float distance
    {
        get
        {
            if(distChecked == false)
            {
                _distance = Vector3.Distance(mainNode.transform.position, nextNode.transform.position);
                distChecked = true;
            }
            return _distance;
        }
    }

    private void Awake()
    {
        instance = this;

        int deathCamsLength = deathCamParent.childCount;
        deathCams = new Transform[deathCamsLength];
        for(int i = 0; i < deathCamsLength; i++)
        {
            deathCams[i] = deathCamParent.GetChild(i);
        }

        foreach(Transform child in transform)
        {
            
        }

        // Falls back to any ProximityPoint in the scene. SetMainNode fills in that node's
        // connection distances.
        if (mainNode == null) SetMainNode(FindObjectOfType<ProximityPoint>());
        // Both nodes start as the same point until RefreshActiveNodes picks another.
        if (nextNode == null) SetNextNode(mainNode);
    }

    private void Start()
    {
        target = Game.player;
    }

    public void SetTarget(Actor target, float duration)
    {
        this.target = target;
        targetTimeout = duration;
    }

    /// <summary>
    /// Returns true only when the node actually changes. RefreshActiveNodes relies on this to
    /// search again.
    /// </summary>
    private bool SetMainNode(ProximityPoint point)
    {
        if(point != mainNode)
        {
            mainNode = point;
            mainNode.FullConnectedDistance();
            distChecked = false;
            return true;
        } 
        else
        {
            return false;
        }
    }

    private void SetNextNode(ProximityPoint point)
    {
        if(point != nextNode)
        {
            nextNode = point;
            distChecked = false;
        }
    }

    /// <summary>
    /// A connection nearer than the current closest takes its place, and the old closest becomes
    /// other. Example: main 5, A 3, B 4 gives closest A, then other main, then other B. Main
    /// becomes A, and the search recurses from A.
    /// </summary>
    private void RefreshActiveNodes()
    {
        ProximityPoint closest = mainNode;  // Keeps track of closest node to player so far
        ProximityPoint other = nextNode;

        for(int i = 0; i < mainNode.connectionLength; i++)
        {
            // Connection distances are refreshed one per frame, so this compares values that may
            // be a few frames old.
            if(mainNode.connections[i].playerDistance < closest.playerDistance)
            {
                other = closest;
                mainNode.localIndex = i;
                closest = mainNode.connections[i];
                closest.localIndex = i;
            }
            else if(other == closest || mainNode.connections[i].playerDistance < other.playerDistance || other == null)
            {
                other = mainNode.connections[i];
                other.localIndex = i;
            }
        }

        SetNextNode(other);
        if(SetMainNode(closest))
        {
            RefreshActiveNodes();
        }
    }

    private void SlowDistanceUpdate()
    {
        // mainNode's distance is exact every frame, but only one connection is updated per frame,
        // in round robin.
        mainNode.CalculatePlayerDistance();
        mainNode.SlowConnectedDistance();
    }

    private void UpdateOffsets()
    {
        // t is 1 on mainNode and 0 at the node-to-node distance. For example, d = 2 and distance =
        // 8 give t = 0.75, mostly main's offsets. Lerp clamps t beyond that range.
        float t = 1f - mainNode.playerDistance / distance;
        camOffsets.xOffset = Mathf.Lerp(nextNode.offsets.xOffset, mainNode.offsets.xOffset, t);
        camOffsets.yOffset = Mathf.Lerp(nextNode.offsets.yOffset, mainNode.offsets.yOffset, t);
        camOffsets.zOffset = Mathf.Lerp(nextNode.offsets.zOffset, mainNode.offsets.zOffset, t);
        camOffsets.yawOffset = Mathf.Lerp(nextNode.offsets.yawOffset, mainNode.offsets.yawOffset, t);
        camOffsets.pitchOffset = Mathf.Lerp(nextNode.offsets.pitchOffset, mainNode.offsets.pitchOffset, t);
    }

    private void Update()
    {
        if (targetTimeout > 0f)
        {
            targetTimeout -= Time.deltaTime;
            // When the countdown expires, the target reverts to the player and the timer stops.
            if (targetTimeout <= 0f) SetTarget(Game.player, 0f);
        }

        switch (cameraState)
        {
            case CameraState.Intro:
                
                Quaternion rot = Quaternion.LookRotation(Game.player.transform.position - transform.position, Vector3.up);
                transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime * 2f);
                
                break;

            case CameraState.ProximityPoints:

                RefreshActiveNodes();
                SlowDistanceUpdate();
                UpdateOffsets();

                // When target is the player, this midpoint is the player's position.
                Vector3 newPos = Vector3.Lerp(Game.player.transform.position, target.transform.position, 0.5f);

                newPos += Vector3.right * camOffsets.xOffset;
                newPos += Vector3.up * camOffsets.yOffset;
                // A positive zOffset moves the camera toward −z, behind the point.
                newPos -= Vector3.forward * camOffsets.zOffset;

                transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * 2f);
                // yawOffset is the rotation about X and pitchOffset the rotation about Y. The
                // default 50 tilts the camera 50° down.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(camOffsets.yawOffset, camOffsets.pitchOffset, 0f), Time.deltaTime * 2f);

                break;

            case CameraState.Death:

                if (chosenDeathCam == null)
                {
                    bool camFound = false;
                    int deathCamsLength = deathCams.Length;
                    // The first pass casts 5-unit rays and the second 100-unit rays (5 + 95). The
                    // first camera whose ray hits a Player wins.
                    for (int pass = 0; pass < 2; pass++)
                    {
                        for (int i = 0; i < deathCamsLength; i++)
                        {
                            deathCams[i].LookAt(Game.player.transform.position);

                            if (Physics.Raycast(deathCams[i].transform.position, deathCams[i].forward, out RaycastHit hit, 5f + pass * 95, deathRaycastMask))
                            {
                                if (hit.transform.GetComponent<Player>())
                                {
                                    chosenDeathCam = deathCams[i];
                                    camFound = true;
                                    break;
                                }
                            }
                        }

                        if (camFound) break;
                    }

                    if(chosenDeathCam == null)
                    {
                        // chosenDeathCam stays null here, so entering Death again starts a fresh
                        // search.
                        cameraState = CameraState.ProximityPoints;
                        return;
                    }
                }

                // Once a camera is chosen it is kept. The view eases toward it at a rate of
                // deltaTime while looking straight at the player.
                transform.position = Vector3.Lerp(transform.position, chosenDeathCam.transform.position, Time.deltaTime * 1f);
                transform.LookAt(Game.player.transform.position);


                break;

            default:
                break;
        }
    }
}

[System.Serializable]
public class ProximityOffsets
{
    public float xOffset = 0f;
    public float yOffset = 6f;
    public float zOffset = 3f;
    public float yawOffset = 50f;
    public float pitchOffset = 0f;
}
