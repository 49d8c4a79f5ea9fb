/*
 * Main menu form that doubles as the pause menu. SetInGame must be called before Start runs,
 * because Start reads the flag once to relabel the buttons. In game, the play button is renamed
 * ResumeButton and reads Continue, and the exit reads Main Menu. Otherwise it stays PlayButton
 * with Play and Quit.
 */
using UnityEngine;

// Clase controwlador de l'activity del menú
public class GUIMainMenuFormScript : FormScript
{

    bool bInGame;
    public override void Start()
    {
        base.Start();

        //Poso si páusa o juego principal
        GameObject uiGOPlayOrCont = nguiService.FindChild(myTransform, "PlayButton").gameObject;
        UILabel uiPlayLabel = uiGOPlayOrCont.GetComponentInChildren<UILabel>();

        GameObject uiGOQuitOrReturnMainMenu = nguiService.FindChild(myTransform, "QuitButton").gameObject;
        UILabel uiOutLabel = uiGOQuitOrReturnMainMenu.GetComponentInChildren<UILabel>();

        Transform uiBackground = myTransform.FindChild("Background");
        uiBackground.localScale = new Vector3(SimBus12.ScreenWidth, SimBus12.ScreenHeight, 1.0f);

        Transform uiBlackBackground = myTransform.FindChild("Black");
        if (uiBlackBackground != null)
            uiBlackBackground.localScale = new Vector3(SimBus12.ScreenWidth + 10, SimBus12.ScreenHeight + 10, 1.0f);

        if (bInGame)
        {
            // The object name changes as well as the label, so events that carry this object's
            // name report ResumeButton.
            uiGOPlayOrCont.name = "ResumeButton";
            uiPlayLabel.text = "Continue";
            uiOutLabel.text = "Main Menu";
        }
        else
        {
            uiGOPlayOrCont.name = "PlayButton";
            uiPlayLabel.text = "Play";
            uiOutLabel.text = "Quit";
        } 
    }

    /// <summary>
    /// Only stores the flag; labels change only when Start next runs.
    /// </summary>
    public void SetInGame(bool bInGame) { this.bInGame = bInGame; }
    
}
