/*
 * Runs a two-page help screen. Start stretches the backdrop to the screen, shows page 1 with only
 * the Next button, and binds the anchor to the main camera. The two page flags start opposite and
 * TweenPage flips both together, so exactly one page is ever active. NextPage and PrevPage act
 * only when the page they leave is showing.
 */
using System;
using UnityEngine;

public class GUIHelpFormScript : FormScript
{
    GameObject uiPage1, uiPage2, uiButtonNext, uiButtonPrev;
    Boolean bPage1, bPage2;    

    public override void Start()
    {
        base.Start();

        Transform uiBackground = myTransform.FindChild("Background");
        // Background matches the screen size; the optional Black layer is 10 units larger on each
        // axis.
        uiBackground.localScale = new Vector3(SimBus12.ScreenWidth, SimBus12.ScreenHeight, 1.0f);

        Transform uiBlackBackground = myTransform.FindChild("Black");
        if (uiBlackBackground != null)
            uiBlackBackground.localScale = new Vector3(SimBus12.ScreenWidth+10, SimBus12.ScreenHeight+10, 1.0f);


        uiPage1 = myTransform.FindChild("Page1").gameObject;
        uiPage2 = myTransform.FindChild("Page2").gameObject;

        // Next and Prev sit under a shared Buttons child.
        uiButtonNext = myTransform.FindChild("Buttons").FindChild("Next").gameObject;
        uiButtonPrev = myTransform.FindChild("Buttons").FindChild("Prev").gameObject;

        bPage1 = true;
        bPage2 = false;
        
        // Hide page 2
        uiPage2.SetActiveRecursively(bPage2);
        // Hide buttonPrev
        uiButtonPrev.SetActiveRecursively(false);

        // Set Anchored UI     
        UIAnchor anchor = myTransform.FindChild("Anchor").GetComponentInChildren<UIAnchor>();
        anchor.uiCamera = nguiService.GetMainCamera;
    }
   

    public void TweenPage()
    {
        bPage1 = !bPage1;
        bPage2 = !bPage2;
        uiPage1.SetActiveRecursively(bPage1);
        uiPage2.SetActiveRecursively(bPage2);

        // visibilitat botons.
        uiButtonPrev.SetActiveRecursively(bPage2);
        uiButtonNext.SetActiveRecursively(bPage1);
    }

    public void NextPage()
    {
        // Without this guard, Next pressed on page 2 would flip back to page 1.
        if (bPage1)
        {
            TweenPage();
        }
    }

    public void PrevPage()
    {
        if (bPage2)
        {
            TweenPage();
        }
    }
    
}
