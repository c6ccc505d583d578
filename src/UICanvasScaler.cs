/*
 * Forces scaling with screen size against a 1200 by 800 reference, matched on width only, with 100
 * pixels per unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICanvasScaler : UnityEngine.UI.CanvasScaler {
	void Awake() {
		uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
		referenceResolution = new Vector2(1200, 800);
		screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		matchWidthOrHeight = 0.0f;
		SetReferencePixelsPerUnit(100);
	}
}
