/*
 * Owns the player bus: it finds or spawns it, caches its child transforms, cameras, ramps and
 * materials, and keeps a state that gates driving. Speed notifications switch between Parado and
 * EnMovimiento. "OnBusStop" can force Bloqueado, "OnPassengersAnimationEnded" sets
 * PuertasAbiertas, and the door button returns to Parado. The state setter swaps door materials,
 * toggles the car controller, ramps, hazard lights, passenger camera and GUI. Frame polls turn
 * signal, door, camera and brake input on each call and broadcasts brake and steering values.
 * Initialize must run first, because all other members use the references it caches.
 */
using UnityEngine;

public class BusService : GameService {

    public static readonly float MAX_VELOCITY = 50;
    /// <summary>
    /// Compared directly with BusDriveTrain.velo, the unconverted value that CurrentVelocity turns
    /// into km/h.
    /// </summary>
    public static readonly float MIN_VELOCITY = 0.25f;

    public enum BusState : int { Parado, EnMovimiento, PuertasAbiertas, Bloqueado};
    /// <summary>
    /// Which turn signal is currently on, if any.
    /// </summary>
    private enum SignalStates: int { None, Left, Right};

    public Transform BusTransform { get; private set; }
    public Rigidbody BusRigidBody { get; private set; }

    private Camera leftRearviewCamera;
    private Camera rightRearviewCamera;

    private BusState currentBusState;
    public BusState CurrentBusState {
        get { return currentBusState; }
        private set {

            // Entering Bloqueado shows the ramps, starts the hazard lights, enables the passenger
            // camera and hides the GUI.
            if(value == BusState.Bloqueado) {
                busRamps.SetActiveRecursively(true);
                EnableWarning();

                Notifications<bool>.Invoke("PassengerCameraEnabled", true);
                Notifications<bool>.Invoke("GUIenabled", false);
            }
            else if(value == BusState.Parado && currentBusState == BusState.PuertasAbiertas) {
                busRamps.SetActiveRecursively(false);
                DisableWarning();

                Notifications<bool>.Invoke("PassengerCameraEnabled", false);
                Notifications<bool>.Invoke("GUIenabled", true);

            }

            // Assigned only after the old state has been compared above.
            currentBusState = value;
            Debug.Log("New bus state = " + currentBusState);

            // In both passenger states the door materials are swapped out and the car controller
            // is switched off, so driving input has no effect.
            if(currentBusState == BusState.Bloqueado || currentBusState == BusState.PuertasAbiertas) {
                busMeshRenderer.materials = busMaterialsWithoutDoors;
                carController.enabled = false;
            }
            else {
                busMeshRenderer.materials = allBusMaterials;
                carController.enabled = true;
            }

        }
    }

    private GameObject busGameObject;

    /// <summary>
    /// Set for one second after each turn signal toggle, so repeated presses in that second are
    /// ignored.
    /// </summary>
    private bool signalsBlocked;
    private SignalStates currentSignalState;

    private AxisCarController carController;
    private BlinkLights blinkLightsController;
    private GameObject busRamps;
    /// <summary>
    /// True between "BrakingStarted" and "BrakingEnded", so that each is sent once per braking.
    /// </summary>
    private bool braking;

    //Materials BEGIN
    private Material[] allBusMaterials;
    /// <summary>
    /// Same length and slot order as allBusMaterials, with door slots holding the Null material.
    /// </summary>
    private Material[] busMaterialsWithoutDoors;
    private MeshRenderer busMeshRenderer;

    private BrakeLights brakeLights;
    private BlinkLights blinkLights;
    //Materials END

    //Public API

    public short CurrentVelocity { get { return (short)Mathf.RoundToInt(DrivingActivity.MetersSecondToKilometersHour(BusDriveTrain.velo)); } }
    public float CurrentVelocityFloat { get { return DrivingActivity.MetersSecondToKilometersHour(BusDriveTrain.velo); } }

    public Transform AccessTransform { get; private set; }
    public Transform ExitTransform { get; private set; }
    public Transform PreAccessTransform { get; private set; }
    public Transform PostExitTransform { get; private set; }
    public Camera FirstPersonCamera { get; private set; }
    public Camera PassengersCamera { get; private set; }

    public Drivetrain BusDriveTrain { get; private set; }

