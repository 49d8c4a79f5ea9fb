using System;
using UnityEngine;

/// <summary>
/// Actividad que gestiona las cámaras del juego
/// </summary>
public class CameraActivity : Activity
{
	/// <summary>
	/// Las posibles vistas de camara
	/// </summary>
	private enum CameraType
	{
		ThirdPerson,
		FirstPerson
	}
	
	private Camera thirdPersonCamera; //camara en tercera persona
	
	private CameraActivity.CameraType currentCameraType; //el tipo de camara actual
	private Camera firstPersonCamera; //camara en primera persona
	private Camera passengersCamera; //camara para los pasajeros
	private Camera currentActiveCamera; //la camara activa actualmente
	private Camera nguiCamera; //camara para dibujar NGUI
	
	private Transform thirdPersonCameraTransform; //transform de la camara en tercera persona
	private Transform busTransform; //transform del autobús
	private Transform currentStopCameraTransform; // Transform de final de ruta, para la camara
	
	private float thirdPersonDistance = 20.0f; //distancia a la que se posiciona la camara con respecto del autobús
	private float thirdPersonHeight = 5.0f; //altura a la que se posiciona la camara con respecto del autobús
	private float thirdPersonPitchAngle = -4.0f; //angulo de direccion en el eje x de la camara (hacia arriba o hacia abajo)
	private float thirdPersonRotationDamping = 3.0f; //amortiguacion para la rotacion de la camara
	private float thirdPersonHeightDamping = 2.0f; //amortiguacion para la altura de la camara

	private int cameraModesCount; //indice de el numero modos de camara
	private byte cameraModesIndex; //indice de los modos de camara
	
	private float thirdPersonYawAngle; //angulo en el eje Y de la camara en tercera persona (hacia los lados)
	
	private float currentYawRotationAngle; //angulo de giro actual alrededor del eje Y
    private float wantedYawRotationAngle; //angulo de giro en el eje Y deseado
    private float thirdPersonCurrentHeight; //altura actual del autobús
    private float thirdPersonWantedHeight; //altura deseada para el autobús
	
	public CameraActivity()
		: base()
	{
		
	}

	#region Activity Methods
	protected override void OnInitialize()
	{
		base.OnInitialize();
		
		// The third-person camera is whatever camera Unity tags as main when this activity
		// initializes.
		thirdPersonCamera = Camera.main;
		currentActiveCamera = thirdPersonCamera;
		currentCameraType = CameraType.ThirdPerson;
		thirdPersonCameraTransform = thirdPersonCamera.transform;
		
		BusService busService = Game.GetService<BusService>();
		busTransform = busService.BusTransform;
		
		firstPersonCamera = busService.FirstPersonCamera;
		passengersCamera = busService.PassengersCamera;
		nguiCamera = Game.GetService<NGUIService>().GetMainCamera;
		
		// The mode count comes from the enum, so ChangeCamera cycles through every CameraType
		// value; the enum values must stay contiguous from 0 for the index cast to be valid.
		cameraModesCount = Enum.GetNames(typeof(CameraType)).Length;
		cameraModesIndex = 0;
		
		//Register Listeners
		Notifications<bool>.AddListener("PassengerCameraEnabled",PassengersCameraEnabled);
		Notifications<Transform>.AddListener("SetPassengerCameraTransform",SetPassengerCameraTransform);
		Notifications.AddListener("ChangeCamera",ChangeCamera);
		Notifications.AddListener("BusLineCompleted",BusLineCompleted);
		
		Notifications<string>.Invoke("OnActivityInitializated", Name);
	}
    #endregion
	
	#region Activity Methods
	protected override void OnDeInitialize()
	{
		Notifications<bool>.RemoveListener("PassengerCameraEnabled",PassengersCameraEnabled);
		Notifications.RemoveListener("ChangeCamera",ChangeCamera);
		Notifications<Transform>.RemoveListener("SetPassengerCameraTransform",SetPassengerCameraTransform);
		Notifications.RemoveListener("BusLineCompleted",BusLineCompleted);
		
		base.OnDeInitialize();
	}
	
