/*
 * Behavior task that reports Success on each Run until the configured time has run out, then
 * reports Failure once and rearms itself.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class Wait : BehaviorTask
{
    float waitTimeOriginal;
    private float waitTime;

    public override RunResult Run(Blackboard blackboard)
    {
        if (base.Run(blackboard) == RunResult.Failure)
        {
            return RunResult.Failure;
        }

        waitTime -= Time.deltaTime;

        // With time 0.5 at a steady 60 frames per second, about 30 runs succeed before the Failure
        // and the reset to 0.5.
        if (waitTime <= 0.0f)
        {
            waitTime = waitTimeOriginal;
            return RunResult.Failure;
        }

        return RunResult.Success;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

        // Without the attribute both values stay 0, so every Run after a successful base check
        // fails.
        if (node.Attributes["time"] != null && node.Attributes["time"].Value != string.Empty)
        {
            waitTimeOriginal = waitTime = float.Parse(node.Attributes["time"].Value, CultureInfo.InvariantCulture);     
        }
    }
}
