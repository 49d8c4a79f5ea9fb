/*
 * Drives the in-game driving display: a speedometer and a mission timer drawn each GUI pass,
 * rear-view mirror panels that slide in and out with the turn signals, and a notifications form
 * showing the checkpoint arrow, brake bar and timed warning text. OnInitialize creates the three
 * forms, loads the textures and font, and subscribes to the game's GUI callback and to named
 * notifications. OnDeInitialize removes those same subscriptions. Between those two calls the
 * handlers only record state (remaining seconds, showGui, the warning timer) or forward values to
 * the forms. OnGui and OnFrame then read that state each frame.
 */
using System;
using UnityEngine;

public class InterfaceActivity : GUIActivity
{
    /// <summary>
    /// The max speed our velocimeter needle has
    /// </summary>
    private const float velocimeterMaxSpeed = 180f;

    /// <summary>
    /// The base speed it has on 0
    /// </summary>
    private const float velocimeterSpeedOffset = 0.12f;

    /// <summary>
    /// The margin on the X axis
    /// </summary>
    private const float xmargin = 20f;

    /// <summary>
    /// The margin on the Y axis
    /// </summary>
    private const float ymargin = 20f;

    /// <summary>
    /// Used to hide or show the gui
    /// </summary>
    private bool showGui;

    /// <summary>
    /// Form with all the non-rearview mirrors like time and arrows
    /// </summary>
    private GameObject guiNotificationsForm;

    /// <summary>
    /// Script of the guiNotificationsForm
    /// </summary>
    private GUINotificationsFormScript guiNotificationsFormScript;

    /// <summary>
    /// Form which slides in/out on screen with the right signal
    /// </summary>
    private GameObject rightRearviewMirrorForm;

    /// <summary>
    /// Tween on the rightRearviewMirrorForm for sliding in/out the form
    /// </summary>
    private TweenPosition rightRearviewMirrorTween;

    /// <summary>
    /// Form which slides in/out on screen with the left signal
    /// </summary>
    private GameObject leftRearviewMirrorForm;

    /// <summary>
    /// Tween on the leftRearviewMirrorForm for sliding in/out the form
    /// </summary>
    private TweenPosition leftRearviewMirrorTween;

    /// <summary>
    /// BusService reference
    /// </summary>
    private BusService busService;

    /// <summary>
    /// Time left in seconds
    /// </summary>
    private int timeTotalSeconds;

    /// <summary>
    /// Seconds the current warning text has been on screen; OnFrame adds to it only while
    /// notificationsTimerEnabled is set.
    /// </summary>
    private float notificationTimer = 0f;

    /// <summary>
    /// True while a warning is shown; it also blocks any other warning from replacing the text
    /// until OnFrame clears it.
    /// </summary>
    private bool notificationsTimerEnabled = false;

    /// <summary>
    /// Ground distance, in world units, within which OnUpdateDirection calls EnableRow(false)
    /// instead of EnableRow(true).
    /// </summary>
    private float minDistToPoint = 20f; //20 meters

    /// <summary>
    /// Seconds a warning stays up: once notificationTimer passes 3, OnFrame clears the text and
    /// re-arms the warnings.
    /// </summary>
    private readonly float MAX_NOTIFICATION_TIME = 3f;

    private Texture velocimeterTexture;

    private Texture velocimeterMarkTexture;

    private Texture missionTimeTexture;

    private GUIStyle textStyle;

    #region public
    /// <summary>
    /// Lets the base class record which control sent the event and its trigger type first, then
    /// reads those recorded values.
    /// </summary>
    public override void GUILocalEvent(params object[] parameters)
    {
        base.GUILocalEvent(parameters);

        // The in-game menu opens only on a click of the MenuInGame control; other triggers from it
        // are ignored.
        if (lastControlEventName == "MenuInGame" && lastEventType == UIButtonMessage.Trigger.OnClick)
        {
            Notifications.Invoke("OnShowMenuIngame");
        }
    }
    #endregion

    #region protected
    /// <summary>
    /// The base initialisation runs first; the two services are then fetched before any form is
    /// created, because the forms and OnGui depend on them.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        nguiService = Game.GetService<NGUIService>();
        busService = Game.GetService<BusService>();
        // Only the notifications form's script is kept; each mirror form only needs its
        // TweenPosition, which is what the signal handlers drive.
        guiNotificationsForm = nguiService.CreateForm("GUINotificationsForm", UIAnchor.Side.Center, NGUIService.FormDepth.Background, this);
        guiNotificationsFormScript = guiNotificationsForm.GetComponent<GUINotificationsFormScript>();
        // Each created form goes into myFormsList alongside the others.
        myFormsList.Add(guiNotificationsForm);

