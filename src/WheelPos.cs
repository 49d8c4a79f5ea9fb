/*
 * Names the four wheel positions, front pair before rear pair.
 */
using UnityEngine;

public enum WheelPos {
	FRONT_LEFT,
	FRONT_RIGHT,
	REAR_LEFT,
	REAR_RIGHT,
}
