/*
 * Credits form that stretches its Background to the screen size, makes an optional Black child 10
 * units larger each way, and points the Anchor's UIAnchor at the main NGUI camera.
 */
using UnityEngine;

public class GUICreditsFormScript: FormScript
{
    
    public override void Start()
    {
        // Must run first so that myTransform and nguiService are set.
        base.Start();
        Transform bkg = myTransform.FindChild("Background");
        bkg.localScale = new Vector3(SimBus12.ScreenWidth, SimBus12.ScreenHeight, 1.0f);
        Transform black = myTransform.FindChild ("Black");
        if (black != null)
            black.localScale = new Vector3(SimBus12.ScreenWidth + 10.0f, SimBus12.ScreenHeight + 10.0f, 1.0f);
        UIAnchor uiAnchor = myTransform.FindChild("Anchor").GetComponentInChildren<UIAnchor>();
        uiAnchor.uiCamera = nguiService.GetMainCamera;
    }
}