        //Right rearview mirror slide
        rightRearviewMirrorForm = nguiService.CreateForm("RightRearviewMirrorForm", UIAnchor.Side.Right, NGUIService.FormDepth.Background, this);
        rightRearviewMirrorTween = rightRearviewMirrorForm.GetComponent<TweenPosition>();
        myFormsList.Add(rightRearviewMirrorForm);

        //Left rearview mirror slide
        leftRearviewMirrorForm = nguiService.CreateForm("LeftRearviewMirrorForm", UIAnchor.Side.Left, NGUIService.FormDepth.Background, this);
        leftRearviewMirrorTween = leftRearviewMirrorForm.GetComponent<TweenPosition>();
        myFormsList.Add(leftRearviewMirrorForm);

        // The casts assume these resource paths load as a Texture; DrawVelocimeter and DrawTimer
        // read their width and height every frame.
        velocimeterTexture = (Texture)Resources.Load("GUI/velocimetro");
        velocimeterMarkTexture = (Texture)Resources.Load("GUI/aguja");
        missionTimeTexture = (Texture)Resources.Load("GUI/tiempo1");
        textStyle = new GUIStyle();
        textStyle.font = (Font)Resources.Load("Fonts/HELVETICA LT 87 HEAVY CONDENSED");
        textStyle.fontSize = 30;
        textStyle.alignment = TextAnchor.MiddleCenter;
        textStyle.wordWrap = false;
        textStyle.normal.textColor = Color.white;

        // The display starts visible; the GUIenabled notification can switch it off and on later.
        showGui = true;

