/*
 * Runs the main menu: it shows the menu form, turns each button click into a child activity
 * (options, help, play, credits) or a quit, and opens a yes/no form before quitting during a game.
 * Each chosen option hides the menu form; the BackToMainMenu notification removes the child that
 * sent it and shows the menu again. SetInGame and SetSubLevel must be called before
 * initialisation, because OnInitialize reads both values.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuActivity : GUIActivity
{
    #region private vars
    /// <summary>
    /// If user is in game (didn't exit to MainMenu)
    /// </summary>
    private bool InGame = false;
    /// <summary>
    /// Menu option or sub level used when the activity starts or a question is answered
    /// </summary>
    private int SubLevel = 0;

    /// <summary>
    /// Set by Confirmation; it decides whether Yes quits the application or reloads a level.
    /// </summary>
    private bool bExit;

    /// <summary>
    /// Not null when there is a question in main menu activity
    /// </summary>
    private GameObject guiAskForm;

    /// <summary>
    /// Not null when there is a question in main menu activity
    /// </summary>
    private GUIAskForm guiAskFormScript;
    #endregion

    #region public
    /// <summary>
    /// Handles from widget events for this activity
    /// </summary>
    /// <param name="parameters"></param>
    public override void GUILocalEvent(params object[] parameters)
    {
        base.GUILocalEvent(parameters);

        // The event name and trigger come from the base GUILocalEvent call above. Menu buttons
        // react only to clicks, while YesButton and NoButton act on any trigger type.
        switch (lastControlEventName)
        {
            case "PlayButton":
            case "ResumeButton":
                if (lastEventType == UIButtonMessage.Trigger.OnClick)
                {
                    MenuButtonPressed((int)MainMenuButtons.play);
                }
                break;
            case "OptionsButton":
                if (lastEventType == UIButtonMessage.Trigger.OnClick)
                {
                    MenuButtonPressed((int)MainMenuButtons.options);
                }
                break;
            case "HelpButton":
                if (lastEventType == UIButtonMessage.Trigger.OnClick)
                {
                    MenuButtonPressed((int)MainMenuButtons.help);
                }
                break;
            case "CreditsButton":
                if (lastEventType == UIButtonMessage.Trigger.OnClick)
                {
                    MenuButtonPressed((int)MainMenuButtons.credits);
                }
                break;
            case "QuitButton":
                if (lastEventType == UIButtonMessage.Trigger.OnClick)
                {
                    MenuButtonPressed((int)MainMenuButtons.quit);
                }
                break;
            // Confirmation is called only from the quit option while in game, with InGame true, so
            // bExit is false there. Yes then sends level 0 with sub level 0 and removes this
            // activity.
            case "YesButton":
                if (!bExit)
                {
                    Notifications.Invoke("OnShowMenuIngame");
                    Notifications<int, int>.Invoke("OnLoadLevel", 0, SubLevel);
                    Remove();
                }
                else
                {
                    Application.Quit();
                }
                break;
            // No closes the question by removing this whole activity and returning to the in-game
            // menu.
            case "NoButton":
                Notifications.Invoke("OnShowMenuIngame");
                Remove();
                break;
        }
    }

    /// <summary>
    /// Sets whether the user is in game
    /// </summary>
    /// <param name="bInGame"></param>
    public void SetInGame(bool bInGame)
    {
        InGame = bInGame;
    }

    public void SetSubLevel(int subLevel)
    {
        this.SubLevel = subLevel;
    }
    #endregion

    #region protected
    /// <summary>
    /// Called when activity starts
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        guiForm = nguiService.CreateForm("GUIMainMenuForm", UIAnchor.Side.Center, NGUIService.FormDepth.Level2, this);
        guiFormScript = (GUIMainMenuFormScript)guiForm.GetComponent("GUIMainMenuFormScript");
        myFormsList.Add(guiForm);
        ((GUIMainMenuFormScript)guiFormScript).SetInGame(InGame);
        Notifications<GUIActivity>.AddListener("BackToMainMenu", new Callback<GUIActivity>(BackToMainMenu));
        // A positive sub level jumps straight to that option as if its button had been clicked. It
        // is compared as the MainMenuButtons value, so zero opens the menu normally.
        if (SubLevel > 0)
            MenuButtonPressed(SubLevel);
    }

    protected override void OnDeInitialize()
    {
        // The base teardown runs before the BackToMainMenu listener is removed.
        base.OnDeInitialize();
        Notifications<GUIActivity>.RemoveListener("BackToMainMenu", new Callback<GUIActivity>(BackToMainMenu));
    }
    #endregion

    #region private
    /// <summary>
    /// Hides youself and activates Main Menu
    /// </summary>
    /// <param name="activity"></param>
    private void BackToMainMenu(GUIActivity activity)
    {
        // The child activity that sent the notification removes itself; the menu form, hidden when
        // the child was opened, is then re-enabled.
        activity.Remove();
        guiForm.SetActiveRecursively(true);
    }

    /// <summary>
    /// Main Menu options
    /// </summary>
    /// <param name="index"></param>
    private void MenuButtonPressed(int index)
    {
        // The form is hidden before the option is handled. The in-game play branch leaves it
        // hidden because control passes to the in-game menu.
        guiForm.SetActiveRecursively(false);
        switch (index)
        {
            case (int)MainMenuButtons.options:
                OptionsActivity optionsac = new OptionsActivity();
                AddChild(optionsac);
                break;
            case (int)MainMenuButtons.help:
                HelpActivity helpac = new HelpActivity();
                AddChild(helpac);
                break;
            case (int)MainMenuButtons.quit:
                // Quitting during a game opens a confirmation form; outside a game the application
                // quits at once without asking.
                if (InGame)
                    Confirmation(!InGame, 0);
                else
                {
                    Application.Quit();
                }
                break;
            case (int)MainMenuButtons.play:
                if (!InGame)
                {
                    PlayActivity playac = new PlayActivity();
                    AddChild(playac);
                }
                else
                {
                    Notifications.Invoke("OnShowMenuIngame");

                }
                break;
            case (int)MainMenuButtons.credits:
                CreditsActivity creditsac = new CreditsActivity();
                AddChild(creditsac);
                break;
        }
    }
    /// <summary>
    /// Question before exiting
    /// </summary>
    /// <param name="bExit"></param>
    /// <param name="index"></param>
    private void Confirmation(bool bExit, int index)
    {
        // Level5 depth places the question form above the menu form, which is created at Level2.
        guiAskForm = nguiService.CreateForm("GUIAskForm", UIAnchor.Side.Center, NGUIService.FormDepth.Level5, this);
        guiAskFormScript = (GUIAskForm)guiAskForm.GetComponent("GUIAskForm");
        guiAskFormScript.MakeAskForm();
        myFormsList.Add(guiAskForm);

        this.bExit = bExit;
        SubLevel = index;
    }
    #endregion
}
