/*
 * ScriptableObject holding a string table that maps a reward card's dataName to the name of the
 * effect object RewardWindow shows. Instance loads it once from the Reward bundle, loading and
 * unloading the bundle around the read, and caches it in a static field.
 */
using UnityEngine;

public class RewardCardParam : ScriptableObject
{
    [System.Serializable]
    public class EffectTable : Serialize.TableBase<string, string, EffectPair> { }

    [System.Serializable]
    public class EffectPair : Serialize.KeyAndValue<string, string>
    {
        public EffectPair(string key, string value) : base(key, value){}
    }

    public EffectTable effectTable;

    static RewardCardParam sInstance;
    public static RewardCardParam Instance
    {
        get
        {
            if (sInstance != null)
            {
                return sInstance;
            }

            AssetBundleManager.Instance.Load("Reward");
            
            sInstance = ResourceManager.Instance.LoadABAsset<RewardCardParam>("Reward/RewardCardParam.asset");

            AssetBundleManager.Instance.Unload("Reward");

            return sInstance;
        }
    }
}
