/*
 * Builds the simulator from five child activities and waits until each has announced its
 * initialization by name, then raises OnSimulatorStarted. Each completed bus line adds a score GUI
 * activity.
 */
using UnityEngine;
using System;

public class SimulatorActivity : Activity {

    private int nActivitiesStarted;

    public SimulatorActivity() : base() {
	}

    protected override void OnInitialize() {
		// Add all child activities.
		AddChild(new RouteActivity());
		AddChild(new PassengersActivity());
		AddChild(new DrivingActivity());
        AddChild(new ScoreActivity());
		AddChild(new CameraActivity());

        Notifications.AddListener("BusLineCompleted", BusLineCompleted);

        // Both listeners are registered before base.OnInitialize, so any announcement raised
        // during it is counted.
        Notifications<String>.AddListener("OnActivityInitializated", OnActivityInitializated);

		base.OnInitialize();
	}

    protected void OnActivityInitializated(String activityName) {
        if (activityName == "RouteActivity"
            || activityName == "PassengersActivity"
            || activityName == "DrivingActivity"
            || activityName == "ScoreActivity"
            || activityName == "CameraActivity") {
            nActivitiesStarted++;

            // The start event fires only when the counter reaches exactly 5. A repeated name
            // counts twice, and once past 5 nothing fires again.
            if (nActivitiesStarted == 5) {
                Notifications.Invoke("OnSimulatorStarted");
            }
        }
    }

    protected override void OnDeInitialize() {
        base.OnDeInitialize();

        Notifications.RemoveListener("BusLineCompleted", BusLineCompleted);

        Notifications<String>.RemoveListener("OnActivityInitializated", OnActivityInitializated);
    }

    void BusLineCompleted() {
        // Each BusLineCompleted event adds another GUIScoreActivity child.
        AddChild(new GUIScoreActivity());
    }
}
