/*
 * Holds one route as an ordered list of bus points, some flagged as stops, plus its timing values,
 * traffic factor and spawn point. SearchForStops must run before GetStopNumber, since it builds
 * the table from a point's list index to its stop ordinal. GetNextSection and GetNextStopId walk
 * the list forward from an index to the next stop.
 */
using UnityEngine;
using System.Collections.Generic;

public class BusLine : MonoBehaviour {

    public int lineNumber;
    public string missionName;
    public string description;
    public LevelInfo.DifficultyLevel difficulty;
    public Texture2D map;
    public List<BusPoint> busPoints;
    public string busPrefab;
    public float timeEstimated;
    public float goodTimeInterval;
    public float normalTimeInterval;
    public float globalTrafficMultiplier = 0.5f;
    public Transform spawnPointTransform;

    /// <summary>
    /// Keyed by index into busPoints, valued by stop ordinal from 0; null until SearchForStops has
    /// run.
    /// </summary>
    private Dictionary<int, int> busStopsDictionary;
    private byte stopsCount;

    //Internal API

    void OnDrawGizmos() {
        if(busPoints.Count > 1) {

            Transform point1 = busPoints[0].transform;

            for(int i = 1; i < busPoints.Count; i++) {
                // Each segment takes the colour of its end point, chosen by that point's own
                // LineNumber modulo the seven entries of linesColors; LineNumber 9 gives index 2,
                // green.
                int colorID = busPoints[i].LineNumber % 7;
                Transform point2 = busPoints[i].transform;
                DebugHelper.Draw.Line(point1.position, point2.position, BusLineService.linesColors[colorID] );
                point1 = point2;
            }

        }
    }

    //Public functions

    public byte StopsCount { get { return stopsCount; } }
    public int PointsCount { get { return busPoints.Count; } }

    public Transform GetBusPointPosition(int pointNumber) {
        if(busPoints[pointNumber] != null) {
            return busPoints[pointNumber].transform;
        }

        return null;

    }

    public void SearchForStops() {

        // Init replaces the table and zeroes the count, so a repeat call renumbers from scratch
        // instead of failing on duplicate keys.
        Init();

        for(int i = 0; i < busPoints.Count; i++) {

            if(busPoints[i].IsStop) {
                // Stops at indices 0, 4 and 9 map to ordinals 0, 1 and 2.
                busStopsDictionary.Add(i, stopsCount);
                stopsCount++;
            }

        }

    }

    /// <summary>
    /// Returns the indices after currentStop up to and including the next stop, or null when none
    /// follows; with stops at 0 and 4, GetNextSection(0) gives [1, 2, 3, 4].
    /// </summary>
    public List<int> GetNextSection(int currentStop) {

        List<int> sectionPoints = new List<int>();
        int nextStop = currentStop + 1;
        bool stopFind = false;

        while(!stopFind && nextStop < busPoints.Count) {
            if(busPoints[nextStop].IsStop) {
                stopFind = true;
            }

            sectionPoints.Add(nextStop);
            nextStop++;
        }

        if(stopFind) {
            return sectionPoints;
        }

        return null;

    }

    public int GetNextStopId(int currentStopID) {

        List<int> points = GetNextSection(currentStopID);

        if(points != null) {
            return points[points.Count - 1];
        }

        return -1;

    }

    public int GetStopNumber(int pointID) {
        // Throws when pointID is not the index of a stop.
        return busStopsDictionary[pointID];
    }

    //Internal functions

    private void Init() {
        busStopsDictionary = new Dictionary<int, int>();
        stopsCount = 0;
    }

}
