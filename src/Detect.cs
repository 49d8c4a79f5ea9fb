/*
 * Behavior task that succeeds when at least one object carrying a configured tag lies within a
 * radius of the parent. Setup reads the tag and radius from an XML node and caches the tagged
 * objects once. Run tests each cached object and writes hits into the tree's world debug text.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class Detect : BehaviorTask
{
    private GameObject[] targets;
    private float radius;

    public override RunResult Run(Blackboard blackboard)
    {
		bool detected = false;
        if (base.Run(blackboard) == RunResult.Success && targets != null)
        {
			foreach(GameObject target in targets)
			{
    	        // Squared lengths avoid a square root: with radius 3 the limit is 9, so a target
    	        // offset by (2, 2, 0), squared length 8, counts as detected.
    	        if ((target.transform.position - Parent.transform.position).sqrMagnitude <= radius * radius)
	            {
		            behaviorTree.WorldDebugInfo.AppendLine("Target: " + target.name);
					
		            if (debug != null)
		            {
		                debug.DrawLine(Parent.transform.position, target.transform.position, Color.red);
		                debug.DrawCross(target.transform.position, 0.5f, Color.red);
		            }
					
					detected = true;
	            }
			}
        }

        if (debug != null)
        {
            debug.DrawCircle(Parent.transform.position, radius, Color.red);
        }

        return detected?RunResult.Success:RunResult.Failure;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

        if (node.Attributes["tag"] != null && node.Attributes["tag"].Value != string.Empty)
        {
			targets = GameObject.FindGameObjectsWithTag(node.Attributes["tag"].Value);
        }

        // Unity returns an empty array for a tag with no objects, so this logs only when the tag
        // attribute is missing or empty.
        if (targets  == null)
        {
            Debug.LogError("Targets not found");
        }

        if (node.Attributes["radius"] != null && node.Attributes["radius"].Value != string.Empty)
        {
            // Parsing reads a dot as the decimal point in any culture and throws on bad text.
            // Without the attribute, or with an empty one, the radius stays 0.
            radius = float.Parse(node.Attributes["radius"].Value, CultureInfo.InvariantCulture);
        }
    }

}
