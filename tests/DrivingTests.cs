// City jobs (driving monitoring, HUD, bus controls and cameras, in-game menu), reached
// from the start program on tests/Scenes/City/Manhattan.xml, driven by typed commands, or by placing
// the bus, setting its speed and sending trigger and collision messages where a rule is checked.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    /// <summary>
    /// Found by the "Player" tag on each read.
    /// </summary>
    static GameObject Bus { get { return GameObject.FindWithTag("Player"); } }
    static Camera CameraOf(string name) { return GameObject.Find(name).camera; }

    /// <summary>
    /// Velocity along the bus's current facing in m/s; 10 m/s shows as 36 km/h on the HUD.
    /// </summary>
    static void Speed(float metersPerSecond) { Bus.rigidbody.velocity = Bus.transform.forward * metersPerSecond; }

    // The bus halts in the stop's trigger, facing its way, opens the doors and closes them once
    // the riders are through.
    static void ServeStop(Host host, string name)
    {
        // The bus is stopped, placed on the stop and turned to the stop's own rotation before the
        // trigger messages.
        Transform stop = GameObject.Find(name).transform;
        Collider bus = Bus.transform.FindChild("Collider").collider;
        Speed(0);
        Bus.transform.position = stop.position;
        Bus.transform.rotation = stop.rotation;
        stop.SendMessage("OnTriggerEnter", bus);
        // 0.1 s of game time passes between entering the trigger and the stay message.
        host.Run("wait 0.1");
        stop.SendMessage("OnTriggerStay", bus);
        host.Run("press OpenCloseDoors");
        // Waits up to 1000 × 0.02 = 20 s for PuertasAbiertas and goes on without failing if it
        // doesn't come.
        for (int i = 0; i < 1000 && Game.GetService<BusService>().CurrentBusState != BusService.BusState.PuertasAbiertas; i++)
            host.Run("wait 0.02");
        host.Run("press OpenCloseDoors");
        stop.SendMessage("OnTriggerExit", bus);
    }

    // Hears what the driving monitor reports, as the score activity and the HUD do.
    sealed class Reports : IDisposable
    {
        /// <summary>
        /// Every report in arrival order, as text whose first word gives its kind.
        /// </summary>
        public readonly List<string> Seen = new List<string>();
        /// <summary>
        /// Each callback sits in a field so Dispose passes the same delegate instances to
        /// RemoveListener.
        /// </summary>
        readonly Callback<int, int> time;
        readonly Callback<bool> route;
        readonly Callback<float> brake, speed;
        readonly Callback badTurn;

        public Reports()
        {
            time = (m, s) => Seen.Add("time " + m + ":" + s);
            route = onRoute => Seen.Add(onRoute ? "route on" : "route off");
            brake = v => Seen.Add("brake " + v);
            speed = v => Seen.Add("speed " + v);
            badTurn = () => Seen.Add("bad turn");
            Notifications<int, int>.AddListener("OnUpdateTime", time);
            Notifications<bool>.AddListener("OnFueraDeRuta", route);
            Notifications<float>.AddListener("EvaluateBrake", brake);
            Notifications<float>.AddListener("EvaluateVelocity", speed);
            Notifications.AddListener("EvaluateBadTurn", badTurn);
        }

        public void Dispose()
        {
            Notifications<int, int>.RemoveListener("OnUpdateTime", time);
            Notifications<bool>.RemoveListener("OnFueraDeRuta", route);
            Notifications<float>.RemoveListener("EvaluateBrake", brake);
            Notifications<float>.RemoveListener("EvaluateVelocity", speed);
            Notifications.RemoveListener("EvaluateBadTurn", badTurn);
        }

        /// <summary>
        /// Reports whose text starts with the kind: "bad" catches "bad turn".
        /// </summary>
        public List<string> Of(string kind) { return Seen.FindAll(s => s.StartsWith(kind)); }
    }

    [Fact]
    public void DrivingMonitorReportsTimeRouteSpeedBrakesAndBadTurns()
    {
        Host host = TestGame.City();
        // The using block removes the listeners even when an assertion throws.
        using (Reports reports = new Reports())
        {
            host.Run("wait 60");
            // Time is reported as minutes and seconds: after 60 s of game time the latest report
            // is "time 1:0".
            Assert.Equal("time 1:0", reports.Of("time")[reports.Of("time").Count - 1]);

            ServeStop(host, "Stop0");
            // Serving Stop0 puts the bus on route; at z 80, x 10.5 is off the route and x 9.5 back
            // on it.
            Assert.Equal(new[] { "route on" }, reports.Of("route"));
            Bus.transform.position = new Vector3(10.5f, 0, 80);
            host.Run("wait 0.1");
            Bus.transform.position = new Vector3(9.5f, 0, 80);
            host.Run("wait 0.1");
            Assert.Equal(new[] { "route on", "route off", "route on" }, reports.Of("route"));

            // Waits for the first speed report before clearing; then 1 s at 10 m/s and 3.1 s at 5
            // m/s give one report each, in km/h: 36 and 18.
            for (int i = 0; i < 200 && reports.Of("speed").Count == 0; i++)
                host.Run("wait 0.02");
            reports.Seen.Clear();
            Speed(10);
            host.Run("wait 1");
            Speed(5);
            host.Run("wait 3.1");
            Assert.Equal(new[] { "speed 36", "speed 18" }, reports.Of("speed"));

            Speed(10);
            // Two brake presses peaking at 0.9 and 0.5 yield a single report, 0.9, not within 1.8
            // s but by 2.3 s.
            host.Run("hold Brake", "axis Brake 0.4", "axis Brake 0.9", "axis Brake 0.3", "release Brake", "axis Brake 0",
                "hold Brake", "axis Brake 0.5", "release Brake", "axis Brake 0", "wait 1.8");
            Assert.Empty(reports.Of("brake"));
            host.Run("wait 0.5");
            Assert.Equal(new[] { "brake 0.9" }, reports.Of("brake"));

            // Swings to 0.9, to -0.95 and back, then to 0.7, produce a single bad-turn report.
            host.Run("axis Horizontal 0.5", "axis Horizontal 0.9", "axis Horizontal -0.95", "axis Horizontal 0.5", "axis Horizontal 0",
                "axis Horizontal 0.7", "axis Horizontal 0", "wait 0.1");
            Assert.Equal(new[] { "bad turn" }, reports.Of("bad"));
        }
    }

    /// <summary>
    /// The second line of the screen text is the Notificaciones label.
    /// </summary>
    static string Warning(Host host) { return host.Screen().Split('\n')[1]; }

    [Fact]
    public void HudShowsSpeedTimerBrakeBarCheckpointsWarningsAndMirrors()
    {
        Host host = TestGame.City();
        Speed(10);
        // At 10 m/s the HUD shows 036 km/h and the timer 00:02 after 2 s; at 5 m/s it shows 018
        // one frame later.
        Assert.Contains("gui: 036 km/h\ngui: Time\ngui: 00:02", host.Run("wait 2", "screen"));
        Speed(5);
        Assert.Contains("gui: 018 km/h", host.Run("wait 0.02", "screen"));
        // Escape hides the HUD and a second Escape brings it back.
        Assert.DoesNotContain("km/h", host.Run("press Escape", "wait 0.02", "screen"));
        Assert.Contains("gui: 018 km/h", host.Run("press Escape", "wait 0.02", "screen"));

        // The brake bar shows the brake axis within a frame.
        Assert.Contains("slider BarraFrenado: 0.6", host.Run("axis Brake 0.6", "wait 0.02", "screen"));
        host.Run("axis Brake 0");

        // Held at 20 m/s until the fine warning appears, for up to 4 s.
        Speed(20);
        for (int i = 0; i < 200 && !Warning(host).EndsWith("Fine: traffic offence"); i++)
            host.Run("wait 0.02");
        Speed(10);
        // A hard steer while the fine shows doesn't replace it: the fine lasts past 2.8 s and
        // clears by 3 s, and the same steer then shows the smooth-driving warning at once.
        host.Run("axis Horizontal 0.9", "axis Horizontal 0", "wait 2.8");
        Assert.Equal("label Notificaciones: Fine: traffic offence", Warning(host));
        host.Run("wait 0.2");
        Assert.Equal("label Notificaciones: ", Warning(host));
        host.Run("axis Horizontal 0.9", "axis Horizontal 0");
        Assert.Equal("label Notificaciones: Drive smoothly: your passengers must arrive in good shape", Warning(host));

        // The left mirror rests at x -200, slides to 150 within 0.6 s of the left signal, and
        // returns after the signal is switched off.
        Transform mirror = GameObject.Find("LeftRearviewMirrorForm(Clone)").transform;
        Assert.Equal(-200f, mirror.localPosition.x);
        host.Run("press LeftTurnSignal", "wait 0.2");
        Assert.InRange(mirror.localPosition.x, -100f, 50f);
        host.Run("wait 0.4");
        Assert.Equal(150f, mirror.localPosition.x);
        host.Run("wait 1", "press LeftTurnSignal", "wait 0.6");
        Assert.Equal(-200f, mirror.localPosition.x);

        // Entering Point1 after Stop0 raises the counter to 1/2 at once.
        ServeStop(host, "Stop0");
        Assert.Contains("label Label: 0/2", host.Screen());
        GameObject.Find("Point1").SendMessage("OnTriggerEnter", Bus.transform.FindChild("Collider").collider);
        Assert.Contains("label Label: 1/2", host.Screen());

        // The flat arrow in place of the 3D one.
        GUINotificationsFormScript hud = (GUINotificationsFormScript)UnityEngine.Object.FindObjectOfType(typeof(GUINotificationsFormScript));
        Assert.NotNull(GameObject.Find("Arrow(Clone)"));
        hud.Set3DArrow(false);
        Assert.Null(GameObject.Find("Arrow(Clone)"));
        Assert.Contains("sprite Arrow: arrow", host.Run("wait 0.02", "screen"));
    }

    [Fact]
    public void BusControlsLightTheSignalsSwitchAndMoveTheCamerasAndScoreCollisions()
    {
        Host host = TestGame.City();
        BlinkLights lights = Bus.GetComponent<BlinkLights>();
        Camera left = CameraOf("LeftRearviewCamera"), right = CameraOf("RightRearviewCamera");
        // Each signal lights its side's material and enables that side's rearview camera.
        host.Run("press LeftTurnSignal", "wait 0.3");
        Assert.True(lights.leftBlinkMaterial.GetFloat("_Intensity") > 0 && left.enabled);
        Assert.True(lights.rightBlinkMaterial.GetFloat("_Intensity") == 0 && !right.enabled);
        // Just after switching from left to right, the left camera is still the one on; the right
        // side lights only after another RightTurnSignal press, and one more press turns it off.
        host.Run("press LeftTurnSignal", "press RightTurnSignal", "wait 0.3");
        Assert.True(left.enabled && !right.enabled);
        host.Run("wait 0.5", "press RightTurnSignal", "wait 0.6");
        Assert.True(lights.leftBlinkMaterial.GetFloat("_Intensity") == 0 && !left.enabled);
        Assert.True(lights.rightBlinkMaterial.GetFloat("_Intensity") > 0 && right.enabled);
        host.Run("wait 0.5", "press RightTurnSignal", "wait 0.6");
        Assert.True(lights.rightBlinkMaterial.GetFloat("_Intensity") == 0 && !right.enabled);

        Camera third = CameraOf("Main Camera"), first = CameraOf("FirstPersonCamera");
        // ChangeCamera toggles between the main and first-person cameras, one enabled at a time.
        host.Run("press ChangeCamera");
        Assert.True(first.enabled && !third.enabled);
        host.Run("press ChangeCamera");
        Assert.True(third.enabled && !first.enabled);

        Transform view = third.transform;
        // Moved to (100, 2, 50) facing +x, the main camera turns and rises a little in one frame
        // while staying 20 units away horizontally; after 5 s it rests at (80, 7, 50), 20 behind
        // and 5 above, looking at (100, 3, 50), 1 above the bus.
        Bus.transform.position = new Vector3(100, 2, 50);
        Bus.transform.rotation = Quaternion.Euler(0, 90, 0);
        float yaw = view.eulerAngles.y, height = view.position.y;
        host.Run("wait 0.02");
        Assert.InRange(view.eulerAngles.y, yaw + 1, yaw + 10);
        Assert.InRange(view.position.y, height + 0.01f, height + 0.5f);
        Assert.Equal(20f, Vector3.Distance(new Vector3(100, 0, 50), new Vector3(view.position.x, 0, view.position.z)), 3);
        host.Run("wait 5");
        Assert.True(Vector3.Distance(new Vector3(80, 7, 50), view.position) < 0.1f);
        Assert.True(Vector3.Angle(new Vector3(100, 3, 50) - view.position, view.forward) < 0.1f);

        // Knocks at 5 and 20 km/h cost 1 and 2 times 50 of the 500 + 300 + 3 x 100 that a line
        // driven on time through every checkpoint, halting on each stop's two markers, scores.
        Collision knock = new Collision { collider = new GameObject("Wall").AddComponent<BoxCollider>() };
        foreach (float kmh in new[] { 5f, 20f })
        {
            // km/h over 3.6 gives m/s: 5 km/h is about 1.39 m/s and 20 km/h about 5.56 m/s.
            Speed(kmh / 3.6f);
            Bus.SendMessage("OnCollisionEnter", knock);
        }
        // Checkpoints get only the enter message while stops are served fully, each reached in
        // line order.
        foreach (string point in new[] { "Stop0", "Point1", "Point2", "Stop1", "Point4", "Stop2" })
        {
            Bus.transform.position = GameObject.Find(point).transform.position;
            if (point.StartsWith("Stop"))
                ServeStop(host, point);
            else
                GameObject.Find(point).SendMessage("OnTriggerEnter", Bus.transform.FindChild("Collider").collider);
        }
        // The final score is read from the profile after half a second of game time.
        host.Run("wait 0.5");
        Assert.Equal(950, Game.GetService<ProfileService>().GetMission(0).score);
    }

    [Fact]
    public void DrivingIntoAWallShowsTheCollisionWarning()
    {
        Host host = TestGame.City();
        // Driven by typed commands into a wall, the bus shows no fine 7 s in but does 2 s later.
        host.Run("axis Throttle 1", "axis Horizontal 0.5", "wait 0.2", "axis Horizontal 0", "wait 3.8", "axis Throttle 0", "wait 3");
        Assert.DoesNotContain("Fine", Warning(host));
        host.Run("wait 2");
        Assert.Equal("label Notificaciones: Fine: traffic offence", Warning(host));

        // The UI's buttons are on a layer that doesn't collide with the world's.
        host.Run("wait 3");
        // The 3 s wait lets the earlier fine clear first, so a fine seen after the move would come
        // from the move.
        Bus.transform.position = GameObject.Find("MenuInGame").transform.position;
        host.Run("wait 0.1");
        Assert.DoesNotContain("Fine", Warning(host));
    }

    [Fact]
    public void ABusFacingEastPassesABoxBesideItAndHitsItWhenSteeredIn()
    {
        Host host = TestGame.City();
        GameObject hydrant = new GameObject("Hydrant");
        hydrant.AddComponent<BoxCollider>();
        // The box sits 6 units off the bus's line along z and 30 units ahead: (-20, 0.5, -34)
        // against the bus at (-50, 0, -40) facing +x.
        hydrant.transform.position = new Vector3(-20, 0.5f, -34);
        Bus.transform.position = new Vector3(-50, 0, -40);
        Bus.transform.rotation = Quaternion.Euler(0, 90, 0);
        host.Run("axis Throttle 0.5", "wait 9", "axis Throttle 0", "wait 1");
        // Driving straight at half throttle takes the bus past x -10, beyond the box at -20, with
        // no fine.
        Assert.True(Bus.transform.position.x > -10);
        Assert.DoesNotContain("Fine", Warning(host));

        // Stopped and put back at the start, the bus is steered for 1 s on the way and then hits
        // the box.
        Speed(0);
        Bus.transform.position = new Vector3(-50, 0, -40);
        Bus.transform.rotation = Quaternion.Euler(0, 90, 0);
        host.Run("axis Throttle 0.5", "axis Horizontal -0.5", "wait 1", "axis Horizontal 0", "wait 7");
        Assert.Equal("label Notificaciones: Fine: traffic offence", Warning(host));
    }

    [Fact]
    public void InGameMenuPausesResumesAndLeavesTheLine()
    {
        Host host = TestGame.City();
        // Escape pauses with timeScale 0 and shows the menu with Continue and Main Menu.
        string screen = host.Run("press Escape", "wait 0.02", "screen");
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("label Label: Continue", screen);
        Assert.Contains("label Label: Main Menu", screen);
        host.Run("click ResumeButton", "wait 0.02");
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("Continue", host.Screen());

        // Options set the engine sound's volume to the slider's 0.3 while the game stays paused.
        host.Run("click MenuInGame", "wait 0.02", "click OptionsButton", "slide Sound 0.3", "click BackButton");
        Assert.Equal(0.3f, Bus.transform.FindChild("EngineSound").GetComponent<AudioSource>().volume);
        Assert.Equal(0f, Time.timeScale);
        // Quit asks Yes or No, with no OK button, and hides the in-game menu; No resumes play with
        // the HUD timer shown.
        screen = host.Run("click QuitButton", "wait 0.02", "screen");
        Assert.Contains("label Label: Yes", screen);
        Assert.DoesNotContain("label Label: OK", screen);
        Assert.DoesNotContain("Continue", screen);
        host.Run("click NoButton", "wait 0.02");
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("label Label: Yes", host.Screen());
        Assert.Contains("gui: Time", host.Screen());

        // Yes loads the Menu level, which shows its Play label and no HUD timer, with timeScale
        // back at 1.
        host.Run("click MenuInGame", "wait 0.02", "click QuitButton", "wait 0.02", "click YesButton", "wait 2");
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.Equal(1f, Time.timeScale);
        screen = host.Screen();
        Assert.Contains("label Label: Play", screen);
        Assert.DoesNotContain("gui: Time", screen);
    }
}
