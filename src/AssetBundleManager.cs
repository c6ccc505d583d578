using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the asset bundles that the screens use loaded. Load and Unload come in pairs, so a bundle
/// stays loaded until its last user unloads it. The bundles ship as folders under Resources, so
/// loading one opens nothing; their assets are read through ResourceManager.LoadABAsset.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
	public static AssetBundleManager Instance
	{
		get;
		private set;
	}

	Dictionary<string, int> loaded = new Dictionary<string, int>();

	void Awake()
	{
		Instance = this;
	}

	public void Load(string bundle)
	{
		int count;
		loaded.TryGetValue(bundle, out count);
		loaded[bundle] = count + 1;
	}

	public void Unload(string bundle)
	{
		int count;
		if (!loaded.TryGetValue(bundle, out count))
		{
			Dbg.Warning("AssetBundleManager: " + bundle + " is not loaded");
			return;
		}
		if (count <= 1)
		{
			loaded.Remove(bundle);
		}
		else
		{
			loaded[bundle] = count - 1;
		}
	}
}
