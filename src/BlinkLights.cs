/*
 * Pulses the _Intensity value of two indicator materials. LeftBlinkOn and RightBlinkOn enable a
 * side, and FixedUpdate ramps one shared intensity value up and down for the enabled sides.
 * BlinksOff, which destruction also calls, disables both sides and sets their intensity to 0.
 */
using UnityEngine;

public class BlinkLights : MonoBehaviour {

	public Material leftBlinkMaterial;
	public Material rightBlinkMaterial;
	
	private float startValue;
	private float intensityValue;
	private bool leftBlinkEnabled;
	private bool rightBlinkEnabled;
	private bool lighting;

	public void BlinksOff(){
		leftBlinkEnabled = false;
		rightBlinkEnabled = false;
		leftBlinkMaterial.SetFloat ("_Intensity", 0);
		rightBlinkMaterial.SetFloat ("_Intensity", 0);
		lighting = true;
	}

	public void LeftBlinkOn(){
		leftBlinkEnabled = true;
	}

	public void RightBlinkOn(){
		rightBlinkEnabled = true;
	}

	void Awake(){
		leftBlinkEnabled = false;
		rightBlinkEnabled = false;
		lighting = true;
		if (leftBlinkMaterial && rightBlinkMaterial) {
			startValue = 0;
		} else {
			Debug.LogError("Materiales de los intermitentes no asociados al script blinklights. Asócialos de nuevo y reinicia el juego");
		}
	}

	void FixedUpdate () {
		if (leftBlinkEnabled || rightBlinkEnabled) {
			if (lighting) {
				// Intensity moves 5 units per second (deltaTime / 0.2). It rises until it reaches
				// startValue + 2, then falls until it drops below startValue; with startValue 0
				// that is about 0.4 s up and 0.4 s down.
				intensityValue += Time.deltaTime/0.2f;
			} else {
				intensityValue -= Time.deltaTime/0.2f;
			}
			if (intensityValue >= startValue + 2) {
				lighting = false;
			}
			else if (intensityValue < startValue) {
				lighting = true;
			}
			if (leftBlinkEnabled)
				leftBlinkMaterial.SetFloat ("_Intensity", intensityValue);
			if (rightBlinkEnabled)
				rightBlinkMaterial.SetFloat ("_Intensity", intensityValue);
		}
	}

	void OnDestroy() {
		BlinksOff ();
	}

}
