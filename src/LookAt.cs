/*
 * Behavior task that turns the parent toward a target by handing the normalized direction to the
 * parent's LocomotionController. Setup looks up the target by exact name from the target
 * attribute, or by tag when that attribute is absent or empty.
 */
using System.Xml;
using UnityEngine;

public class LookAt : BehaviorTask
{
    private GameObject target = null;
	private LocomotionController locomotion = null;

    public override RunResult Run(Blackboard blackboard)
    {
        // With no target, base Run is skipped entirely because the || short-circuits.
        if (target == null || base.Run(blackboard) == RunResult.Failure)
        {
            return RunResult.Failure;	
        }

        Vector3 dir = target.transform.position - Parent.transform.position;
		// When both positions coincide the direction is zero, and Unity normalizes it to zero.
		locomotion.Look(dir.normalized);

        return RunResult.Success;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

		locomotion = Parent.GetComponent<LocomotionController>();
		if (locomotion == null)
		{
			Debug.LogError("LocomotionController not found");
			// Returning here leaves target null, so every later Run fails.
			return;
		}

		string targetName = "null";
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
    }
}
