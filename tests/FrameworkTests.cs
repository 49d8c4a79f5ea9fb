// Rules of the game's framework that the jobs rest on, through the real classes.
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Every Probe writes to the one static log, so each test clears it after booting and again before
/// each step it checks.
/// </summary>
public class FrameworkTests
{
    static readonly List<string> log = new List<string>();

    // Logs its lifecycle; children added in the constructor are added before it initializes.
    class Probe : Activity
    {
        readonly string name;
        /// <summary>
        /// This is set by an object initializer after the constructor has run; when true, the Probe
        /// removes itself from inside its own OnFrame.
        /// </summary>
        public bool removeOnFrame;

        /// <summary>
        /// The children are added while this Probe has no parent yet, and the first test expects
        /// them to be initialized only when the parent joins the root.
        /// </summary>
        public Probe(string name, params Probe[] children)
        {
            this.name = name;
            foreach (Probe child in children)
                AddChild(child);
        }

        /// <summary>
        /// Logging on both sides of the base call shows where the base initializes the children:
        /// "init a" falls between "init parent" and "ready parent".
        /// </summary>
        protected override void OnInitialize()
        {
            log.Add("init " + name);
            base.OnInitialize();
            log.Add("ready " + name);
        }

        /// <summary>
        /// Logging after the base call shows that children are deinitialized first, in the order
        /// they were added, and the parent last.
        /// </summary>
        protected override void OnDeInitialize()
        {
            base.OnDeInitialize();
            log.Add("deinit " + name);
        }

        protected override void OnFrame()
        {
            log.Add("frame " + name);
            if (removeOnFrame)
                Remove();
        }
    }

    /// <summary>
    /// This boots a fresh game and clears whatever the boot logged, so assertions see only the
    /// test's own calls.
    /// </summary>
    static Activity BootRoot()
    {
        TestGame.Boot();
        log.Clear();
        return Game.GetService<ActivitiesService>().Root;
    }

    [Fact]
    public void ChildrenStartWithTheirParentAndLeaveWithIt()
    {
        Activity root = BootRoot();
        Probe parent = new Probe("parent", new Probe("a"), new Probe("b"));
        root.AddChild(parent);
        // Initialization is depth-first, and each child is fully ready before the next one starts.
        Assert.Equal(new[] { "init parent", "init a", "ready a", "init b", "ready b", "ready parent" }, log);

        log.Clear();
        // A child added to a parent that is already initialized is initialized at once, with no
        // frame step in between.
        parent.AddChild(new Probe("late"));
        Assert.Equal(new[] { "init late", "ready late" }, log);

        log.Clear();
        parent.Remove();
        // The second Remove adds nothing to the log, so a tree is deinitialized only once.
        parent.Remove();
        Assert.Equal(new[] { "deinit a", "deinit b", "deinit late", "deinit parent" }, log);
        log.Clear();
        // A frame step after removal logs nothing, so the removed tree gets no further OnFrame
        // calls.
        UnityEngine.EngineHost.Step();
        Assert.Empty(log);
    }

    [Fact]
    public void AnActivityMayRemoveItselfDuringItsOwnFrame()
    {
        Activity root = BootRoot();
        root.AddChild(new Probe("first", new Probe("inner")) { removeOnFrame = true });
        root.AddChild(new Probe("second"));
        log.Clear();
        UnityEngine.EngineHost.Step();
        // Removing "first" deinitializes its child at once, inside the frame, and "second" still
        // gets its frame in the same step.
        Assert.Equal(new[] { "frame first", "deinit inner", "deinit first", "frame second" }, log);
        log.Clear();
        UnityEngine.EngineHost.Step();
        Assert.Equal(new[] { "frame second" }, log);
    }

