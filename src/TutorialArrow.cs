/*
 * Places a tutorial arrow over a named target, either a UI element under the Normal layer root or
 * an object under StageRoot, and animates it sliding toward that target. Create instantiates the
 * prefab and fills in the target data. Each LateUpdate counts down the display delay and moves the
 * root onto the target through UpdateArrowPosition. Only when that succeeds does it offset, rotate
 * and mirror the inner arrow object. The arrow stays hidden while the delay runs, while the
 * tutorial disables arrows, or while the target is not found.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour {
	public enum Type {
		Up,Down,Left,Right
	}

	public float waitSec = 0.0f;
	public float slideSize = 100.0f;
	public float animSec = 1.0f;
	private float currentAnimSec = 0.0f;
	public GameObject arrowGO = null;

	Type type;
	string target;
	bool isUI;
	Vector3 offset;

	/// <summary>
	/// Returns null when UIRoot cannot load the prefab under the tutorial object; displayWaitSec
	/// replaces the inspector value of waitSec.
	/// </summary>
	public static TutorialArrow Create(Type type, string target, bool isUI, Vector3 offset, float displayWaitSec) {
		GameObject prefab = ResourceManager.Instance.Load<GameObject>("UI/Tutorial/TutorialArrow.prefab");
		GameObject root = UIRoot.Instance.Load(Tutorial.Instance.gameObject, prefab);
		if (root == null) {
			return null;
		}
		TutorialArrow arrow = root.GetComponent<TutorialArrow>();
		arrow.type = type;
		arrow.target = target;
		arrow.isUI = isUI;
		arrow.offset = offset;
		arrow.waitSec = displayWaitSec;
		return arrow;
	}

	/// <summary>
	/// Returns true only when the arrow is shown and its root has been moved to the target's screen
	/// point, converted into the canvas's local space.
	/// </summary>
	bool UpdateArrowPosition() {
		// 表示を遅延するタイマー
		if (waitSec > 0.0f) {
			if (arrowGO.activeSelf) {
				arrowGO.SetActive(false);
			}
			return false;
		}

		GameObject root = null;
		if (isUI) {
			root = UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Normal);
		}
		else {
			root = GameObject.Find("StageRoot");
		}
		GameObject targetObject = Tutorial.Instance.FindTutorialGameObject(root, target);
		if (targetObject == null) {
			if (arrowGO.activeSelf) {
				arrowGO.SetActive(false);
			}
			return false;
		}

		if (!arrowGO.activeSelf) {
			arrowGO.SetActive(true);
		}


		Vector3 position = Vector3.zero;
		if (!isUI) {
			position = RectTransformUtility.WorldToScreenPoint(Camera.main, targetObject.transform.position);
			position += offset;
		}
		else {
			RectTransform rectTransform = targetObject.GetComponent<RectTransform>();
			position = RectTransformUtility.WorldToScreenPoint(UICamera.Instance.target, rectTransform.position);

			UICanvasScaler scaler = gameObject.GetComponentInParent<UICanvasScaler>();
			// UI offsets are in reference-resolution units, so they are scaled by screen width
			// over reference width; on a 2400-pixel-wide screen with a 1200-wide reference, an
			// offset of 10 moves 20 pixels.
			position += offset * Screen.width / scaler.referenceResolution.x;
		}

		Vector2 localPosition;
		var canvas = this.GetComponentInChildren<UnityEngine.UI.Graphic>().canvas;
		var rect = canvas.GetComponent<RectTransform>();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, position, UICamera.Instance.target, out localPosition);
		GetComponent<RectTransform>().localPosition = localPosition;
		return true;
	}

	void Start () {

	}

	void LateUpdate() {
		// waitSec keeps dropping below zero after the delay, which is harmless because it is only
		// tested with greater than zero.
		waitSec -= Time.deltaTime;

		if (Tutorial.Instance.disableRenderArrows) {
			if (arrowGO.activeSelf) {
				arrowGO.SetActive(false);
			}
			return;
		}

		if (!UpdateArrowPosition()) {
			return;
		}

		float rate = 0.0f;
		if (animSec > 0.0f) {
			currentAnimSec += Time.deltaTime;
			// Wraps the elapsed time into one cycle of animSec, so rate runs from 0 toward 1 and
			// then repeats.
			while (currentAnimSec >= animSec) {
				currentAnimSec -= animSec;
			}
			rate = currentAnimSec / animSec;
		}

		Vector3 position = Vector3.zero;
		// Distance from the target shrinks from 1.5 slideSize at rate 0 to 0.5 slideSize at rate
		// 1; with slideSize 100 and rate 0.5 it is 0.25*100+50 = 75.
		float offsetPosition = (1.0f - rate) * (1.0f - rate) * slideSize + slideSize * 0.5f; //二次関数
		RectTransform arrowRectTransform = arrowGO.GetComponent<RectTransform>();
		Vector3 rotation = Vector3.zero;
		Vector3 scale = Vector3.one;
		switch (type) {
		case Type.Down:
			position.y = offsetPosition;
			rotation.z = -90;
			break;
		case Type.Up:
			position.y = -offsetPosition;
			rotation.z = 90;
			break;
		case Type.Left:
			position.x = offsetPosition;
			rotation.z = 0;
			scale.x = -1;
			break;
		case Type.Right:
			position.x = -offsetPosition;
			rotation.z = 0;
			break;
		}

		arrowRectTransform.localPosition = position;
		arrowRectTransform.localRotation = Quaternion.Euler(rotation);
		arrowRectTransform.localScale = scale;
	}
}
