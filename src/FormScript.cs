/*
 * Base Unity behaviour for GUI forms. Start caches the transform and the NGUI service and marks
 * the form ready; Resize then scales a child named "Background" to the given width and height.
 */
using UnityEngine;

public class FormScript : MonoBehaviour
{
    GUIActivity activity;
    protected Transform myTransform;
    protected NGUIService nguiService;
    bool bInit;
	
    public GUIActivity Activity { get { return activity; } set { activity = value; } }
    
    public virtual void Start()
    {
        myTransform = transform;
        nguiService = Game.GetService<NGUIService>();
        bInit = true;
    }

    public virtual void Resize(int dw, int dh)
    {
        // Calls made before Start are ignored, since myTransform is still unset until then.
        if (bInit)
        {
            Transform bkg = myTransform.FindChild("Background");
            if (bkg != null)
            {
                bkg.localScale = new Vector3(dw, dh, 1.0f);
                Debug.Log("W: " + dw.ToString() + "H: " + dh.ToString());
            }
        }
    }
}
