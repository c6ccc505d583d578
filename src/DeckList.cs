/*
 * Holds a string-to-Color table in a ScriptableObject. Instance loads it from the Master bundle on
 * first use and caches it; a null result means the next call tries again.
 */
using UnityEngine;
using System;
using Serialize;

public class DeckList : ScriptableObject
{
	[Serializable]
	public class ColorPair : KeyAndValue<string, Color>
	{
		public ColorPair(string key, Color value) : base(key, value) { }
	}
	[Serializable]
	public class ColorTable : TableBase<string, Color, ColorPair> { }

	public ColorTable colorTable;


	private static DeckList sInstance = null;

	public static DeckList Instance
	{
		get
		{
			if (sInstance != null)
			{
				return sInstance;
			}
			// The bundle is loaded only for this read and unloaded right after.
			AssetBundleManager.Instance.Load("Master");
			sInstance = ResourceManager.Instance.LoadABAsset<DeckList>("Master/DeckList.asset");
			AssetBundleManager.Instance.Unload("Master");
			return sInstance;
		}
	}
}
