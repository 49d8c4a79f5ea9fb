using UnityEngine;

public class PedestrianPoint : MonoBehaviour {
	
	public int PathNumber; // Path number - identifier.
	public int PointNumber; // Point number - order.
	public Transform myTransform;

	// Get transform refrence.
	void Awake() {
		// Cached in Awake so other scripts can read it from Start.
		myTransform = transform;
	} // End of the function.

} // End of the class.
