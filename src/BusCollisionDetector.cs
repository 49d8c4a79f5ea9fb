using UnityEngine;

[RequireComponent (typeof (UnityEngine.Rigidbody))]
public class BusCollisionDetector : MonoBehaviour {
	private void OnCollisionEnter(Collision other){
		// This fires on every contact start, and each one is scored by velocity in ScoreActivity.
		Notifications.Invoke ("BusCollisionDetected"); // Avisar del evento que se ha producido
	}
}
