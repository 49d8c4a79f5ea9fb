using System.Collections.Generic;
using UnityEngine;

public class DrivingActivity : Activity
{
	/// <summary>
	/// Distancia a la ruta del autobús necesaria para considerarlo
	/// fuera de ruta
	/// </summary>
	private const float maxDistToPath	= 10.0f;
	
	/// <summary>
	/// Notificación de actualización de velocidad. Enviará un número flotante
	/// con la velocidad
	/// </summary>
	public static readonly ulong NotificationUpdateVelocity = StringHelper.Hash("OnUpdateVelocity");

	private BusLineService busLineService;
	private BusService busService;
	
	/// <summary>
	/// Transform del autobús
	/// </summary>
	private Transform carTransform;
	
	/// <summary>
	/// Las paradas actuales
	/// </summary>
	private Vector3[] section;
	
	/// <summary>
	/// La distancia al camino del autobús con la posición actual
	/// </summary>
	private float currentDistanceToLine;
	
	/// <summary>
	/// Si el autobús se encuentra actualmente en ruta o no
	/// </summary>
	private bool bOnRoute;
	
	/// <summary>
	/// El tiempo que lleva el jugador trabajando en la línea actual
	/// </summary>
	private float startTime;
	
	/// <summary>
	/// Init para empezar la monitorización
	/// </summary>
	private bool bInit;
	
	/// <summary>
	/// Tiempo actual para mostrarlo por pantalla
	/// </summary>
	private float currentTime;
	
	private float brakeInterval;
	
	private bool monitoringBrake;
	
	private bool brakePressed;

	private float maxBrakeValue;
	
	private float brakeTimer;
	
	private bool monitoringATurn;

	private bool badTurn;
	
	private float velocityTimer;
	private float maxVelocityValue;
	private float velocityInterval;
	
	/// <summary>
	/// Para cambiar de velocidad en m/s a km/h
	/// </summary>
	/// <param name="v">Velocidad en m/s</param>
	/// <returns>Velocidad en km/h</returns>
	public static float MetersSecondToKilometersHour(float v)
	{
		// Dividing by 1000 and then by 1/3600 equals multiplying by 3.6, e.g. 10 m/s gives 36
		// km/h.
		float vMetroHora = v / 1000.0f;
		float segEnHora = 1.0f / 3600.0f;
		return vMetroHora / segEnHora;
	}
	
	public DrivingActivity()
		: base()
	{
		
	}
	
	#region NewBusLineInitialize
	protected override void OnInitialize()
	{
		//Register listeners this activity needs
		Notifications<int,int,bool>.AddListener("OnBusStop",OnBusStop);
		Notifications<int>.AddListener("OnNewBusLineInitialized",OnNewBusLineInitialized);
		Notifications.AddListener("BusLineCompleted",BusLineCompleted);
		Notifications<bool>.AddListener("LineTimerActive", ChangeLineTimerStatus);
		Notifications.AddListener("BrakingStarted", BrakingStarted);
		Notifications.AddListener("BrakingEnded", BrakingEnded);
		Notifications<float>.AddListener("OnUpdateBrake", OnUpdateBrake);
		Notifications<float>.AddListener("OnUpdateVelocity", OnUpdateVelocity);
		Notifications<float>.AddListener("OnUpdateSteer", OnUpdateSteer);
		//Get other services we could need
		busLineService = Game.GetService<BusLineService>();
		busService = Game.GetService<BusService>();
		
		carTransform = busService.BusTransform;
		
		FreeSection();
		
		base.OnInitialize();
		
		// Monitoring stays off until OnNewBusLineInitialized or LineTimerActive turns it on.
		bInit = false; //espera a que se le indique para empezar la monitorizacion

		Notifications<string>.Invoke("OnActivityInitializated", Name);
	}
	#endregion
	
	#region OnDeInitializeEnterParkingLot
	protected override void OnDeInitialize()
	{
		//Unregister listeners
		Notifications<int,int,bool>.RemoveListener("OnBusStop",OnBusStop);
		Notifications<int>.RemoveListener("OnNewBusLineInitialized", OnNewBusLineInitialized);
		Notifications.RemoveListener("BusLineCompleted",BusLineCompleted);
		Notifications<bool>.RemoveListener("LineTimerActive", ChangeLineTimerStatus);
		Notifications.RemoveListener("BrakingStarted", BrakingStarted);
		Notifications.RemoveListener("BrakingEnded", BrakingEnded);
		Notifications<float>.RemoveListener("OnUpdateBrake", OnUpdateBrake);
		Notifications<float>.RemoveListener("OnUpdateVelocity", OnUpdateVelocity);
		Notifications<float>.RemoveListener("OnUpdateSteer", OnUpdateSteer);

		FreeSection();
		
		base.OnDeInitialize();
	}
	#endregion
	
