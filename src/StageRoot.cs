/*
 * Singleton parent for stage objects. Awake publishes the instance, and Load instantiates a
 * prefab, given directly or loaded by ResourceManager from the "Stage/" path, under the given
 * parent.
 */
using UnityEngine;

public class StageRoot : MonoBehaviour {
	public static StageRoot Instance {
		get;
		private set;
	}

	private void Awake() {
		// The last instance to wake wins, and Instance is unset until some Awake has run.
		StageRoot.Instance = this;
	}

	private void Start() {
	
	}
	
	private void Update() {
	
	}

	public GameObject Load(GameObject parent, GameObject prefab) {
		// A null parent only logs an error; the object is then parented to this root.
		if (parent == null) {
			Dbg.Error("parent is null");
		}

		if (prefab == null) {
			Dbg.Error("can't load prefab");
			return null;
		}

		GameObject gameObject = GameObject.Instantiate(prefab);
		if (gameObject == null) {
			Dbg.Error("can't instantiate prefab");
			return null;
		}
		gameObject.transform.SetParent(parent == null ? this.transform : parent.transform, false);

		return gameObject;
	}

	public GameObject Load(GameObject parent, string prefabName) {
		Dbg.Log("loading Stage/" + prefabName);

		GameObject prefab = ResourceManager.Instance.Load<GameObject>("Stage/" + prefabName);

		return this.Load(parent, prefab);
	}
}
