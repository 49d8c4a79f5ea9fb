/*
 * Keeps pedestrians only near the camera. Initialize builds a pool with four prefab entries,
 * registers each PedestrianPath found in the scene under a sequential number, and prefills the
 * pool with one instance per unit of each path's density. Update periodically activates paths with
 * a point within fClip of the main camera and clears the rest. Lookups by path number feed point,
 * distance and action choices, and the "OnPassengerQuitted" notification hands an object leaving
 * the bus to the nearest active path on the bus's right, or destroys it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PedestrianPathService : GameService
{
	public static Color[] linesColors = new Color[]{Color.red, Color.cyan, Color.green, Color.yellow, Color.blue, Color.magenta, Color.white};
	
	Dictionary<int,PedestrianPath> pathsInformation;
	
	bool bInit = false;
	/// <summary>
	/// Update counts 30 skipped calls and then runs, so the check happens once every 31 frames.
	/// </summary>
	int framesForUpdate = 30;
	int currentFrames = 0;
	
	/// <summary>
	/// Horizontal distance passed to IsOnScene; only paths with a point closer than this are
	/// active.
	/// </summary>
	public float fClip = 350;
	
	public Transform rootPedetrians;
	public  GameObjectPool poolPedestrians;
	
	BusService busService;
	
	public PedestrianPathService() {}
	
	public override void Initialize(params object[] parameters)
	{
		Debug.Log("PedestrianPathService::Initialize()");
		
		Name = "PedestrianPathService";
				
		Notifications<GameObject>.AddListener("OnPassengerQuitted", OnPassengerQuitted, 0);
		
		rootPedetrians = new GameObject("PedestriansPool").transform;
		poolPedestrians = rootPedetrians.gameObject.AddComponent<GameObjectPool>();
		// The four entries match the four prefab names PedestrianPath.Init asks the pool for;
		// InitPaths fills them.
		poolPedestrians.entries = new GameObjectPool.GameObjectPoolEntry[4];
		busService = Game.GetService<BusService>();
		for(int i=0;i<4;i++)
		{
			poolPedestrians.entries[i] = new GameObjectPool.GameObjectPoolEntry();
			poolPedestrians.entries[i].count = 0;
			switch(i)
			{
				case 0:
					poolPedestrians.entries[i].prefab = Resources.Load("Prefabs/PedestrianPath/Pedestrian00") as GameObject;
					break;
				case 1:
					poolPedestrians.entries[i].prefab = Resources.Load("Prefabs/PedestrianPath/Pedestrian01") as GameObject;
					break;
				case 2:
					poolPedestrians.entries[i].prefab = Resources.Load("Prefabs/PedestrianPath/Pedestrian02") as GameObject;
					break;
				case 3:
					poolPedestrians.entries[i].prefab = Resources.Load("Prefabs/PedestrianPath/Pedestrian03") as GameObject;
					break;
			}
		}
		
		pathsInformation = new Dictionary<int, PedestrianPath>();
		
		// InitPaths needs the pool and dictionary created above and sets bInit, which lets Update
		// start checking.
		InitPaths();
		
		
		base.Initialize(parameters);
	}
	
	public override void DeInitialize()
	{
		base.DeInitialize();
		
		Notifications<GameObject>.RemoveListener("OnPassengerQuitted", OnPassengerQuitted);
		
		foreach(KeyValuePair<int, PedestrianPath> path in pathsInformation)
		{
			// Each path returns its pedestrians to the pool and destroys its passengers before the
			// dictionary is emptied.
			path.Value.Clear(ref poolPedestrians);
		}
		
		pathsInformation.Clear();
	}
	
	public Transform GetPointPosition(int pathNumber, int pointNumber)
	{
		// An unknown pathNumber makes the dictionary indexer throw; the other lookups below behave
		// the same.
		return pathsInformation[pathNumber].GetsPointPosition(pointNumber);
	}
	
	public int GetMeters(int pathNumber)
	{
		return pathsInformation[pathNumber].metersToWalk;
	}
	
	public int GetSeconds(int pathNumber)
	{
		return pathsInformation[pathNumber].secondsToSleep;
	}
	
	/// <summary>
	/// e.g. with sleepProbability 0.5, a roll of 0.3 gives WalkAndSleep and 0.7 gives
	/// WalkAndChange.
	/// </summary>
	public PedestrianAction AssingPedestrianAction(int pathNumber)
	{
		float secProb = pathsInformation[pathNumber].sleepProbability;
		float randomProb = RandomHelper.FloatInterval(0,1);
		if(randomProb <= secProb)
		{
			return PedestrianAction.WalkAndSleep;
		}
		else
		{
			return PedestrianAction.WalkAndChange;
		}
	}
	
	public PedestrianPoint GetTargetPoint(int currentPath, PedestrianPoint currentPoint)
	{
		List<PedestrianPoint> neighbors = pathsInformation[currentPath].GetNeighbors(currentPoint);
		int index = RandomHelper.IntInterval(0, neighbors.Count); 
		return neighbors[index];
	}
	
	/// <summary>
	/// Keeps a pedestrian moving forward: returns the neighbour of currentPoint that is not origin.
	/// On open path A, B, C, reaching B from A gives C, and at C the only neighbour B is returned,
	/// so it turns back.
	/// </summary>
	public PedestrianPoint GetNextPoint(int currentPath, PedestrianPoint currentPoint, PedestrianPoint origin)
	{
		List<PedestrianPoint> neighbors = pathsInformation[currentPath].GetNeighbors(currentPoint);
		if(neighbors.Count == 1)
		{
			return neighbors[0];
		}
		else
		{
			if(origin == neighbors[0])
			{
				return neighbors[1];
			}
			else
			{
				return neighbors[0];
			}
		}
	}
	
	
	/// <summary>
	/// Returns the neighbour of origin other than destination, or the only neighbour when there is
	/// one.
	/// </summary>
	public PedestrianPoint GetPrevPoint(int currentPath, PedestrianPoint origin, PedestrianPoint destination)
	{
		List<PedestrianPoint> neighbors = pathsInformation[currentPath].GetNeighbors(origin);
		if(neighbors.Count == 1)
		{
			return neighbors[0];
		}
		else
		{
			if(destination == neighbors[0])
			{
				return neighbors[1];
			}
			else
			{
				return neighbors[0];
			}
		}
	}
	
	protected override void Update()
	{
		if(bInit == false || currentFrames < framesForUpdate) 
		{
			currentFrames++;
			return;
		}
		
		if(pathsInformation != null)
		{
			currentFrames = 0;
			PedestrianPath path;
			
			// When there is no main camera the check is skipped, but the counter was already
			// reset, so it waits another full interval.
			Camera mainCamera = Camera.main;
		
			if(mainCamera == null)
			{
				return;
			}
			Vector3 camPos = mainCamera.transform.position;
			int numPeds = 0;
	
			foreach(KeyValuePair<int, PedestrianPath> pair in pathsInformation)
	        {
	            path = pair.Value;
				if(path.IsOnScene(camPos, fClip))
				{
					// Activation changes only on a state change, so a path already in the right
					// state keeps its pedestrians.
					if(!path.gameObject.active)
					{
						path.Activate(true, ref poolPedestrians);
					}
					
					numPeds += path.density;
				}
				else
				{
					if(path.gameObject.active)
					{
						path.Activate(false, ref poolPedestrians);
					}
				}
	        }
		}
	}
	
	/// <summary>
	/// Finds the nearest point on active paths lying to the bus's right. Vector3.Angle is unsigned,
	/// so the sign of the cross product's y is applied: a path straight right of a bus facing +z
	/// gives cross y of +1 and is kept. Mathf.Sign(0) is 1, so paths straight ahead or behind are
	/// kept too.
	/// </summary>
	public void OnPassengerQuitted(GameObject gob)
	{
		Vector3 pedestrianPos = gob.transform.position;
		pedestrianPos.y = 0;
		Vector3 pathPos;
		Vector3 dir;
		
		float angle;
	
		PedestrianPath nearestPath = null;
		List<PedestrianPath> visiblePaths = new List<PedestrianPath>();
		PedestrianPoint nearestPoint = null;
		Vector3 busDirection = busService.BusTransform.forward;
		
		Vector3 offset;
		
		foreach(KeyValuePair<int, PedestrianPath> pair in pathsInformation)
		{	
			if(pair.Value.gameObject.active)
			{
				// Uses the path's parent position, so every active path must have a parent
				// transform.
				pathPos = pair.Value.transform.parent.transform.position;
				pathPos.y = 0f;
				dir = pathPos - pedestrianPos;
				dir.Normalize();
				
				angle = Vector3.Angle(busDirection , dir);
				offset = Vector3.Cross (busDirection , dir);
	
				angle *= Mathf.Sign (offset.y);
								
				if(angle >= 0f)
				{
					visiblePaths.Add(pair.Value);
				}
			}
		}
		
		PedestrianPoint point;
		float minDist = float.MaxValue;
		float dist;
		
		foreach(PedestrianPath path in visiblePaths)
		{
			point = path.GetNearestPoint(pedestrianPos, out dist);
			if(dist < minDist)
			{
				minDist = dist;
				nearestPoint = point;
				nearestPath = path;
			}
		}
		
		if(nearestPath != null)
		{
			nearestPath.AddPassenger(gob, nearestPoint);
		}
		else
		{
			// With no active path on that side the object is destroyed.
			Destroy(gob);
		}
	}
	
	void InitPaths()
	{
		// FindObjectsOfType returns only active objects, and path numbers follow the order it
		// returns them in.
		PedestrianPath[] paths = GameObject.FindObjectsOfType(typeof(PedestrianPath)) as PedestrianPath[];
		
		string prefabName00 = "Pedestrian00";
		string prefabName01 = "Pedestrian01";
		string prefabName02 = "Pedestrian02";
		string prefabName03 = "Pedestrian03";
		
		GameObject resource00 = Resources.Load("Prefabs/PedestrianPath/Pedestrian00") as GameObject;
		
		GameObject resource01 = Resources.Load("Prefabs/PedestrianPath/Pedestrian01") as GameObject;
		
		GameObject resource02 = Resources.Load("Prefabs/PedestrianPath/Pedestrian02") as GameObject;
		
		GameObject resource03 = Resources.Load("Prefabs/PedestrianPath/Pedestrian03") as GameObject;
		
		int count = 0;
		foreach (PedestrianPath route in paths)
   	 	{
			pathsInformation.Add(count, route);
			// Activate(false) runs Clear while the collections are still null, so this only
			// deactivates the path.
			route.Activate(false, ref poolPedestrians);
			route.pathNumber = count;
			route.gameObject.name = "PedestrianPath" + count.ToString();
			
			count++;
			GameObject resource = null;
			string prefabName = string.Empty;
			// Creates instances in the same rotation as PedestrianPath.Init and names them with
			// the string Init passes to Get, so the pool holds as many of each prefab as all paths
			// together can draw.
			for(int i=0;i<route.density;i++)
			{
				switch(i%4)
				{
					case 0: 
						resource = resource00;
						prefabName = prefabName00;
						break;
					case 1:
						resource = resource01;
						prefabName = prefabName01;
						break;
					case 2:
						resource = resource02;
						prefabName = prefabName02;
						break;
					case 3:
					case 4:

						resource = resource03;
						prefabName = prefabName03;
					break;
				}
				GameObject gob = Instantiate(resource) as GameObject;
				
				gob.name = prefabName;
				
				poolPedestrians.Pool(gob);
			}
		}
		
		bInit = true;
	}
	
	public enum PedestrianAction
	{
		None,
		WalkAndChange,
		WalkAndSleep
	}
}
