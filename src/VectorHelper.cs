/*
 * Small vector helpers: the offset from one point to another, and the screen center in pixels.
 */
using UnityEngine;

public sealed class VectorHelper
{
    public static Vector3 GetDirection(Vector3 origin, Vector3 target)
    {
        return target - origin;
    }

    public static Vector3 GetScreenCenter()
    {
        Vector3 center = Vector3.zero;

        Camera orthographicCamera = Camera.main;
        if (orthographicCamera != null)
        {
            center = new Vector3(orthographicCamera.pixelWidth / 2f, orthographicCamera.pixelHeight / 2f, 0);
        }
        else
        {
            // Without a main camera the screen size is halved with integer division, so a width of
            // 1025 gives 512.
            center = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        }

        return center;
    }
}
