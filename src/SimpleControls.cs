using UnityEngine;

/// <summary>
/// Base of the NGUI controls: reports to the activity of the form (the FormScript above the
/// control) that holds it.
/// </summary>
public class SimpleControls : MonoBehaviour
{
    protected Transform myTransform;
    protected GUIActivity myActivity;

    protected virtual void Start()
    {
        myTransform = transform;

        FormScript form = null;
        for (Transform t = myTransform; t != null && form == null; t = t.parent)
            form = t.GetComponent<FormScript>();
        if (form != null)
            myActivity = form.Activity;
    }
}
