/// <summary>
/// Holds the root activity, initialized with the service, and runs the activity tree: frames in
/// Update, post-frames in LateUpdate.
/// </summary>
public class ActivitiesService : GameService
{
    public Activity Root { get; private set; }

    public override void Initialize(params object[] parameters)
    {
        Root = new Activity();
        Root.Initialize();
        base.Initialize(parameters);
    }

    public override void DeInitialize()
    {
        base.DeInitialize();
        Root.Remove();
    }

    protected override void Frame()
    {
        Root.Frame();
        base.Frame();
    }

    void LateUpdate()
    {
        Root.PostFrame();
    }
}
