// Behaviour trees, locomotion and character animation: objects made in the running game, their
// trees given as text assets.
using System.Globalization;
using UnityEngine;
using Xunit;

public class AITests
{
    static GameObject Agent(string tree)
    {
        GameObject agent = new GameObject("Agent");
        agent.AddComponent<LocomotionController>();
        agent.AddComponent<BehaviorTree>().behaviorXml = new TextAsset(tree);
        return agent;
    }

    [Fact]
    public void ATreeWalksItsObjectToATaggedTargetInRangeAndStopsThere()
    {
        Host host = TestGame.Boot();
        // The goal is 10 units from the origin (6 and 8 give the square root of 36 + 64), so the
        // first agent's radius of 20 reaches it and the second agent's radius of 9 does not, which
        // is why that one must still be at the origin at the end.
        GameObject goal = new GameObject("Goal") { tag = "Finish" };
        goal.transform.position = new Vector3(6, 0, 8);
        GameObject agent = Agent("<sequence><detect tag='Finish' radius='20'/><move tag='Finish' offset='1'/></sequence>");
        GameObject shortSighted = Agent("<sequence><detect tag='Finish' radius='9'/><move tag='Finish' offset='1'/></sequence>");
        host.Run("wait 1");
        Assert.Contains("Target: Goal", agent.GetComponent<BehaviorTree>().WorldDebugInfo.ToString());
        // After one second the agent has covered about 2 units. Because it starts at the origin,
        // the goal's position is also the direction it must face, within a tenth of a degree.
        Assert.InRange(agent.transform.position.magnitude, 1.9f, 2f);
        Assert.True(Vector3.Angle(goal.transform.position, agent.transform.forward) < 0.1f);

        // About 7 more units remain, down to an offset of 1 from the goal. Five seconds covers
        // that at the first second's rate, so the agent ends 1 unit short with zero velocity, and
        // one more second leaves it where it stopped.
        host.Run("wait 5");
        Vector3 stop = agent.transform.position;
        Assert.InRange((goal.transform.position - stop).magnitude, 0.95f, 1f);
        Assert.Equal(Vector3.zero, agent.GetComponent<LocomotionController>().Velocity);
        host.Run("wait 1");
        Assert.Equal(stop, agent.transform.position);
        Assert.Equal(Vector3.zero, shortSighted.transform.position);
    }

