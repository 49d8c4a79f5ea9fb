/*
 * Shows the level selection form, displays level details whenever an OnLoadLevelInfo notification
 * arrives, and asks for the selected level to load when Next is clicked. The listener is added at
 * initialisation and removed at teardown, matching the form's lifetime.
 */
using UnityEngine;

public class PlayActivity : GUIActivity
{
    #region private vars
    private ProfileService profileService;
    #endregion

    #region public
    /// <summary>
    /// Handles events for this activity
    /// </summary>
    /// <param name="parameters"></param>
    public override void GUILocalEvent(params object[] parameters)
    {
        base.GUILocalEvent(parameters);
        if (lastControlEventName == "NextButton" && lastEventType == UIButtonMessage.Trigger.OnClick)
        {
            // Sends 1 as the first value, while the in-game restart from the main menu sends 0,
            // together with the level currently selected on the form.
            Notifications<int, int>.Invoke("OnLoadLevel", 1, ((GUIPlayFormScript)guiFormScript).selectedLevel);
        }
    }
    #endregion

    #region protected
    /// <summary>
    /// Called when activity starts
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        // The listener is registered before the form exists; info arriving in between would reach
        // ShowLevelInfo with guiFormScript still unset.
        Notifications<LevelInfo>.AddListener("OnLoadLevelInfo", new Callback<LevelInfo>(OnLoadLevelInfo));
        guiForm = nguiService.CreateForm("GUIPlayForm", UIAnchor.Side.Center, NGUIService.FormDepth.Level3, this);
        guiFormScript = (GUIPlayFormScript)guiForm.GetComponent("GUIPlayFormScript");
        myFormsList.Add(guiForm);
    }

    protected override void OnDeInitialize()
    {
        base.OnDeInitialize();
        // Removes the same OnLoadLevelInfo listener, with the same LevelInfo type, after the base
        // teardown.
        Notifications<LevelInfo>.RemoveListener("OnLoadLevelInfo", new Callback<LevelInfo>(OnLoadLevelInfo));
    }
    #endregion

    #region private
    private void OnLoadLevelInfo(LevelInfo info)
    {
        ((GUIPlayFormScript)guiFormScript).ShowLevelInfo(info);
    }
    #endregion
}
