/*
 * Player vehicle built on the car vehicle and moved by its Rigidbody rather than the traffic
 * physics, which Update zeroes each frame. Collisions with cars on the TrafficCar layer spawn
 * particles, damp the player's motion, notify the hit car and raise OnVehicleImpact.
 * SetCurrentSegment keeps each road segment's Player link in step with the player's position.
 */
using UnityEngine;

[AddComponentMenu("Freedom/Components/Traffic/Vehicle player")]
public class VehiclePlayer : VehicleCar
{
    public GameObject particleCollision;

    private float velocityLimitAfterCollision = 1f;

    private float limitAfterCollision;

    private Vector3 closestPointToSegment = Vector3.zero;

    private float distanceInSegment;

    private Rigidbody rigidBody;

    public void Reset()
    {
        Setup();
    }

    public override void Setup()
    {
        Collider collider = this.gameObject.GetComponentInChildren<Collider>();
        // Length is taken from the collider's local z scale. The base Setup is not called, so no
        // wheels are looked up and Visible is untouched.
        this.Length = collider.transform.localScale.z;

        this.rigidBody = this.gameObject.GetComponentInChildren<Rigidbody>();
        this.rigidBody.maxAngularVelocity = 10;
    }

    protected override void Update()
    {
        this.Physics.acceleration = 0;
        this.Physics.velocity = 0;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("TrafficCar"))
        {
            float force = collision.relativeVelocity.magnitude;

            if (force > 1 && this.particleCollision != null)
            {
                foreach(ContactPoint contact in collision.contacts)
                {
                    GameObject.Instantiate(particleCollision, contact.point - Vector3.up * 0.5f, Quaternion.FromToRotation(Vector3.up, contact.normal));
                }                
            }

            VehicleCar car = collision.transform.parent.GetComponentInChildren<VehicleCar>();
            if (car != null)
            {
                // Both speeds drop to 7.5 percent, so 10 m/s becomes 0.75 m/s.
                this.rigidbody.velocity *= 0.075f;
                this.rigidbody.angularVelocity *= 0.075f;

                car.OnCollision(collision);

                Notifications<GameObject, float>.Invoke("OnVehicleImpact", collision.transform.parent.gameObject, force);
            }
        }
    }

    public void SetCurrentSegment(RoadSegment segment, Vector3 closest, float distance)
    {
        // The old segment's Player link is cleared first, so the previous segment no longer points
        // at this vehicle; a null segment also resets SegmentPosition to 0.
        if (State.currentRoadSegment != null)
        {
            State.currentRoadSegment.Player = null;
        }

        if (segment == null)
        {
            State.currentRoadSegment = null;
            State.SegmentPosition = 0;
        }
        else
        {
            State.currentRoadSegment = segment;
            State.currentRoadSegment.Player = this;
            State.SegmentPosition = distance;
        }
    }
}
