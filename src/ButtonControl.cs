using UnityEngine;

public class ButtonControl : SimpleControls
{
    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }

    // Method called when a button has been clicked
    protected virtual void OnClick()
    {
        // Reports a click as MouseDown with the button name, so handlers tell buttons apart by
        // object name.
        myActivity.GUILocalEvent(new object[] { myTransform.name, myTransform, EventType.MouseDown });
    }

}
