using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's root component: lives across level loads, holds the services (components added to
/// its own object) and the blackboard, and raises OnGui every immediate-mode GUI pass.
/// </summary>
public class Game : MonoBehaviour
{
    /// <summary>
    /// In the order they were added; torn down in reverse.
    /// </summary>
    private static List<GameService> services = new List<GameService>();

    public static Game Instance { get; private set; }
    public static Blackboard Blackboard { get; private set; }

    public event Callback OnGui;

    void Awake()
    {
        Instance = this;
        Blackboard = new Blackboard();
        DontDestroyOnLoad(gameObject);
        Initialize();
    }

    protected virtual void Initialize()
    {
    }

    protected virtual void DeInitialize()
    {
    }

    /// <summary>
    /// Adds the service to the game's object, registers it and initializes it.
    /// </summary>
    public static T AddService<T>() where T : GameService
    {
        T service = Instance.gameObject.AddComponent<T>();
        services.Add(service);
        service.Initialize();
        return service;
    }

    /// <summary>
    /// Returns null when no such service has been added.
    /// </summary>
    public static T GetService<T>() where T : GameService
    {
        foreach (GameService service in services)
        {
            if (service is T)
                return (T)service;
        }
        return null;
    }

    /// <summary>
    /// De-initializes and destroys the service; does nothing when it is not registered.
    /// </summary>
    public static void RemoveService<T>() where T : GameService
    {
        T service = GetService<T>();
        if (service != null)
        {
            services.Remove(service);
            service.DeInitialize();
            Destroy(service);
        }
    }

    void OnGUI()
    {
        if (OnGui != null)
            OnGui();
    }

    void OnDestroy()
    {
        DeInitialize();
        for (int i = services.Count - 1; i >= 0; i--)
            services[i].DeInitialize();
        services.Clear();
    }
}
