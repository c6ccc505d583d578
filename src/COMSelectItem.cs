using UnityEngine;
using UnityEngine.UI;

// COM対戦キャラクター選出画面の項目
public class COMSelectItem : MonoBehaviour
{
    public delegate void OnCallback(BF.Data.COM com);

    public UIText comName;

    public Image faceImage;

    BF.Data.COM com;

    OnCallback callback;

    /// <summary>
    /// Returns null when the prefab fails to load.
    /// </summary>
    public static COMSelectItem Create(GameObject parent, BF.Data.COM com, OnCallback callback)
    {
        GameObject go = UIRoot.Instance.Load(parent, "Single/COMSelect/COMSelectItem");
        if (go == null)
        {
            return null;
        }
        COMSelectItem item = go.GetComponent<COMSelectItem>();
        item.com = com;
        item.callback = callback;
        return item;
    }

    void Start()
    {
        comName.text = com.displayName;
        // The face comes from the CharaFace bundle, which COMSelect keeps loaded.
        faceImage.sprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("CharaFace/{0}_infocharacter.png", com.dataName));
    }

    public void OnClick()
    {
        if (callback != null)
        {
            callback(com);
        }
    }

    /// <summary>
    /// The item takes no more clicks once its window closes.
    /// </summary>
    public void Close()
    {
        callback = null;
    }
}
