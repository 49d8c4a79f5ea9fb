/*
 * Lists sprite properties an animation can drive, including alpha and colour.
 */
using UnityEngine;

public enum SpriteAnimationProperty
{
	Position,
	LocalScale,
	EulerAngles,
	Alpha,
	ColorVector,
}
