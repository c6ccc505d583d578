using UnityEngine;

/// <summary>
/// Shakes the camera it sits on for a moment, then puts it back.
/// </summary>
public class CameraShake : MonoBehaviour {
	public static CameraShake Instance { get; private set; }

	public float duration = 0.3f;
	public float magnitude = 0.1f;
	private float left;
	private Vector3 origin;

	void Awake() {
		Instance = this;
	}

	void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}

	/// <summary>
	/// A shake during a shake starts it over from the same rest position.
	/// </summary>
	public void Shake() {
		if (left <= 0f) {
			origin = transform.localPosition;
		}
		left = duration;
	}

	void Update() {
		if (left <= 0f) {
			return;
		}
		left -= Time.deltaTime;
		if (left <= 0f) {
			transform.localPosition = origin;
			return;
		}
		// Swings side to side, fading out.
		float offset = Mathf.Sin(left * 60f) * magnitude * (left / duration);
		transform.localPosition = origin + new Vector3(offset, offset * 0.5f, 0f);
	}
}
