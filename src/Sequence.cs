/// <summary>
/// Runs its children in order and fails on the first one that fails; succeeds when all do.
/// </summary>
public class Sequence : BehaviorTask
{
    public override RunResult Run(Blackboard blackboard)
    {
        if (base.Run(blackboard) == RunResult.Failure)
        {
            return RunResult.Failure;
        }

        foreach (BehaviorTask behaviorTask in childrens)
        {
            if (behaviorTask.Run(blackboard) == RunResult.Failure)
            {
                return RunResult.Failure;
            }
        }

        return RunResult.Success;
    }
}
