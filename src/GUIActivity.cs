/*
 * Base class for menu-style activities built on NGUI forms. OnInitialize creates the form list and
 * gets the NGUI service, so subclasses must call it before creating their forms. OnDeInitialize
 * deletes every form in that list. GUILocalEvent records the last control event and sends
 * BackToMainMenu when BackButton gets a mouse down.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIActivity : Activity
{
    protected string lastControlEventName;

    protected Transform lastControlEventTransform;

    protected EventType lastEventType;

    protected global::System.Collections.Generic.List<global::UnityEngine.GameObject> myFormsList;

    protected global::NGUIService nguiService;

    protected List<Material> dynamicMaterials;

    protected FormScript guiFormScript;

    protected GameObject guiForm;

    /// <summary>
    /// Creates 
    /// </summary>
    public GUIActivity()
        : base()
    {
    }

    #region ACCESORS

    public GameObject Form
    {
        get { return guiForm; }
    }
    #endregion

    #region METODOS PUBLICOS

    public virtual void GUILocalEvent(params object[] parameters)
    {
        // Expects a control name, a Transform and an int event type. Any other argument count
        // leaves the previous values in place, so the check below and any subclass checks then act
        // on the last recorded event.
        if (parameters != null && parameters.Length == 3)
        {
            lastControlEventName = parameters[0].ToString();
            lastControlEventTransform = (Transform)parameters[1];
            lastEventType = (EventType)((int)parameters[2]);
        }
        // Both conditions must hold; a BackButton event of any other type does nothing here.
        if (lastControlEventName == "BackButton")
            if (lastEventType == EventType.MouseDown)
                ReturnToMainMenu();
    }

    public Camera GetMainCamera
    {
        get { return nguiService.GetMainCamera; }
    }
    #endregion

    #region METODOS REESCRITOS DE ManagedObject

    protected override void OnInitialize()
    {
        myFormsList = new List<GameObject>();
        nguiService = Game.GetService<NGUIService>();
        base.OnInitialize();
    }
    protected override void OnDeInitialize()
    {
        // Only forms added to myFormsList are deleted, so subclasses must add each form they
        // create.
        foreach (GameObject formGo in myFormsList)
        {
            nguiService.DeleteForm(formGo);
        }
        base.OnDeInitialize();
    }
    #endregion

    private void ReturnToMainMenu()
    {
        Notifications<GUIActivity>.Invoke("BackToMainMenu", this);
    }
}
