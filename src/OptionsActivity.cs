/*
 * Shows the options form and switches the active localization language when one of the flag
 * buttons is clicked. After every click, including clicks on controls other than flags, the
 * clicked control's world position is passed to the form's SetLanguage.
 */
using UnityEngine;

public class OptionsActivity : GUIActivity
{
    #region public
    public override void GUILocalEvent(params object[] parameters)
    {
        base.GUILocalEvent(parameters);
        // Clicks are ignored while no Localization instance exists, so no language is set and the
        // form is not updated.
        if (lastEventType == UIButtonMessage.Trigger.OnClick && Localization.instance != null)
        {
            // A flag name not listed leaves the language unchanged, but SetLanguage is still
            // called with that control's position.
            switch (lastControlEventName)
            {
                case "FlagCzech":
                    Localization.instance.currentLanguage = "Czech";
                    break;
                case "FlagFrance":
                    Localization.instance.currentLanguage = "French";
                    break;
                case "FlagItaly":
                    Localization.instance.currentLanguage = "Italian";
                    break;
                case "FlagSpain":
                    Localization.instance.currentLanguage = "Spanish";
                    break;
                case "FlagEngland":
                    Localization.instance.currentLanguage = "English";
                    break;
                case "FlagGermany":
                    Localization.instance.currentLanguage = "German";
                    break;
                case "FlagPoland":
                    Localization.instance.currentLanguage = "Polish";
                    break;
            }
            ((GUIOptionsFormScript)guiFormScript).SetLanguage(lastControlEventTransform.position);
        }
    }
    #endregion

    #region protected
    protected override void OnInitialize()
    {
        base.OnInitialize();
        guiForm = nguiService.CreateForm("GUIOptionsForm", UIAnchor.Side.Center, NGUIService.FormDepth.Level3, this);
        guiFormScript = (GUIOptionsFormScript)guiForm.GetComponent("GUIOptionsFormScript");
        myFormsList.Add(guiForm);
    }

    protected override void OnDeInitialize()
    {
        base.OnDeInitialize();
    }
    #endregion
}
