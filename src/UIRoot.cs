using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI canvas. Its layer roots are stacked in Layer order, so a later layer is drawn over the
/// earlier ones. Windows are loaded from prefabs under "UI/".
/// </summary>
public class UIRoot : MonoBehaviour
{
	public enum Layer
	{
		Normal,
		Navigation,
		NavigationChild,
		Important,
	}

	public static UIRoot Instance
	{
		get;
		private set;
	}

	/// <summary>
	/// One root per Layer, indexed by (int)Layer.
	/// </summary>
	public List<GameObject> layerRoot = new List<GameObject>();

	void Awake()
	{
		Instance = this;
		var canvas = gameObject.AddComponent<Canvas>();
		gameObject.AddComponent<UICanvasScaler>();
		var cameraObject = new GameObject("UICamera");
		cameraObject.transform.SetParent(transform, false);
		canvas.worldCamera = cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<UICamera>();
		foreach (Layer layer in Enum.GetValues(typeof(Layer)))
		{
			var root = new GameObject(layer.ToString());
			root.transform.SetParent(transform, false);
			layerRoot.Add(root);
		}
	}

	public GameObject GetLayerRoot(Layer layer)
	{
		return layerRoot[(int)layer];
	}

	public GameObject Load(Layer layer, string path)
	{
		return Load(GetLayerRoot(layer), path);
	}

	public GameObject Load(Layer layer, GameObject prefab)
	{
		return Load(GetLayerRoot(layer), prefab);
	}

	public GameObject Load(GameObject parent, string path)
	{
		GameObject prefab = ResourceManager.Instance.Load<GameObject>("UI/" + path);
		if (prefab == null)
		{
			Dbg.Error("can't load UI/" + path);
			return null;
		}
		return Load(parent, prefab);
	}

	public GameObject Load(GameObject parent, GameObject prefab)
	{
		return Instantiate(parent, prefab);
	}

	/// <summary>
	/// The point of the canvas over a world position as the main camera sees it. With
	/// checkOnScreen, false when the position is off the screen.
	/// </summary>
	public bool CalcCanvasPosition(Vector3 worldPosition, bool checkOnScreen, out Vector2 canvasPosition)
	{
		Vector2 screen = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);
		canvasPosition = Vector2.zero;
		if (checkOnScreen && (screen.x < 0 || screen.x > Screen.width || screen.y < 0 || screen.y > Screen.height))
		{
			return false;
		}
		return RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, screen, GetComponent<Canvas>().worldCamera, out canvasPosition);
	}

	/// <summary>
	/// Makes a copy of the prefab under the parent, or under the Normal layer when there is none.
	/// </summary>
	public GameObject Instantiate(GameObject parent, GameObject prefab)
	{
		if (prefab == null)
		{
			Dbg.Error("prefab is null");
			return null;
		}
		GameObject go = GameObject.Instantiate(prefab);
		go.transform.SetParent(parent == null ? GetLayerRoot(Layer.Normal).transform : parent.transform, false);
		return go;
	}

	/// <summary>
	/// Opens the game's page in the store, where a newer version can be had.
	/// </summary>
	public void OpenStore()
	{
		Application.OpenURL(BF.Data.Instance.storeURL);
	}
}
