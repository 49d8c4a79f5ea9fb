/*
 * Declares the contract for looking up blend info by control parameter name.
 */
using UnityEngine;

public interface AnimationInfo {
	BlendInfo GetBlendInfo (string control_param);
}
