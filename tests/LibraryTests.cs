// The framework's library calls: notifications, geometry, random draws, vectors, strings, resource
// search, and the passenger record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// Each time l.A is written for the same instance, it makes an equal delegate, and
    /// RemoveListener and ChangeListenerPriority rely on that to find the listener.
    /// </summary>
    class Listener
    {
        public List<string> calls = new List<string>();
        public void A() { calls.Add("A"); }
        public void B() { calls.Add("B"); }
        public void C() { calls.Add("C"); }
        public void Number(int n) { calls.Add("N" + n); }
    }

    [Fact]
    public void NotificationsCallByPriorityAndForgetRemovedListeners()
    {
        Listener l = new Listener();
        // A unique event name keeps these listeners apart from other tests, since the
        // Notifications calls are static.
        string e = "T5Event" + Guid.NewGuid();
        Notifications.AddListener(e, l.A);
        Notifications.AddListener(e, l.B, 5);
        Notifications.AddListener(e, l.C, 2);
        Notifications.Invoke(e);
        // Priorities 5, 2 and the default give the order B, C, A.
        Assert.Equal("B C A", string.Join(" ", l.calls));

        l.calls.Clear();
        // Adding l.A again at priority 3 makes a second entry rather than merging with the first;
        // with C moved to 9, the order is C(9), A(3), A(0).
        Notifications.AddListener(e, l.A, 3);
        Notifications.RemoveListener(e, l.B);
        Notifications.ChangeListenerPriority(e, l.C, 9);
        Notifications.Invoke(e);
        Assert.Equal("C A A", string.Join(" ", l.calls));

        l.calls.Clear();
        // One RemoveListener takes out both A entries, and the int listener under the same name is
        // called only by the generic Invoke.
        Notifications.RemoveListener(e, l.A);
        Notifications<int>.AddListener(e, l.Number);
        Notifications<int>.Invoke(e, 3);
        Notifications.Invoke(e);
        Assert.Equal("N3 C", string.Join(" ", l.calls));
    }

    [Fact]
    public void GeometryMeasuresIntersectsAndRotates()
    {
        Vector3[] polyline = { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 2) };
        // The point (1,0,0.5) is 0.5 from the first segment, and (1.75,0,1.5) is 0.25 from the
        // second segment, which lies at x=2.
        Assert.Equal(0.5f, GeometryHelper.DistancePointToLines(new Vector3(1, 0, 0.5f), polyline), 4);
        Assert.Equal(0.25f, GeometryHelper.DistancePointToLines(new Vector3(1.75f, 0, 1.5f), polyline), 4);
        // The two-point overload returns float.MaxValue when the point projects beyond the end of
        // the segment, here at x=5 past x=2.
        Assert.Equal(float.MaxValue, GeometryHelper.DistancePointToLines(new Vector3(5, 0, 1), polyline[0], polyline[1]));

        Vector2 hit = new Vector2(-1, -1);
        // The diagonals of the square from (0,0) to (2,2) cross at (1,1), and the point is written
        // into hit through ref.
        Assert.True(GeometryHelper.SegmentIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), ref hit));
        Assert.Equal(new Vector2(1, 1), hit);
        hit = new Vector2(-1, -1);
        // Parallel segments, a crossing at x=3 past the end of the first segment, and a crossing
        // at y=5 past the end of the vertical one all return false; hit stays (-1,-1) throughout.
        Assert.False(GeometryHelper.SegmentIntersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1), ref hit));
        Assert.False(GeometryHelper.SegmentIntersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(3, 1), new Vector2(3, -1), ref hit));
        Assert.False(GeometryHelper.SegmentIntersection(new Vector2(0, 0), new Vector2(0, 2), new Vector2(-1, 5), new Vector2(1, 5), ref hit));
        Assert.Equal(new Vector2(-1, -1), hit);
        // LineIntersection treats its inputs as infinite lines, so the x-axis and the line x=3
        // meet at (3,0) even though neither segment reaches it.
        Assert.True(GeometryHelper.LineIntersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(3, 1), new Vector2(3, 2), ref hit));
        Assert.Equal(new Vector2(3, 0), hit);

        // The first argument is the center: (2,1) lies 1 unit to the right of (1,1), and a quarter
        // turn counterclockwise puts it 1 unit above, at (1,2).
        Vector2 turned = GeometryHelper.RotatePoint(new Vector2(1, 1), Mathf.PI / 2, new Vector2(2, 1));
        Assert.Equal(1f, turned.x, 4);
        Assert.Equal(2f, turned.y, 4);
        // Measured from (1,0), the vector (0,1) gives 270 and (0,-1) gives 90, so the angle grows
        // clockwise.
        Assert.Equal(270f, GeometryHelper.Angle(new Vector2(1, 0), new Vector2(0, 1)), 3);
        Assert.Equal(90f, GeometryHelper.Angle(new Vector2(1, 0), new Vector2(0, -1)), 3);
    }

    [Fact]
    public void RandomDrawsStayInTheirRanges()
    {
        HashSet<int> ints = new HashSet<int>(), weighted = new HashSet<int>();
        for (int i = 0; i < 300; i++)
        {
            // Over 300 draws, IntInterval(1,4) yields only 1 to 3, so its upper bound is excluded;
            // Weighted returns indexes and never picks one whose weight is 0.
            ints.Add(RandomHelper.IntInterval(1, 4));
            weighted.Add(RandomHelper.Weighted(new List<int> { 0, 2, 0, 1 }));
            Assert.InRange(RandomHelper.FloatInterval(-2, 3), -2f, 3f);
            Color c = RandomHelper.Color(Color.white);
            Assert.InRange(c.g, 0.5f, 0.75f);
            Vector3 p = RandomHelper.Position(new Vector3(0, 1, 2), new Vector3(1, 2, 3));
            Assert.InRange(p.z, 2f, 3f);
            Assert.Equal(1f, RandomHelper.Vector3Normalized().magnitude, 4);
            // A chance of 1 always succeeds and a negative one never does.
            Assert.True(RandomHelper.Choice(1f));
            Assert.False(RandomHelper.Choice(-0.1f));
        }
        Assert.Equal(new[] { 1, 2, 3 }, ints.OrderBy(i => i));
        Assert.Equal(new[] { 1, 3 }, weighted.OrderBy(i => i));
    }

    [Fact]
    public void PassengerGoesToALaterStopUpToTheLast()
    {
        HashSet<int> destinations = new HashSet<int>();
        for (int i = 0; i < 200; i++)
        {
            // The destination is drawn from 3 to 5: always after the origin, up to and including
            // the last stop; when the origin is 2 and the last stop is 3, only 3 is left.
            Passenger p = new Passenger("P1", 2, 5);
            Assert.Equal(2, p.Origin);
            destinations.Add(p.Destination);
        }
        Assert.Equal(new[] { 3, 4, 5 }, destinations.OrderBy(i => i));
        Assert.Equal(3, new Passenger("P2", 2, 3).Destination);
    }

    [Fact]
    public void VectorAndStringHelpers()
    {
        EngineHost.ScenesFolder = null;
        EngineHost.Start(TestGame.DataPath, "Empty");
        Assert.Equal(new Vector3(2, -1, 3), VectorHelper.GetDirection(new Vector3(1, 1, 1), new Vector3(3, 0, 4)));
        // With no main camera the center is half the screen; a main camera whose viewport is the
        // lower-left quarter moves it to a quarter of the width and height.
        Assert.Equal(new Vector3(Screen.width / 2, Screen.height / 2, 0), VectorHelper.GetScreenCenter());
        GameObject main = new GameObject("Main Camera");
        main.tag = "MainCamera";
        main.AddComponent<Camera>().rect = new Rect(0, 0, 0.5f, 0.5f);
        Assert.Equal(new Vector3(Screen.width / 4f, Screen.height / 4f, 0), VectorHelper.GetScreenCenter());

        Assert.Equal(3074457345618258791UL, StringHelper.Hash(""));
        // The hash is deterministic and depends on character order, and FindStringInArray compares
        // with case.
        Assert.Equal(StringHelper.Hash("OnLoadLevel"), StringHelper.Hash("OnLoadLevel"));
        Assert.NotEqual(StringHelper.Hash("ab"), StringHelper.Hash("ba"));
        Assert.True(StringHelper.FindStringInArray("Spanish", new[] { "English", "Spanish" }));
        Assert.False(StringHelper.FindStringInArray("spanish", new[] { "English", "Spanish" }));
    }

    [Fact]
    public void FindResourceSearchesTheFoldersBelowTheData()
    {
        EngineHost.ScenesFolder = null;
        EngineHost.Start(TestGame.DataPath, "Empty");
        // A bare name is resolved to its path below Resources, with no extension; FindResource
        // accepts a bare name or a partial path, and returns null for an unknown one.
        Assert.Equal("Prefabs/NGUI/Forms/ToolTips/ToolTip", ResourcesHelper.FindPathRecource("ToolTip"));
        Assert.NotNull(ResourcesHelper.FindResource<TextAsset>("ScoreManagement"));
        Assert.Equal("GUIAskForm", ResourcesHelper.FindResource<GameObject>("Forms/GUIAskForm").name);
        Assert.Null(ResourcesHelper.FindResource<GameObject>("NoSuchThing"));

        // A file outside Resources is found, but can't be loaded.
        string data = Path.Combine(Path.GetTempPath(), "busgame-data-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(data, "Other"));
        File.WriteAllText(Path.Combine(data, "Other", "Outside.txt"), "text");
        // Console.Error is captured to read the load error and is restored in finally, where the
        // temporary folder is also deleted, even if an assertion fails.
        StringWriter errors = new StringWriter();
        TextWriter console = Console.Error;
        Console.SetError(errors);
        try
        {
            // Restarting on the temporary folder makes it the data path, where the file exists
            // only under Other.
            EngineHost.Start(data, "Empty");
            Assert.Null(ResourcesHelper.FindResource<TextAsset>("Outside"));
        }
        finally
        {
            Console.SetError(console);
            Directory.Delete(data, true);
        }
        Assert.Contains("Error loading 'Outside'", errors.ToString());
    }
}
