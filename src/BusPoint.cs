/*
 * Marks one point of a route with a trigger and reports the player bus's progress through it as
 * notifications. The point moves through Initialized, Crossed, CrossedAndStop and Leaved; this
 * class sets only Initialized and Leaved, and other listeners set the rest. Entering while
 * Initialized sends "OnBusPointEnter". A stop in Crossed sends "OnBusPointStay" on every physics
 * step with its perimeter count. Leaving in CrossedAndStop sends "OnLeaveBusStop".
 */
using UnityEngine;

public class BusPoint : MonoBehaviour {

    public enum BusPointState : byte { Initialized, Crossed, CrossedAndStop, Leaved };

    /// <summary>
    /// Hidden from the Inspector, but as a public field it is still serialized.
    /// </summary>
    [HideInInspector]
    public bool IsStop;
    public int LineNumber;
    public int PointNumber;
    public ParticleSystem busStopParticles;
    public ParticleSystem checkPointParticles;
    public MinimapIcon busPointIcon;

    public Transform accessPointTransform;

    public Transform cameraPosition;

    /// <summary>
    /// Number of perimeter triggers currently touched, kept by BusPointPerimeterDetection; as a
    /// byte, a remove at 0 wraps to 255.
    /// </summary>
    private byte perimeterCollidersEntered;

    private BusPointState state;
    public BusPointState State {
        get { return state; }
        set {

            // Non-stop checkpoints stop emitting once crossed or left, while stops keep their
            // particles; Awake fetches checkPointParticles only for non-stops.
            if(value == BusPointState.Crossed || value == BusPointState.Leaved) {
                if(!IsStop) {
                    checkPointParticles.enableEmission = false;
                }
            }

            state = value;

        }
    }

    //Public API

    public void AddPerimeterPoint() {
        perimeterCollidersEntered++;
    }

    public void RemovePerimeterPoint() {
        perimeterCollidersEntered--;
    }

    //Internal functions

    void Awake() {
        // Setting Initialized goes through the setter but does not touch particles, so it is fine
        // before checkPointParticles is fetched.
        State = BusPointState.Initialized;
        perimeterCollidersEntered = 0;

        if(!IsStop) {
            checkPointParticles = transform.FindChild("FxCheckPoint").GetComponent<ParticleSystem>();
        }

        if(busPointIcon == null) {
            busPointIcon = GetComponent<MinimapIcon>();
        }

        // The check accepts any attached Collider, though the message names a SphereCollider.
        if(collider == null) {
            Debug.LogError("No SphereCollider assigned. Please correct and restart.");
            this.enabled = false;
            return;
        }

    }

    void OnDrawGizmos() {

        if(IsStop) {
            Gizmos.DrawIcon(transform.position, "BusStop.jpg");
            // Stops need accessPointTransform assigned for this gizmo.
            Gizmos.DrawIcon(accessPointTransform.position, "point_person.png");
        }
        else {
            Gizmos.DrawIcon(transform.position, "BusRoutePoint.png");
        }

    }

    void OnTriggerEnter(Collider other) {

        if(State == BusPointState.Initialized) {
            // The tag is checked on the root parent, so any child collider of the bus counts.
            if(GameObjectHelper.FindTagInRootParent(other.gameObject, "Player")) {
                Notifications<BusPoint>.Invoke("OnBusPointEnter", this);
            }
        }

    }

    void OnTriggerStay(Collider other) {

        if(State == BusPointState.Crossed) {
            if(IsStop && GameObjectHelper.FindTagInRootParent(other.gameObject, "Player")) {
                // Sent on every physics step while the player stays inside, carrying the current
                // perimeter count.
                Notifications<BusPoint, byte>.Invoke("OnBusPointStay", this, perimeterCollidersEntered);
            }
        }
    }

    void OnTriggerExit(Collider other) {

        if(State == BusPointState.CrossedAndStop) {
            if(GameObjectHelper.FindTagInRootParent(other.gameObject, "Player")) {
                Notifications.Invoke("OnLeaveBusStop");
                // No trigger handler acts in Leaved, so this point sends nothing further.
                State = BusPoint.BusPointState.Leaved;
            }
        }

    }

}
