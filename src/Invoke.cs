/*
 * Behavior task that fires a named notification with zero, one or two string arguments, depending
 * on which params are set. Listeners must be registered on the matching Notifications class, for
 * example Notifications<string> for one parameter. Setup reads the values from XML attributes. Run
 * fails when the base check fails or no name is set.
 */
using System.Xml;
using UnityEngine;

public class Invoke : BehaviorTask
{
    private string notification = string.Empty;
    private string param1 = string.Empty;
    private string param2 = string.Empty;

    public override RunResult Run(Blackboard blackboard)
    {
        if (base.Run(blackboard) == RunResult.Success && notification != string.Empty)
        {
            // param2 is ignored whenever param1 is empty, because this branch is taken first.
            if (param1 == string.Empty)
            {
                Notifications.Invoke(notification);
            }
            else if (param2 == string.Empty)
            {
                Notifications<string>.Invoke(notification, param1);
            }
            else
            {
                Notifications<string, string>.Invoke(notification, param1, param2);
            }
            return RunResult.Success;
        }

        return RunResult.Failure;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

        if (node.Attributes["notification"] != null && node.Attributes["notification"].Name != string.Empty)
        {
            notification = node.Attributes["notification"].Value;
        }

        if (node.Attributes["param1"] != null && node.Attributes["param1"].Name != string.Empty)
        {
            param1 = node.Attributes["param1"].Value;
        }

        if (node.Attributes["param2"] != null && node.Attributes["param2"].Name != string.Empty)
        {
            param2 = node.Attributes["param2"].Value;
        }
    }

}