    public override void Initialize(params object[] parameters) {
        Debug.Log("BusService::Initialize()");

        signalsBlocked = false;
        currentSignalState = SignalStates.None;

        // Reuses a scene object tagged Player if one exists, otherwise instantiates the prefab
        // from Resources.
        busGameObject = GameObject.FindGameObjectWithTag("Player");

        if(busGameObject == null) {
            busGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Vehicles/Bus"));
        }

        BusTransform = busGameObject.transform;
        BusRigidBody = busGameObject.rigidbody;

        // FindChild returns null for a missing child, so these names must match the bus hierarchy.
        AccessTransform = BusTransform.FindChild("AccessTransform");
        ExitTransform = BusTransform.FindChild("ExitTransform");
        PreAccessTransform = BusTransform.FindChild("PreAccessTransform");
        PostExitTransform = BusTransform.FindChild("PostExitTransform");

        FirstPersonCamera = BusTransform.FindChild("Cameras/FirstPersonCamera").GetComponent<Camera>();
        // Looked up by name in the whole scene, not under the bus.
        PassengersCamera = GameObject.Find("PassengersCamera").GetComponent<Camera>();
        leftRearviewCamera = BusTransform.FindChild("Cameras/LeftRearviewCamera").GetComponent<Camera>();
        rightRearviewCamera = BusTransform.FindChild("Cameras/RightRearviewCamera").GetComponent<Camera>();

        busRamps = BusTransform.FindChild("Ramps").gameObject;
        // Used in place of each door material.
        Material nullMat = Resources.Load("Materials/Null") as Material;

        // Ramps stay hidden until the state becomes Bloqueado.
        busRamps.SetActiveRecursively(false);

        carController = busGameObject.GetComponent<AxisCarController>();
        // Writes the field and skips the setter, which would use busMeshRenderer before it is
        // assigned below.
        currentBusState = BusState.Parado;

        BusDriveTrain = busGameObject.GetComponent<Drivetrain>();
        // This and blinkLights below both come from GetComponent<BlinkLights> on the same object,
        // so they refer to the same component.
        blinkLightsController = busGameObject.GetComponent<BlinkLights>();

        //Materials BEGIN

        busMeshRenderer = BusTransform.FindChild("Body").GetComponent<MeshRenderer>();
        blinkLights = BusTransform.GetComponent<BlinkLights>();
        brakeLights = BusTransform.GetComponent<BrakeLights>();

        // Emptied first, so the list ends up holding only this body's brake materials.
        brakeLights.brakeLights.Clear();

        // Renderer.materials returns instanced copies whose names gain an " (Instance)" suffix,
        // and the substring checks below still match them.
        allBusMaterials = busMeshRenderer.materials;
        busMaterialsWithoutDoors = new Material[allBusMaterials.Length];

        for(int i = 0; i < allBusMaterials.Length; i++) {

            string materialName = allBusMaterials[i].name;
            Material current = allBusMaterials[i];

            // A renderer with materials [A, B, C] where only B's name contains "puerta" gives [A,
            // Null, C].
            if(!materialName.Contains("puerta")) {
                busMaterialsWithoutDoors[i] = current;
            }
            else {
                busMaterialsWithoutDoors[i] = nullMat;
            }

            // Each material fills at most one light role, checked in the order "frenos", "izq",
            // "dex".
            if(materialName.Contains("frenos")) {
                brakeLights.brakeLights.Add(current);
            }
            else if(materialName.Contains("izq")) {
                blinkLights.leftBlinkMaterial = current;
            }
            else if(materialName.Contains("dex")) {
                blinkLights.rightBlinkMaterial = current;
            }

        }
        
        //Materials END

        Notifications.AddListener( "LeftRearviewMirrorHidden", LeftRearviewMirrorHidden );
        Notifications.AddListener( "RightRearviewMirrorHidden", RightRearviewMirrorHidden );
        // BusService listens to its own "MinVelocityReached", which Frame sends.
        Notifications<bool>.AddListener( "MinVelocityReached", CheckBusStateOnVelocity );
        Notifications<int, int, bool>.AddListener("OnBusStop", CheckBusStateOnStop);
        Notifications.AddListener("OnPassengersAnimationEnded", CheckBusStateOnPassengers);

        base.Initialize(parameters);
    }

