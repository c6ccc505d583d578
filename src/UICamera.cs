/*
 * Publishes the most recently awakened instance and its Camera statically, for screen-to-UI
 * coordinate conversions.
 */
using UnityEngine;

public class UICamera : MonoBehaviour {
	public static UICamera Instance { get; private set; }
	public Camera target { get; private set; }

	void Awake() {
		Instance = this;
		target = GetComponent<Camera>();
	}

	void Start () {
	}

	void Update () {
	}
}
