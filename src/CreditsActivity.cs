/// <summary>
/// Shows the credits screen. On initialization it creates GUICreditsForm, centred at Level3 depth,
/// and adds it to myFormsList so the inherited deinitialization deletes it; control events are
/// handled only by the base handler, which reacts to BackButton.
/// </summary>
public class CreditsActivity: GUIActivity
{
	/// <summary>
	/// Creates
	/// </summary>
	public CreditsActivity() 
	{
	}

	#region METHODOS PUBLICOS

	public override void GUILocalEvent(params object[] parameters)
	{
		base.GUILocalEvent(parameters);
	}
	#endregion

	
	protected override void OnInitialize()
	{
		base.OnInitialize();
		
		// Init GUI
		guiForm = nguiService.CreateForm("GUICreditsForm", UIAnchor.Side.Center, 
			NGUIService.FormDepth.Level3, this);
		guiFormScript=guiForm.GetComponent<GUICreditsFormScript>();		
		//To be destroyed during deinitilization
		myFormsList.Add(guiForm);
	}
	
	protected override void OnDeInitialize()
	{
		base.OnDeInitialize();
	}
	

}
