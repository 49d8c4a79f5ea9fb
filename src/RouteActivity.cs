/*
 * Tracks the bus's progress along the current line and decides when a stop is served. The line is
 * walked in sections: currentSectionPoints holds the point numbers up to the next stop. Entering
 * one of them marks it crossed and counts checkpoints, and each frame the nearest still-open point
 * becomes the direction target. At the next stop, PerformBusStop runs either when the door button
 * is pressed while the bus is stopped there and aligned, or on entry when no one is to board or
 * leave. PerformBusStop loads the next section, moves the stop highlight and broadcasts
 * "OnBusStop" for PassengersActivity, whose counts come back through "OnPassengersUpdated".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class RouteActivity : Activity
{
    #region Variables

    // Services
    private BusLineService busLineService;
    private BusService busService;

    // Points
    private List<int> currentSectionPoints;
    /// <summary>
    /// Set by OnBusPointStay when the bus is stopped correctly at the next stop; read and cleared
    /// by the door button.
    /// </summary>
    private bool busStopCorrect;
    /// <summary>
    /// Collider count from the last correct stay report, forwarded as "BusStopPerfection".
    /// </summary>
    private byte currentCollidersInStop;
    /// <summary>
    /// The last section point the bus entered; PerformBusStop acts on this point.
    /// </summary>
    private BusPoint currentPoint;

    // NextAvaliablePoint
    private int framesForUpdateNextAvaliableCheckPoint;
    /// <summary>
    /// With a limit of 1, the counter reaches the limit on every call, so the direction target is
    /// recomputed each frame.
    /// </summary>
    private const int maxFramesForUpdateNextAvaliableCheckPoint = 1;
    private BusPoint nextAvaliablePoint;

    // NextStopID
    private int nextStopID;

    // Passengers
    private int nextStopPassengersToLeave;
    /// <summary>
    /// Latest counts from "OnPassengersUpdated"; when both are zero, a stop is served on entry
    /// without the door button.
    /// </summary>
    private int nextStopPassengersToEnter;

    // Points Crossed
    private int nPointsCrossed;

    // cacheable
    private Transform busTransform;

    // Direction Animation Values
    private float startTimeShowDirection;
    private float maxTimeShowDirection;

    // BusStop Icons
    private Texture nextStopTexture;
    private Texture activatedStopTexture;
    private Texture crossedStopTexture;

    #endregion

    public RouteActivity()
        : base()
    {
    }

    /// <summary>
    /// nextStopID starts at -1 so no stop matches until a line is initialized. The section list
    /// starts empty, so the per-frame direction search finds nothing and leaves busTransform
    /// untouched until then.
    /// </summary>
    protected override void OnInitialize()
    {
        nextStopID = -1;
        currentSectionPoints = new List<int>();
        busLineService = Game.GetService<BusLineService>();
        busService = Game.GetService<BusService>();

        // Icons
        crossedStopTexture = (Texture)Resources.Load("Textures/crossedBusStop");
        activatedStopTexture = (Texture)Resources.Load("Textures/activatedStopIcon");
        nextStopTexture = (Texture)Resources.Load("Textures/nextStopIcon");

        // Listeners
        //--------------------------------------
        Notifications<BusPoint, byte>.AddListener("OnBusPointStay", OnBusPointStay);
        Notifications<BusPoint>.AddListener("OnBusPointEnter", OnBusPointTriggerEnter);
        Notifications<int>.AddListener("OnNewBusLineInitialized", OnNewBusLineInitialized);
        Notifications.AddListener("DoorButtonPressed", OpenCloseDoorsRequest);
        Notifications<int, int, int>.AddListener("OnPassengersUpdated", OnPassengersUpdated);
        //--------------------------------------

        base.OnInitialize();

        Notifications<string>.Invoke("OnActivityInitializated", Name);
    }

    /// <summary>
    /// Removes each of the five listeners OnInitialize added.
    /// </summary>
    protected override void OnDeInitialize()
    {
        // Listeners
        //--------------------------------------
        Notifications<BusPoint, byte>.RemoveListener("OnBusPointStay", OnBusPointStay);
        Notifications<BusPoint>.RemoveListener("OnBusPointEnter", OnBusPointTriggerEnter);
        Notifications<int>.RemoveListener("OnNewBusLineInitialized", OnNewBusLineInitialized);
        Notifications.RemoveListener("DoorButtonPressed", OpenCloseDoorsRequest);
        Notifications<int, int, int>.RemoveListener("OnPassengersUpdated", OnPassengersUpdated);
        //--------------------------------------
        base.OnDeInitialize();
    }

    #region Events
    /// <summary>
    /// The first section is just point 0, so the first stop is point 0 and has no checkpoints
    /// before it. It gets green particles and the next-stop icon, shown even off screen. The bus
    /// transform is cached here for the distance and angle checks.
    /// </summary>
    private void OnNewBusLineInitialized(int stopsCount)
    {
        // Setting first section (0 - first CheckPoint or First Stop)
        currentSectionPoints.Clear();
        currentSectionPoints.Add(0);

        // set new next stop
        nextStopID = 0;

        // Highlight the next stop
        BusPoint nextStop = busLineService.GetPoint(nextStopID);
        nextStop.busStopParticles.startColor = Color.green;

        nextStop.busPointIcon.IconMaterial.mainTexture = nextStopTexture;
        nextStop.busPointIcon.IconOutBoundsMaterial.mainTexture = nextStopTexture;
        nextStop.busPointIcon.showIfOutBounds = true;

        // cache bus transform
        this.busTransform = busService.BusTransform;
    }

    private void OnPassengersUpdated(int passengerCount, int passengersToEnter, int passengersToLeave)
    {
        nextStopPassengersToEnter = passengersToEnter;
        nextStopPassengersToLeave = passengersToLeave;
    }

    /// <summary>
    /// Points of other lines and points outside the current section are ignored, so crossing a
    /// point of a later section early does not count.
    /// </summary>
    private void OnBusPointTriggerEnter(BusPoint point)
    {
        if (point.LineNumber == busLineService.CurrentLine
        && currentSectionPoints != null
        && currentSectionPoints.Contains(point.PointNumber))
        {
            // Set CrossState
            point.State = BusPoint.BusPointState.Crossed;
            currentPoint = point;

            // Set Leaved previews Points
            if (currentSectionPoints != null)
            {
                // Every non-stop point numbered below this one, whatever its section, becomes
                // Leaved; stops keep their state.
                for (int cpn = 0; cpn < point.PointNumber; cpn++)
                {
                    BusPoint cp = busLineService.GetPoint(cpn);
                    if (!cp.IsStop)
                        cp.State = BusPoint.BusPointState.Leaved;
                }
            }

            // set realtime particles
            if (point.IsStop)
            {
                point.busStopParticles.startColor = Color.yellow;
            }

            // Set messages
            if (!point.IsStop)
            {
                nPointsCrossed++;
                // Count - 1 is the number of checkpoints in the section, since its last entry is
                // the stop. A section [5, 6, 7, 8] reports 3, along with the running crossed
                // count.
                Notifications<int, int>.Invoke("OnCheckPointCrossed", currentSectionPoints.Count - 1, nPointsCrossed);
            }

            // No one for enter or leave
            if (point.IsStop && nextStopPassengersToEnter == 0 && nextStopPassengersToLeave == 0)
            {
                // A stop with nobody to board or leave is served on entry, with no door press and
                // no alignment check.
                PerformBusStop(true);
            }

            // Get the next Avaliable point
            GetNextAvaliableCheckPoint();
        }
    }

    /// <summary>
    /// Chooses the nearest point of the current section that is still Initialized, or any stop,
    /// and points the direction arrow at it; with none, the arrow is left unchanged.
    /// </summary>
    private void GetNextAvaliableCheckPoint()
    {
        BusPoint nearestPoint = null;

        if (currentSectionPoints != null)
        {
            BusPoint point;
            Transform pointTransform;
            float sqrDist = float.PositiveInfinity;
            float newSqrDist = float.PositiveInfinity;

            foreach (int cspp in currentSectionPoints)
            {
                point = busLineService.GetPoint(cspp);
                pointTransform = point.transform;

                if (point.State == BusPoint.BusPointState.Initialized || point.IsStop)
                {
                    // Squared distances order points the same way as distances, without a square
                    // root; on a tie the earlier point in the section is kept.
                    newSqrDist = (pointTransform.position - busTransform.position).sqrMagnitude;
                    if (newSqrDist < sqrDist)
                    {
                        nearestPoint = point;
                        sqrDist = newSqrDist;
                    }
                }
            }
        }


        nextAvaliablePoint = nearestPoint;

        // Accept point as new direction
        if (nextAvaliablePoint != null)
        {
            Notifications<Vector3, Transform>.Invoke("OnUpdateDirection", nextAvaliablePoint.transform.position, busTransform);
        }
    }

    /// <summary>
    /// Called while the bus stays in a point's trigger. Each call overwrites busStopCorrect, so a
    /// stay report from any other point clears it. The bus must be in BusState.Parado, the point
    /// must be nextStopID, and the headings of bus and stop must differ by less than 25 degrees.
    /// </summary>
    private void OnBusPointStay(BusPoint point, byte collidersInStop)
    {
        if (busService.CurrentBusState == BusService.BusState.Parado
        && point.LineNumber == busLineService.CurrentLine
        && point.PointNumber == nextStopID
        && Mathf.Abs(Vector3.Angle(busTransform.forward, point.transform.forward)) < 25f)
        {
            busStopCorrect = true;
            currentCollidersInStop = collidersInStop;
        }
        else
        {
            busStopCorrect = false;
        }
    }

    /// <summary>
    /// Serves the stop only when the last stay report was correct, then clears the flag so a second
    /// press does nothing until another report sets it. currentPoint must already be that stop,
    /// because the stay check does not set it.
    /// </summary>
    private void OpenCloseDoorsRequest()
    {
        if (busStopCorrect)
        {
            PerformBusStop(false);
            busStopCorrect = false;
        }
    }

    /// <summary>
    /// Serves currentPoint as a stop. When noOneToLeaveOrEnter is true, it skips the passenger
    /// camera, the "BusStopPerfection" report and snapping the bus onto the stop.
    /// </summary>
    private void PerformBusStop(bool noOneToLeaveOrEnter)
    {
        // Kill speed (only for a real bus stop, no point)
        busService.BusRigidBody.velocity = Vector3.zero;

        // Trigger timer off
        Notifications<bool>.Invoke("LineTimerActive", false);

        // Change Camera
        if (!noOneToLeaveOrEnter)
            Notifications<Transform>.Invoke("SetPassengerCameraTransform", currentPoint.cameraPosition);

        // Set crossedState
        currentPoint.State = BusPoint.BusPointState.CrossedAndStop;

        // Count all check points uncrossed previous bus stop
        if (currentSectionPoints != null)
        {
            // Reports the finished section's checkpoint total and how many were crossed, before
            // the section is replaced.
            Notifications<int, int>.Invoke("OnTotalCheckPointsCrossed", currentSectionPoints.Count - 1, nPointsCrossed);
        }

        // Set new SectionCheckPoints
        currentSectionPoints = busLineService.GetNextSection(nextStopID);

        if (currentSectionPoints != null)
        {
            BusPoint point;
            foreach (int pn in currentSectionPoints)
            {
                point = busLineService.GetPoint(pn);
                if (!point.IsStop)
                {
                    // Checkpoints of the new section start emitting particles; stops are handled
                    // by the highlight code further down.
                    point.checkPointParticles.enableEmission = true;
                }
            }
        }

        // Next section, track restarted
        nPointsCrossed = 0;

        // Announces the new section with zero crossed so the checkpoint display restarts.
        if (currentSectionPoints != null)
            Notifications<int, int>.Invoke("OnCheckPointCrossed", currentSectionPoints.Count - 1, nPointsCrossed);

        // Set new NextStop
        nextStopID = currentSectionPoints == null
                     ? -1
                     : currentSectionPoints[currentSectionPoints.Count - 1];

        // If someone has to leave or enter, open and close doors
        if (!noOneToLeaveOrEnter)
        {
            // Send quantity of colliders in BusStop
            Notifications<byte>.Invoke("BusStopPerfection", currentCollidersInStop);

            // Perfect position bus-busStop
            busService.PlaceBusOn
            (
                currentPoint.transform.position,
                currentPoint.transform.rotation
            );
        }

        // Generate Passengers
        Notifications<int, int, bool>.Invoke
        (
            "OnBusStop",
            busLineService.GetStopNumber(currentPoint.PointNumber),
            currentPoint.PointNumber,
            noOneToLeaveOrEnter
        );

        // Release current stopPoint particles
        int bsn = busLineService.GetStopNumber(currentPoint.PointNumber);
        currentPoint.busStopParticles.enableEmission = false;

        currentPoint.busPointIcon.IconMaterial.mainTexture = crossedStopTexture;
        currentPoint.busPointIcon.showIfOutBounds = false;

        // bsn is the logical stop number. With five stops, stop 3 highlights the following stop
        // and stop 4 ends the line.
        if (bsn < busLineService.CurrentLineStops - 1)
        {
            // The next stop gets the same green particles and next-stop icon that
            // OnNewBusLineInitialized gives the first one.
            BusPoint nextBusStop = busLineService.GetPoint(busLineService.GetNextStopID(currentPoint.PointNumber));
            nextBusStop.busStopParticles.startColor = Color.green;

            nextBusStop.busPointIcon.IconMaterial.mainTexture = nextStopTexture;
            nextBusStop.busPointIcon.IconOutBoundsMaterial.mainTexture = nextStopTexture;
            nextBusStop.busPointIcon.showIfOutBounds = true;
        }
        else
        { // End of the bus Line
            BusLineCompleted();
        }
    }

    private void BusLineCompleted()
    {
        Notifications.Invoke("BusLineCompleted");
    }

    #endregion

    protected override void OnFrame()
    {
        base.OnFrame();

        framesForUpdateNextAvaliableCheckPoint++;
        if (framesForUpdateNextAvaliableCheckPoint >= maxFramesForUpdateNextAvaliableCheckPoint)
        {
            // Runs alongside the call in OnBusPointTriggerEnter, so the direction also follows the
            // bus between triggers.
            GetNextAvaliableCheckPoint();
            framesForUpdateNextAvaliableCheckPoint = 0;
        }


    }
}
