/*
 * Top-level game controller that drives the scene lifecycle between the Menu and Manhattan scenes.
 * Initialize seeds blackboard settings, clamps the screen resolution, creates the core services,
 * subscribes to notifications and then builds the open scene through OnLevelWasLoaded. A level
 * change goes through OnLoadLevel, which shows a loading form, tears down the current scene's
 * activities and services and starts an async load. OnLevelWasLoaded then deletes the form and
 * builds the new scene's bus, services, activities and music. Settings notifications apply volume,
 * quality and camera effects from the shared blackboard and persist them through ProfileService.
 */
using System;
using UnityEngine;
using System.Collections;

[AddComponentMenu("")]
public class SimBus12 : Game
{
    private NGUIService nguiService;
    private Activity activitiesServiceRoot;
    private BusLineService busLineService;
    private BusService busService;
    private PedestrianPathService pedestrianPathService;
    private ProfileService profileService;
    private TrafficService trafficService;
    private MainMenuActivity rootMenuActivity;
    private MainMenuActivity rootMenuInGame;
    private CityActivity cityActivity;
    private SimulatorActivity simulatorActivity;
    private InterfaceActivity interfaceActivity;
    private bool debugMode = false;
    private bool bMenuInGameOpen = false;
    private GameObject guiLoadForm;
    private GUILoadFormScript guiLoadFormScript;
    private float loadedPercentage;
    private AsyncOperation loadingOp;
    /// <summary>
    /// Mission index from the last OnLoadLevel; it stays -1 until one arrives, and OnLevelWasLoaded
    /// turns a negative value into 0 for Manhattan.
    /// </summary>
    private int sublevel = -1;
    private QualityLevel qualityLevel = QualityLevel.Med;
    private AudioSource audioSourceGeneral;
    private AudioClip audioClipMenu;
    private AudioClip audioClipManhattan;
    private float musicVolume = 0.5f;
    private float fxVolume = 0.5f;

    /// <summary>
    /// Resolution chosen in Initialize and reapplied by ChangeResolution; other code can read it
    /// statically.
    /// </summary>
    public static int ScreenWidth { get; private set; }
    public static int ScreenHeight { get; private set; }

    private static readonly int MAX_WIDTH = 1280;
    private static readonly int MIN_WIDTH = 1024;
    /// <summary>
    /// Width last applied by ChangeResolution. It starts at 0, so the first ApplicationQuality set
    /// after Initialize schedules ChangeResolution.
    /// </summary>
    private static int lastWidth;

