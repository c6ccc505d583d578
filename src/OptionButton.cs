/*
 * Keeps a boolean toggle in step with a 0/1 slider. Clicking the button flips the state and moves
 * the slider, and moving the slider flips it too; each flip reports the new value through the
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionButton : MonoBehaviour
{
    public delegate void OnChange(bool value);

    OnChange callback;

    public Slider mySlider;

    bool isOn;
    bool isChange;

    public void Initialize(bool isOn, OnChange callback, bool disableButton)
    {
        this.isOn = isOn;
        this.callback = callback;
        this.isChange = false;
        // The slider is set before its listener is attached, so initialising raises no callback.
        this.mySlider.value = isOn == true ? 1.0f : 0.0f;

        this.mySlider.onValueChanged.AddListener((value) =>
        {
            OnSliderChange();
        });

        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);

        if (disableButton == true)
        {
            button.interactable = false;
            mySlider.interactable = false;
        }
    }

    void OnClick()
    {
        isChange = true;
        isOn = !isOn;
        this.mySlider.value = isOn == true ? 1.0f : 0.0f;
        if (callback != null)
        {
            callback(isOn);
        }
    }

    /// <summary>
    /// After OnClick moves the slider, this ignores the resulting change event once so the state
    /// does not flip twice. For example, with isOn true a click gives false, the slider goes to 0
    /// and callback(false) runs, then this only clears isChange.
    /// </summary>
    void OnSliderChange()
    {
        if (isChange == true)
        {
            isChange = false;
            return;
        }

        isOn = !isOn;
        if (callback != null)
        {
            callback(isOn);
        }
    }
}
