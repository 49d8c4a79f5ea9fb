/*
 * Drives the in-game HUD: a brake bar, a crossed/total checkpoint counter, a localized
 * notification line and a direction arrow. Start finds the widgets, binds both anchors to the main
 * camera, and creates a hidden 3D arrow from the Resources prefab. Arrow3D decides which arrow
 * UpdateArrow and EnableRow drive: the 3D object placed ahead of the bus, or the flat UI sprite
 * rotated on screen. Set3DArrow switches between them and needs Start to have run first.
 */
using System;
using UnityEngine;

public class GUINotificationsFormScript : FormScript
{
    Transform uiBarraFrenado;
    UISlider sliderBarraFrenado;
    UILabel uiCheckPoints;
    UILabel uiNotifications;
    UISprite uiArrow;
    public Boolean Arrow3D = true;
    GameObject gobArrow;
    Transform gobArrowTransform;
    UIAnchor uiAnchorBottom;

    public override void Start()
    {
        base.Start();

        Transform uiAnchor = myTransform.FindChild("AnchorRight");
        // This local Transform has the same name as the UIAnchor field; the field is filled from
        // it below through this.
        Transform uiAnchorBottom = myTransform.FindChild("AnchorBottom");

        uiAnchor.GetComponentInChildren<UIAnchor>().uiCamera = nguiService.GetMainCamera;                        
        // CheckPoint
        uiCheckPoints = uiAnchor.FindChild("CheckPoints").FindChild("Label").GetComponent<UILabel>();  

        // Notifications
        uiNotifications = myTransform.FindChild("Notificaciones").GetComponentInChildren<UILabel>();

        // Sprite arrow
        uiArrow = myTransform.FindChild("Arrow").GetComponent<UISprite>();

        this.uiAnchorBottom = uiAnchorBottom.GetComponentInChildren<UIAnchor>();
        this.uiAnchorBottom.uiCamera = nguiService.GetMainCamera; 

        uiBarraFrenado = uiAnchorBottom.FindChild("BarraFrenado");
        sliderBarraFrenado = uiBarraFrenado.GetComponent<UISlider>(); 

        // Starts with a one-space key, which also goes through the localization lookup.
        SetNotificationText(" ", Color.black);

        // Prefab
        gobArrow = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Arrow"));
        gobArrow.SetActiveRecursively(false);
        gobArrowTransform = gobArrow.transform;
    }


    /// <summary>
    /// The null check lets calls arrive before Start without failing.
    /// </summary>
    public void SetBrakeBarValue(float value)
    {
        if (sliderBarraFrenado != null)
        {
            sliderBarraFrenado.sliderValue = value;
        }
    }

    public void CheckPointCrossed(float n , float nCrossed)
    {
        if (uiCheckPoints != null)
        {
            // Shows crossed over total, e.g. nCrossed 2 and n 5 give "2/5".
            uiCheckPoints.text = nCrossed.ToString() + "/" + n.ToString();
        }
    }

    public void SetNotificationText(string text, Color textColor)
    {
        // text is a localization key, so Localization.instance must exist when this runs.
        uiNotifications.text = Localization.instance.Get(text);
        uiNotifications.color = textColor;
    }

    public void UpdateArrow(float angle, Transform busTransform, Vector3 pointPosition)
    {
        if(Arrow3D)
        {
            if (gobArrowTransform != null)
            {
                Vector3 arrowPos;
                // Placement depends on the main camera: the one named MainCamera puts the arrow
                // 5.5 up and 8 ahead of the bus, and any other camera 5 up and 28 ahead.
                if (Camera.mainCamera.name == "MainCamera")
                {
                    arrowPos = busTransform.position + Vector3.up * 5.5f + busTransform.forward * 8.0f;
                }
                else
                {
                    arrowPos = busTransform.position + Vector3.up * 5.0f + busTransform.forward * 28.0f;
                }
                gobArrowTransform.position = arrowPos;
                // Tilts 110 degrees about X and takes the bus's yaw; then RotateAround turns it
                // about world up by angle, given in degrees and converted to radians.
                gobArrowTransform.localRotation = Quaternion.Euler(110.0f, busTransform.rotation.eulerAngles.y, 0.0f);;
                gobArrowTransform.RotateAround(Vector3.up, angle*Mathf.Deg2Rad);
            }
        }
        else
        {
            if (uiArrow != null)
            {
                // The 2D sprite turns about Z by the negated angle.
                uiArrow.transform.rotation = Quaternion.Euler(0, 0, -angle);
            }
        }
    }

    public void UpdateArrowPosition(Transform busTransform)
    {
        if (Arrow3D)
        {
            if (gobArrowTransform != null)
            {
                // Uses 5 up and 8 ahead whatever camera is active.
                gobArrowTransform.position = busTransform.position + Vector3.up * 5f + busTransform.forward * 8.0f;
            }  
        }    
    }
    public void Set3DArrow(Boolean set3D)
    {
        Arrow3D = set3D;
        gobArrow.SetActiveRecursively(Arrow3D);
        // The 3D object and the sprite are set opposite, so one arrow shows.
        uiArrow.enabled = !Arrow3D;
    }

    public void EnableRow(Boolean bEnable)
    {
        if (Arrow3D)
        {
            // State changes only when it differs from the current one.
            if(gobArrow != null && gobArrow.active != bEnable)
            {
                gobArrow.SetActiveRecursively(bEnable);
            }            
        }
        else
        {
             if (uiArrow != null && uiArrow.enabled != bEnable)
             {
                 uiArrow.enabled = bEnable;
             }
        }
    }
}
