/*
 * Shows tutorial message panels under the Tutorial object, one per screen position. Create reuses
 * the first open panel at the requested position and only updates its text. Otherwise it loads a
 * new panel, records its position and anchors it to the centre, top or bottom of its parent. The
 * static Close closes every open panel at a position. The closed flag stops panels that are
 * already closed, but still found among the children, from being reused or closed again.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialMessage : MonoBehaviour {
	public enum Position {
		Center,
		Top,
		Bottom
	}
	public RectTransform panel;
	public UIText messageText;
	public Image face;
	string facePath;
	Position position;
	bool closed = false;

	void Close() {
		closed = true;
		WindowAnimation.Close(gameObject, null, true);
	}

	public static void Close(Tutorial tutorial, Position pos) {
		TutorialMessage[] tutorialMessages = tutorial.GetComponentsInChildren<TutorialMessage>();
		foreach (var tutorialMessage in tutorialMessages) {
			if (!tutorialMessage.closed && tutorialMessage.position == pos) {
				tutorialMessage.Close();
			}
		}
	}

	void UpdateMessage(string message, string newFacePath) {
		messageText.text = message;
		if (string.IsNullOrEmpty(newFacePath)) {
			return;
		}
	}
    public static TutorialMessage Create(Tutorial tutorial, Position pos, string message, string face) {
		TutorialMessage[] tutorialMessages = tutorial.GetComponentsInChildren<TutorialMessage>();
		foreach (var tutorialMessage in tutorialMessages) {
			if (!tutorialMessage.closed && tutorialMessage.position == pos) {
				tutorialMessage.UpdateMessage(message, face);
				return tutorialMessage;
			}
		}

		// Returns null if loading fails; a loaded object without a TutorialMessage component is
		// destroyed before null is returned.
		GameObject prefab = UIRoot.Instance.Load(tutorial.gameObject, "Tutorial/TutorialMessage");
		if (prefab == null) {
			return null;
		}
		TutorialMessage instance = prefab.GetComponent<TutorialMessage>();
		if (instance == null) {
			Object.Destroy(prefab);
			return null;
		}

		instance.UpdateMessage(message, face);
		instance.position = pos;

		RectTransform rectTransform = instance.panel.GetComponent<RectTransform>();
		// Anchors and pivot share one point, so a zero anchoredPosition puts the panel's centre,
		// top edge or bottom edge flush against that point of its parent.
		switch (pos) {
		case Position.Center:
			rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
			rectTransform.anchoredPosition = Vector3.zero;
			break;
		case Position.Top:
			rectTransform.anchorMin = new Vector2(0.5f, 1.0f);
			rectTransform.anchorMax = new Vector2(0.5f, 1.0f);
			rectTransform.pivot = new Vector2(0.5f, 1.0f);
			rectTransform.anchoredPosition = Vector3.zero;
			break;
		case Position.Bottom:
			rectTransform.anchorMin = new Vector2(0.5f, 0.0f);
			rectTransform.anchorMax = new Vector2(0.5f, 0.0f);
			rectTransform.pivot = new Vector2(0.5f, 0.0f);
			rectTransform.anchoredPosition = Vector3.zero;
			break;
		}
		return instance;
	}
}
