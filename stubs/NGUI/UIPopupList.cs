// Stand-in for NGUI's UIPopupList: a choice among items; a change is sent to the receiver's
// function with the new selection.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public GameObject eventReceiver;
    public string functionName;
    string mSelection;

    public string selection
    {
        get { return mSelection; }
        set
        {
            if (value == mSelection) return;
            mSelection = value;
            if (eventReceiver != null) eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