    protected override void Initialize()
    {
        Debug.Log("SimBus12::Initialize()");

        //Set Playerprefs to config sound
        Game.Blackboard.SetVariable("music_volume", musicVolume.ToString(), true);
        Game.Blackboard.SetVariable("fx_volume", fxVolume.ToString(), true);
        Game.Blackboard.SetVariable("quality", (int)qualityLevel, true);

        //Create localization prefab first to be implemented
        GameObject localization = GameObject.Instantiate(Resources.Load("Prefabs/Localization")) as GameObject;

        //Create Apps Services, initialize and add to the list
        this.activitiesServiceRoot = Game.AddService<ActivitiesService>().Root;

        this.profileService = Game.AddService<ProfileService>();

        //Calculates screen resolution
        float aspect = Convert.ToSingle(Screen.currentResolution.width) / Convert.ToSingle(Screen.currentResolution.height);

        // Widths from MIN_WIDTH to MAX_WIDTH are kept, and others are clamped to the nearer bound
        // with height from the monitor aspect. Example: 1920x1080 becomes 1280x720, and 800x600
        // becomes 1024x768. extraSize is 0, so it adds nothing.
        int extraSize = 0;
        if (Screen.currentResolution.width <= MAX_WIDTH && Screen.currentResolution.width >= MIN_WIDTH)
        {
            ScreenWidth = Screen.currentResolution.width + extraSize; ;
            ScreenHeight = Screen.currentResolution.height + extraSize; ;
        }
        else
        {
            if (Screen.currentResolution.width > MAX_WIDTH)
            {
                ScreenWidth = MAX_WIDTH + extraSize;
                ScreenHeight = Mathf.RoundToInt(MAX_WIDTH / aspect) + extraSize;
            }
            else
            {
                ScreenWidth = MIN_WIDTH + extraSize;
                ScreenHeight = Mathf.RoundToInt(MIN_WIDTH / aspect) + extraSize;
            }
        }

        Screen.SetResolution(ScreenWidth, ScreenHeight, true);
        Debug.Log("FINAL RESOLUTION: " + ScreenWidth + "," + ScreenHeight);
        

        //Create NGUI service
        this.nguiService = Game.AddService<NGUIService>();
        this.nguiService.CreateMainUI(true);

        // The UI height follows the chosen resolution, so this call has to come after ScreenHeight
        // is set.
        this.nguiService.UpdateHeight(ScreenHeight);


        //create music component
        audioSourceGeneral = this.gameObject.AddComponent<AudioSource>();
        audioClipMenu = Resources.Load("Audio/taxi menu rev 4") as AudioClip;
        audioClipManhattan = Resources.Load("Audio/noiseManhattan") as AudioClip;
        
        //Debug mode
        this.DebugMode = true;

        //Subscribes to the notifications we are interested in.
        Notifications<int, int>.AddListener("OnLoadLevel", OnLoadLevel);
        Notifications.AddListener("OnShowMenuIngame", OnShowMenuIngame);
        Notifications<bool>.AddListener("OnVolumeChange", OnVolumeChange);
        Notifications.AddListener("OnQualityChanged", OnQualityChanged);
        Notifications.AddListener("OnLanguageChanged", OnLanguageChanged);

        Notifications<int, int, float>.AddListener("FinalScoreCalculated", FinalScoreCalculated);
        Notifications.AddListener("OnSimulatorStarted", OnSimulatorStarted);

        Notifications.AddListener("ChangeCamera", ChangeCamera);

        if (profileService != null)
            profileService.LoadProfile();

        // Builds the currently open scene through the same path a later level load takes.
        this.OnLevelWasLoaded(Application.loadedLevel);
    }

    protected override void DeInitialize()
    {
        Debug.Log("SimBus12::DeInitialize()");

        //Unsubscribes from the notifications.
        Notifications<int, int>.RemoveListener("OnLoadLevel", OnLoadLevel);
        Notifications.RemoveListener("OnShowMenuIngame", OnShowMenuIngame);
        Notifications<bool>.RemoveListener("OnVolumeChange", OnVolumeChange);
        Notifications.RemoveListener("OnQualityChanged", OnQualityChanged);
        Notifications.RemoveListener("OnLanguageChanged", OnLanguageChanged);

        Notifications<int, int, float>.RemoveListener("FinalScoreCalculated", FinalScoreCalculated);
        Notifications.RemoveListener("OnSimulatorStarted", OnSimulatorStarted);

        Notifications.RemoveListener("ChangeCamera", ChangeCamera);
    }

    public void OnSimulatorStarted()
    {
        // Forwards the mission index from the last OnLoadLevel as the line to start.
        Notifications<int>.Invoke("OnNewBusLine", this.sublevel);
    }

    public bool DebugMode
    {
        get { return debugMode; }
        // Adds DebugComponent on first enable with offsets 10 and 90; disabling only disables an
        // existing component and never removes it.
        set
        {
            debugMode = value;
            DebugComponent component = this.gameObject.GetComponent<DebugComponent>();
            if (debugMode == true && component == null)
            {
                this.gameObject.AddComponent<DebugComponent>();
                component = this.gameObject.GetComponent<DebugComponent>();
                component.xOffset = 10;
                component.yOffset = 90;
            }
            if (component)
                component.enabled = debugMode;
        }
    }

    /// <summary>
    /// Level 0 loads Menu after removing the game activities and services, and level 1 loads
    /// Manhattan after removing the menu; only these two values start a load. The coroutine then
    /// reports loadingOp progress to the load form.
    /// </summary>
    public void OnLoadLevel(int level, int sublevel)
    {
        this.sublevel = sublevel;

        this.LaunchLoadScreeen();

        switch (level)
        {
            case 0:
                this.UnLoadLevel();
                this.loadingOp = Application.LoadLevelAsync("Menu");
                break;
            case 1:
                this.UnLoadMenu();
                this.loadingOp = Application.LoadLevelAsync("Manhattan");
                break;
        }

        StartCoroutine(UpdateLoadProgress());
    }

