/*
 * Loading screen that sizes its backdrops to the screen and moves a progress slider.
 */
using UnityEngine;

public class GUILoadFormScript : FormScript
{
    UISlider uiSlider;

    public void Start()
    {
        Transform uiBackground = transform.FindChild("Background");
        uiBackground.localScale = new Vector3(SimBus12.ScreenWidth, SimBus12.ScreenHeight, 1.0f);

        Transform uiBlackBackground = transform.FindChild("Black");
        if (uiBlackBackground != null)
            uiBlackBackground.localScale = new Vector3(SimBus12.ScreenWidth+10, SimBus12.ScreenHeight+10, 1.0f);
    }

    /// <summary>
    /// Awake runs before Start, so the slider is cached before UpdateProgressBar can be called.
    /// </summary>
    public void Awake()
    {
        uiSlider = GetComponentInChildren<UISlider>();
    }

    /// <summary>
    /// Writes the value unchanged to the slider; no clamping is done here.
    /// </summary>
    public void UpdateProgressBar(float percentaje)
    {
        uiSlider.sliderValue = percentaje;
    }
}
