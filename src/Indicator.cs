/*
 * Shows a loading indicator with a message and a progress line. Open loads the prefab and sets
 * both texts, Update appends an animated dot suffix, and Close passes the object to
 * WindowAnimation to close.
 */
using UnityEngine;
using UnityEngine.UI;

public class Indicator : MonoBehaviour
{
    public UIText messageText;
    public UIText progressText;
    bool finishFlag;

    public void Close()
    {
        WindowAnimation.Close(this.gameObject, null);
    }

    void Update()
    {
        // Whole seconds since startup modulo 3 give 0, 1 or 2 dots; at 7.4 s, 7 % 3 = 1 gives one
        // dot, so the suffix cycles every three seconds.
        int dots = (int)(Time.realtimeSinceStartup) % 3;
        string addMessage = string.Empty;
        for (int i = 0; i < dots; i++)
        {
            addMessage += ".";
        }
        this.messageText.SetDirectText(addMessage);
    }

    public bool IsOpened()
    {
        // Reports not opened while the message text still needs a reset, otherwise defers to
        // WindowAnimation.
        if (this.messageText.needReset == true)
        {
            return (false);
        }
        return (WindowAnimation.IsOpened(this.gameObject));
    }

    public void SetProgressText(string msg)
    {
        this.progressText.text = msg;
    }

    /// <summary>
    /// Resolves the layer's root object and opens under it.
    /// </summary>
    public static Indicator Open(UIRoot.Layer layer, string message)
    {
        GameObject root = UIRoot.Instance.GetLayerRoot(layer);
        return (Open(root, message));
    }

    public static Indicator Open(GameObject parent, string message)
    {
        GameObject go = UIRoot.Instance.Load(parent, "Common/Indicator");
        if (go == null)
        {
            return (null);
        }

        Indicator script = go.GetComponent<Indicator>();
        if (script == null)
        {
            Destroy(go);
            return (null);
        }
        script.messageText.text = message;
        script.progressText.text = string.Empty;
        return (script);
    }
}
