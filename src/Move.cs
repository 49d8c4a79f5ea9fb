/*
 * Behavior task that steers the parent toward a target found by name or by tag until it is within
 * the offset distance. Each Run measures the distance. Beyond the offset, it moves the
 * LocomotionController along the normalized direction, marks the task Running and returns Success.
 * Within the offset, it stops the controller, marks the task Done and returns Failure.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class Move : BehaviorTask
{
    private GameObject target = null;
    private float targetOffset;
	private LocomotionController locomotion = null;

    public override RunResult Run(Blackboard blackboard)
    {
        if (target == null || base.Run(blackboard) == RunResult.Failure)
        {
            return RunResult.Failure;	
        }

        Vector3 dir = target.transform.position - Parent.transform.position;
        float dist = dir.magnitude;

        // With offset 1.5 and the target 4 away the parent moves; at 1.2 away the second test
        // stops it. The two tests never both pass.
        if (dist > targetOffset)
        {
            if (debug != null)
            {
                debug.DrawLine(Parent.transform.position, target.transform.position, Color.grey);
                debug.DrawCross(target.transform.position, 0.5f, Color.grey);
            }

            locomotion.MoveDirection(dir.normalized);
			status = TaskStatus.Running;
        }

        if (dist <= targetOffset)
        {
            locomotion.Stop();
			status = TaskStatus.Done;
            return RunResult.Failure;
        }

        return RunResult.Success;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

		locomotion = Parent.GetComponent<LocomotionController>();
		if (locomotion == null)
		{
			Debug.LogError("LocomotionController not found");
			// Returning here leaves target null, so every later Run fails before the controller is
			// used.
			return;
		}

		string targetName = "null";
        // The target attribute wins over tag when both are present.
        if (node.Attributes["target"] != null && node.Attributes["target"].Value != string.Empty)
        {
			targetName = node.Attributes["target"].Value;
            target = GameObject.Find(targetName);
        }
        else if (node.Attributes["tag"] != null && node.Attributes["tag"].Value != string.Empty)
        {
			targetName = node.Attributes["tag"].Value;
            target = GameObject.FindGameObjectWithTag(targetName);
        }

		if (target == null)
		{
			Debug.LogWarning("Target '" + targetName + "' not found");	
		}
			
        // Without an offset it stays 0, so movement ends only when the positions coincide.
        if (node.Attributes["offset"] != null && node.Attributes["offset"].Value != string.Empty)
        {
            targetOffset = float.Parse(node.Attributes["offset"].Value, CultureInfo.InvariantCulture);    
        }
    }
}
