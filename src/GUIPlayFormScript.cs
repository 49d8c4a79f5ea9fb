/*
 * Level-select screen. Start creates the list view from its prefab, adds one row per mission from
 * ProfileService, and disables the Next button. When a level is picked, ShowLevelInfo records its
 * number and enables Next only if the level is unlocked.
 */
using System;
using UnityEngine;

// Clase que controla el comportamiento del activity de play
public class GUIPlayFormScript : FormScript
{
    public int selectedLevel;
    public GameObject listViewPrefab;
    public GameObject contentPrefab;

    Transform uiDescription;
    Transform uiPictures;
    UISprite    uiStar1;
    UISprite    uiStar2;
    UISprite    uiStar3;
    UILabel     uiDifficultyLabel;
    UILabel     uiTitleLabel;
    UILabel     uiTimeLabel;

    LevelsListView levelsListView;
    Transform uiNextButton;
    ProfileService profileService;

    public override void Start()
    {
        base.Start();
		
        // The list prefab is added as a child of this form; its ListView object holds the
        // LevelsListView.
        GameObject listViewObj = NGUITools.AddChildLocalPos(gameObject, listViewPrefab);
        levelsListView = nguiService.FindChild(listViewObj.transform, "ListView").GetComponent<LevelsListView>();
        Transform uiBackground = myTransform.FindChild("Background");
        uiBackground.localScale = new Vector3(SimBus12.ScreenWidth, SimBus12.ScreenHeight, 1.0f);  

        uiNextButton = nguiService.FindChild(transform, "NextButton");
        // Next stays disabled until a level is chosen.
        EnableNextButton(false); 
        
        profileService = Game.GetService<ProfileService>();
        if(profileService != null)
        {
           // Missions 0 to nLevels-1 are added in order; with no ProfileService the list stays
           // empty.
           for (int n = profileService.nLevels, i = 0; i<n; i++)
            {
                 levelsListView.AddMission(profileService.GetMission(i));
            }
        }
    }

    public void ShowLevelInfo(LevelInfo info)
    {  
        // Stores the level's lineNumber, not its position in the list.
        selectedLevel = info.lineNumber;
        EnableNextButton(!info.locked);
    }

    void EnableNextButton(Boolean bEnable)
    {
        // Turns off sound, click handling, color and scale effects and the collider, so the button
        // gets no input. Its background goes gray while disabled.
        uiNextButton.GetComponent<UIButtonSound>().enabled = bEnable;
        uiNextButton.GetComponent<ButtonControl>().enabled = bEnable;
        uiNextButton.GetComponent<UIButtonColor>().enabled = bEnable;
        uiNextButton.GetComponent<UIButtonScale>().enabled = bEnable;
        uiNextButton.GetComponent<BoxCollider>().enabled = bEnable;
        nguiService.FindChild(uiNextButton, "Background").GetComponent<UISlicedSprite>().color = bEnable ? Color.white : Color.gray;
    }
}
