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
            string text = service.Name + "\n" + service.ScreenDebugInfo.ToString().TrimEnd();
            float height = 20 * text.Split('\n').Length;
            GUI.Label(new Rect(xOffset, y, 600, height), text);
            y += height;
        }
    }
}
