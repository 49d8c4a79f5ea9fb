/*
 * Shows the paged help screen. It creates GUIHelpForm, keeps its GUIHelpFormScript in
 * guiFormScript, and turns mouse-down events on the Next and Prev controls into page changes.
 */
using UnityEngine;


public class HelpActivity : GUIActivity
{
    /// <summary>
    /// Creates 
    /// </summary>
    public HelpActivity() 
	{
	}

    #region METODOS PUBLICOS

    public override void GUILocalEvent(params object[] parameters)
    {
        base.GUILocalEvent(parameters);
        if (lastEventType == EventType.MouseDown)
        {
            if (lastControlEventName == "Next")
            {
                ((GUIHelpFormScript)guiFormScript).NextPage();
            }
            else if (lastControlEventName == "Prev")
            {
                ((GUIHelpFormScript)guiFormScript).PrevPage();
            }
        }
    }
    #endregion

	
	#region ManagedObject methods
	
	protected override void OnInitialize()
	{
		base.OnInitialize();
		
		guiForm = nguiService.CreateForm("GUIHelpForm", UIAnchor.Side.Center, 
			NGUIService.FormDepth.Level3, this);
		// GUILocalEvent casts guiFormScript to GUIHelpFormScript, so the form must carry that
		// component.
		guiFormScript=guiForm.GetComponent<GUIHelpFormScript>();		
		//To be destroyed during deinitilization
		myFormsList.Add(guiForm);


	}
	
	protected override void OnDeInitialize()
	{
		base.OnDeInitialize();
	}
	#endregion

}
