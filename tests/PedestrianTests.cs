// Pedestrian jobs in the streets scene (Scenes/Traffic): a 3-point open path beside the
// bus's start (Sidewalk, points 2 m apart, walks of 4 m, rests of 3 s) and a closed one far away.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PedestrianTests
{
    /// <summary>
    /// Finds the named parent, which must be active for GameObject.Find, and takes the
    /// PedestrianPath on its first child; this works even while that child is inactive, as
    /// FarSidewalk's path is at start.
    /// </summary>
    static PedestrianPath Path(string parent)
    {
        return GameObject.Find(parent).transform.GetChild(0).GetComponent<PedestrianPath>();
    }

    // The pedestrians out on a path (those in the pool are inactive).
    static PedestrianScript[] Walkers()
    {
        // GetComponentsInChildren skips inactive children by default, so pooled pedestrians are
        // left out.
        return GameObject.Find("PedestriansPool").GetComponentsInChildren<PedestrianScript>();
    }

    /// <summary>
    /// The pool keeps five children before and after the bus moves while the walkers go from three
    /// to two, so pedestrians are lent out and taken back rather than created or destroyed.
    /// </summary>
    [Fact]
    public void PathsNearTheCameraWakeWithTheirPedestriansAndFarOnesSleep()
    {
        Host host = TrafficTests.GoToCity();
        PedestrianPath near = Path("Sidewalk"), far = Path("FarSidewalk");
        Assert.True(near.gameObject.active);
        Assert.False(far.gameObject.active);
        Assert.Equal(5, GameObject.Find("PedestriansPool").transform.childCount);
        Assert.Equal(new[] { "Pedestrian00", "Pedestrian01", "Pedestrian02" }, Walkers().Select(p => p.name).OrderBy(n => n));

        // One second after the bus is put 1000 units along x, the near path must sleep and the far
        // one wake.
        Game.GetService<BusService>().BusTransform.position = new Vector3(1000, 0, -10);
        host.Run("wait 1");
        Assert.False(near.gameObject.active);
        Assert.True(far.gameObject.active);
        Assert.Equal(2, Walkers().Length);
        // No walker may stay at the near path's x of 10.
        Assert.All(Walkers(), p => Assert.InRange(p.transform.position.x, 1000f, 1010f));
        Assert.Equal(5, GameObject.Find("PedestriansPool").transform.childCount);
    }

    [Fact]
    public void PedestriansWalkFromPointToPointAndRestOrTurnBackAsTheServiceDraws()
    {
        Host host = TrafficTests.GoToCity();
        PedestrianScript[] walkers = Walkers();
        foreach (PedestrianScript p in walkers)
        {
            PedestrianPoint firstDestination = p.destinationPoint;
            bool headedOn = false;
            int sleeping = 0, longestSleep = 0;
            Vector3 last = p.transform.position;
            // Each walker is watched for 400 frames of 0.02 s, 8 s in all, one walker after
            // another.
            for (int frame = 0; frame < 400; frame++)
            {
                host.Run("wait 0.02");
                Vector3 now = p.transform.position;
                Assert.Equal(10f, now.x, 2);
                Assert.InRange(now.z, -0.4f, 4.4f);
                // sleeping counts consecutive sleeping frames and drops to 0 on any other state;
                // stillness and the idle clip are checked only from the second such frame, against
                // the previous frame's position.
                sleeping = p.State == PedestrianScript.PedestrianState.sleeping ? sleeping + 1 : 0;
                if (sleeping > 1)
                {
                    Assert.Equal(last, now);
                    Assert.True(p.animation.IsPlaying("idle"));
                }
                longestSleep = Mathf.Max(longestSleep, sleeping);
                headedOn |= p.destinationPoint != firstDestination;
                last = now;
            }
            Assert.True(headedOn);
            // A 3 s rest is 150 frames of 0.02 s; one frame either side allows for the frame in
            // which the state changes.
            Assert.InRange(longestSleep, 149, 151);
        }

        // With sleepProbability 0 no new rest is drawn, and 5.1 s outlasts a 3 s rest already
        // under way, so no walker may sleep after it.
        Path("Sidewalk").sleepProbability = 0;
        host.Run("wait 5.1");
        int turns = 0;
        for (int frame = 0; frame < 400; frame++)
        {
            PedestrianPoint[] destinations = walkers.Select(p => p.destinationPoint).ToArray();
            bool[] walking = walkers.Select(p => p.State == PedestrianScript.PedestrianState.walking).ToArray();
            host.Run("wait 0.02");
            for (int i = 0; i < walkers.Length; i++)
            {
                Assert.NotEqual(PedestrianScript.PedestrianState.sleeping, walkers[i].State);
                // Back toward where it came from (unless it reached a point in that same frame).
                if (walking[i] && walkers[i].State == PedestrianScript.PedestrianState.changing && walkers[i].originPoint == destinations[i])
                    turns++;
            }
        }
        Assert.NotEqual(0, turns);
    }

    [Fact]
    public void APedestrianPassingAPointAtAnotherHeightHeadsOnToTheNext()
    {
        Host host = TrafficTests.GoToCity();
        PedestrianPath near = Path("Sidewalk");
        List<PedestrianPoint> points = near.pathPoints;
        // With point 1 lifted one unit, a walker started from point 0 toward it must, after 1.5 s,
        // have point 1 as origin and point 2 as destination.
        points[1].transform.position += Vector3.up;
        PedestrianScript walker = Walkers()[0];
        walker.Init(near.pathNumber, 100, 3, points[0].transform.position, Vector3.forward, points[0], points[1]);
        host.Run("wait 1.5");
        Assert.Same(points[1], walker.originPoint);
        Assert.Same(points[2], walker.destinationPoint);
    }

    [Fact]
    public void AnimationsStopWhileNoCameraSeesAPedestrian()
    {
        Host host = TrafficTests.GoToCity();
        PedestrianScript walker = Walkers()[0];
        // One camera switch stops the walker's clip; switching back restarts the clip for its
        // state, walking or idle.
        Assert.True(walker.animation.isPlaying);
        // The first-person view looks ahead from the front of the bus; the path lies behind it.
        host.Run("press ChangeCamera");
        Assert.False(walker.animation.isPlaying);
        host.Run("press ChangeCamera");
        Assert.True(walker.animation.IsPlaying(walker.State == PedestrianScript.PedestrianState.walking ? "walking" : "idle"));
    }

    [Fact]
    public void APassengerWhoGotOffJoinsTheNearestPathOnTheBusSideOrIsDestroyed()
    {
        Host host = TrafficTests.GoToCity();
        Transform bus = Game.GetService<BusService>().BusTransform;
        PedestrianPath near = Path("Sidewalk");
        GameObject passenger = GetOff(host, bus);
        // After getting off, the passenger has swapped its PassengerScript for a PedestrianScript
        // headed to the near path's first point.
        Assert.Null(passenger.GetComponent<PassengerScript>());
        PedestrianScript walker = passenger.GetComponent<PedestrianScript>();
        Assert.Same(near.pathPoints[0], walker.destinationPoint);
        host.Run("wait 5");
        Assert.Equal(10f, passenger.transform.position.x, 1);
        Assert.Contains(walker.destinationPoint, near.pathPoints);

        // Turned round, the bus has the path on its other side.
        bus.rotation = Quaternion.Euler(0, 180, 0);
        passenger = GetOff(host, bus);
        // Unity's overloaded == calls a destroyed object null though the reference is not, which
        // Assert.Null would miss.
        Assert.True(passenger == null);
    }

    static GameObject GetOff(Host host, Transform bus)
    {
        // Sends a new passenger out through the bus's ExitTransform and PostExitTransform and
        // waits 1.5 s; the object is returned even if it was destroyed meanwhile.
        GameObject passenger = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Passengers/Passenger00"));
        passenger.GetComponent<PassengerScript>().Quitting(bus.Find("ExitTransform"), bus.Find("PostExitTransform"), Vector3.zero, 0);
        host.Run("wait 1.5");
        return passenger;
    }

    [Fact]
    public void NeighboursOnOpenAndClosedPathsAndTheNextPointAwayFromTheOrigin()
    {
        TrafficTests.GoToCity();
        PedestrianPath open = Path("Sidewalk"), closed = Path("FarSidewalk");
        List<PedestrianPoint> o = open.pathPoints, c = closed.pathPoints;
        // Ends of the open path have one neighbour each and the middle point two; the closed path
        // also links its first and last points.
        Assert.Equal(new[] { o[1] }, open.GetNeighbors(o[0]));
        Assert.Equal(new[] { o[2], o[0] }, open.GetNeighbors(o[1]));
        Assert.Equal(new[] { o[1] }, open.GetNeighbors(o[2]));
        Assert.Equal(new[] { c[1], c[2] }, closed.GetNeighbors(c[0]));
        Assert.Equal(new[] { c[1], c[0] }, closed.GetNeighbors(c[2]));

        PedestrianPathService service = Game.GetService<PedestrianPathService>();
        // GetNextPoint gives the current point's neighbour other than the origin; at an open end
        // only the origin is left, so the walker turns back, while on the closed path c[2] coming
        // from c[1] goes on to c[0].
        Assert.Same(o[2], service.GetNextPoint(open.pathNumber, o[1], o[0]));
        Assert.Same(o[0], service.GetNextPoint(open.pathNumber, o[1], o[2]));
        Assert.Same(o[1], service.GetNextPoint(open.pathNumber, o[2], o[1]));
        Assert.Same(c[0], service.GetNextPoint(closed.pathNumber, c[2], c[1]));
    }
}
