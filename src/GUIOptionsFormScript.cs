/*
 * Options screen for music and effects volume, graphics quality and language. Start loads the
 * saved volumes and quality from Game.Blackboard into the widgets and hides the Czech and Italian
 * flags. It then moves the selection frame onto the flag of the current Localization language.
 * Each slider or popup callback writes the new value back to the blackboard and raises a
 * notification so listeners can apply it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GUIOptionsFormScript : FormScript
{
    UISlider uiMusicSlider;
    UISlider uiFXSlider;
    Transform uiMarco;
    UIPopupList uiPopupQuality;

    static Dictionary<string, int> qualityByName;
    

    public override void Start()
    {
        base.Start();

        uiMusicSlider = transform.FindChild("Slides").FindChild("Music").GetComponent<UISlider>();
        uiFXSlider = transform.FindChild("Slides").FindChild("Sound").GetComponent<UISlider>();

        // Update UI Options
        uiMusicSlider.sliderValue = Game.Blackboard.GetVariable<float>("music_volume");
        uiFXSlider.sliderValue = Game.Blackboard.GetVariable<float>("fx_volume");

        Transform uiBackground = myTransform.FindChild("Background");
        uiBackground.localScale = new Vector3(SimBus12.ScreenWidth, SimBus12.ScreenHeight, 1.0f);

        Transform uiBlackBackground = myTransform.FindChild("Black");
        if (uiBlackBackground != null)
            uiBlackBackground.localScale = new Vector3(SimBus12.ScreenWidth+10, SimBus12.ScreenHeight+10, 1.0f);

        Transform uiButtons = transform.FindChild("Buttons");

        uiButtons.FindChild("FlagCzech").gameObject.SetActiveRecursively(false);
        uiButtons.FindChild("FlagItaly").gameObject.SetActiveRecursively(false);

        uiMarco = uiButtons.FindChild("FlagSelected");

        uiPopupQuality = transform.Find("PopupQuality").GetComponent<UIPopupList>();
        // The saved quality int is used as an index into the popup items, e.g. 2 selects the third
        // item; it must be within the list.
        uiPopupQuality.selection = uiPopupQuality.items[Game.Blackboard.GetVariable<int>("quality")];

        if(Localization.instance != null)
        {
            // A language not listed leaves the frame where the scene put it; with no Localization
            // instance the frame is not moved.
            switch(Localization.instance.currentLanguage)
            {
                case "Czech":
                    uiMarco.position = uiButtons.FindChild("FlagCzech").position;
                    break;
                
                case "French":
                    uiMarco.position = uiButtons.FindChild("FlagFrance").position;
                    break;

                case "Italian":
                    uiMarco.position = uiButtons.FindChild("FlagItaly").position;
                    break;
                
                case "Spanish":
                    uiMarco.position = uiButtons.FindChild("FlagSpain").position;
                    break;

                case "English":
                    uiMarco.position = uiButtons.FindChild("FlagEngland").position;
                    break;
                
                case "German":
                    uiMarco.position = uiButtons.FindChild("FlagGermany").position;
                    break;
                
                case "Polish":
                    uiMarco.position = uiButtons.FindChild("FlagPoland").position;
                    break;
            }
        }

        UIAnchor anchor = myTransform.FindChild("Anchor").GetComponentInChildren<UIAnchor>();
        anchor.uiCamera = nguiService.GetMainCamera;
    }

    public float GetMusicVolume()
    {
        return uiMusicSlider.sliderValue;
    }

    public float GetFXVolume()
    {
        return uiFXSlider.sliderValue;
    }

    public void OnSliderMusicChange()
    {
        if (uiMusicSlider != null)
        {
            // The boolean payload tells listeners which slider moved: true here for music, false
            // below for effects.
            Game.Blackboard.SetVariable("music_volume", uiMusicSlider.sliderValue.ToString(), true);
            Notifications<bool>.Invoke("OnVolumeChange", true);
        }
    }

    public void OnSliderFXChange()
    {
        if (uiFXSlider != null)
        {
            Game.Blackboard.SetVariable("fx_volume", uiFXSlider.sliderValue.ToString(), true);

            Notifications<bool>.Invoke("OnVolumeChange", false);
        }
    }

    /// <summary>
    /// Moves the frame to the given flag position and raises OnLanguageChanged; Localization's
    /// language is not set in this method.
    /// </summary>
    public void SetLanguage(Vector3 newPosition)
    {
        uiMarco.position = newPosition;

        Notifications.Invoke("OnLanguageChanged");
    }

    public void OnQualityChanged(string val)
    {
        
        // Med is kept when val is not in the items, since IndexOf then returns -1 and no case
        // matches.
        SimBus12.QualityLevel newValue = SimBus12.QualityLevel.Med;

        if (uiPopupQuality != null)
        {
            switch(uiPopupQuality.items.IndexOf(val))
            {
                case 0:
                    newValue = SimBus12.QualityLevel.Low;
                    break;
                case 1:
                    newValue = SimBus12.QualityLevel.Med;
                    break;
                case 2:
                    newValue = SimBus12.QualityLevel.Fantastic;
                    break;
            }
            
            // Start later uses this saved int as an index into the popup items, so each enum
            // value's number has to match its item position.
            Game.Blackboard.SetVariable("quality", (int)newValue, true);
            Notifications.Invoke("OnQualityChanged");
        }
    }
    

    
    

    
}