    [Fact]
    public void ATreeReadsItsNumbersWithADotWhateverTheCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German formats numbers with a decimal comma, so the offset 2.5 is only read as two and a
        // half when parsed with the invariant culture. The goal 10 units ahead then puts the stop
        // at z 7.5, which 6 seconds at about 2 units a second reaches.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Host host = TestGame.Boot();
            new GameObject("Goal").transform.position = new Vector3(0, 0, 10);
            GameObject agent = Agent("<move target='Goal' offset='2.5'/>");
            host.Run("wait 6");
            Assert.InRange(10 - agent.transform.position.z, 2.45f, 2.5f);
        }
        finally
        {
            // The current culture is shared with whatever runs next on this thread, so it is
            // restored even when an assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ATreeSendsNotificationsWithNoneOneOrTwoParameters()
    {
        Host host = TestGame.Boot();
        string heard = "";
        Callback none = () => heard += "-;";
        Callback<string> one = a => heard += a + ";";
        Callback<string, string> two = (a, b) => heard += a + b + ";";
        // Three listeners share one name, one for each parameter count. Each invoke must reach
        // only the listener matching its count, in the tree's order, which gives "-;a;bc;".
        Notifications.AddListener("Alarm", none);
        Notifications<string>.AddListener("Alarm", one);
        Notifications<string, string>.AddListener("Alarm", two);
        try
        {
            Agent("<evalue><invoke notification='Alarm'/><invoke notification='Alarm' param1='a'/><invoke notification='Alarm' param1='b' param2='c'/></evalue>");
            host.Run("wait 0.02");
            Assert.Equal("-;a;bc;", heard);
        }
        finally
        {
            // The listeners are static state shared between tests, so they are removed whatever
            // the outcome.
            Notifications.RemoveListener("Alarm", none);
            Notifications<string>.RemoveListener("Alarm", one);
            Notifications<string, string>.RemoveListener("Alarm", two);
        }
    }

    [Fact]
    public void TheAnimationStateFollowsTheLocomotion()
    {
        Host host = TestGame.Boot();
        GameObject walker = new GameObject("Walker");
        Animation animation = walker.AddComponent<Animation>();
        animation.clips = new[] { "idle", "walking" };
        LocomotionController locomotion = walker.AddComponent<LocomotionController>();
        AnimationController controller = walker.AddComponent<AnimationController>();
        host.Run("wait 0.1");
        Assert.Equal(CharacterState.Stationary, controller.state);
        Assert.Equal(1f, animation["idle"].weight);
        Assert.False(animation.IsPlaying("walking"));

        // A move to the right must switch the state to Moving, with walking at full weight and
        // idle stopped. Stop then returns the state to Stationary with idle playing again.
        locomotion.MoveDirection(Vector3.right);
        host.Run("wait 0.1");
        Assert.Equal(CharacterState.Moving, controller.state);
        Assert.Equal(1f, animation["walking"].weight);
        Assert.False(animation.IsPlaying("idle"));

        locomotion.Stop();
        host.Run("wait 0.1");
        Assert.Equal(CharacterState.Stationary, controller.state);
        Assert.True(animation.IsPlaying("idle"));
        Assert.False(animation.IsPlaying("walking"));
    }

    /// <summary>
    /// Counts its runs and always returns the result set on it, so a test can see which children a
    /// composite ran and which it skipped.
    /// </summary>
    class Fixed : BehaviorTask
    {
        public RunResult result;
        public int runs;
        public override RunResult Run(Blackboard blackboard) { runs++; return result; }
    }

    static T Node<T>(GameObject owner, params Fixed[] children) where T : BehaviorTask, new()
    {
        T node = new T { Parent = owner };
        node.childrens.AddRange(children);
        return node;
    }

    [Fact]
    public void ASelectorSucceedsOnTheFirstSuccessAndASequenceFailsOnTheFirstFailure()
    {
        Host host = TestGame.Boot();
        GameObject owner = new GameObject("Owner");
        Blackboard board = new Blackboard();
        Fixed yes = new Fixed { result = RunResult.Success }, no = new Fixed { result = RunResult.Failure }, after = new Fixed();
        // The selector runs no, then yes, and stops; the sequence runs yes, then no, and stops. So
        // after never runs, and yes and no have two runs each.
        Assert.Equal(RunResult.Success, Node<Selector>(owner, no, yes, after).Run(board));
        Assert.Equal(RunResult.Failure, Node<Sequence>(owner, yes, no, after).Run(board));
        Assert.Equal(new[] { 2, 2, 0 }, new[] { yes.runs, no.runs, after.runs });
        // These add two runs to no and two to yes, bringing yes to 4.
        Assert.Equal(RunResult.Failure, Node<Selector>(owner, no, no).Run(board));
        Assert.Equal(RunResult.Success, Node<Sequence>(owner, yes, yes).Run(board));

        // Once their object is gone both fail without running a child.
        Object.Destroy(owner);
        // The wait lets the destruction take effect before the composites run again. Yes staying
        // at 4 runs shows that neither composite ran its child.
        host.Run("wait 0.02");
        Assert.Equal(RunResult.Failure, Node<Selector>(owner, yes).Run(board));
        Assert.Equal(RunResult.Failure, Node<Sequence>(owner, yes).Run(board));
        Assert.Equal(4, yes.runs);
    }

    [Fact]
    public void TasksWhoseSetupFindsNoTargetFailSoASelectorFallsThrough()
    {
        Host host = TestGame.Boot();
        bool fallback = false;
        Callback onFallback = () => fallback = true;
        Notifications.AddListener("Fallback", onFallback);
        try
        {
            // No object has the Respawn tag, so detect and move both fail and the selector falls
            // through to the invoke, while the agent never leaves the origin.
            GameObject agent = Agent("<selector><detect tag='Respawn' radius='100'/><move tag='Respawn'/><invoke notification='Fallback'/></selector>");
            host.Run("wait 0.5");
            Assert.True(fallback);
            Assert.Equal(Vector3.zero, agent.transform.position);
        }
        finally
        {
            Notifications.RemoveListener("Fallback", onFallback);
        }
    }
}
