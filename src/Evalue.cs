/*
 * Runs every child in order once the base check succeeds and returns the last child's result, or
 * Success with no children.
 */
using UnityEngine;

public class Evalue : BehaviorTask
{
    public override RunResult Run(Blackboard blackboard)
    {
        RunResult result = base.Run(blackboard);
		
        if (result == RunResult.Success)
        {
			foreach(BehaviorTask behaviorTask in childrens)
			{
            	result = behaviorTask.Run(blackboard);
			}
        }

        return result;
    }
}
