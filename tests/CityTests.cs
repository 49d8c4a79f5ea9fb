// City jobs (line start, route, passengers, score), reached from the start program on
// tests/Scenes/City/Manhattan.xml, driven by typed commands, or by placing the bus and sending the
// physics engine's trigger messages where a rule is checked.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CityTests
{
    /// <summary>
    /// Looked up by the "Player" tag on every read rather than cached, so it follows the scene the
    /// menu reloads in the score test.
    /// </summary>
    static GameObject Bus { get { return GameObject.FindWithTag("Player"); } }
    /// <summary>
    /// The bus's child named "Collider" is the argument the tests pass with the trigger messages
    /// they send to the points.
    /// </summary>
    static Collider BusCollider { get { return Bus.transform.FindChild("Collider").collider; } }
    /// <summary>
    /// Read from BusService on each call, so polling loops see the state change as game time runs.
    /// </summary>
    static BusService.BusState BusState { get { return Game.GetService<BusService>().CurrentBusState; } }
    /// <summary>
    /// Points are found by object name (Stop0, Point1 and so on) and must carry a BusPoint
    /// component.
    /// </summary>
    static BusPoint Point(string name) { return GameObject.Find(name).GetComponent<BusPoint>(); }

    /// <summary>
    /// Polls at most 500 times with 0.02 s of game time between checks, so it waits up to 10 s; the
    /// final assertion makes a timeout fail the test instead of falling through.
    /// </summary>
    static void WaitFor(Host host, Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
            host.Run("wait 0.02");
        Assert.True(condition());
    }

    // The bus drives into the point's trigger, turned by yaw, and halts there.
    static void DriveTo(Host host, string name, float yaw = 0)
    {
        GameObject bus = Bus;
        // Moving at 10 m/s along its facing for 0.1 s of game time before the jump, the bus
        // arrives in the trigger with speed; only the lines after the trigger message halt it and
        // give the game another 0.1 s.
        bus.rigidbody.velocity = bus.transform.forward * 10f;
        host.Run("wait 0.1");
        bus.transform.position = Point(name).transform.position;
        bus.transform.rotation = Quaternion.Euler(0, yaw, 0);
        // Passing the bus collider by SendMessage calls the point's OnTriggerEnter as the physics
        // engine would on contact.
        Point(name).SendMessage("OnTriggerEnter", BusCollider);
        bus.rigidbody.velocity = Vector3.zero;
        host.Run("wait 0.1");
    }

    // Halted in the stop's trigger, the driver opens the doors; once the riders are through he
    // closes them and drives off.
    static void ServeStop(Host host, string name)
    {
        // The stay message comes first so the stop has seen the halted bus inside its trigger when
        // the door button is pressed.
        Point(name).SendMessage("OnTriggerStay", BusCollider);
        host.Run("press OpenCloseDoors");
        // The first press starts the doors and the passenger exchange; the second, after
        // PuertasAbiertas, closes them.
        WaitFor(host, () => BusState == BusService.BusState.PuertasAbiertas);
        host.Run("press OpenCloseDoors");
        // After this exit message the stop reads Leaved, as the route test checks.
        Point(name).SendMessage("OnTriggerExit", BusCollider);
    }

    /// <summary>
    /// Passengers whose object name starts with the prefix, sorted by name: "PS0_" gives the riders
    /// waiting at Stop0, while "PS" matches every passenger in the scene at that moment.
    /// </summary>
    static PassengerScript[] Riders(string prefix)
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(PassengerScript)).Cast<PassengerScript>()
            .Where(r => r.name.StartsWith(prefix)).OrderBy(r => r.name).ToArray();
    }

    static Camera CameraOf(string name) { return GameObject.Find(name).camera; }

    /// <summary>
    /// Compares whole lines of the screen text, so "label Label: 0/2" must match a line exactly,
    /// not part of one.
    /// </summary>
    static bool Shows(Host host, string line) { return host.Screen().Split('\n').Contains(line); }

    [Fact]
    public void LineStartPlacesTheBusOnTheSpawnPointAndLightsTheStops()
    {
        Host host = TestGame.City();
        Assert.NotNull(Game.GetService<PedestrianPathService>());
        Transform bus = Bus.transform;
        // Spawn at (1, 0, -10), yawed 5 degrees, with the bus's GUI child inactive.
        Assert.Equal(new Vector3(1, 0, -10), bus.position);
        Assert.Equal(5f, bus.eulerAngles.y, 3);
        Assert.False(bus.FindChild("GUI").gameObject.active);
        // Every stop starts emitting with its icon on, while a checkpoint such as Point1 shows no
        // icon; only the next stop, Stop0, is green.
        foreach (string stop in new[] { "Stop0", "Stop1", "Stop2" })
        {
            Assert.True(Point(stop).busStopParticles.isPlaying);
            Assert.True(Point(stop).busPointIcon.IconEnabled);
        }
        Assert.False(Point("Point1").busPointIcon.IconEnabled);
        Assert.Equal(Color.green, Point("Stop0").busStopParticles.startColor);
        Assert.Equal(Color.white, Point("Stop1").busStopParticles.startColor);
        Assert.True(Point("Stop0").busPointIcon.showIfOutBounds);
        // The speedometer reads zero, padded to three digits.
        Assert.True(Shows(host, "gui: 000 km/h"));
    }

    [Fact]
    public void RouteCrossesTheSectionsAndStopsAtTheStops()
    {
        Host host = TestGame.City();
        Vector3 target = Vector3.zero;
        // Keeps the last position sent on OnUpdateDirection, where the direction arrow points.
        Callback<Vector3, Transform> arrow = (p, bus) => target = p;
        Notifications<Vector3, Transform>.AddListener("OnUpdateDirection", arrow);

        // Point1 comes after Stop0 on the line, so entering it first leaves it Initialized.
        DriveTo(host, "Point1");
        Assert.Equal(BusPoint.BusPointState.Initialized, Point("Point1").State);
        // Yawed 30 degrees, the bus crosses Stop0 (yellow), but pressing the doors there serves
        // nothing and the stop stays Crossed.
        DriveTo(host, "Stop0", 30);
        Assert.Equal(BusPoint.BusPointState.Crossed, Point("Stop0").State);
        Assert.Equal(Color.yellow, Point("Stop0").busStopParticles.startColor);
        Point("Stop0").SendMessage("OnTriggerStay", BusCollider);
        host.Run("press OpenCloseDoors");
        Assert.Equal(BusPoint.BusPointState.Crossed, Point("Stop0").State);

        // Yawed 20 degrees but still rolling at 1 m/s, the door press is refused as well; only
        // after the halt does ServeStop leave the stop Leaved.
        DriveTo(host, "Stop0", 20);
        Bus.rigidbody.velocity = Bus.transform.forward;
        host.Run("wait 0.1");
        Point("Stop0").SendMessage("OnTriggerStay", BusCollider);
        host.Run("press OpenCloseDoors");
        Assert.Equal(BusPoint.BusPointState.Crossed, Point("Stop0").State);
        Bus.rigidbody.velocity = Vector3.zero;
        host.Run("wait 0.1");
        ServeStop(host, "Stop0");
        Assert.Equal(BusPoint.BusPointState.Leaved, Point("Stop0").State);
        // A served stop stops emitting, Stop1 turns green, the counter shows 0 of the 2
        // checkpoints between Stop0 and Stop1, and the arrow points to Point1.
        Assert.False(Point("Stop0").busStopParticles.enableEmission);
        Assert.Equal(Color.green, Point("Stop1").busStopParticles.startColor);
        Assert.True(Shows(host, "label Label: 0/2"));
        Assert.Equal(Point("Point1").transform.position, target);

        // Point1 was entered only before Stop0, so just Point2 counts and the counter reads 1/2;
        // Point1 still reads Leaved, and the arrow moves on to Stop1.
        DriveTo(host, "Point2");
        Assert.Equal(BusPoint.BusPointState.Crossed, Point("Point2").State);
        Assert.Equal(BusPoint.BusPointState.Leaved, Point("Point1").State);
        Assert.True(Shows(host, "label Label: 1/2"));
        Assert.Equal(Point("Stop1").transform.position, target);
        // Removed so the callback, which writes this test's local, no longer hears later
        // notifications.
        Notifications<Vector3, Transform>.RemoveListener("OnUpdateDirection", arrow);

        DriveTo(host, "Stop1");
        ServeStop(host, "Stop1");
        Assert.Equal(Color.green, Point("Stop2").busStopParticles.startColor);
        // The section from Stop1 to Stop2 has one checkpoint, Point4, hence 0/1.
        Assert.True(Shows(host, "label Label: 0/1"));
        DriveTo(host, "Point4");
        DriveTo(host, "Stop2");
        // Entering the last stop is not enough; the completion title appears only once Stop2 is
        // served.
        Assert.False(Shows(host, "label Title: Line completed"));
        ServeStop(host, "Stop2");
        Assert.True(Shows(host, "label Title: Line completed"));
    }

    // Full throttle for 4 s (to 8 m/s), a coast, then full brake to a halt.
    static void Drive(Host host, string coastSeconds)
    {
        // Only the coast varies; the test passes 12.2 s and 7.25 s so that the bus halts over
        // Stop1 and then over Stop2.
        host.Run("axis Throttle 1", "wait 4", "axis Throttle 0", "wait " + coastSeconds, "axis Brake 1", "wait 1.4", "axis Brake 0");
    }

    /// <summary>
    /// Sends no trigger messages: the physics of the real drive must already have put the halted
    /// bus inside a stop.
    /// </summary>
    static void OpenAndCloseTheDoors(Host host)
    {
        host.Run("press OpenCloseDoors");
        WaitFor(host, () => BusState == BusService.BusState.PuertasAbiertas);
        host.Run("press OpenCloseDoors");
    }

    [Fact]
    public void TypedCommandsAloneDriveTheLineThroughItsStopsToTheScoreScreen()
    {
        Host host = TestGame.City();
        // Straightened from the spawn point's 5 degrees as it starts, the bus halts over Stop0.
        host.Run("axis Throttle 1", "axis Horizontal -0.5", "wait 0.32", "axis Horizontal 0", "wait 3.66", "axis Throttle 0", "wait 0.98");
        // The brake bar follows the brake axis at once, reading 1 within the same command batch.
        Assert.Contains("slider BarraFrenado: 1", host.Run("axis Brake 1", "screen"));
        host.Run("wait 1.4", "axis Brake 0");
        // Taken before the doors open, since riders who later get off are destroyed.
        PassengerScript[] riders = Riders("PS0_");
        OpenAndCloseTheDoors(host);
        Assert.All(riders, r => Assert.Equal(PassengerScript.StatePassenger.Travelling, r.State));
        Assert.True(Shows(host, "label Label: 0/2"));

        // Driving for real crosses both checkpoints of the section, so the counter reads 2/2
        // before Stop1.
        Drive(host, "12.2");
        Assert.Equal(BusPoint.BusPointState.Leaved, Point("Stop0").State);
        Assert.True(Shows(host, "label Label: 2/2"));
        OpenAndCloseTheDoors(host);
        // Riders whose Destination is 1 must be destroyed, which Unity's overloaded == reports as
        // null; the others are still Travelling.
        Assert.All(riders, r => Assert.True(r.Destination == 1 ? r == null : r.State == PassengerScript.StatePassenger.Travelling));

        Drive(host, "7.25");
        Assert.False(Shows(host, "label Title: Line completed"));
        OpenAndCloseTheDoors(host);
        Assert.True(Shows(host, "label Title: Line completed"));
        // The typed drive ends on the three-star text.
        Assert.True(Shows(host, "label ScoreText: Three stars. Perfect driving!"));
    }

    [Fact]
    public void PassengersBoardRideToTheirStopAndGetOff()
    {
        Host host = TestGame.City();
        // Between 1 and 4 riders spawn, each within 5 units of Stop0's Access point.
        PassengerScript[] riders = Riders("PS0_");
        Assert.InRange(riders.Length, 1, 4);
        Vector3 access = GameObject.Find("Stop0/Access").transform.position;
        foreach (PassengerScript rider in riders)
            Assert.InRange(Vector3.Distance(rider.transform.position, access), 0, 5);
        List<string> boarded = new List<string>();
        List<float> times = new List<float>();
        // Records each boarding passenger's name and the game time it entered.
        Callback<GameObject> entered = g => { boarded.Add(g.name); times.Add(Time.time); };
        Notifications<GameObject>.AddListener("OnPassengerEntered", entered);
        BlinkLights lights = Bus.GetComponent<BlinkLights>();

        DriveTo(host, "Stop0");
        Point("Stop0").SendMessage("OnTriggerStay", BusCollider);
        host.Run("press OpenCloseDoors", "wait 0.1");
        // 0.1 s after the press the bus is Bloqueado with the ramps out, both indicators lit, the
        // view on the stop's passenger camera and the speedometer hidden.
        Assert.Equal(BusService.BusState.Bloqueado, BusState);
        Assert.True(Bus.transform.FindChild("Ramps").gameObject.active);
        Assert.True(lights.leftBlinkMaterial.GetFloat("_Intensity") > 0 && lights.rightBlinkMaterial.GetFloat("_Intensity") > 0);
        Assert.True(CameraOf("PassengersCamera").enabled);
        Assert.Equal(GameObject.Find("Stop0/Camera").transform.position, CameraOf("PassengersCamera").transform.position);
        Assert.False(CameraOf("Main Camera").enabled);
        Assert.False(Shows(host, "gui: 000 km/h"));
        WaitFor(host, () => BusState == BusService.BusState.PuertasAbiertas);
        Notifications<GameObject>.RemoveListener("OnPassengerEntered", entered);
        // Riders board one at a time in name order, 0.75 to 2 s apart, and all are Travelling once
        // the doors reach PuertasAbiertas.
        Assert.Equal(riders.Select(r => r.name), boarded);
        for (int i = 1; i < times.Count; i++)
            Assert.InRange(times[i] - times[i - 1], 0.75f, 2f);
        Assert.All(riders, r => Assert.Equal(PassengerScript.StatePassenger.Travelling, r.State));

        // Closing the doors returns the bus to Parado and undoes each change: ramps in, lights
        // off, main camera back, speedometer shown.
        host.Run("press OpenCloseDoors");
        Assert.Equal(BusService.BusState.Parado, BusState);
        Assert.False(Bus.transform.FindChild("Ramps").gameObject.active);
        Assert.Equal(0f, lights.leftBlinkMaterial.GetFloat("_Intensity"));
        Assert.False(CameraOf("PassengersCamera").enabled);
        Assert.True(CameraOf("Main Camera").enabled);
        Assert.True(Shows(host, "gui: 000 km/h"));
        Point("Stop0").SendMessage("OnTriggerExit", BusCollider);
        // Once the bus leaves Stop0, riders prefixed PS1_ exist.
        Assert.NotEmpty(Riders("PS1_"));

        DriveTo(host, "Point1");
        DriveTo(host, "Point2");
        DriveTo(host, "Stop1");
        ServeStop(host, "Stop1");
        // Those bound for stop 1 are gone; the rest ride on.
        foreach (PassengerScript rider in riders)
            Assert.True(rider.Destination == 1 ? rider == null : rider.State == PassengerScript.StatePassenger.Travelling);

        // Taken after Stop1, so it holds every passenger then in the scene; all of them must be
        // gone once the doors at Stop2 have opened.
        PassengerScript[] leaving = Riders("PS");
        DriveTo(host, "Point4");
        DriveTo(host, "Stop2");
        Point("Stop2").SendMessage("OnTriggerStay", BusCollider);
        // The exit point is read before the doors open; 0.2 s after the press the first leaving
        // rider must be Quiting, visible, and 0.1 to 1 unit from it.
        Vector3 exit = Bus.transform.FindChild("ExitTransform").position;
        host.Run("press OpenCloseDoors", "wait 0.2");
        Assert.Equal(PassengerScript.StatePassenger.Quiting, leaving[0].State);
        Assert.True(leaving[0].GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        Assert.InRange(Vector3.Distance(leaving[0].transform.position, exit), 0.1f, 1f);
        WaitFor(host, () => BusState == BusService.BusState.PuertasAbiertas);
        Assert.All(leaving, r => Assert.True(r == null));
    }

    [Fact]
    public void ScoreRulesGiveTheStarsThatTheScreenAndProfileKeep()
    {
        Host host = TestGame.City();
        int score = -1;
        // Records the points of FinalScoreCalculated; -1 means it never fired.
        Callback<int, int, float> final = (points, stars, time) => score = points;
        Notifications<int, int, float>.AddListener("FinalScoreCalculated", final);
        // The speed is set before the collision message so the knock is judged at 20 m/s along z.
        Bus.rigidbody.velocity = new Vector3(0, 0, 20);
        Bus.SendMessage("OnCollisionEnter", new Collision { collider = GameObject.Find("Wall").collider });
        foreach (string point in new[] { "Stop0", "Point1", "Point2", "Stop1", "Point4", "Stop2" })
        {
            // Every point is entered in line order and every stop served, so each checkpoint of
            // both sections counts.
            DriveTo(host, point);
            if (Point(point).IsStop)
                ServeStop(host, point);
        }
        // 500 for the time, 3 stops x 100 for two perimeter colliders each, 300 for all the
        // checkpoints of both sections, -50 x 3 for a knock at 72 km/h.
        Assert.Equal(950, score);
        Assert.True(Shows(host, "label ScoreText: Two stars. Well driven!"));
        // Two stars light Star2 and leave Star3 grey.
        Assert.True(Shows(host, "sprite Star2: star") && Shows(host, "sprite Star3: star_gray"));
        ProfileService profile = Game.GetService<ProfileService>();
        // The profile stores mission 0's score and stars and unlocks mission 1.
        Assert.Equal(950, profile.GetMission(0).score);
        Assert.Equal(2, profile.GetMission(0).stars);
        Assert.False(profile.GetMission(1).locked);

        // Again, slowly and past no checkpoint: 300 for the time and 3 x 100 at the stops only,
        // and the profile keeps the best run.
        host.Run("click MenuButton", "wait 2", "click PlayButton", "wait 1", "click Mission_00", "click NextButton", "wait 1");
        foreach (string stop in new[] { "Stop0", "Stop1", "Stop2" })
        {
            DriveTo(host, stop);
            ServeStop(host, stop);
            // Only the pause after Stop0 is long; those 95 s of game time are what cost this run
            // its time points.
            host.Run(stop == "Stop0" ? "wait 95" : "wait 0.1");
        }
        Notifications<int, int, float>.RemoveListener("FinalScoreCalculated", final);
        // 600 earns one star, yet the profile keeps the earlier 950 and two stars.
        Assert.Equal(600, score);
        Assert.True(Shows(host, "label ScoreText: One star. You can do better."));
        Assert.Equal(950, profile.GetMission(0).score);
        Assert.Equal(2, profile.GetMission(0).stars);
        host.Run("click MenuButton", "wait 2", "click PlayButton", "wait 1");
        // The mission list shows the kept result: star2 lit, star3 grey and a check in place of
        // the lock.
        Assert.Contains("sprite star2: star\nsprite star3: star_gray\nsprite BackGround: row\nsprite lock: check", host.Screen());
    }
}