    public void UnLoadMenu()
    {
        if (rootMenuActivity != null)
        {
            rootMenuActivity.Remove();
        }        
    }

    public void UnLoadLevel()
    {
        if (interfaceActivity != null)
            interfaceActivity.Remove();
        if (cityActivity != null)
            cityActivity.Remove();
        if (simulatorActivity != null)
            simulatorActivity.Remove();

        if (busLineService != null)
            Game.RemoveService<BusLineService>();
        if (busService != null)
            Game.RemoveService<BusService>();
        if (pedestrianPathService != null)
            Game.RemoveService<PedestrianPathService>();
        // The traffic service is found on a scene object, so its simulation is stopped and
        // deinitialized before it is unregistered.
        if (trafficService != null)
        {
            this.trafficService.StopSimulation();
            this.trafficService.DeInitialize();
            Game.RemoveService<TrafficService>();
        }
    }

    public void OnLevelWasLoaded(int level)
    {
        StopCoroutine("UpdateLoadProgress");

        // guiLoadForm is set only by LaunchLoadScreeen, so on the startup call from Initialize it
        // is still null.
        if (guiLoadForm != null)
        {
            nguiService.DeleteForm(guiLoadForm);
        }

        //Stop and play music
        if (audioSourceGeneral.isPlaying)
        {
            audioSourceGeneral.Stop();
        }

        // The scene name decides the setup; any other scene gets no activities or music, but the
        // volume refresh at the end still runs.
        if (Application.loadedLevelName == "Manhattan")
        {
            // sublevel is still -1 when Manhattan opens without an earlier OnLoadLevel, and
            // mission 0 is then used.
            if (sublevel < 0)
            {
                sublevel = 0;
            }

            //Disables audiolistener when
            this.nguiService.EnableAudioListener(false);

            //Instantiate bus depending on the selected line
            string busPathName = "Prefabs/Vehicles/" + profileService.GetMission(sublevel).busPrefab;
            // The mission's busPrefab names a prefab under Resources/Prefabs/Vehicles; the bus is
            // instantiated before the game services are added.
            GameObject busPrefab = (GameObject)Resources.Load(busPathName);
            GameObject.Instantiate(busPrefab);



            //create and initialize enabled services
            this.busService = Game.AddService<BusService>();
            this.busLineService = Game.AddService<BusLineService>();
            this.pedestrianPathService = Game.AddService<PedestrianPathService>();

            //TrafficService is located in the initial scene an can be configured to use this vehicles
            GameObject trafficServiceObject = GameObject.FindWithTag("TrafficService");
            if (trafficServiceObject != null)
            {
                this.trafficService = trafficServiceObject.GetComponent<TrafficService>();
                // The mission's traffic multiplier is set before Initialize and StartSimulation
                // run.
                this.trafficService.GlobalTrafficMultiplier = profileService.GetMission(sublevel).globalTrafficMultiplier;
                this.trafficService.Initialize();

                this.trafficService.StartSimulation();
            }
            else
            {
                Debug.LogWarning("You must create an object TrafficService: Create > Freedom > Services > Traffic > Traffic service");
            }

            //Create the activities and configure the workflow
            this.cityActivity = new CityActivity();
            this.activitiesServiceRoot.AddChild(cityActivity);

            this.simulatorActivity = new SimulatorActivity();
            this.activitiesServiceRoot.AddChild(simulatorActivity);

            this.interfaceActivity = new InterfaceActivity();
            this.activitiesServiceRoot.AddChild(interfaceActivity);

            //Play audio
            audioSourceGeneral.clip = audioClipManhattan;
            audioSourceGeneral.Play();
            audioSourceGeneral.loop = true;


        }
        else if (Application.loadedLevelName == "Menu")
        {
            this.nguiService.EnableAudioListener(true);

            this.rootMenuActivity = new MainMenuActivity();
            this.rootMenuActivity.SetSubLevel(this.sublevel);

            this.activitiesServiceRoot.AddChild(rootMenuActivity);

            //Play audio
            audioSourceGeneral.clip = audioClipMenu;
            audioSourceGeneral.Play();
            audioSourceGeneral.loop = true;
        }

        // Reapplies the stored music and effects volumes; the second pass reaches the AudioSources
        // of the newly loaded scene.
        this.OnVolumeChange(true);
        this.OnVolumeChange(false);
    }

