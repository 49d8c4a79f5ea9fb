/*
 * Holds an integer weight, a time and an index for blending.
 */
using UnityEngine;

public struct BlendInfo {
	public int weight;
	public float time;
	public int index;
}
