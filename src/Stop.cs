/*
 * Behavior task that halts movement of the parent through its LocomotionController.
 */
using System.Xml;
using UnityEngine;

public class Stop : BehaviorTask
{
    private LocomotionController locomotion;

    public override RunResult Run(Blackboard blackboard)
    {
        if (locomotion != null && base.Run(blackboard) == RunResult.Success)
        {
            locomotion.Stop();
        }

        // Marks itself Done and reports Success every time, even with no controller or a failed
        // base check.
        status = TaskStatus.Done;
        return RunResult.Success;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

		locomotion = Parent.GetComponent<LocomotionController>();
		if (locomotion == null)
		{
			Debug.LogError("LocomotionController not found");
			return;
		}
    }
}
