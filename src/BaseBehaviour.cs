using System.Text;
using UnityEngine;

/// <summary>
/// Base of the game's behaviours: Setup runs on Awake, and WorldDebugInfo gathers the frame's
/// debug text (cleared at the start of each Update).
/// </summary>
public class BaseBehaviour : MonoBehaviour
{
    public string Name { get; set; }

    public StringBuilder WorldDebugInfo { get; private set; }

    private void Awake()
    {
        Name = GetType().Name;
        WorldDebugInfo = new StringBuilder();
        Setup();
    }

    protected virtual void Setup()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        WorldDebugInfo.Length = 0;
    }
}
