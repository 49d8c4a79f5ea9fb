/*
 * Turns NGUI input messages on this object into calls to the owning activity's GUILocalEvent, each
 * with the object's name, its transform and a Unity EventType. A press sends MouseDown, a release
 * MouseUp, and hover enter and exit send MouseMove and Ignore. Each drag message sends
 * DragPerform, and a release after any drag calls Drop, which sends DragExited. Hover also
 * switches a child UICursor between hand and default.
 */
using UnityEngine;

public class MouseControl : SimpleControls {

    UICursor cursor;
    protected bool bDragging = false;


	// Use this for initialization
	protected override void Start ()
    {
        base.Start();
        // May be null; the hover methods check for that.
        cursor = GetComponentInChildren<UICursor>();
	}

    void MouseDown()
    {
        if (myActivity != null)
        {
            myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.MouseDown });
        }
    }

    void MouseUp()
    {
        // bDragging is set by OnDrag and cleared by Drop, so a drag's release is reported as a
        // drop and not as a mouse up.
        if (bDragging)
        {
            Drop();
        }
        else
        {
            if (myActivity != null)
            {
                myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.MouseUp });
            }
        } 
    }

    void MouseEnter()
    {
        if (cursor != null) cursor.SetHandCursor();
        if (myActivity != null)
        {
            myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.MouseMove });
        }
    }

    void MouseExit()
    {
        if (cursor != null) cursor.SetDefaultCursor();
        if (myActivity != null)
        {
            myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.Ignore });
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            MouseDown();
        }
        else
        {
            MouseUp();
        }
    }

    protected virtual void OnHover(bool isOver)
    {
        // Hover is handled only on the Windows player, web player and editor, and on Flash;
        // elsewhere it is ignored.
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.FlashPlayer
            )
        {
            if (isOver)
            {
                MouseEnter();
            }
            else
            {
                MouseExit();
            }
        }
    }

    /// <summary>
    /// Sends an event on every drag message, not once per drag.
    /// </summary>
    protected virtual void OnDrag(Vector2 delta)
    {
        if (myActivity != null)
        {
            myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.DragPerform });
        }

        bDragging = true;
    }

    protected virtual void Drop()
    {
        if (myActivity != null)
        {
            myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.DragExited });
        }

        bDragging = false;
    }
}
