/*
 * A swimmer that weaves toward waypoints. Each frame it steers toward the target with a sine sway
 * added sideways and moves on the horizontal plane. Within one unit it raises OnReachedWaypoint,
 * which advances the target.
 */
using UnityEngine;

public class Duck : NPC_Swimmer
{
    [SerializeField]
    float swerveSpeed = 1;
    [SerializeField]
    float swerveAmount = 1;
    [SerializeField]
    float moveSpeed = 10;

    void Start()
    {
        nextTarget = GetNextWaypoint(null);
        OnReachedWaypoint += GoToNextWaypoint;
    }

    void GoToNextWaypoint()
    {
        nextTarget = GetNextWaypoint(nextTarget);
    }

    void DuckGoToWaypoint(Transform waypoint)
    {
        Vector3 dir = waypoint.transform.position - transform.position;

        // The sway runs between -swerveAmount and +swerveAmount, with one cycle about every 6.3 s
        // at swerveSpeed 1.
        float swerveValue = Mathf.Sin(Time.time * swerveSpeed) * swerveAmount;
        dir.Normalize();
        dir += transform.right * swerveValue;
        // dir is not normalized again, so the sway also changes speed.
        dir.y = 0;
        transform.forward = Vector3.Slerp(transform.forward, dir, Time.deltaTime * 1.5f);

        transform.position += dir * moveSpeed * Time.deltaTime;
        

        if(Vector3.Distance(transform.position, waypoint.position) < 1)
        {
            if(OnReachedWaypoint != null)
            {
                OnReachedWaypoint();
            }
        }
    }

    private void Update()
    {
        DuckGoToWaypoint(nextTarget);
    }
}