	/// <summary>
	/// Notificación de que se ha inicializado una línea de buses nueva
	/// Resetea los valores y comienza la cuenta del tiempo
	/// </summary>
	/// <param name="nStops">El numero de paradas de la linea</param>
	public void OnNewBusLineInitialized(int nStops)
	{
		FreeSection();
		currentDistanceToLine = 0;
		currentTime = 0;
		this.bInit = true;
		// Brake and top-speed reports are both grouped into 2-second windows.
		brakeInterval = 2;
		brakeTimer = 0;
		velocityInterval = 2;
		velocityTimer = 0;
	}

	/// <summary>
	/// Notificación de que el jugador ha pasado por una parada de autobús
	/// </summary>
	public void OnBusStop(int logicNumber, int realNumber, bool noOneToLeaveOrEnter)
	{
		LoadSection(realNumber);
	}
	
	#region Frame
	protected override void OnFrame()
	{
		if(!bInit)
			return;

		if(section != null)
		{
			Vector3 pos = carTransform.position;
			// Height is dropped so that slopes do not count as distance from the route; the
			// section points are flattened the same way.
			Vector3 vUpdown = new Vector3(pos.x,0,pos.z);
			currentDistanceToLine = GeometryHelper.DistancePointToLines(vUpdown, section);
		
			// Notifies only on a change of state. A distance exactly equal to the limit matches
			// neither branch and keeps the current state. The notification carries true when back
			// on route.
			if(currentDistanceToLine > maxDistToPath && bOnRoute)
			{
				Notifications<bool>.Invoke("OnFueraDeRuta", false);
				bOnRoute = false;
			}
			else if(currentDistanceToLine < maxDistToPath && !bOnRoute)
			{
				Notifications<bool>.Invoke("OnFueraDeRuta", true);
				bOnRoute = true;
			}
		}

		float veloCoche = busService.BusDriveTrain.velo;
		// The drive train speed is treated as m/s and published in km/h.
		Notifications<float>.Invoke(NotificationUpdateVelocity, MetersSecondToKilometersHour(veloCoche));
		
		CheckTime();
		
		float timeDiff = Time.deltaTime;
		CheckBrake(timeDiff);
		CheckVelocity(timeDiff);
		
		base.OnFrame();
	}
	#endregion

	/// <summary>
	/// COmprueba si el tiempo entre "envíos" a la actividad de puntuación
	/// de la máxima velocidad es suficiente, y actualiza dicho tiempo
	/// </summary>
	/// <param name="timeDiff">Cada cuanto tiempo diferencial se le envía una notificación diciendo la máxima velocidad alcanzada</param>
	private void CheckVelocity(float timeDiff)
	{
		velocityTimer += timeDiff;
		// Every interval the highest speed seen is reported and the maximum restarts at 0.
		if(velocityTimer > velocityInterval)
		{
			Notifications<float>.Invoke("EvaluateVelocity", maxVelocityValue);
			maxVelocityValue = 0;
			velocityTimer = 0;
		}
	}
	
	/// <summary>
	/// Comprueba si el tiempo entre "envíos" a la actividad de puntuación
	/// del máximo valor frenado desde que se pulsa el botón de frenado
	/// </summary>
	/// <param name="timeDiff">Cada cuanto tiempo diferencial se le envía una notificación diciendo el máximo freno alcanzado</param>
	private void CheckBrake(float timeDiff)
	{
		if(monitoringBrake)
		{
			brakeTimer += timeDiff;
			// The brake result is sent only once the pedal is released and the interval has
			// passed, so a long press is reported as a single value.
			if(brakeTimer > brakeInterval && !brakePressed)
			{
				Notifications<float>.Invoke("EvaluateBrake", maxBrakeValue);
				monitoringBrake = false;
				maxBrakeValue = 0;
				brakeTimer = 0;
			}
		}
	}
	
	/// <summary>
	/// Pone en marcha o para el sistema de tiempo de realización de la línea
	/// </summary>
	/// <param name="newState">Cierto para indicar que se debe iniciar, falso para parar</param>
	private void ChangeLineTimerStatus(bool newState)
	{
		this.bInit = newState;
	}

	/// <summary>
	/// Notificación de que se ha terminado la linea de autobuses
	/// Se envía el tiempo que lleva el completar la línea
	/// </summary>
	private void BusLineCompleted()
	{
		this.bInit = false;
		Notifications<float>.Invoke("BusLineCompletionTime", this.currentTime);
	}
		
	/// <summary>
	/// Actualiza el tiempo actual para ser mostrado por pantalla
	/// </summary>
	private void CheckTime()
	{
		int minutos = 0;
		int segundos = 0;

		currentTime += Time.deltaTime;
		if(currentTime > 0)
		{
			// Whole seconds only: 125.7 s shows as 2 min 5 s.
			minutos = ((int)currentTime)/60;
			segundos = ((int)currentTime)%60;
		}
		Notifications<int,int>.Invoke("OnUpdateTime", minutos, segundos);
	}
	
