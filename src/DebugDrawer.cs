using UnityEngine;

/// <summary>
/// Draws the behaviour tasks' debug shapes through the engine's debug lines (circles lie in the
/// ground plane).
/// </summary>
public class DebugDrawer
{
    private const int CircleSegments = 24;

    public void DrawLine(Vector3 from, Vector3 to, Color color)
    {
        Debug.DrawLine(from, to, color);
    }

    public void DrawCross(Vector3 center, float size, Color color)
    {
        DrawLine(center - Vector3.right * size, center + Vector3.right * size, color);
        DrawLine(center - Vector3.forward * size, center + Vector3.forward * size, color);
    }

    public void DrawCircle(Vector3 center, float radius, Color color)
    {
        Vector3 last = center + Vector3.right * radius;
        for (int i = 1; i <= CircleSegments; i++)
        {
            float angle = i * 2 * Mathf.PI / CircleSegments;
            Vector3 next = center + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * radius;
            DrawLine(last, next, color);
            last = next;
        }
    }
}