    public override void DeInitialize() {
        // Mirrors the registrations made in Initialize.
        Notifications.RemoveListener( "LeftRearviewMirrorHidden", LeftRearviewMirrorHidden );
        Notifications.RemoveListener( "RightRearviewMirrorHidden", RightRearviewMirrorHidden );
        Notifications<bool>.RemoveListener( "MinVelocityReached", CheckBusStateOnVelocity );
        Notifications<int, int, bool>.RemoveListener("OnBusStop", CheckBusStateOnStop);
        Notifications.RemoveListener("OnPassengersAnimationEnded", CheckBusStateOnPassengers);
        base.DeInitialize();
    }

    public void PlaceBusOn(Vector3 position, Quaternion rotation) {
        // Keeps the bus's current height and takes only x, z and rotation.
        BusTransform.position = new Vector3(position.x, BusTransform.position.y, position.z);
        BusTransform.rotation = rotation;
    }

    public void SetFXVolume(float vol) {
        BusTransform.GetComponent<SoundController>().SetFXVolume(vol);
    }

    protected override void Frame() {

        // Stopping under MIN_VELOCITY: CheckBusStateOnVelocity switches Parado/EnMovimiento.
        Notifications<bool>.Invoke("MinVelocityReached", BusDriveTrain.velo < MIN_VELOCITY);
        // Ignored while the one-second signal lock is set.
        if(Input.GetButtonDown("LeftTurnSignal")) {
            if(!signalsBlocked) {
                LeftSignalControl();
            }
        }

        if(Input.GetButtonDown("RightTurnSignal")) {
            if(!signalsBlocked) {
                RightSignalControl();
            }
        }

        if(Input.GetButtonDown("OpenCloseDoors")) {
            // From Parado the button only announces "DoorButtonPressed", and other listeners
            // react. From PuertasAbiertas it closes the doors here, which runs the setter's
            // cleanup and resumes the line timer.
            if(CurrentBusState == BusState.Parado || CurrentBusState == BusState.PuertasAbiertas) {

                if(CurrentBusState == BusState.Parado) {
                    Notifications.Invoke("DoorButtonPressed");
                }
                else if(CurrentBusState == BusState.PuertasAbiertas) {
                    CurrentBusState = BusState.Parado;
                    Notifications<bool>.Invoke("LineTimerActive", true);
                }

            }

        }

        if(Input.GetButtonDown("ChangeCamera")) {

            // Camera switching is locked while passengers are boarding.
            if(CurrentBusState != BusState.Bloqueado && CurrentBusState != BusState.PuertasAbiertas) {
                Notifications.Invoke("ChangeCamera");
            }

        }

        // && binds tighter than ||, so this reads as Brake while going forward or Throttle while
        // in reverse; in reverse the throttle button acts as the brake.
        if(Input.GetButtonDown("Brake") && !carController.reverse || Input.GetButtonDown("Throttle") && carController.reverse) {
            if(CurrentBusState != BusState.Bloqueado && CurrentBusState != BusState.PuertasAbiertas) {
                braking = true;
                Notifications.Invoke("BrakingStarted");
            }
        }

        // Braking ends once speed drops below MIN_VELOCITY, even if the button is still held.
        if(BusDriveTrain.velo < MIN_VELOCITY && braking) {
            braking = false;
            Notifications.Invoke("BrakingEnded");
        }

        if(Input.GetButtonUp("Brake") && !carController.reverse || Input.GetButtonUp("Throttle") && carController.reverse) {

            // The braking check keeps "BrakingEnded" from being sent again after the speed check
            // above has already sent it.
            if(CurrentBusState != BusState.Bloqueado && CurrentBusState != BusState.PuertasAbiertas && braking) {
                braking = false;
                Notifications.Invoke("BrakingEnded");
            }

        }

        // Sent on every Frame call, whatever the state.
        Notifications<float>.Invoke("OnUpdateBrake", carController.brake);
        Notifications<float>.Invoke("OnUpdateSteer", carController.steering);

        if(CurrentBusState == BusState.Bloqueado || CurrentBusState == BusState.PuertasAbiertas) {
            // Zeroes the rigidbody's velocity on each call while blocked or with doors open,
            // holding the bus still while the controller is off.
            BusRigidBody.velocity = Vector3.zero;
        }

        base.Frame();
    }

