using UnityEngine;

/// <summary>
/// The asset bundles that the screens use. The bundles ship as folders under Resources, so loading
/// one opens nothing; their assets are read through ResourceManager.LoadABAsset.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
	public static AssetBundleManager Instance
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
	}

	public void Load(string bundle)
	{
	}

	public void Unload(string bundle)
	{
	}
}
