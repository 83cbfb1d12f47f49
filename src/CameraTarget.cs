/*
 * Adds itself to OverviewCamera's cameraTargets in Start when that camera exists; SetTrackable
 * flips its trackable flag.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    public bool trackable = true;

    public void SetTrackable(bool truth)
    {
        trackable = truth;
    }

    private void Start()
    {
        if (OverviewCamera.instance != null)
        {
            OverviewCamera.instance.cameraTargets.Add(this);
        }
    }
}
