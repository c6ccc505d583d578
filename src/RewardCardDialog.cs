/*
 * Confirmation dialog for reward cards with either a one-button or a two-button layout. Open loads
 * the prefab, stores the callback, and picks which button object and whether the second message
 * are shown. When no message is given, each layout uses its own default localized text. OnClick
 * passes the choice to the callback and then plays the close animation, while Close plays the
 * animation without calling back.
 */
using UnityEngine;
using UnityEngine.UI;

// 承認ダイアログ
public class RewardCardDialog : MonoBehaviour
{
    public UIText message1;

    public UIText message2;

    public GameObject button1;

    public GameObject button2;

    bool finishFlag = false;

    public delegate void OnClickCallbackFunc(bool yes);
    OnClickCallbackFunc onClick;

    public void OnClick(bool yes)
    {
        if (onClick != null)
        {
            onClick(yes);
        }
        WindowAnimation.Close(gameObject, null);
    }

    public void Close()
    {
        WindowAnimation.Close(gameObject, null);
    }

    public static RewardCardDialog Open(GameObject parent, BF.Data.RewardCard data, string message, bool oneButton, OnClickCallbackFunc callback)
    {
        GameObject go = UIRoot.Instance.Load(parent, "Menu/RewardCard/RewardCardDialog");
        if (go == null)
        {
            return null;
        }

        RewardCardDialog dialog = go.GetComponent<RewardCardDialog>();
        // If the prefab lacks this component, the loaded object is destroyed and null is returned,
        // so callers must handle null.
        if (dialog == null)
        {
            Destroy(go);
            return null;
        }

        dialog.onClick = callback;
        if (oneButton)
        {
            dialog.button1.SetActive(true);
            dialog.button2.SetActive(false);
            // An empty string counts as no message, the same as null.
            if (string.IsNullOrEmpty(message))
            {
                dialog.message1.text = MessageManager.Instance.GetMessage("MSG8916");
            }
            else
            {
                dialog.message1.text = message;
            }
            dialog.message2.gameObject.SetActive(false);
        }
        else
        {
            dialog.button1.SetActive(false);
            dialog.button2.SetActive(true);
            if (string.IsNullOrEmpty(message))
            {
                dialog.message1.text = MessageManager.Instance.GetMessage("MSG8914");
            }
            else
            {
                dialog.message1.text = message;
            }
            dialog.message2.gameObject.SetActive(true);
        }

        return dialog;
    }
}
