/*
 * Gathers every BusLine in the scene at Initialize, keys them by lineNumber and builds each line's
 * stop table. When "OnNewBusLine" arrives it makes that line current, moves the bus to the line's
 * spawn point, lights up the stops and broadcasts "OnNewBusLineInitialized" with the stop count.
 * The query members forward to the current line, while GetPointPosition names its line explicitly.
 */
using UnityEngine;
using System.Collections.Generic;

public class BusLineService : GameService {

    /// <summary>
    /// Seven colours, indexed by LineNumber modulo 7 when BusLine draws its gizmos.
    /// </summary>
    public static Color[] linesColors = {   Color.red, Color.cyan, Color.green,
                                            Color.yellow, Color.blue, Color.magenta,
                                            Color.white
                                        };

    public int CurrentLine { get; private set; }
    public int CurrentLineStops { get; private set; }
    public int CurrentLinePoints { get; private set; }

    private Dictionary<int, BusLine> linesInformation;
    private BusService busService;

    //Public  API

    public override void Initialize(params object[] parameters) {
        Debug.Log("BusLineService::Initialize()");

        Name = "BusLineService";
        linesInformation = new Dictionary<int, BusLine>();

        // Fills linesInformation, which the OnNewBusLine handler registered below reads.
        SearchForLines();

        // -1 marks that no line has been chosen yet.
        CurrentLine = -1;
        // OnNewBusLine needs this reference to place the bus.
        busService = Game.GetService<BusService>();

        Notifications<int>.AddListener( "OnNewBusLine", OnNewBusLine );

        base.Initialize(parameters);
    }

    public override void DeInitialize() {
        Notifications<int>.RemoveListener( "OnNewBusLine", OnNewBusLine );

        base.DeInitialize();
    }

    /// <summary>
    /// These forwarders all read linesInformation[CurrentLine], so they throw until OnNewBusLine
    /// has set a known line number.
    /// </summary>
    public int GetStopNumber(int pointID) {
        return linesInformation[CurrentLine].GetStopNumber(pointID);
    }

    public BusPoint GetPoint(int pointID) {
        return linesInformation[CurrentLine].busPoints[pointID];
    }

    public int GetNextStopID(int currentStopID) {
        return linesInformation[CurrentLine].GetNextStopId(currentStopID);
    }

    public float TimeEstimated { get { return linesInformation[CurrentLine].timeEstimated; } }
    public float GoodTimeInterval { get { return linesInformation[CurrentLine].goodTimeInterval; } }
    public float NormalTimeInterval { get { return linesInformation[CurrentLine].normalTimeInterval; } }

    public List<int> GetNextSection(int currentStop) {
        return linesInformation[CurrentLine].GetNextSection(currentStop);
    }

    public Transform GetPointPosition(int lineNumber, int pointNumber) {
        return linesInformation[lineNumber].GetBusPointPosition(pointNumber);
    }

    //Internal functions

    private void SearchForLines() {

        // FindObjectsOfType returns only active objects, so a BusLine on an inactive object is
        // left out.
        BusLine[] lines = (BusLine[])FindObjectsOfType(typeof(BusLine));

        foreach(BusLine l in lines) {
            // Two lines sharing a lineNumber make Add throw.
            linesInformation.Add(l.lineNumber, l);
        }

        // Stop tables are built only after every line has been registered.
        foreach(KeyValuePair<int, BusLine> pair in linesInformation) {
            pair.Value.SearchForStops();
        }

    }

    private void OnNewBusLine(int newLine) {

        // CurrentLine is assigned before the lookup, so an unknown number leaves it set while the
        // next line throws.
        CurrentLine = newLine;
        BusLine line = linesInformation[newLine];
        CurrentLineStops = line.StopsCount;
        CurrentLinePoints = line.PointsCount;
        // Only the spawn's x and z and its rotation are used; PlaceBusOn keeps the bus's height.
        busService.PlaceBusOn(line.spawnPointTransform.position, line.spawnPointTransform.rotation);

        foreach(BusPoint bp in line.busPoints) {

            // Non-stop points keep their particles and icons untouched here.
            if(bp.IsStop) {
                bp.busStopParticles.Play();
                bp.busPointIcon.IconEnabled = true;
            }

        }

        // The payload is the stop count found by SearchForStops.
        Notifications<int>.Invoke("OnNewBusLineInitialized", CurrentLineStops);

    }

}
