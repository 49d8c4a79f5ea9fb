/// <summary>
/// Runs its children in order and succeeds on the first one that succeeds; fails when none does.
/// </summary>
public class Selector : BehaviorTask
{
    public override RunResult Run(Blackboard blackboard)
    {
        if (base.Run(blackboard) == RunResult.Success)
        {
            foreach (BehaviorTask behaviorTask in childrens)
            {
                if (behaviorTask.Run(blackboard) == RunResult.Success)
                {
                    return RunResult.Success;
                }
            }
        }

        return RunResult.Failure;
    }
}
