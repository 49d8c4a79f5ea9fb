// Stand-in for NGUI's UICamera: the component on the UI camera. Its static members are the
// host's input (clicks, sliders, popups by object name) and its view of the screen.
// FindObjectsOfType gives the components of active scene objects in the order the objects were
// made, so the last match is the newest.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    // OnPress(true), OnPress(false) and OnClick to the newest active object of that name whose
    // collider is enabled; false when there is none.
    public static bool Click(string objectName)
    {
        Collider hit = null;
        foreach (Collider c in FindObjectsOfType(typeof(Collider)))
            if (c.name == objectName && c.enabled) hit = c;
        if (hit == null) return false;
        GameObject go = hit.gameObject;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        return true;
    }

    public static bool Slide(string sliderName, float value)
    {
        UISlider slider = Find<UISlider>(sliderName);
        if (slider == null) return false;
        slider.sliderValue = value;
        return true;
    }

    // Only an item of the list can be chosen.
    public static bool Select(string popupName, string item)
    {
        UIPopupList popup = Find<UIPopupList>(popupName);
        if (popup == null || !popup.items.Contains(item)) return false;
        popup.selection = item;
        return true;
    }

    public static List<string> DescribeScreen()
    {
        List<string> lines = new List<string>();
        foreach (UILabel l in FindObjectsOfType(typeof(UILabel)))
            if (l.enabled) lines.Add("label " + l.name + ": " + l.text);
        foreach (UISprite s in FindObjectsOfType(typeof(UISprite)))
            if (s.enabled) lines.Add("sprite " + s.name + ": " + s.spriteName);
        foreach (UISlider s in FindObjectsOfType(typeof(UISlider)))
            if (s.enabled) lines.Add("slider " + s.name + ": " + s.sliderValue.ToString(CultureInfo.InvariantCulture));
        foreach (string text in GUI.Drawn) lines.Add("gui: " + text);
        return lines;
    }

    // The newest enabled T on the active object of that name or below it.
    static T Find<T>(string objectName) where T : Behaviour
    {
        T hit = null;
        foreach (T c in FindObjectsOfType(typeof(T)))
            if (c.enabled)
                for (Transform t = c.transform; t != null; t = t.parent)
                    if (t.name == objectName) hit = c;
        return hit;
    }
}
