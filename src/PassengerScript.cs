/*
 * Animates one passenger walking onto or off the bus as a per-frame state machine. Entering or
 * Quitting first waits a given time in a coroutine, then sets the passenger state and resets the
 * walk to Idle. Update then walks the passenger toward an access point with GoTo. When entering,
 * it continues to the bus access point, sends OnPassengerEntered and hides the mesh. When
 * quitting, it sends OnPassengerQuitted and moves to End. SetInfo fills in the identity fields in
 * the same way as the plain Passenger class.
 */
using System;
using System.Collections;
using UnityEngine;

public class PassengerScript : MonoBehaviour
{
    public enum StatePassenger{
        Waiting,
        Entering,
        Travelling,
        Quiting,
        End,
    }

    public enum SpecialFeature
    {
        None,
        Pregnant,
        Handicapped,
    }

    public enum StateAnimationPassenger
    {
        Idle,
        ToAccessPoint,
        Ending,
    };

    /// <summary>
    /// Arrival radius in world units; GoTo returns a squared distance, so it is compared with 0.01.
    /// </summary>
    private const float minDist = 0.1f;
    public Transform myTransform;
    public Vector3 direction;
    public Vector3 currentPos;
    private string id;
    private int satisfaction;
    private int origin;
    private int destination;

    private Transform accessPointTransform;
    private Transform busAccessTransform;
    private Vector3 exitPoint;
    private PassengerScript.StatePassenger state;
    private PassengerScript.StateAnimationPassenger animationState;
    private SkinnedMeshRenderer meshRenderer;
    private bool bSegmentBegan;
    /// <summary>
    /// Walking speed in world units per second: at 2 and a frame time of 0.02 s, each step moves
    /// 0.04 units.
    /// </summary>
    public float velocityFactor = 2f;

    public void SetInfo(string ID, int origin, int destination){
        id = ID;
        // Also renames the GameObject to the passenger's ID.
        name = ID;
        satisfaction = 0;
        this.origin = origin;
        this.destination = RandomHelper.IntInterval(origin + 1, destination + 1);
    }

    public string ID{
        get{
            return id;
        }
    }

    public int Origin{
        get{
            return origin;
        }
    }
    public int Destination{
        get{
            return destination;
        }
    }

    public int Satisfation
    {
        get
        {
            return satisfaction;
        }
    }
    public StatePassenger State
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
        }
    }

    public void FeelSlowDown(){
        
    }
    public void FeelAcceleration(){

    }

    /// <summary>
    /// Stores both targets, then starts the delayed walk. Nothing moves until the coroutine sets
    /// the state to Entering after timeInterval seconds.
    /// </summary>
    public void Entering(Transform accessPointTransform, Transform busTransform, float timeInterval)
    {
        this.accessPointTransform = accessPointTransform;
        busAccessTransform = busTransform;
        StartCoroutine(Enter(timeInterval));
    }

    /// <summary>
    /// The passenger is placed at the exit transform at once but only starts walking toward
    /// postExitTransform after t seconds.
    /// </summary>
    public void Quitting(Transform exitPosition, Transform postExitTransform, Vector3 exitPoint, int t)
    {
        myTransform.position = exitPosition.position;
        myTransform.rotation = exitPosition.rotation;
        accessPointTransform = postExitTransform;
        this.exitPoint = exitPoint;
        StartCoroutine(Quit(t));
    }

    private IEnumerator Quit(int t)
    {
        yield return new WaitForSeconds(t);
        // The mesh is shown again before walking off, because reaching the bus while entering hid
        // it.
        meshRenderer.enabled = true;
        State = PassengerScript.StatePassenger.Quiting;
        animationState = PassengerScript.StateAnimationPassenger.Idle;
    }

    /// <summary>
    /// Takes one step from the position cached at the start of the frame toward the target and
    /// returns the squared distance measured before that step. With b2d set, both heights are
    /// ignored, so only the ground distance counts.
    /// </summary>
    public float GoTo (Vector3 targetPosition, bool b2d)
    {
        float sqrDistance;
        Vector3 fromPosition = this.currentPos;
        if (b2d) {
            fromPosition.y = 0f;
            targetPosition.y = 0f;
        }
        this.direction = targetPosition - fromPosition;
        sqrDistance = this.direction.sqrMagnitude;
        this.direction.Normalize();
        this.myTransform.position = this.currentPos + (this.direction * Time.deltaTime) * this.velocityFactor;
        // The vertical component is dropped only after the move, so the facing stays level even
        // when the step itself climbs or descends.
        this.direction.y = 0f;
        // The passenger is turned to face the walking direction only on the first step of each
        // segment, not on every frame.
        if (this.bSegmentBegan) {
            this.myTransform.forward = this.direction;
            this.bSegmentBegan = false;
        }
        return sqrDistance;
    }

    private void Awake()
    {
        this.meshRenderer = this.GetComponentInChildren<SkinnedMeshRenderer>();
        this.myTransform = this.transform;
        // Loop wrap mode keeps the walking clip repeating until the mesh is hidden or the state
        // changes.
        this.animation.wrapMode = WrapMode.Loop;
    }

    private IEnumerator Enter(float wait)
    {
        yield return new WaitForSeconds(wait);
        this.State = PassengerScript.StatePassenger.Entering;
        this.animationState = PassengerScript.StateAnimationPassenger.Idle;
    }

    private void Update()
    {
        // currentPos must be refreshed before GoTo, which steps from this cached value and not
        // from the live transform.
        this.currentPos = this.myTransform.position;
        if ((this.State == PassengerScript.StatePassenger.Entering) || (this.State == PassengerScript.StatePassenger.Quiting))
        {
            // The Idle frame only starts the walk animation and marks a new segment; movement
            // begins on the next frame.
            if (this.animationState == PassengerScript.StateAnimationPassenger.Idle)
            {
                this.animationState = PassengerScript.StateAnimationPassenger.ToAccessPoint;
                this.bSegmentBegan = true;
                this.animation.Play("walking");
            }
            else if (this.animationState == PassengerScript.StateAnimationPassenger.ToAccessPoint)
            {
                // The walk to the access point ignores height only while entering; when quitting,
                // the height difference also counts toward arrival.
                if (this.GoTo(this.accessPointTransform.position, this.state == PassengerScript.StatePassenger.Entering) < minDist * minDist)
                {
                    this.animationState = PassengerScript.StateAnimationPassenger.Ending;
                    this.bSegmentBegan = true;
                }
            }
            else if (this.animationState == PassengerScript.StateAnimationPassenger.Ending)
            {
                if (this.State == PassengerScript.StatePassenger.Entering)
                {
                    // Entering has a second segment straight to the bus door, measured in 3D,
                    // before the passenger counts as on board.
                    if (this.GoTo(this.busAccessTransform.position, false) < minDist * minDist)
                    {
                        Notifications<GameObject>.Invoke("OnPassengerEntered", base.gameObject);
                        this.State = PassengerScript.StatePassenger.Travelling;
                        this.bSegmentBegan = true;
                        // The passenger object stays in place, only its mesh is hidden while in
                        // the Travelling state, and Update does nothing further until it quits.
                        this.meshRenderer.enabled = false;
                    }
                }
                else if (this.State == PassengerScript.StatePassenger.Quiting)
                {
                    // Quitting has no second segment: reaching the access point ends the walk, and
                    // End stops all further Update work.
                    Notifications<GameObject>.Invoke("OnPassengerQuitted", base.gameObject);
                    this.State = PassengerScript.StatePassenger.End;
                }
            }
        }
    }
}
