// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUIUtility, GUIStyle)
// and Gizmos. Nothing is drawn: GUI.Drawn keeps the texts of the labels, boxes and buttons of the
// frame's OnGUI calls (the host prints them), and GUI.matrix is kept as the code sets it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, DragPerform = 10, Ignore = 11, DragExited = 15 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        // Host side: the texts drawn during the last frame's OnGUI.
        public static readonly List<string> Drawn = new List<string>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { Drawn.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Drawn.Add(text); }
        public static void Box(Rect position, string text) { Drawn.Add(text); }
        public static bool Button(Rect position, string text) { Drawn.Add(text); return false; }
        public static void DrawTexture(Rect position, Texture image) { }

        internal static void Reset()
        {
            Drawn.Clear();
            color = Color.white;
            matrix = Matrix4x4.identity;
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Vector3 p = new Vector3(pivot.x, pivot.y, 0);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}
