using UnityEngine;

/// <summary>
/// A traffic vehicle. It drives forward along its transform at Physics.velocity, which its
/// acceleration brings up to cruiseSpeed, and holds still while waitTimeAfterCollision runs down.
/// </summary>
public class Vehicle : MonoBehaviour
{
    public enum Types { CAR }

    public struct VehiclePhysics
    {
        public float velocity;
        public float acceleration;
    }

    public struct VehicleState
    {
        public RoadSegment currentRoadSegment;
        /// <summary>
        /// Distance along the current segment from its start.
        /// </summary>
        public float SegmentPosition;
    }

    public Types vehicleType;

    public float cruiseSpeed = 10.0f;

    public float maxAcceleration = 2.0f;

    public float Length = 4.0f;

    public float waitTimeAfterCollision;

    public VehiclePhysics Physics;

    public VehicleState State;

    private bool visible = true;

    /// <summary>
    /// Shows or hides every renderer of the vehicle.
    /// </summary>
    public bool Visible
    {
        get { return visible; }
        set
        {
            visible = value;
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = value;
            }
        }
    }

    public virtual void Setup()
    {
    }

    public virtual bool CheckRoadForSuitability(RoadSegment segment)
    {
        return true;
    }

    public virtual void OnCollision(Collision collision)
    {
    }

    protected void Update()
    {
        if (waitTimeAfterCollision > 0)
        {
            waitTimeAfterCollision -= Time.deltaTime;
            Physics.velocity = 0;
            Physics.acceleration = 0;
            return;
        }

        Physics.acceleration = Physics.velocity < cruiseSpeed ? maxAcceleration : 0;
        Physics.velocity = Mathf.Min(Physics.velocity + Physics.acceleration * Time.deltaTime, cruiseSpeed);

        float step = Physics.velocity * Time.deltaTime;
        transform.position += transform.forward * step;
        State.SegmentPosition += step;
    }
}