    /// <summary>
    /// Toggles the in-game menu. Opening hides the GUI, adds a fresh in-game MainMenuActivity and
    /// freezes time with timeScale 0, and the next call removes that same activity and restores
    /// timeScale 1.
    /// </summary>
    public void OnShowMenuIngame()
    {
        if (!this.bMenuInGameOpen)
        {
            Notifications<bool>.Invoke("GUIenabled", false);
            this.rootMenuInGame = new MainMenuActivity();
            this.rootMenuInGame.SetInGame(true);
            this.activitiesServiceRoot.AddChild(rootMenuInGame);
            Time.timeScale = 0;
            this.bMenuInGameOpen = true;
        }
        else
        {
            Notifications<bool>.Invoke("GUIenabled", true);
            this.rootMenuInGame.Remove();
            Time.timeScale = 1;
            bMenuInGameOpen = false;
        }
    }

    public void LaunchLoadScreeen()
    {
        guiLoadForm = nguiService.CreateForm("GUILoadForm", UIAnchor.Side.Center, NGUIService.FormDepth.Level5);
        guiLoadFormScript = guiLoadForm.GetComponent<GUILoadFormScript>();
        // Kept across the scene switch so it stays up while loading; OnLevelWasLoaded deletes it.
        DontDestroyOnLoad(guiLoadForm);
        loadedPercentage = 0.0f;
        //Set it once to update label
        guiLoadFormScript.UpdateProgressBar(loadedPercentage);
    }

    /// <summary>
    /// Runs once per frame while Unity reports a level loading, feeding loadingOp.progress to the
    /// form, and ends on its own when loading stops.
    /// </summary>
    public IEnumerator UpdateLoadProgress()
    {
        while (Application.isLoadingLevel)
        {
            guiLoadFormScript.UpdateProgressBar(loadingOp.progress);
            yield return null;
        }
    }

    /// <summary>
    /// When bMusic is true, only the music source is set from music_volume; when false, fx_volume
    /// goes to the other sources and to BusService. Either way the profile saves the volumes.
    /// </summary>
    public void OnVolumeChange(bool bMusic)
    {
        if (bMusic)
        {
            audioSourceGeneral.volume = Game.Blackboard.GetVariable<float>("music_volume");

        }
        else
        {
            float effectsVolume = Game.Blackboard.GetVariable<float>("fx_volume");

            // Every AudioSource except the music source and those whose parent is tagged Player
            // gets the effects volume; a source at the hierarchy root has no parent and gets it too.
            AudioSource[] asInstances = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
            for (int i = 0; i < asInstances.Length; i++)
            {
                if (asInstances[i] != this.audioSourceGeneral
                    && (asInstances[i].transform.parent == null || asInstances[i].transform.parent.tag != "Player"))
                {
                    asInstances[i].volume = effectsVolume;
                }
            }

            if (this.busService != null)
            {
                this.busService.SetFXVolume(effectsVolume);
            }
        }

        if (profileService != null)
        {
            profileService.SaveAudioVolume();
        }
    }

    public void FinalScoreCalculated(int currentScore, int currentStars, float totalTime)
    {
        if (this.profileService != null)
        {
            // Records score and stars against the line that BusLineService reports as current.
            profileService.NewScore(busLineService.CurrentLine, currentScore, currentStars);
        }
    }

