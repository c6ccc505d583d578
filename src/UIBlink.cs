/*
 * Pulses a UI graphic's alpha between minAlpha and maxAlpha along a sine wave with period sec, or
 * with period tempSec while the animSec countdown set by SetSec lasts.
 */
using UnityEngine;

public class UIBlink : MonoBehaviour {
	public UnityEngine.UI.Graphic ui = null;
	public float sec = 3;
	public float minAlpha = 0.5f;
	public float maxAlpha = 1.0f;
	float currentSec = 0;

	public float tempSec = 0;
	public float animSec = 0;

	public void SetSec(float sec, float animSec) {
		tempSec = sec;
		this.animSec = animSec;
	}

	void Start () {
		
	}

	void Update () {
		float sec = this.sec;
		if (animSec > 0) {
			sec = this.tempSec;
			animSec -= Time.deltaTime;
		}
		if (sec <= 0) {
			return;
		}

		currentSec += Time.deltaTime;
		// Keeps currentSec within one period; a zero or negative period skips the update.
		currentSec -= (int)(currentSec / sec) * sec;

		float rate = currentSec / sec;
		// With alpha from 0.5 to 1.0, rate 0 gives 0.75 and a quarter period gives 1.0.
		rate = Mathf.Sin(Mathf.PI * 2 * rate) * 0.5f + 0.5f;
		var color = ui.color;
		color.a = (maxAlpha - minAlpha) * rate + minAlpha;
		ui.color = color;
	}
}