    //Internal functions

    private void CheckBusStateOnVelocity(bool stopping) {

        // Speed only switches between Parado and EnMovimiento; Bloqueado and PuertasAbiertas
        // ignore it.
        if(!stopping) {
            if(CurrentBusState == BusState.Parado) {
                CurrentBusState = BusState.EnMovimiento;
            }
        }
        else {
            if(CurrentBusState == BusState.EnMovimiento) {
                CurrentBusState = BusState.Parado;
            }
        }

    }

    private void CheckBusStateOnStop(int pointNumber, int collidersInStop, bool noOneToLeaverOrEnter) {
        // Only the last argument is used; false forces Bloqueado from any state.
        if(!noOneToLeaverOrEnter) {
            CurrentBusState = BusState.Bloqueado;
        }
    }

    private void CheckBusStateOnPassengers() {
        CurrentBusState = BusState.PuertasAbiertas;
    }

    #region Light controls

    private void RightSignalControl() {
        // Locks the signal buttons until UnlockSignals runs one second later through Invoke.
        signalsBlocked = true;

        if(currentSignalState == SignalStates.None) {
            blinkLightsController.RightBlinkOn();
            Notifications.Invoke("ShowRightSignal");
            rightRearviewCamera.enabled = true;
            currentSignalState = SignalStates.Right;
        }
        else if(currentSignalState == SignalStates.Right) {
            // The right rearview camera stays enabled here; only "RightRearviewMirrorHidden" turns
            // it off.
            blinkLightsController.BlinksOff();
            Notifications.Invoke("HideRightSignal");
            currentSignalState = SignalStates.None;
        }
        else if(currentSignalState == SignalStates.Left) {
            Notifications.Invoke("HideLeftSignal");
            // BlinksOff clears both sides before the right one restarts.
            blinkLightsController.BlinksOff();
            blinkLightsController.RightBlinkOn();
            rightRearviewCamera.enabled = true;
            Notifications.Invoke("ShowRightSignal");
            currentSignalState = SignalStates.Right;
        }

        Invoke("UnlockSignals", 1);
    }

    private void LeftSignalControl() {

        signalsBlocked = true;

        if(currentSignalState == SignalStates.None) {
            blinkLightsController.LeftBlinkOn();
            Notifications.Invoke("ShowLeftSignal");
            leftRearviewCamera.enabled = true;
            currentSignalState = SignalStates.Left;
        }
        else if(currentSignalState == SignalStates.Left) {
            // The left rearview camera stays enabled here; only "LeftRearviewMirrorHidden" turns
            // it off.
            blinkLightsController.BlinksOff();
            Notifications.Invoke("HideLeftSignal");
            currentSignalState = SignalStates.None;
        }
        else if(currentSignalState == SignalStates.Right) {
            Notifications.Invoke("HideRightSignal");
            blinkLightsController.BlinksOff();
            blinkLightsController.LeftBlinkOn();
            leftRearviewCamera.enabled = true;
            Notifications.Invoke("ShowLeftSignal");
            currentSignalState = SignalStates.Left;
        }

        Invoke("UnlockSignals", 1);
    }

    private void UnlockSignals() {
        signalsBlocked = false;
    }

    #endregion

    #region Helpers

    private void LeftRearviewMirrorHidden() {
        leftRearviewCamera.enabled = false;
    }

    private void RightRearviewMirrorHidden() {
        rightRearviewCamera.enabled = false;
    }

    /// <summary>
    /// Hazard lights are both blinkers on together.
    /// </summary>
    private void EnableWarning() {

        blinkLightsController.LeftBlinkOn();
        blinkLightsController.RightBlinkOn();
    }

    /// <summary>
    /// Called only when the state moves from PuertasAbiertas to Parado.
    /// </summary>
    private void DisableWarning() {
        blinkLightsController.BlinksOff();
        // The turn signal still in use blinks again once the hazard lights are off.
        if(currentSignalState == SignalStates.Left) {
            blinkLightsController.LeftBlinkOn();
        }
        else if(currentSignalState == SignalStates.Right) {
            blinkLightsController.RightBlinkOn();
        }
    }

    #endregion
}
