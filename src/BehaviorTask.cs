using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A node of a behaviour tree. The tree sets Parent (the object that owns the tree), the tree and
/// the debug drawer, then calls Setup with the node's XML element and adds its child elements'
/// tasks to childrens.
/// </summary>
public class BehaviorTask
{
    protected GameObject parent;

    public List<BehaviorTask> childrens = new List<BehaviorTask>();

    public TaskStatus status;

    public BehaviorTree behaviorTree;

    /// <summary>
    /// Null unless the tree was asked to draw.
    /// </summary>
    public DebugDrawer debug;

    public GameObject Parent
    {
        get { return parent; }
        set { parent = value; }
    }

    /// <summary>
    /// The base check: fails once the owner object has been destroyed.
    /// </summary>
    public virtual RunResult Run(Blackboard blackboard)
    {
        return parent != null ? RunResult.Success : RunResult.Failure;
    }

    public virtual void Setup(XmlNode node)
    {
    }
}
