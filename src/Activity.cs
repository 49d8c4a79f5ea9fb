using System.Collections.Generic;

/// <summary>
/// A node of the activity tree run by ActivitiesService (the comments of the activities call this
/// base "ManagedObject"). An activity is initialized when it is added to an initialized parent, or
/// during its parent's base.OnInitialize() when it was added before; frames run the parent first,
/// then its children; Remove() de-initializes it with its children and detaches it.
/// </summary>
public class Activity : UnityEngine.Object
{
    private Activity parent;
    private List<Activity> children = new List<Activity>();
    private bool initialized;
    private bool removed;

    /// <summary>
    /// The class name, e.g. "RouteActivity".
    /// </summary>
    public string Name
    {
        get { return GetType().Name; }
    }

    public void AddChild(Activity child)
    {
        child.parent = this;
        children.Add(child);
        if (initialized)
            child.Initialize();
    }

    /// <summary>
    /// De-initializes this activity and its children and takes it out of its parent. Safe from
    /// inside its own frame or events; later calls do nothing.
    /// </summary>
    public void Remove()
    {
        if (removed)
            return;
        removed = true;
        if (initialized)
        {
            initialized = false;
            OnDeInitialize();
        }
        if (parent != null)
            parent.children.Remove(this);
        parent = null;
    }

    internal void Initialize()
    {
        // A sibling removed during its parent's initialization is not started.
        if (!removed)
            OnInitialize();
    }

    internal void Frame()
    {
        if (!initialized)
            return;
        OnFrame();
        foreach (Activity child in children.ToArray())
            child.Frame();
    }

    internal void PostFrame()
    {
        if (!initialized)
            return;
        OnPostFrame();
        foreach (Activity child in children.ToArray())
            child.PostFrame();
    }

    /// <summary>
    /// Marks the activity initialized and initializes the children added so far.
    /// </summary>
    protected virtual void OnInitialize()
    {
        initialized = true;
        foreach (Activity child in children.ToArray())
        {
            if (!child.initialized)
                child.Initialize();
        }
    }

    /// <summary>
    /// Removes the children.
    /// </summary>
    protected virtual void OnDeInitialize()
    {
        foreach (Activity child in children.ToArray())
            child.Remove();
    }

    protected virtual void OnFrame()
    {
    }

    protected virtual void OnPostFrame()
    {
    }
}
