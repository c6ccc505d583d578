/*
 * Shows a list of COM opponents, one COMSelectItem for each entry in BF.Data.Instance.coms, and
 * reports the choice through a single callback. Open loads the prefab and stores the callback.
 * Start fills the list while the CharaFace bundle is loaded, and OnDestroy unloads that bundle.
 * Picking an entry and going back both call the callback before closing; going back passes null.
 */
using UnityEngine;
using UnityEngine.UI;

// COM対戦キャラクター選出画面
public class COMSelect : MonoBehaviour
{
    public delegate void OnCallback(BF.Data.COM com);

    public GameObject content;

    OnCallback callback;

    public void OnBack()
    {
        if (callback != null)
        {
            callback(null);
        }
        Close();
    }

	void OnSelect(BF.Data.COM com)
    {
        if (callback != null)
        {
            callback(com);
        }
        Close();
    }

    public void Close()
    {
        // Each item is closed before the window's own close animation starts.
        var items = gameObject.GetComponentsInChildren<COMSelectItem>();
        foreach (COMSelectItem item in items)
        {
            item.Close();
        }
        WindowAnimation.Close(gameObject, null);
    }

    public static COMSelect Open(GameObject parent, OnCallback callback)
    {
        GameObject go = UIRoot.Instance.Load(parent, "Single/COMSelect/COMSelect");
        if (go == null)
        {
            return null;
        }

        COMSelect cs = go.GetComponent<COMSelect>();
        cs.callback = callback;
        return cs;
    }

	private void Start()
	{
        AssetBundleManager.Instance.Load("CharaFace");
        foreach (BF.Data.COM com in BF.Data.Instance.coms)
        {
            COMSelectItem.Create(content, com, OnSelect);
        }
    }

	private void OnDestroy()
	{
        AssetBundleManager.Instance.Unload("CharaFace");
    }

	void Update()
    {

    }
}
