/*
 * Behavior task that switches to the scene index from the XML scene attribute. Without the
 * attribute the index stays -1, and Run then fails. Run also fails when that scene is already
 * loaded.
 */
using System.Xml;
using UnityEngine;

public class Load : BehaviorTask
{
    int sceneToLoad = 0;
    string playerTargetPosition = null;

    public override RunResult Run(Blackboard blackboard)
    {      
        if (base.Run(blackboard) == RunResult.Success && sceneToLoad != -1 && Application.loadedLevel != sceneToLoad)
        {
            // The scene named Empty is loaded and unused assets are released before the target
            // scene is loaded.
            Application.LoadLevel("Empty");
            Resources.UnloadUnusedAssets();
            Application.LoadLevel(sceneToLoad);

            return RunResult.Success;
        }

        return RunResult.Failure;
    }

    public override void Setup(XmlNode node)
    {
        base.Setup(node);

        sceneToLoad = -1;

        if (node.Attributes["scene"] != null && node.Attributes["scene"].Value != string.Empty)
        {
            // int.Parse throws on text that is not a whole number.
            sceneToLoad = int.Parse(node.Attributes["scene"].Value);
        }
    }
}