	protected override void OnPostFrame()
	{
		base.OnPostFrame();
		
		// Without a bus transform there is nothing to follow, so the camera is left where it is.
		if (busTransform == null) return;
		
		// The wanted yaw follows the bus heading plus a fixed offset; only yaw and height are
		// damped, so the camera trails the bus through turns instead of snapping behind it.
		wantedYawRotationAngle = busTransform.eulerAngles.y + thirdPersonYawAngle;
		currentYawRotationAngle = thirdPersonCameraTransform.eulerAngles.y;
		
		thirdPersonWantedHeight = busTransform.position.y + thirdPersonHeight;
		thirdPersonCurrentHeight = thirdPersonCameraTransform.position.y;
		
		// Damping times deltaTime makes the lerp frame-rate independent in feel; with damping 3 at
		// 60 fps each frame closes about 5% of the remaining angle. LerpAngle takes the short way
		// round across 0/360.
		currentYawRotationAngle = Mathf.LerpAngle(currentYawRotationAngle,wantedYawRotationAngle,thirdPersonRotationDamping * Time.deltaTime);
		thirdPersonCurrentHeight = Mathf.Lerp(thirdPersonCurrentHeight,thirdPersonWantedHeight,thirdPersonHeightDamping * Time.deltaTime);

        Quaternion currentYawRotation = Quaternion.Euler(0, currentYawRotationAngle, 0);

		// Position is rebuilt from the bus each frame: start at the bus, step back
		// thirdPersonDistance (20) along the damped yaw, then replace y with the damped height.
		// The order matters, since the last step discards the y produced by the first two.
		thirdPersonCameraTransform.position = busTransform.position;
		thirdPersonCameraTransform.position -= currentYawRotation * Vector3.forward * thirdPersonDistance;
		thirdPersonCameraTransform.position = new Vector3(thirdPersonCameraTransform.position.x,thirdPersonCurrentHeight,thirdPersonCameraTransform.position.z);
		
		// The look target sits thirdPersonHeight plus thirdPersonPitchAngle above the bus, 5 +
		// (-4) = 1 unit, so the pitch value acts as a height offset, not an angle.
		thirdPersonCameraTransform.LookAt(new Vector3(busTransform.position.x,busTransform.position.y + thirdPersonHeight +thirdPersonPitchAngle,busTransform.position.z));
	}
	#endregion
	
	/// <summary>
	/// Establece la posicion y rotacion de la camara de los pasajeros a la del transform recibido
	/// </summary>
	/// <param name="newTransform">El transform del que copiar la posicion y rotacion</param>
	private void SetPassengerCameraTransform(Transform newTransform)
	{
		passengersCamera.transform.position = newTransform.position;
		passengersCamera.transform.rotation = newTransform.rotation;
	}
	
	/// <summary>
	/// Cuando se completa la linea de autobus, activa la camara de NGUI
	/// </summary>
	private void BusLineCompleted()
	{
		nguiCamera.enabled = true;
	}
	
	/// <summary>
	/// Cambia el tipo de camara activa (1ªP o 3ªP)
	/// </summary>
	private void ChangeCamera()
	{
		// Wraps back to 0 after the last mode; with two modes this toggles between third and first
		// person.
		cameraModesIndex++;
		
		if (cameraModesIndex >= cameraModesCount)
		{
			cameraModesIndex = 0;
		}
		
		currentCameraType = (CameraType)cameraModesIndex;
		ChangeCameraParameters();
	}
	
	/// <summary>
	/// Activa y desactiva las camaras de los planos, y recuerda la activa actualmente
	/// para volver a ella
	/// </summary>
	/// <param name="enabled">Cierto para activar la camara de los pasajeros, falso para volver a la ultima camara activa</param>
	private void PassengersCameraEnabled(bool enabled)
	{
		// Only the last camera chosen through ChangeCamera is switched off and back on, so the
		// passenger view returns to whichever of first or third person was active.
		if (enabled)
		{
			currentActiveCamera.enabled = false;
			nguiCamera.enabled = false;
		}
		else
		{
			currentActiveCamera.enabled = true;
			nguiCamera.enabled = true;
		}
		
		passengersCamera.enabled = enabled;
	}

	/// <summary>
	/// Cambia los parametros de la camara entre los tipos (1ªP o 3ªP)
	/// </summary>
	private void ChangeCameraParameters()
	{
		switch(currentCameraType)
		{
			case CameraType.FirstPerson:
			{
				thirdPersonCamera.enabled = false;
				firstPersonCamera.enabled = true;
				currentActiveCamera = firstPersonCamera;
				break;
			}
			case CameraType.ThirdPerson:
			{
				firstPersonCamera.enabled = false;
				thirdPersonCamera.enabled = true;
				currentActiveCamera = thirdPersonCamera;
				break;
			}
		}
		
	}
	
	/// <summary>
	/// Clampea un angulo para que no pueda salirse de los valores maximos o minimos (limitacion de angulo)
	/// </summary>
	/// <param name="yawAngle">Angulo del eje Y (yaw) de la camara</param>
	/// <param name="min">Mínimo que puede valer yawAngle</param>
	/// <param name="max">Máximo que puede valer yawAngle</param>
	/// <returns>Angulo clampeado entre min y max</returns>
	private float ClampAngle (float yawAngle, float min, float max)
	{
		// Only a single 360-degree turn is removed, so inputs beyond ±720 are not fully normalized
		// before clamping.
		if (yawAngle < -360.0f)
		{
			yawAngle += 360.0f;
		}
		else if (yawAngle > 360.0f)
		{
			yawAngle -= 360.0f;
		}
		
		return Mathf.Clamp(yawAngle, min, max);
	}
}
