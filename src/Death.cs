/*
 * Destroys the task's parent when the base Run check succeeds, reporting Success; otherwise it
 * reports Failure.
 */
using UnityEngine;

public class Death : BehaviorTask
{
    public override RunResult Run(Blackboard blackboard)
    {
        if (base.Run(blackboard) == RunResult.Success)
        {
            UnityEngine.Object.Destroy(parent);

            return RunResult.Success;
        }

        return RunResult.Failure;
    }
}
