using UnityEngine;

/// <summary>
/// Attaching this script to a camera and specifying top-left and bottom-right corners will
/// make the camera's viewport and orthographic size match the area between them as seen from the source camera.
/// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour {
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    Camera mCam;

    void Start () {
        mCam = camera;
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate () {
        if (topLeft != null && bottomRight != null) {
            Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // Screen Y grows upward, so the bottom-right corner gives the bottom edge and tl.y -
            // br.y the height. Example: tl (100, 500), br (300, 200) on 800x600 gives x 0.125, y
            // 0.333, w 0.25, h 0.5.
            Rect rect = new Rect(
                tl.x / Screen.width, br.y / Screen.height,
                (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

            // Size scales with the fraction of screen height covered, so fullSize 1 and h 0.5 give
            // 0.5.
            float size = fullSize * rect.height;

            if (rect != mCam.rect) mCam.rect = rect;
            if (mCam.orthographicSize != size) mCam.orthographicSize = size;
        }
    }
}