    #region APPLICATION QUALITY
    public enum QualityLevel { Low, Med, Fantastic }
    /// <summary>
    /// Each preset sets fog, far plane and camera effects. Low gives fog 0.0035 and far 250 with no
    /// depth of field or SSAO, Med gives 0.0025 and 360 with depth of field only, and Fantastic
    /// gives 0.0022 and 750 with both. All three target 30 fps.
    /// </summary>
    public QualityLevel ApplicationQuality
    {
        get { return qualityLevel; }
        set
        {
            qualityLevel = value;
            DepthOfField34 dphScript = null;
            SSAOEffect ssaoScript = null;

            // Effects are looked up on the current main camera, and a missing camera or component
            // is skipped.
            Camera cam = Camera.mainCamera;
            if (cam != null)
            {
                dphScript = cam.GetComponent<DepthOfField34>();
                ssaoScript = cam.GetComponent<SSAOEffect>();
            }


            switch (qualityLevel)
            {
                case QualityLevel.Low:
                    RenderSettings.fogDensity = 0.0035f;
                    Application.targetFrameRate = 30;
                    if (cam != null)
                        cam.far = 250;
                    if (dphScript != null)
                        dphScript.enabled = false;
                    if (ssaoScript != null)
                        ssaoScript.enabled = false;
                    break;
                case QualityLevel.Med:
                    RenderSettings.fogDensity = 0.0025f;
                    Application.targetFrameRate = 30;
                    if (cam != null)
                        cam.far = 360;
                    if (dphScript != null)
                        dphScript.enabled = true;
                    if (ssaoScript != null)
                        ssaoScript.enabled = false;
                    break;
                case QualityLevel.Fantastic:
                    RenderSettings.fogDensity = 0.0022f;
                    Application.targetFrameRate = 30;
                    if (cam != null)
                        cam.far = 750;
                    if (dphScript != null)
                        dphScript.enabled = true;
                    if (ssaoScript != null)
                        ssaoScript.enabled = true;
                    break;
                default:
                    break;
            }

            // The enum's order doubles as the Unity quality level index, so reordering
            // QualityLevel changes which project quality level is picked.
            QualitySettings.SetQualityLevel((int)qualityLevel);

            // Resolution is reapplied a frame later through ChangeResolution only when ScreenWidth
            // differs from the width last applied.
            if (lastWidth != ScreenWidth)
            {
                StartCoroutine("ChangeResolution");
                 
            }
        }
    }

    public void OnQualityChanged()
    {
        // Blackboard values 0, 1 and 2 map to Low, Med and Fantastic; any other value leaves
        // quality unchanged, though the profile is still saved.
        switch (Game.Blackboard.GetVariable<int>("quality"))
        {
            case 0:
                this.ApplicationQuality = QualityLevel.Low;
                break;
            case 1:
                this.ApplicationQuality = QualityLevel.Med;
                break;
            case 2:
                this.ApplicationQuality = QualityLevel.Fantastic;
                break;
        }

        if (profileService != null)
        {
            profileService.SaveQuality();
        }
    }

    public void OnLanguageChanged()
    {
        if (profileService != null)
        {
            profileService.SaveProfile();
        }
    }

    /// <summary>
    /// Reapplies only the camera part of the current preset, effects and far plane, to whatever
    /// camera is now main, without touching fog, frame rate or QualitySettings.
    /// </summary>
    private void ChangeCamera()
    {
        if (Camera.mainCamera != null)
        {
            DepthOfField34 dphScript = Camera.mainCamera.GetComponent<DepthOfField34>();
            SSAOEffect ssaoScript = Camera.mainCamera.GetComponent<SSAOEffect>();
            switch (qualityLevel)
            {
                case QualityLevel.Low:
                    if (dphScript != null)
                        dphScript.enabled = false;
                    if (ssaoScript != null)
                        ssaoScript.enabled = false;
                    Camera.mainCamera.far = 250;
                    break;
                case QualityLevel.Med:
                    if (dphScript != null)
                        dphScript.enabled = true;
                    if (ssaoScript != null)
                        ssaoScript.enabled = false;
                    Camera.mainCamera.far = 360;
                    break;
                case QualityLevel.Fantastic:
                    if (dphScript != null)
                        dphScript.enabled = true;
                    if (ssaoScript != null)
                        ssaoScript.enabled = true;
                    Camera.mainCamera.far = 750;
                    break;
            }
        }
    }

    IEnumerator ChangeResolution()
    {
        // Waits one frame before reapplying the resolution, then records the width so later
        // quality changes skip this step.
        yield return null;
        Screen.SetResolution(ScreenWidth, ScreenHeight, true);
        lastWidth = ScreenWidth;
    }
    #endregion
}
