using UnityEngine;

/// <summary>
/// A straight stretch of road that starts at this object's position and runs length metres along
/// its forward axis.
/// </summary>
[AddComponentMenu("Freedom/Components/Traffic/Road segment")]
public class RoadSegment : MonoBehaviour
{
    public float length = 10.0f;

    public bool CarsAllowed = true;

    /// <summary>
    /// The player's vehicle while it is on this segment, otherwise null.
    /// </summary>
    public VehiclePlayer Player;

    /// <summary>
    /// The segment's point nearest to the given one; position is its distance from the start.
    /// </summary>
    public Vector3 ClosestPoint(Vector3 point, out float position)
    {
        position = Mathf.Clamp(Vector3.Dot(point - transform.position, transform.forward), 0, length);
        return transform.position + transform.forward * position;
    }
}
