/*
 * At each left mouse press, spawns a copy of the touchEffect prefab under this object. The press
 * point, converted to world space through the UI camera at depth cameraDis, becomes the copy's
 * local position.
 */
using UnityEngine;

public class UIParticle : MonoBehaviour {
	public GameObject touchEffect = null; // prefab
	public float cameraDis = 0;


	void Start () {
	}

	void Update () {
		if (touchEffect == null || !Input.GetMouseButtonDown(0)) {
			return;
		}
		GameObject effect = UnityEngine.Object.Instantiate(touchEffect);
		if (effect == null) {
			Dbg.Error("can't instantiate prefab");
			return;
		}
		effect.transform.SetParent(transform, false);

		Vector3 mousePos = Input.mousePosition;
		mousePos.z = cameraDis;
		mousePos = UICamera.Instance.target.ScreenToWorldPoint(mousePos);
		effect.transform.localPosition = mousePos;
	}
}