    [Fact]
    public void BlackboardReadsStoredStringsAndIntsAsNumbers()
    {
        // As SimBus12 and ProfileService store them: volumes as strings, quality as int or string.
        Blackboard board = new Blackboard();
        // The volume is stored as text, so GetVariable<float> has to parse it.
        board.SetVariable("volume", 0.25f.ToString(), true);
        board.SetVariable("quality", 2, true);
        Assert.Equal(0.25f, board.GetVariable<float>("volume"));
        Assert.Equal(2, board.GetVariable<int>("quality"));
        // A string written over the int under the same key replaces it, and it still reads back as
        // the int 0.
        board.SetVariable("quality", "0", true);
        Assert.Equal(0, board.GetVariable<int>("quality"));
    }

    // Listeners of the test's own events; methods, so each Callback made from them is a new delegate.
    List<string> heard = new List<string>();
    /// <summary>
    /// Each time a method group is passed, a new Callback&lt;int&gt; is made, so removal has to
    /// match listeners by method and target, not by reference.
    /// </summary>
    void Low(int v) { heard.Add("low " + v); }
    void High(int v) { heard.Add("high " + v); }
    void Mid(int v) { heard.Add("mid " + v); }

    [Fact]
    public void NotificationsRunByPriorityAndAreRemovedWithANewDelegate()
    {
        // With priorities -1, the default and 5, the first Invoke logs high, mid, low, so higher
        // priority runs first.
        Notifications<int>.AddListener("FrameworkTest", Low, -1);
        Notifications<int>.AddListener("FrameworkTest", Mid);
        Notifications<int>.AddListener("FrameworkTest", High, 5);
        Notifications<int>.Invoke("FrameworkTest", 1);
        // Delegates built anew still remove High and Low, so the second Invoke reaches only Mid,
        // and the third reaches nobody.
        Notifications<int>.RemoveListener("FrameworkTest", new Callback<int>(High));
        Notifications<int>.RemoveListener("FrameworkTest", new Callback<int>(Low));
        Notifications<int>.Invoke("FrameworkTest", 2);
        Notifications<int>.RemoveListener("FrameworkTest", Mid);
        Notifications<int>.Invoke("FrameworkTest", 3);
        Assert.Equal(new[] { "high 1", "mid 1", "low 1", "mid 2" }, heard);
    }

    [Fact]
    public void AListenerMayRemoveItselfOrAddAnotherWhileItIsCalled()
    {
        Callback<int> once = null;
        // The lambda reaches itself through the captured local, which is why it is declared as
        // null first; while it is being called it removes itself and adds Mid.
        once = v => { heard.Add("once " + v); Notifications<int>.RemoveListener("FrameworkTest2", once); Notifications<int>.AddListener("FrameworkTest2", Mid); };
        Callback first = null, second = () => heard.Add("second");
        first = () => { heard.Add("first"); Notifications.RemoveListener("FrameworkTest2", first); };
        Notifications<int>.AddListener("FrameworkTest2", once, 1);
        Notifications<int>.AddListener("FrameworkTest2", Low);
        Notifications.AddListener("FrameworkTest2", first, 1);
        Notifications.AddListener("FrameworkTest2", second);
        // Mid, added during the first call, is first heard on the second one, and there it runs
        // ahead of Low, which has the same default priority.
        Notifications<int>.Invoke("FrameworkTest2", 1);
        Notifications<int>.Invoke("FrameworkTest2", 2);
        // The plain Notifications keeps its own listeners under the same name, apart from
        // Notifications<int>; "first" removes itself, so the second Invoke logs only "second".
        Notifications.Invoke("FrameworkTest2");
        Notifications.Invoke("FrameworkTest2");
        // This cleanup takes the test's listeners off the shared event names.
        Notifications<int>.RemoveListener("FrameworkTest2", Low);
        Notifications<int>.RemoveListener("FrameworkTest2", Mid);
        Notifications.RemoveListener("FrameworkTest2", second);
        Assert.Equal(new[] { "once 1", "low 1", "mid 2", "low 2", "first", "second", "second" }, heard);
    }
}
