/*
 * Stops the parent pedestrian's animations while this object is off screen and restarts them when
 * any camera sees it again.
 */
using UnityEngine;

public class PedestrianVisibility : MonoBehaviour {
	PedestrianScript pedestrianController;
	// Use this for initialization
	public void Awake () {
		pedestrianController = transform.parent.GetComponent<PedestrianScript>();
	}

	public void OnBecameVisible () {
		pedestrianController.StopAnimations (false);
	}

	public void OnBecameInvisible() {
		pedestrianController.StopAnimations (true);
	}
}
