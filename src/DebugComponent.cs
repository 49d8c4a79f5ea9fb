using UnityEngine;

/// <summary>
/// Shows on screen, from (xOffset, yOffset) down, the ScreenDebugInfo of every service that wrote
/// some this frame.
/// </summary>
public class DebugComponent : MonoBehaviour
{
    public float xOffset;
    public float yOffset;

    void OnGUI()
    {
        float y = yOffset;
        foreach (GameService service in (GameService[])FindObjectsOfType(typeof(GameService)))
        {
            if (service.ScreenDebugInfo.Length == 0)
                continue;
            // One label per line: the service's name, then what it wrote.
            foreach (string line in (service.Name + "\n" + service.ScreenDebugInfo).TrimEnd().Split('\n'))
            {
                GUI.Label(new Rect(xOffset, y, 600, 20), line.TrimEnd('\r'));
                y += 20;
            }
        }
    }
}
