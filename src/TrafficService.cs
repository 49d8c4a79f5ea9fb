/*
 * Initialize collects the scene's road segments once, and StartSimulation and Frame both match
 * vehicles against that array through FindNearestSegment, so Initialize must come first and
 * segments made later are never found. Spawned vehicles are snapped onto their segment and
 * recorded for StopSimulation, and the player is found lazily in Frame and set up once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Placed in the city scene (tag TrafficService). StartSimulation spawns one of vehiclePrefabs at
/// a share of the scene's SpawnPoints (GlobalTrafficMultiplier), on the nearest road segment that
/// suits it; StopSimulation removes them. Each frame it keeps the player's current segment.
/// </summary>
[AddComponentMenu("Freedom/Services/Traffic/Traffic service")]
public class TrafficService : GameService
{
    public GameObject[] vehiclePrefabs;

    /// <summary>
    /// 8 spawn points at 0.5 give 4 vehicles; at 1.5 the Min caps them at 8; at 0 none spawn.
    /// </summary>
    public float GlobalTrafficMultiplier = 1.0f;

    private RoadSegment[] segments;

    private List<Vehicle> vehicles = new List<Vehicle>();

    private VehiclePlayer player;

    public override void Initialize(params object[] parameters)
    {
        Debug.Log("TrafficService::Initialize()");
        Name = "TrafficService";

        segments = (RoadSegment[])FindObjectsOfType(typeof(RoadSegment));

        base.Initialize(parameters);
    }

    public void StartSimulation()
    {
        SpawnPoint[] spawnPoints = (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint));
        int count = Mathf.Min(spawnPoints.Length, Mathf.RoundToInt(spawnPoints.Length * GlobalTrafficMultiplier));

        // The prefab check also keeps i % vehiclePrefabs.Length from dividing by zero; prefabs are
        // used in turn, so with two prefabs they alternate.
        for (int i = 0; i < count && vehiclePrefabs.Length > 0; i++)
        {
            Transform spawn = spawnPoints[i].transform;
            GameObject vehicleObject = (GameObject)Instantiate(vehiclePrefabs[i % vehiclePrefabs.Length], spawn.position, spawn.rotation);
            Vehicle vehicle = vehicleObject.GetComponent<Vehicle>();
            // Setup runs before the segment search, so the vehicle's suitability check sees it set
            // up.
            vehicle.Setup();

            Vector3 closest;
            float position;
            RoadSegment segment = FindNearestSegment(vehicle, out closest, out position);
            // With no suitable segment the vehicle keeps its spawn pose and its State is left as
            // it was.
            if (segment != null)
            {
                vehicle.transform.position = closest;
                // Facing the segment's forward lets Vehicle.Update drive along it and keep
                // SegmentPosition in step.
                vehicle.transform.rotation = segment.transform.rotation;
                vehicle.State.currentRoadSegment = segment;
                vehicle.State.SegmentPosition = position;
            }

            vehicle.Visible = true;
            vehicles.Add(vehicle);
        }
    }

    public void StopSimulation()
    {
        foreach (Vehicle vehicle in vehicles)
        {
            if (vehicle != null)
            {
                Destroy(vehicle.gameObject);
            }
        }

        vehicles.Clear();
    }

    protected override void Frame()
    {
        // The bus is driven by its rigidbody; the service only tracks the segment it is on.
        if (player == null)
        {
            VehiclePlayer[] players = (VehiclePlayer[])FindObjectsOfType(typeof(VehiclePlayer));
            if (players.Length == 0)
            {
                return;
            }
            // Only the first player found is tracked, and it is searched for again only after it
            // is destroyed.
            player = players[0];
            player.Setup();
        }

        Vector3 closest;
        float position;
        RoadSegment segment = FindNearestSegment(player, out closest, out position);
        // The segment may be null, with the player's own position and 0 as closest point and
        // position.
        player.SetCurrentSegment(segment, closest, position);

        ScreenDebugInfo.AppendLine("Vehicles: " + vehicles.Count);
    }

    private RoadSegment FindNearestSegment(Vehicle vehicle, out Vector3 closest, out float position)
    {
        RoadSegment nearest = null;
        float nearestDistance = float.MaxValue;
        closest = vehicle.transform.position;
        position = 0;

        foreach (RoadSegment segment in segments)
        {
            float segmentPosition;
            Vector3 point = segment.ClosestPoint(vehicle.transform.position, out segmentPosition);
            float distance = (point - vehicle.transform.position).sqrMagnitude;
            // Strict less-than keeps the earlier of two equally near segments; the suitability
            // check runs only on nearer ones.
            if (distance < nearestDistance && vehicle.CheckRoadForSuitability(segment))
            {
                nearest = segment;
                nearestDistance = distance;
                closest = point;
                position = segmentPosition;
            }
        }

        return nearest;
    }
}
