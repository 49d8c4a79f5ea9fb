/*
 * Forwards its own trigger enters and exits to the linked BusPoint, which keeps a running count of
 * touched perimeter colliders.
 */
using UnityEngine;

public class BusPointPerimeterDetection : MonoBehaviour {

    public BusPoint myBusPoint;

    void Awake() {

        if( myBusPoint == null ) {
            Debug.LogError("Buspoint no encontrado, asígnalo en el inspector antes y lanza de nuevo la ejecución");
        }

    }

    void OnTriggerEnter(Collider other) {
        // Any collider counts here, with no tag check.
        myBusPoint.AddPerimeterPoint();
    }

    void OnTriggerExit(Collider other) {
        myBusPoint.RemovePerimeterPoint();
    }
}
