using System.Text;
using UnityEngine;

/// <summary>
/// Base of the game's services. Game.AddService initializes it; from then on every Update clears
/// ScreenDebugInfo and runs Frame, until DeInitialize.
/// </summary>
public class GameService : MonoBehaviour
{
    private bool initialized;
    private string serviceName;

    /// <summary>
    /// The class name unless a service sets its own.
    /// </summary>
    public string Name
    {
        get { return serviceName ?? GetType().Name; }
        set { serviceName = value; }
    }

    /// <summary>
    /// Text a service writes in Frame; DebugComponent shows it on screen.
    /// </summary>
    public StringBuilder ScreenDebugInfo { get; private set; } = new StringBuilder();

    public virtual void Initialize(params object[] parameters)
    {
        initialized = true;
    }

    public virtual void DeInitialize()
    {
        initialized = false;
    }

    protected virtual void Frame()
    {
    }

    protected virtual void Update()
    {
        ScreenDebugInfo.Length = 0;
        if (initialized)
            Frame();
    }
}