	/// <summary>
	/// Carga los puntos de la ruta desde la parada recibida hasta el final de la ruta
	/// para monitorizar con la ruta correcta
	/// </summary>
	/// <param name="busStopNumber">El número de la parada de autobús en la que estamos</param>
	private void LoadSection(int busStopNumber)
	{
		FreeSection();
		
		List<int> myBusLine = busLineService.GetNextSection(busStopNumber);
		int line = busLineService.CurrentLine;
		if(myBusLine != null && myBusLine.Count > 0)
		{
			// One extra slot holds the current stop as the first point, followed by the next
			// stops. The array stays null when there is no next section, which pauses the route
			// check.
			section = new Vector3[myBusLine.Count + 1];
			int i = 0;
			Vector3 pos = busLineService.GetPointPosition(line,busStopNumber).position;
			section[i] = new Vector3(pos.x,0,pos.z);
			i++;
			foreach(int s in myBusLine)
			{
				pos = busLineService.GetPointPosition(line,s).position;
				section[i] = new Vector3(pos.x,0,pos.z);
				i++;
			}
		}
	}
	
	/// <summary>
	/// Limpia section
	/// </summary>
	private void FreeSection()
	{
		section = null;
	}

	/// <summary>
	/// Notificación del momento en el que se ha pulsado el botón de freno
	/// Inicializa el máximo
	/// </summary>
	private void BrakingStarted()
	{
		// Pressing again inside an open window keeps the window and its maximum instead of
		// restarting them.
		if(!monitoringBrake)
		{
			monitoringBrake = true;
			brakeTimer = 0;
		}
		brakePressed = true;
	}
	
	/// <summary>
	/// Notificación del momento en el que se ha dejado de pulsar el botón de freno
	/// </summary>
	private void BrakingEnded()
	{
		brakePressed = false;
	}
	
	/// <summary>
	/// Calcula el máximo del freno con cada cambio
	/// </summary>
	/// <param name="newValue">El nuevo valor del freno</param>
	private void OnUpdateBrake(float newValue)
	{
		if(monitoringBrake && newValue > maxBrakeValue)
		{
			maxBrakeValue = newValue;
		}
	}
	
	/// <summary>
	/// Notifica si el jugador ha realizado un giro peligroso o no
	/// </summary>
	private void OnUpdateSteer(float newValue)
	{
		//El giro empieza cuando se han alcanzado unos umbrales
		//El giro termina cuando el ángulo está en 0
		
		//Si no estoy realizando un giro, comprobar que el ángulo es mayor de 0.1, y si lo es, comenzamos a monitorizar
		if(!this.monitoringATurn)
		{
			// A turn begins once the absolute steer exceeds 0.1 and ends when it drops back below
			// 0.1; one bad moment anywhere in the turn flags the whole turn.
			if(newValue < -0.1f || newValue > 0.1f)
				this.monitoringATurn = true;
		}
		
		//Si estoy monitorizando el giro, nos quedamos con el máximo valor absoluto de newValue, que es el ángulo
		if(monitoringATurn)
		{
			float giro = Mathf.Abs(newValue);
			//Comprobar si la velocidad hace que sea un giro peligroso
			
			this.badTurn = this.badTurn || (IsBadTurn(busService.CurrentVelocityFloat, giro)); //ya está marcado como giro peligroso o lo pasa a estarlo
			
			//Si llegamos a un ángulo 0, guardar los valores del ángulo y de la velocidad máxima
			if(giro < 0.1f)
			{
				if(this.badTurn)
				{
					Notifications.Invoke("EvaluateBadTurn");
				}
				
				this.monitoringATurn = false;
				this.badTurn = false;
			}
		
		}
	}
	
	/// <summary>
	/// Comprueba si una velocidad y un ángulo de giro dados configuran un giro peligroso o no
	/// </summary>
	/// <param name="velocity">La velocidad a la que se toma el giro</param>
	/// <param name="steerAngle">El ángulo al que se mueve el volante</param>
	/// <returns>Cierto si el giro es peligroso, falso en caso contrario</returns>
	private bool IsBadTurn(float velocity, float steerAngle)
	{
		//Si no hay suficiente velocidad
		if(velocity < 30)
			return false;
		
		// Above 50, any steer of 0.3 or more counts as dangerous.
		if(velocity > 50)
		{
			if(steerAngle < 0.3f)
				return false;
			return true;
		}
		//En lugar de poner escalones, una línea normalizada
		float treshold =  -0.035f * velocity + 2.05f;
		if(steerAngle <= treshold)
			return false;
		return true; 
	}

	/// <summary>
	/// Calcula la velocidad máxima durante un intervalo
	/// </summary>
	private void OnUpdateVelocity(float newValue)
	{
		if(newValue > maxVelocityValue)
		{
			maxVelocityValue = newValue;
		}
	}
}
