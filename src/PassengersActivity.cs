/*
 * Runs the passenger side of a bus line: it spawns people waiting at the next stop, moves them
 * aboard and off the bus at each stop, and tracks counts and free seats. OnNewBusLineInitialized
 * resets everything and prepares stop 0 through OnNextBusStop. An "OnBusStop" notification then
 * sends off everyone in passengersToLeave and starts boarding everyone in passengersToEnter.
 * Per-passenger "OnPassengerEntered" and "OnPassengerQuitted" callbacks move people between the
 * lists until both counts reach zero, and "OnLeaveBusStop" prepares the following stop. Every
 * change is rebroadcast as "OnPassengersUpdated" with the on-board, entering and leaving counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassengersActivity : Activity
{
    #region Fields -------------------------------------------------------------------------------

    // Passenger prefab
    private GameObject prefabPassenger;

    // Passengers Count
    private int nPassengersToLeave;
    /// <summary>
    /// Number still to board at the prepared stop: set in OnNextBusStop, counted down by
    /// OnPassengerEntered, and 0 when the next stop is the last one.
    /// </summary>
    private int nPassengersToEnter;
    /// <summary>
    /// People counted as on board. OnNextBusStop takes leavers out of the passengers list, but they
    /// are only subtracted here in OnPassengerQuitted, so between those two calls this count still
    /// includes them.
    /// </summary>
    private int nPassengers;

    // PassengerBusManager
    public static int MAXSEATS = 100;
    /// <summary>
    /// Upper bound handed to RandomHelper.IntInterval for how many people wait at each stop;
    /// nFreeSeats caps the drawn value further.
    /// </summary>
    private static int MAXPASSENGERS = 5;
    /// <summary>
    /// Starts at MAXSEATS when the object is created. A seat is taken when a street passenger is
    /// spawned, not when they board, and DeliverPassengers gives it back.
    /// </summary>
    private int nFreeSeats = MAXSEATS;

    // Passengers lists
    private ArrayList passengers = new ArrayList();
    /// <summary>
    /// Holds people aboard whose Destination equals the next logical stop; they stay here until
    /// OnPassengerQuitted removes them one by one.
    /// </summary>
    private ArrayList passengersToLeave = new ArrayList();
    /// <summary>
    /// Spawned people waiting at the street stop; each one moves to passengers when
    /// OnPassengerEntered reports it.
    /// </summary>
    private ArrayList passengersToEnter = new ArrayList();

    // BusStops
    private int currentLogicBusStop = -1;
    /// <summary>
    /// Logic numbers count stops only (0, 1, 2...) and are compared with passenger destinations;
    /// real numbers are the line point IDs used with BusLineService. -1 means no stop has been
    /// reached yet on this line.
    /// </summary>
    private int currentRealBusStop = -1;
    private int nextLogicBusStop;
    private int nextRealBusStop;
    private int nStops;
    private BusPoint bp;

    // Services
    private BusLineService busLineService;
    private BusService busService;

    // Passengers height
    private float passengerHeight = 0.15f;
    private Transform busAccessTransform;
    private Transform busPreAccessTransform;
    // Where PostExitTransform sits on the bus before any stop shifts it
    private Vector3? postExitLocalPosition;

    #endregion

    #region Activity Methods --------------------------------------------------------------------

    /// <summary>
    /// Listeners are added first, then the services and bus access transforms are fetched, so
    /// BusService must already be available. base.OnInitialize runs before the activity announces
    /// itself by Name.
    /// </summary>
    protected override void OnInitialize()
    {
        // Listeners
        //--------------------------------------------------
        Notifications<int>.AddListener("OnNewBusLineInitialized", OnNewBusLineInitialized);
        Notifications<int, int, bool>.AddListener("OnBusStop", OnBusStop);
        Notifications.AddListener("OnLeaveBusStop", OnNextBusStop);
        Notifications<int>.AddListener("OnSlowDown", OnSlowDown);
        Notifications<int>.AddListener("OnAcceleration", OnAcceleration);
        Notifications<GameObject>.AddListener("OnPassengerEntered", OnPassengerEntered);
        Notifications<GameObject>.AddListener("OnPassengerQuitted", OnPassengerQuitted);
        //--------------------------------------------------

        // Services
        busLineService = Game.GetService<BusLineService>();
        busService = Game.GetService<BusService>();

        // Counting
        nPassengersToLeave = 0;
        nPassengersToEnter = 0;
        nPassengers = 0;

        // ClearLists
        passengers.Clear();
        passengersToEnter.Clear();
        passengersToLeave.Clear();

        // Transforms
        busAccessTransform = busService.AccessTransform;
        busPreAccessTransform = busService.PreAccessTransform;

        base.OnInitialize();
        Notifications<string>.Invoke("OnActivityInitializated", Name);
    }

    /// <summary>
    /// Removes each of the seven listeners OnInitialize added and empties the passenger lists;
    /// counters and stop indices are left as they are.
    /// </summary>
    protected override void OnDeInitialize()
    {
        // Clear data structures
        passengers.Clear();
        passengersToEnter.Clear();
        passengersToLeave.Clear();

        // Remove listeners
        Notifications<int>.RemoveListener("OnNewBusLineInitialized", OnNewBusLineInitialized);
        Notifications<int, int, bool>.RemoveListener("OnBusStop", OnBusStop);
        Notifications.RemoveListener("OnLeaveBusStop", OnNextBusStop);
        Notifications<GameObject>.RemoveListener("OnPassengerEntered", OnPassengerEntered);
        Notifications<GameObject>.RemoveListener("OnPassengerQuitted", OnPassengerQuitted);
        Notifications<int>.RemoveListener("OnSlowDown", OnSlowDown);
        Notifications<int>.RemoveListener("OnAcceleration", OnAcceleration);

        base.OnDeInitialize();
    }

    #endregion

    #region Event Handlers ----------------------------------------------------------------------

    /// <summary>
    /// Starts a line of nStops stops. The next stop becomes logical 0 and real point 0, counters
    /// and lists are emptied, and OnNextBusStop immediately spawns the people waiting at that first
    /// stop.
    /// </summary>
    public void OnNewBusLineInitialized(int nStops)
    {

        this.nStops = nStops;
        currentLogicBusStop = -1;
        currentRealBusStop = -1;
        nextLogicBusStop = 0;
        nextRealBusStop = 0;

        // Counting
        nPassengersToLeave = 0;
        nPassengersToEnter = 0;
        nPassengers = 0;

        // ClearLists
        passengers.Clear();
        passengersToEnter.Clear();
        passengersToLeave.Clear();

        // LoadNextStop
        OnNextBusStop();
    }

    /// <summary>
    /// Handles arrival at a stop, which RouteActivity announces with the stop number and the point
    /// number. The next real stop comes from BusLineService, while the next logical stop is simply
    /// current + 1.
    /// </summary>
    public void OnBusStop(int busStopNumber, int realNumber, bool noOneToLeaveOrEnter)
    {
        this.currentLogicBusStop = busStopNumber;
        this.currentRealBusStop = realNumber;
        this.nextRealBusStop = busLineService.GetNextStopID(currentRealBusStop);
        this.nextLogicBusStop = currentLogicBusStop + 1;

        // Leavers are released before boarders are sent in. OnNextBusStop filled both lists when
        // the bus left the previous stop.
        DeliverPassengers();
        CarryPassengers();
        Notifications<int, int, int>.Invoke("OnPassengersUpdated", nPassengers, nPassengersToEnter, nPassengersToLeave);
    }

    /// <summary>
    /// Spawns nPassengersToEnter people at the access point of the next real stop. They are queued
    /// one unit apart along the stop's backward direction and jittered sideways. For example, the
    /// third passenger (p = 2) starts 2 units behind the access point, at height passengerHeight,
    /// and is then shifted up to 0.8 units left or right.
    /// </summary>
    protected void PlaceStreetPassengers()
    {
        bp = busLineService.GetPoint(nextRealBusStop);
        GameObject gob;
        PassengerScript ps;
        Vector3 placePosition = bp.accessPointTransform.position;
        Vector3 busForward = -bp.transform.forward;
        float dist = 1.0f;

        for (int p = 0; p < nPassengersToEnter; p++)
        {
            prefabPassenger = null;

            // Load prefab gameobject

            int rnd = RandomHelper.IntInterval(0, 4);
            // Results 3 and 4 both map to Passenger03.
            switch (rnd)
            {
                case 0:
                    prefabPassenger = (GameObject)Resources.Load("Prefabs/Passengers/Passenger00");
                    break;

                case 1:
                    prefabPassenger = (GameObject)Resources.Load("Prefabs/Passengers/Passenger01");
                    break;

                case 2:
                    prefabPassenger = (GameObject)Resources.Load("Prefabs/Passengers/Passenger02");
                    break;

                case 3:
                case 4:
                    prefabPassenger = (GameObject)Resources.Load("Prefabs/Passengers/Passenger03");
                    break;
            }

            // Only the height is overridden; x and z stay at the access point.
            placePosition.y = passengerHeight;
            gob = (GameObject)Instantiate(
                prefabPassenger,
                placePosition + (p * dist * busForward),
                Quaternion.identity
            );
            // Each passenger faces the stop's forward, so the queue built along -forward runs
            // behind the first one.
            gob.transform.forward = bp.transform.forward;

            float disv = RandomHelper.FloatInterval(-0.8f, 0.8f);
            // The object is created without a parent, so its local position equals its world
            // position. This line adds a lateral offset in [-0.8, 0.8] along the passenger's right
            // axis.
            gob.transform.localPosition = gob.transform.position + gob.transform.right * disv;

            ps = gob.GetComponent<PassengerScript>();
            // Names follow PS<stop>_<index>, for example PS2_0 for the first person waiting at
            // logical stop 2. The other arguments are that stop and nStops - 1, the last logical
            // stop index.
            ps.SetInfo("PS" + nextLogicBusStop.ToString() + "_" + p.ToString(), nextLogicBusStop, nStops - 1);
            passengersToEnter.Add(gob);

            // The seat is taken as soon as the person is spawned, before they board.
            nFreeSeats--;
        }
    }

    /// <summary>
    /// Prepares the next stop after the bus leaves one: it marks who gets off there, draws how many
    /// get on, spawns them and reports the counts. It returns at once when the last stop has been
    /// reached. With nStops = 0 that is already true at the start, because -1 == 0 - 1.
    /// </summary>
    public void OnNextBusStop()
    {
        if (currentLogicBusStop == nStops - 1)
            return;

        PassengerScript ps;

        // Count wich people is leaving
        foreach (GameObject p in passengers)
        {
            ps = p.GetComponent<PassengerScript>();
            // Destinations are logical stop numbers, so they are compared with nextLogicBusStop
            // and not with the real point ID.
            if (ps.Destination == nextLogicBusStop)
            {
                passengersToLeave.Add(p);
            }
        }

        // Remove passengers from bus
        foreach (GameObject p in passengersToLeave)
        {
            // Removal happens in a second loop because an ArrayList cannot be changed while a
            // foreach walks it.
            passengers.Remove(p);
        }

        nPassengersToLeave = passengersToLeave.Count;

        // Generate random passengers that can enter
        if (nextLogicBusStop < nStops - 1)
        {
            // Only stops before the last one draw boarders. With nStops = 4, logical stops 0 to 2
            // get a draw and stop 3 gets 0. The draw is capped by nFreeSeats, so a full bus spawns
            // nobody.
            nPassengersToEnter = RandomHelper.IntInterval(1, MAXPASSENGERS);

            if (nPassengersToEnter > nFreeSeats)
                nPassengersToEnter = nFreeSeats;
        }
        else
        {
            nPassengersToEnter = 0;
        }


        // Place street passengers
        PlaceStreetPassengers();

        if (passengersToLeave.Count > 0)
        {
            // The bus is asked to stop only when someone gets off; street passengers waiting alone
            // do not raise this request.
            Notifications<int>.Invoke("OnBusStopRequest", nPassengersToLeave);
        }
        Notifications<int, int, int>.Invoke("OnPassengersUpdated", nPassengers, nPassengersToEnter, nPassengersToLeave);
    }

    /// <summary>
    /// Starts every waiting passenger walking through the pre-access and access transforms,
    /// staggered 0.5 s apart: the first gets a delay of 0 and the fourth a delay of 1.5.
    /// </summary>
    protected void CarryPassengers()
    {
        PassengerScript ps;
        float interval = 0.5f;
        float waitingTime = 0f;
        foreach (GameObject p in passengersToEnter)
        {
            ps = p.GetComponent<PassengerScript>();
            ps.Entering(busPreAccessTransform, busAccessTransform, waitingTime);
            waitingTime += interval;
        }
    }

    /// <summary>
    /// Callback for one passenger finishing boarding. When the waiting list empties, the passenger
    /// camera is switched off. Once no one is left to board or leave, "OnPassengersAnimationEnded"
    /// signals that the stop's animation is done.
    /// </summary>
    protected void OnPassengerEntered(GameObject gob)
    {
        passengersToEnter.Remove(gob);

        passengers.Add(gob);
        nPassengersToEnter--;
        nPassengers++;
        if (passengersToEnter.Count == 0)
        {
            Notifications<bool>.Invoke("DisableCameraPassengers", true);

            // Keeps the counter equal to the now empty list.
            nPassengersToEnter = 0;
        }
        Notifications<int, int, int>
                    .Invoke("OnPassengersUpdated", nPassengers, nPassengersToEnter, nPassengersToLeave);

        if (nPassengersToEnter == 0 && nPassengersToLeave == 0)
        {
            Notifications.Invoke("OnPassengersAnimationEnded");
        }
    }

    /// <summary>
    /// Sends every passenger in passengersToLeave out through the exit. Each one is moved to
    /// ExitTransform, given the exit path and its index, frees one seat, and adds its Satisfation
    /// to a total that is reported once for the stop.
    /// </summary>
    protected void DeliverPassengers()
    {
        PassengerScript ps;

        // Destination path preparation
        Transform exitPostPath = busService.PostExitTransform;
        if (postExitLocalPosition == null)
        {
            // Null only before the first stop is served, so the bus-relative position is captured
            // a single time.
            postExitLocalPosition = exitPostPath.localPosition;
        }
        exitPostPath.localPosition = postExitLocalPosition.Value;
        Vector3 positionPosPath = exitPostPath.position;
        Vector3 vectorExitNormalized = positionPosPath - busService.BusTransform.position;
        vectorExitNormalized.Normalize();
        // Normalizing before dropping y keeps the horizontal shift at no more than half a unit.
        // For example, with the bus at (0,0,0) and the post-exit point at (0,0,2), the direction
        // is (0,0,1), so the point moves to z = 2.5 and down to passengerHeight.
        vectorExitNormalized.y = 0;
        positionPosPath += (vectorExitNormalized / 2.0f);
        positionPosPath.y = passengerHeight;
        // This moves the shared PostExitTransform itself; it was put back first, so the shift does
        // not build up from stop to stop.
        exitPostPath.position = positionPosPath;

        Transform exitPath = busService.ExitTransform;
        float satisfactionTotal = 0.0f;

        int passengerIndex = 0;
        foreach (GameObject p in passengersToLeave)
        {
            // Place Position (Avoid rigidBody collisions)
            p.transform.position = busService.ExitTransform.position;

            ps = p.GetComponent<PassengerScript>();
            // The walk target lies 10 units back along the relocated post-exit transform's
            // forward, measured from the shifted point. passengerIndex counts leavers from 0 in
            // list order.
            ps.Quitting(exitPath, exitPostPath, positionPosPath - (exitPostPath.forward * 10f), passengerIndex);

            // Increase busSeats free
            nFreeSeats++;

            // Passenger py satisfaction
            satisfactionTotal += ps.Satisfation;
            passengerIndex++;
        }

        // Satisfaction is only reported when someone leaves at this stop.
        if (nPassengersToLeave > 0)
        {
            Notifications<float>.Invoke("OnPassengersSatisfaction", satisfactionTotal);
        }
        Notifications<int, int, int>.Invoke("OnPassengersUpdated", nPassengers, nPassengersToEnter, nPassengersToLeave);
    }

    /// <summary>
    /// Callback for one passenger finishing leaving. It mirrors OnPassengerEntered but lowers both
    /// the leaving and the on-board counts, because leavers were still counted in nPassengers.
    /// </summary>
    protected void OnPassengerQuitted(GameObject gob)
    {
        passengersToLeave.Remove(gob);
        nPassengersToLeave--;
        nPassengers--;
        if (passengersToLeave.Count == 0)
        {
            Notifications<bool>.Invoke("DisableCameraPassengers", true);

            nPassengersToLeave = 0;
        }
        Notifications<int, int, int>
                    .Invoke("OnPassengersUpdated", nPassengers, nPassengersToEnter, nPassengersToLeave);

        if (nPassengersToEnter == 0 && nPassengersToLeave == 0)
        {
            Notifications.Invoke("OnPassengersAnimationEnded");
        }
    }

    /// <summary>
    /// Seated passengers and those about to leave both react; people waiting on the street do not.
    /// </summary>
    protected void OnSlowDown(int quantity)
    {
        PassengerScript ps;
        foreach (GameObject p in passengers)
        {
            ps = p.GetComponent<PassengerScript>();
            ps.FeelSlowDown();
        }

        foreach (GameObject p in passengersToLeave)
        {
            ps = p.GetComponent<PassengerScript>();
            ps.FeelSlowDown();
        }
    }

    /// <summary>
    /// Reaches the same passengers as OnSlowDown, each told to react to acceleration.
    /// </summary>
    protected void OnAcceleration(int quantity)
    {
        PassengerScript ps;
        foreach (GameObject p in passengers)
        {
            ps = p.GetComponent<PassengerScript>();
            ps.FeelAcceleration();
        }

        foreach (GameObject p in passengersToLeave)
        {
            ps = p.GetComponent<PassengerScript>();
            ps.FeelAcceleration();
        }
    }

    #endregion
}