        // From here on, OnGui is called by the game's GUI event for as long as the activity is
        // initialised.
        Game.Instance.OnGui += OnGui;
        Notifications.AddListener("ShowLeftSignal", new Callback(ShowLeftSignal));
        Notifications.AddListener("HideLeftSignal", new Callback(HideLeftSignal));
        Notifications.AddListener("ShowRightSignal", new Callback(ShowRightSignal));
        Notifications.AddListener("HideRightSignal", new Callback(HideRightSignal));
        Notifications.AddListener("BusLineCompleted", new Callback(BusLineCompleted));
        Notifications.AddListener("DrivingSoftnessWarning", new Callback(DrivingSoftnessWarning));
        Notifications.AddListener("InfractionWarning", new Callback(InfractionWarning));
        // The typed listeners must use the same argument types as the senders' Invoke calls, such
        // as two ints for minutes and seconds.
        Notifications<int, int>.AddListener("OnUpdateTime", new Callback<int, int>(OnUpdateTime));
        Notifications<float>.AddListener("OnUpdateBrake", new Callback<float>(OnUpdateBrake));
        Notifications<int, int>.AddListener("OnCheckPointCrossed", new Callback<int, int>(OnCheckPointCrossed));
        Notifications<Vector3, Transform>.AddListener("OnUpdateDirection", new Callback<Vector3, Transform>(OnUpdateDirection));
        Notifications<bool>.AddListener("GUIenabled", new Callback<bool>(GUIenable));
    }

    /// <summary>
    /// Unsubscribes from the same events, with the same types, that OnInitialize registered, and
    /// then runs the base teardown last.
    /// </summary>
    protected override void OnDeInitialize()
    {
        Game.Instance.OnGui -= OnGui;
        Notifications.RemoveListener("ShowLeftSignal", new Callback(ShowLeftSignal));
        Notifications.RemoveListener("HideLeftSignal", new Callback(HideLeftSignal));
        Notifications.RemoveListener("ShowRightSignal", new Callback(ShowRightSignal));
        Notifications.RemoveListener("HideRightSignal", new Callback(HideRightSignal));
        Notifications.RemoveListener("BusLineCompleted", new Callback(BusLineCompleted));
        Notifications.RemoveListener("DrivingSoftnessWarning", new Callback(DrivingSoftnessWarning));
        Notifications.RemoveListener("InfractionWarning", new Callback(InfractionWarning));
        Notifications<int, int>.RemoveListener("OnUpdateTime", new Callback<int, int>(OnUpdateTime));
        Notifications<float>.RemoveListener("OnUpdateBrake", new Callback<float>(OnUpdateBrake));
        Notifications<int, int>.RemoveListener("OnCheckPointCrossed", new Callback<int, int>(OnCheckPointCrossed));
        Notifications<Vector3, Transform>.RemoveListener("OnUpdateDirection", new Callback<Vector3, Transform>(OnUpdateDirection));
        Notifications<bool>.RemoveListener("GUIenabled", new Callback<bool>(GUIenable));

        base.OnDeInitialize();
    }

    protected override void OnFrame()
    {
        // The Escape button raises the same event as a click on the MenuInGame control.
        if (Input.GetButtonDown("Escape"))
        {
            Notifications.Invoke("OnShowMenuIngame");
        }
        // With deltaTime at 0.02 s the text is cleared on the 151st frame, when the total first
        // exceeds 3 seconds.
        if (notificationsTimerEnabled)
        {
            notificationTimer += Time.deltaTime;
            if (notificationTimer > MAX_NOTIFICATION_TIME)
            {
                // Clearing the text with an empty string and resetting the flag lets the next
                // infraction or driving warning appear.
                guiNotificationsFormScript.SetNotificationText(string.Empty, Color.black);
                notificationTimer = 0f;
                notificationsTimerEnabled = false;
            }
        }
    }
    #endregion

    #region private
    private void ShowLeftSignal()
    {
        // Detaching the hidden-report handler before sliding in keeps a hide that has not finished
        // from reporting the mirror as hidden after it has been shown again.
        leftRearviewMirrorTween.onFinished -= leftRearviewMirrorTweenFinished;
        leftRearviewMirrorTween.Play(true);
    }

    private void ShowRightSignal()
    {
        rightRearviewMirrorTween.onFinished -= rightRearviewMirrorTweenFinished;
        rightRearviewMirrorTween.Play(true);
    }

    /// <summary>
    /// The handler is added once on a hide and removed when it fires or when the mirror is shown
    /// again first; it reports the mirror as hidden once the slide-out ends.
    /// </summary>
    private void HideLeftSignal()
    {
        // Play(false) runs the tween backwards, which slides the mirror off screen.
        leftRearviewMirrorTween.Play(false);
        leftRearviewMirrorTween.onFinished -= leftRearviewMirrorTweenFinished;
        leftRearviewMirrorTween.onFinished += leftRearviewMirrorTweenFinished;
    }

    private void HideRightSignal()
    {
        // Same as the left mirror: reverse the slide, then attach exactly one hidden-report
        // handler.
        rightRearviewMirrorTween.Play(false);
        rightRearviewMirrorTween.onFinished -= rightRearviewMirrorTweenFinished;
        rightRearviewMirrorTween.onFinished += rightRearviewMirrorTweenFinished;
    }

    private void BusLineCompleted()
    {
        // Deactivates the arrow, brake bar and warning form and its children once the line is
        // finished; the speedometer and timer are drawn separately and remain.
        guiNotificationsForm.SetActiveRecursively(false);
    }

    #region private tweening OnFinished methods
    /// <summary>
    /// Each finish handler detaches itself so that it reports only one slide-out.
    /// </summary>
    private void leftRearviewMirrorTweenFinished(UITweener tween)
    {
        Notifications.Invoke("LeftRearviewMirrorHidden");
        tween.onFinished -= leftRearviewMirrorTweenFinished;
    }

    private void rightRearviewMirrorTweenFinished(UITweener tween)
    {
        Notifications.Invoke("RightRearviewMirrorHidden");
        tween.onFinished -= rightRearviewMirrorTweenFinished;
    }
    #endregion

    private void OnUpdateTime(int min, int sec)
    {
        // Stores the value as total seconds. For example 2 min 5 s gives 125, which DrawTimer
        // shows as 02:05.
        timeTotalSeconds = min * 60 + sec;
    }

    private void OnUpdateBrake(float newValue)
    {
        guiNotificationsFormScript.SetBrakeBarValue(newValue);
    }

    private void OnCheckPointCrossed(int nPoints, int nPointsCrossed)
    {
        guiNotificationsFormScript.CheckPointCrossed(nPoints, nPointsCrossed);
    }

    /// <summary>
    /// Turns the checkpoint's position into a signed heading angle for the arrow. Both points are
    /// flattened to y = 0 first, so height differences neither tilt the angle nor count toward the
    /// distance.
    /// </summary>
    private void OnUpdateDirection(Vector3 checkPointPosition, Transform busTransform)
    {
        Vector3 busPosition = busTransform.position;
        checkPointPosition.y = 0f;
        busPosition.y = 0;
        Vector3 busForward = busTransform.forward;
        Vector3 pointDirection = checkPointPosition - busPosition;
        pointDirection.Normalize();
        // Vector3.Angle is unsigned (0 to 180). The y component of the cross product gives the
        // side: with forward (0,0,1) and a target at (1,0,0), the cross is (0,1,0), so a target on
        // the right gives +90 degrees and one on the left gives -90.
        float angle = Vector3.Angle(busForward, pointDirection);
        Vector3 cross = Vector3.Cross(busForward, pointDirection);
        angle *= Mathf.Sign(cross.y);
        // UpdateArrow receives the flattened checkpoint position, not the original one.
        guiNotificationsFormScript.UpdateArrow(angle, busTransform, checkPointPosition);
        float sqrDist = (checkPointPosition - busPosition).sqrMagnitude;
        // Squared lengths are compared to avoid a square root. With the 20 m limit the threshold
        // is 400, so a checkpoint 15 m away (225) calls EnableRow(false).
        if (sqrDist <= minDistToPoint * minDistToPoint)
        {
            guiNotificationsFormScript.EnableRow(false);
        }
        else
        {
            guiNotificationsFormScript.EnableRow(true);
        }
    }

    //gui events handler
    private void OnGui()
    {
        // When GUIenabled has turned the display off, nothing is drawn, but the timer and the
        // other handlers keep updating their state.
        if (!showGui)
        {
            return;
        }

        GUI.color = Color.white;
        DrawVelocimeter();
        DrawTimer();
    }

    private void DrawVelocimeter()
    {
        //Background
        GUI.DrawTexture(new Rect(xmargin, Screen.height - velocimeterTexture.height - ymargin, velocimeterTexture.width, velocimeterTexture.height), velocimeterTexture);
        //Needle
        Matrix4x4 markMatrix = GUI.matrix;
        float curSpeed = busService.CurrentVelocity;
        // Needle position as a fraction of a turn. At 90 km/h it is 90/180 + 0.12 = 0.62, which is
        // 192.2 degrees once multiplied by 310; at rest it is 0.12, or 37.2 degrees.
        float turnFraction = curSpeed / velocimeterMaxSpeed + velocimeterSpeedOffset;
        Rect markRect = new Rect(xmargin, Screen.height - velocimeterMarkTexture.height - ymargin, velocimeterMarkTexture.width, velocimeterMarkTexture.height);
        // RotateAroundPivot changes GUI.matrix so the needle turns around its own centre. The
        // matrix saved above is restored after the draw so that the speed label is not rotated.
        GUIUtility.RotateAroundPivot(turnFraction * 310f, new Vector2(markRect.x + markRect.width * 0.5f, markRect.y + markRect.height * 0.5f));
        GUI.DrawTexture(markRect, velocimeterMarkTexture);
        GUI.matrix = markMatrix;
        // The "000" format pads the speed to three digits, so 7.6 km/h shows as "008 km/h".
        GUI.Label(new Rect(markRect.width + xmargin - 10f, Screen.height - ymargin - 50f, 130f, 30f), curSpeed.ToString("000") + " km/h", textStyle);
    }

    private void DrawTimer()
    {
        //Background
        GUI.DrawTexture(new Rect(Screen.width - missionTimeTexture.width - xmargin, xmargin, missionTimeTexture.width, missionTimeTexture.height), missionTimeTexture);

        // The label text is looked up by key through the current localization, so it follows the
        // selected language.
        GUI.Label(new Rect(Screen.width - missionTimeTexture.width - xmargin + 15f, 55f, 100f, 30f), Localization.instance.Get("ID_GAME_005"), textStyle);
        GUI.Label(new Rect(Screen.width - missionTimeTexture.width - xmargin + 25f, 95, 100f, 30f), SecondsToString(timeTotalSeconds), textStyle);
    }

    private void GUIenable(bool enable)
    {
        showGui = enable;
    }

    /// <summary>
    /// Only the minutes and seconds parts of the TimeSpan are shown. 3700 s, for example, is 1 h 1
    /// min 40 s and is displayed as 01:40.
    /// </summary>
    private string SecondsToString(float secs)
    {
        TimeSpan t = TimeSpan.FromSeconds(secs);
        return t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
    }

    private void InfractionWarning()
    {
        // While another warning is still within its 3 seconds, this one is dropped, not queued.
        if (!notificationsTimerEnabled)
        {
            // SetNotificationText is given a localization key, not display text, and a red colour
            // for infractions.
            guiNotificationsFormScript.SetNotificationText("ID_HELP_028", Color.red); //  Multa: delito vial
            notificationsTimerEnabled = true;
        }
    }

    private void DrivingSoftnessWarning()
    {
        if (!notificationsTimerEnabled)
        {
            // The driving-softness reminder uses the same single notification slot, shown in
            // yellow.
            guiNotificationsFormScript.SetNotificationText("ID_HELP_024", Color.yellow); //  Recordatorio personajes en buen estado
            notificationsTimerEnabled = true;
        }
    }
    #endregion
}
