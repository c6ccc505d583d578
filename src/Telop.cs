/*
 * Opens a text telop. It loads the prefab, sets the message and hands the finish callback to the
 * TelopAnimation component on the same object, which also performs Close.
 */
using UnityEngine;
using UnityEngine.UI;

public class Telop : MonoBehaviour
{
    public UIText messageText;

    public static Telop Open(UIRoot.Layer layer, string message, TelopAnimation.FinishCallbackFunc finishCallback = null)
    {
        GameObject telopObject = UIRoot.Instance.Load(layer, "Common/Telop");
        if (telopObject == null)
        {
            return (null);
        }

        Telop script = telopObject.GetComponent<Telop>();
        if (script == null)
        {
            Destroy(telopObject);
            return (null);
        }
        script.messageText.text = message;

        // Both Open and SetCallback set the callback on this same component, so a later
        // SetCallback replaces the one given here.
        TelopAnimation telopAnimation = telopObject.GetComponent<TelopAnimation>();
        telopAnimation.callback = finishCallback;
        return (script);
    }

    public void Close()
    {
        TelopAnimation.Close(this.gameObject);
    }

    public void SetCallback(TelopAnimation.FinishCallbackFunc callback)
    {
        TelopAnimation telopAnimation = this.GetComponent<TelopAnimation>();
        telopAnimation.callback = callback;
    }
}
