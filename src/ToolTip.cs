/*
 * Tooltip that shows its content after its open animation and destroys itself after closing. Awake
 * hides the content. Hide clears bShow and plays the scale tweens backward, so the next
 * OnShowContent destroys the object instead of showing content.
 */
using UnityEngine;

public class ToolTip : FormScript
{
    TweenScale background, arrow, marco;
    GameObject content;
    bool bShow;

    public void Awake()
    {
        myTransform = transform;
        content = myTransform.FindChild("Content").gameObject;

        background = (myTransform.FindChild("Background").GetComponent<TweenScale>());
        arrow = (myTransform.FindChild("Pictures").FindChild("Arrow").GetComponent<TweenScale>());
        marco = (myTransform.FindChild("Pictures").FindChild("Marco").GetComponent<TweenScale>());
        
        content.SetActiveRecursively(false);
        bShow = true;
    }

    public void OnShowContent()
    {
        if(bShow) content.SetActiveRecursively(true);
        else  GameObject.Destroy(myTransform.gameObject);
    }

    public void Hide()
    {
        bShow = false;
        // Each Hide halves the durations, e.g. 0.4 s becomes 0.2 s, so closing runs twice as fast
        // as opening.
        marco.duration = marco.duration / 2f;
        marco.Play(false);

        arrow.duration = arrow.duration / 2f;
        arrow.Play(false);

        content.SetActiveRecursively(false);

        background.duration = background.duration / 2f;
        background.Play(false);
    }
}
