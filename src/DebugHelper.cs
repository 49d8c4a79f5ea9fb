using UnityEngine;

public static class DebugHelper
{
    /// <summary>
    /// Debug drawing through the engine's debug lines.
    /// </summary>
    public static class Draw
    {
        public static void Line(Vector3 start, Vector3 end, Color color)
        {
            Debug.DrawLine(start, end, color);
        }
    }
}
