using System.Xml;
using UnityEngine;

/// <summary>
/// Builds a behaviour tree from an XML text asset on Start and runs it every frame. Each element's
/// name picks a task from the AIService (added to the game when missing), e.g.
/// &lt;sequence&gt;&lt;detect tag="Player" radius="10"/&gt;&lt;move tag="Player" offset="1"/&gt;&lt;/sequence&gt;
/// </summary>
[AddComponentMenu("Freedom/Components/AI/Behavior tree")]
public class BehaviorTree : BaseBehaviour
{
    public TextAsset behaviorXml;

    /// <summary>
    /// Gives the tasks a debug drawer when the tree is built.
    /// </summary>
    public bool drawDebug = false;

    private BehaviorTask root;

    private Blackboard blackboard;

    protected override void Setup()
    {
        Name = "BehaviorTree";
        blackboard = new Blackboard();
    }

    protected override void Start()
    {
        base.Start();

        AIService aiService = Game.GetService<AIService>();
        if (aiService == null)
        {
            aiService = Game.AddService<AIService>();
        }

        XmlDocument document = new XmlDocument();
        document.LoadXml(behaviorXml.text);
        root = CreateTask(aiService, document.DocumentElement, drawDebug ? new DebugDrawer() : null);
    }

    private BehaviorTask CreateTask(AIService aiService, XmlNode node, DebugDrawer debug)
    {
        AIService.BehaviorTaskCreationMethod creationMethod;
        if (!aiService.BehaviorTaskFactory.TryGetValue(node.Name, out creationMethod))
        {
            Debug.LogError("Behavior task '" + node.Name + "' not found");
            return null;
        }

        BehaviorTask task = creationMethod();
        task.Parent = gameObject;
        task.behaviorTree = this;
        task.debug = debug;
        task.Setup(node);

        foreach (XmlNode childNode in node.ChildNodes)
        {
            BehaviorTask child = childNode is XmlElement ? CreateTask(aiService, childNode, debug) : null;
            if (child != null)
            {
                task.childrens.Add(child);
            }
        }

        return task;
    }

    protected override void Update()
    {
        base.Update();

        if (root != null)
        {
            root.Run(blackboard);
        }
    }
}
