/*
 * Shows a one-button message dialog. Both Open overloads load the same prefab, under a parent
 * object or under a layer, and OpenCore stores the message and the optional OK callback. OnClickOK
 * runs that callback and then starts the close animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class OKDialog : MonoBehaviour
{
    public delegate void OnClickCallbackFunc();

    public UIText messageText;
    bool finishFlag;
    OnClickCallbackFunc onClickOK;

    /// <summary>
    /// The callback runs before Close is started, so it runs while the dialog object still exists.
    /// </summary>
    public void OnClickOK()
    {
        if (onClickOK != null)
        {
            onClickOK();
        }
        this.Close();
    }

    public void Close()
    {
        WindowAnimation.Close(this.gameObject, null);
    }

    public static OKDialog Open(GameObject parent, string message, OnClickCallbackFunc ok = null)
    {
        return (OpenCore(UIRoot.Instance.Load(parent, "Common/OKDialog"), message, ok));
    }

    public static OKDialog Open(UIRoot.Layer layer, string message, OnClickCallbackFunc ok = null)
    {
        return (OpenCore(UIRoot.Instance.Load(layer, "Common/OKDialog"), message, ok));
    }

    /// <summary>
    /// Returns null when loading failed; if the loaded object lacks OKDialog, it is destroyed and
    /// null is returned.
    /// </summary>
    static OKDialog OpenCore(GameObject go, string message, OnClickCallbackFunc ok)
    {
        if (go == null)
        {
            return (null);
        }

        OKDialog script = go.GetComponent<OKDialog>();
        if (script == null)
        {
            Destroy(go);
            return (null);
        }
        script.onClickOK = ok;
        script.messageText.text = message;
        return (script);
    }
}
