/*
 * A path of PedestrianPoint markers that spawns, moves and recalls pedestrians.
 * PedestrianPathService switches a path on when the camera comes near: Init takes density objects
 * from the shared pool and places each at a random spot between a point and a neighbour, and Clear
 * returns them to the pool, destroys passengers and deactivates the path. AddPassenger turns an
 * object leaving the bus into a pedestrian on this path. GetNeighbors defines how points connect:
 * neighbours in list order, with the first and last joined when closedPath is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



public class PedestrianPath : MonoBehaviour
{
	/// <summary>
	/// Each pedestrian gets metersToWalk and secondsToSleep in Init; sleepProbability is read by
	/// the service when it chooses a pedestrian's action.
	/// </summary>
	public int metersToWalk = 10;
	public int secondsToSleep = 3;
	public float sleepProbability = 0.5f;
	
	public List<PedestrianPoint> pathPoints;
	/// <summary>
	/// Assigned by the service from its enumeration order; it is the key the service uses to find
	/// this path.
	/// </summary>
	public int pathNumber;
	
	public bool closedPath;
	
	public int density;
	GameObject pedestrianPrefab;
		
	PedestrianPathService pedestrianPathService;
		
	/// <summary>
	/// Keyed by PedestrianScript.ID, so a repeated ID makes Add throw; passengers come from
	/// AddPassenger and are destroyed rather than pooled on Clear.
	/// </summary>
	Dictionary<int,PedestrianScript> pedestrians;
	List<PedestrianScript> passengers;
	
	public PedestrianPath(){}
	

	
	public int PointsCount
	{
		get
		{
			return pathPoints.Count;
		}
	}
	
	/// <summary>
	/// An index outside the list throws; an empty slot returns null.
	/// </summary>
	public Transform  GetsPointPosition(int pointNumber)
	{
		if(pathPoints[pointNumber] != null)
		{
			return pathPoints[pointNumber].transform;
		}
		return null;
	}
	
	public void Init(ref GameObjectPool rootPool)
	{
		// An empty path spawns nothing and leaves both collections unset, which Clear checks for.
		if(PointsCount == 0)
		{
			return;
		}
		
		foreach(PedestrianPoint point in pathPoints)
		{
			point.PathNumber = pathNumber;
		}
		
		// A zero or negative distance is replaced by 2.
		if (metersToWalk <= 0)
		{
			metersToWalk = 2;
		}
		
		pedestrians = new Dictionary<int, PedestrianScript>();
		
		pedestrianPathService = Game.GetService<PedestrianPathService>();
		passengers = new List<PedestrianScript>();
		for(int i=0;i<density;i++)
		{
			int modI;
			// Prefabs cycle in order, e.g. density 6 takes Pedestrian00, 01, 02, 03, 00, 01; the
			// names must match those the service pools.
			modI = i%4;
			
			string prefabName = string.Empty;
			
			switch(modI)
			{
				case 0: 
					prefabName = "Pedestrian00";
					break;
				case 1: 
					prefabName = "Pedestrian01";
					break;
				case 2: 
					prefabName = "Pedestrian02";
					break;
				case 3:
				case 4:
					prefabName = "Pedestrian03";
					break;
			}
			
			GameObject gob = rootPool.Get(prefabName, false);
			gob.transform.parent = pedestrianPathService.rootPedetrians;
				 
			PedestrianScript pedestrian;
			if(gob != null)
			{		
				pedestrian = gob.GetComponent<PedestrianScript>();
				// A random point and a random neighbour of it define a segment; the pedestrian
				// starts at a random fraction along it, at height 0.15, facing the neighbour.
				PedestrianPoint point = pathPoints[RandomHelper.IntInterval(0,PointsCount)];
				Vector3 pointPos = point.transform.position;
				PedestrianPoint targetPoint = pedestrianPathService.GetTargetPoint(pathNumber, point);
				Vector3 targetPos = targetPoint.transform.position;
				Vector3 position = Vector3.Lerp(pointPos, targetPos, RandomHelper.FloatInterval(0,1));
				position.y = 0.15f;
				Vector3 direction = targetPos - pointPos;
				direction.Normalize();
				pedestrian.Init(pathNumber, metersToWalk, secondsToSleep,position, direction, point, targetPoint);
				pedestrians.Add(pedestrian.ID,pedestrian);
			}
		}	
		
	}
	
	public void Clear(ref GameObjectPool rootPool)
	{
		if(pedestrians != null)
		{
			foreach(KeyValuePair<int, PedestrianScript> pair in pedestrians)
	        {
	            rootPool.Pool(pair.Value.gameObject);
	        }
			pedestrians.Clear();
		}
		
		if(passengers != null)
		{
			foreach(PedestrianScript pedestrian in passengers)
			{
				Destroy(pedestrian.gameObject);
			}
			passengers.Clear();
		}
		
		// The service checks this flag in its update to know whether the path still needs
		// clearing.
		this.gameObject.active = false;
	}
	
	/// <summary>
	/// Compares horizontal distance using squares, e.g. fClip 350 gives a threshold of 122500; true
	/// as soon as any point is close enough.
	/// </summary>
	public bool IsOnScene(Vector3 camPos, float fClip)
	{
		bool isOnScene=false;
		camPos.y = 0;
		float dist;
		Vector3 pointPos;
	
		foreach(PedestrianPoint point in pathPoints)
		{
			pointPos = point.transform.position;
			pointPos.y = 0f;
			dist = (pointPos - camPos).sqrMagnitude;
			if(dist < fClip*fClip)
			{
				isOnScene = true;
				break;
			}
		}
		return isOnScene;
	}
	
	public void Activate(bool bActivate, ref GameObjectPool pool)
	{
		if(bActivate)
		{
			this.gameObject.active = true;
			Init(ref pool);
		}
		else
		{
			Clear(ref pool);
		}
	}
	
	/// <summary>
	/// minDist is a squared distance; with no points it stays float.MaxValue and null is returned.
	/// </summary>
	public PedestrianPoint GetNearestPoint(Vector3 refPosition, out float minDist)
	{
		minDist = float.MaxValue;
		Vector3 pos;
		float dist;
		PedestrianPoint resPoint = null;
		
		foreach (PedestrianPoint point in pathPoints)
		{
			pos = point.transform.position;
			dist = (pos - refPosition).sqrMagnitude;
			if(dist < minDist)
			{
				minDist = dist;
				resPoint = point;
			}
		}
		
		return resPoint;
	}
	
	/// <summary>
	/// Swaps the PassengerScript for a PedestrianScript. Among initPoint's neighbours it keeps the
	/// one whose segment from initPoint is crossed by the line through the passenger along the bus
	/// direction, with the smallest distance LineSegmentCheck reports, then picks a random way
	/// along that segment. The pedestrian gets int.MaxValue meters and zero sleep seconds.
	/// </summary>
	public void  AddPassenger(GameObject gob, PedestrianPoint initPoint)
	{
		Vector3 pedestrianPos = gob.transform.position;
		
		Vector3 nextPointPos = Vector3.zero;
		Vector3 targetPointPos;
		Vector3 direction;
		
		PassengerScript passenger = gob.GetComponent<PassengerScript>();
		// The direction is read before the component is destroyed; Destroy takes effect at the end
		// of the frame.
		direction = passenger.direction;
		
		Destroy(passenger);
		
		PedestrianScript ped = gob.AddComponent<PedestrianScript>();
		
		List<PedestrianPoint> neighbors = GetNeighbors(initPoint);
		
		PedestrianPoint prevPoint = null;
		PedestrianPoint nextPoint = null;
		PedestrianPoint targetPoint = null;
		
		if(neighbors.Count > 1)
		{
			Vector3 iniPos = initPoint.transform.position;
			
			Vector2 p0,p1,p2,p3,intersection;
			
			Vector2 busDirXZ = new Vector2(direction.x, direction.z);
			intersection = Vector2.zero;
			float minDist = float.MaxValue;
			float dist = float.MaxValue;
		
			nextPoint = null;
			foreach (PedestrianPoint neighbor in neighbors)
			{	
				targetPointPos = neighbor.transform.position;
				
				p0 = new Vector2( iniPos.x, iniPos.z);
				p1 = new Vector2(targetPointPos.x, targetPointPos.z);
				p2 = new Vector2(pedestrianPos.x, pedestrianPos.z);
				p3 = new Vector2(pedestrianPos.x, pedestrianPos.z) + busDirXZ;
				
				if(GeometryHelper.LineIntersection(p0,p1,p2,p3,ref intersection))
				{
					if(GeometryHelper.LineSegmentCheck(intersection,p0,p1, ref dist))
					{
						if(dist < minDist)
						{
							nextPoint = neighbor;
							minDist = dist;
						}
					}
				}
			}
			// If no segment is crossed the pedestrian walks between initPoint and itself.
			if(nextPoint == null)
			{
				nextPoint = initPoint;
			}
			
			int red = RandomHelper.IntInterval(0,2);
			
			// 0 walks from initPoint toward nextPoint; any other value walks the other way.
			if(red == 0)
			{
				prevPoint = initPoint;
				targetPoint = nextPoint;
			}
			else
			{
				targetPoint = initPoint;
				prevPoint = nextPoint;
			}
		}
		else
		{
			// With one neighbour or none crossed here, both ends are initPoint.
			prevPoint = initPoint;
			targetPoint = initPoint;
		}
		
		nextPointPos = targetPoint.transform.position;
		direction = nextPointPos - pedestrianPos;
		direction.Normalize();
		
		ped.Init(pathNumber, int.MaxValue,0, pedestrianPos, direction, prevPoint, targetPoint);
		passengers.Add(ped);
	}
	
	/// <summary>
	/// currentPoint must be in pathPoints. With four points in an open path, index 0 gives [p1],
	/// index 3 gives [p2] and index 2 gives [p3, p1]; closed, index 0 gives [p1, p3]. A
	/// single-point path returns that point.
	/// </summary>
	public List<PedestrianPoint> GetNeighbors(PedestrianPoint currentPoint)
	{
		int count = PointsCount;
		if(count == 0)
		{
			return null;
		}
		
		int index = pathPoints.IndexOf(currentPoint);
		List<PedestrianPoint> neighbors = new List<PedestrianPoint>();
		
		if(count == 1)
		{
			neighbors.Add(pathPoints[0]);
		}
		else if(index == 0)
		{
			neighbors.Add(pathPoints[1]);
			if(closedPath)
			{
				neighbors.Add(pathPoints[count - 1]);
			}
		}
		else if(index == count - 1)
		{
			neighbors.Add(pathPoints[count - 2]);
			if(closedPath)
			{
				neighbors.Add(pathPoints[0]);
			}
		}
		else
		{
			neighbors.Add(pathPoints[index + 1]);
			neighbors.Add(pathPoints[index - 1]);
		}
		
		return neighbors;
	}
	
	
	
}
