/*
 * Shows the final score screen. Initialization creates the modal GUIScoreForm, registers it for
 * deletion and listens for FinalScoreCalculated, then announces ScoreScreenShown, so a score sent
 * in reply finds the listener already in place. ShowFinalScore sets the star count and a localized
 * text, and a mouse down on MenuButton asks to load the main menu.
 */
using UnityEngine;

public class GUIScoreActivity : GUIActivity
{
	private GUIScoreFormScript scoreFormScript;
	
	private GameObject scoreFormGameObject;

	/// <summary>
	/// Creates 
	/// </summary>
	public GUIScoreActivity() 
	{
	}
        
    #region METODOS PUBLICOS
    public override void GUILocalEvent(params object[] parameters)
    {
        base.GUILocalEvent(parameters);
        // lastControlEventName is filled by the base call, so that call must come first; it also
        // handles BackButton.
        switch (lastControlEventName)
        {
            case "MenuButton":
                if (lastEventType == EventType.MouseDown)
                    MenuButtonPressed();
                break;
        }
    }
    #endregion

	
	#region METODOS REESCRITOS DE ManagedObject
	
	protected override void OnInitialize()
	{
		base.OnInitialize();
		
		// GUI
		scoreFormGameObject = nguiService.CreateForm("GUIScoreForm", 
			UIAnchor.Side.Center, NGUIService.FormDepth.Modal, this);

		scoreFormScript = scoreFormGameObject.GetComponent<GUIScoreFormScript>();
		myFormsList.Add(scoreFormGameObject);

		// Se registra para mostrar los datos de puntuacion
		Notifications<int,int,float>.AddListener("FinalScoreCalculated", 
			ShowFinalScore);

		//Se notifica que se ha mostrado ya el recuento
		Notifications.Invoke("ScoreScreenShown");
	}
	
    #endregion
    #region METODOS REESCRITOS DE Activity
    protected override void OnDeInitialize()
    {
        base.OnDeInitialize();

        Notifications<int, int, float>.RemoveListener("FinalScoreCalculated", ShowFinalScore);
    }
    #endregion
	
	private void MenuButtonPressed()
	{
		Debug.Log("Volviendo al menú principal");
		Notifications<int,int>.Invoke("OnLoadLevel", 0, (int)BaseVariableList.LoadingLevel.MainMenu);
	}

	private void ShowFinalScore(int totalScore, int stars, float totalTime)
	{
		// Convert.ToByte throws for counts outside 0 to 255. Any count other than 0 to 3 leaves
		// starsText empty, which clears the label.
		scoreFormScript.SetStars(System.Convert.ToByte(stars));
		
		string starsText = string.Empty;
		switch (stars)
		{
			case 0:
			starsText = Localization.instance.Get("ID_TAXSCR_000");
			break;
			
			case 1:
			starsText = Localization.instance.Get("ID_TAXSCR_001");
			break;
			
			case 2:
			starsText = Localization.instance.Get("ID_TAXSCR_002");
			break;
			
			case 3:
			starsText = Localization.instance.Get("ID_TAXSCR_003");
			break;
		}
		
		scoreFormScript.scoreText.text = starsText;
	}
}
