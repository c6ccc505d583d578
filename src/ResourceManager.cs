using UnityEngine;

/// <summary>
/// Loads assets. Load reads from Resources; LoadABAsset reads "Bundle/path/name.ext" from an asset
/// bundle, whose first part is the bundle's name. The bundles ship as folders under Resources.
/// </summary>
public class ResourceManager : MonoBehaviour
{
	public static ResourceManager Instance
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// The path may carry a file extension, which Resources does not use.
	/// </summary>
	public T Load<T>(string path) where T : Object
	{
		return Resources.Load<T>(StripExtension(path));
	}

	public T LoadABAsset<T>(string path) where T : Object
	{
		return Load<T>(path);
	}

	/// <summary>
	/// Drops a loaded asset. Assets are held only by their users, so nothing more is kept here.
	/// </summary>
	public void Unload(Object asset)
	{
	}

	public void UnloadUnusedAssets()
	{
	}

	static string StripExtension(string path)
	{
		int dot = path.LastIndexOf('.');
		return (dot > path.LastIndexOf('/')) ? path.Substring(0, dot) : path;
	}
}
