/*
 * Runs the options screen. Open loads one of two prefabs depending on forOutGame and keeps a
 * finish callback. Start takes the saved OptionData, or builds defaults and saves them, binds
 * seven toggle buttons and three volume sliders to it, and applies the mute states to the audio
 * managers. Every handler edits data and sets isChange, whose setter writes data through
 * SaveManager and saves, so changes are stored as they happen. A tutorial OptionData given before
 * Start is shown on the toggles instead and locks them.
 */
using UnityEngine;
using UnityEngine.UI;

public class Option : MonoBehaviour
{
    public delegate void OnFinishCallback(SaveManager.OptionData newData);

    //----------------------------------------------------------------------------
    OnFinishCallback callback;

    public OptionButton button1;
    public OptionButton button2;
    public OptionButton button3;
    public OptionButton button4;
    public OptionButton button5;
    public OptionButton button6;
    public OptionButton button7;
    public Slider BGMSlider;
    public Slider SESlider;
    public Slider VoiceSlider;
    public Button BGMMuteButton;
    public Button SEMuteButton;
    public Button VoiceMuteButton;
    public GameObject BGMMuteImage;
    public GameObject SEMuteImage;
    public GameObject VoiceMuteImage;

    bool isChangeValue = false;
    /// <summary>
    /// The options object that all handlers edit; Start fills it.
    /// </summary>
    SaveManager.OptionData data;

    /// <summary>
    /// Mute flags mirroring data's mute fields; the slider listeners check them so that a volume
    /// changed while muted is stored but not applied.
    /// </summary>
    bool BGMisMute = false;
    bool SEisMute = false;
    bool VoiceIsMute = false;
    //----------------------------------------------------------------------------

    SaveManager.OptionData tutorialData;

    /// <summary>
    /// Assigning true stores data in SaveManager and saves at once; assigning false only clears the
    /// flag. That is why Start can set it before data exists.
    /// </summary>
    private bool isChange
    {
        get
        {
            return isChangeValue;
        }
        set
        {
            this.isChangeValue = value;
            if (this.isChangeValue == true)
            {
                SaveManager.Instance.SetOptionData(data);		// データ保存
                SaveManager.Instance.Save();
            }
        }
    }

    /// <summary>
    /// Loads the in-game or out-of-game prefab on the Important layer. Returns null if loading
    /// fails, or destroys the object and returns null if it lacks Option.
    /// </summary>
    public static Option Open(OnFinishCallback callback, bool forOutGame = false)
    {
        string path = forOutGame == false ? "Menu/GameOption" : "Menu/GameOptionOutGame";
        GameObject go = UIRoot.Instance.Load(UIRoot.Layer.Important, path);
        if (go == null)
        {
            return (null);
        }

        Option script = go.GetComponent<Option>();
        if (script == null)
        {
            Destroy(go);
            return (null);
        }
        script.callback = callback;
        return (script);
    }

    /// <summary>
    /// The TitleCall cue sheet is loaded for the screen's lifetime and removed in OnDestroy, since
    /// OnPointerUp(2) plays from it.
    /// </summary>
    void Awake()
    {
        VoiceManager.Instance.AddCueSheet("TitleCall");
    }

    void OnDestroy()
    {
        VoiceManager.Instance.RemoveCueSheet("TitleCall");
    }

    /// <summary>
    /// Saves again if anything changed, sets MenuTop's next menu to Option and disables all canvas
    /// groups; the finish callback and close animation are not used on this path.
    /// </summary>
    public void OnClickBack()
    {
        if (isChange == true && data != null)
        {
            SaveManager.Instance.SetOptionData(data);		// データ保存
            SaveManager.Instance.Save();
        }
        MenuTop.Instance.next = MenuTop.Menu.Option;
        UICanvasGroupStack.DisableAll();
    }

    /// <summary>
    /// Button feedback: 1 plays the decide sound effect, 2 stops and then replays a TitleCall voice
    /// line, and other numbers do nothing.
    /// </summary>
    public void OnPointerUp(int num)
    {
        switch (num)
        {
            case 1:
                SEManager.Instance.Play("39_decide(S)", true);
                break;
            case 2:
                VoiceManager.Instance.Stop("TitleCall", "SBF_Game_018");
                VoiceManager.Instance.Play("TitleCall", "SBF_Game_018");
                break;
            default:

                break;
        }
    }


    /// <summary>
    /// The callback receives data only if something changed, otherwise null; the options are then
    /// saved if changed and the close animation starts.
    /// </summary>
    public void OnClickClose()
    {
        if (callback != null)
        {
            callback(this.isChange == true ? this.data : null);
        }
        if (isChange == true && data != null)
        {
            SaveManager.Instance.SetOptionData(data);		// データ保存
            SaveManager.Instance.Save();
        }

        WindowAnimation.Close(this.gameObject, null);
    }

    /// <summary>
    /// Takes effect only if called before Start, which reads tutorialData once to choose what the
    /// toggles show and whether they are disabled.
    /// </summary>
    public void SetTutorial(SaveManager.OptionData data)
    {
        this.tutorialData = data;
    }

    void Start()
    {
        isChange = false;
        if (data == null)
        {
            data = SaveManager.Instance.GetCurrentOptionData();
        }

        // No saved options: build defaults and save them right away. renderTelop and the three
        // volumes are not set here.
        if (data == null)
        {
            data = new SaveManager.OptionData();
            data.renderCardDraw = true;
            data.renderCardAppear = true;
            data.confirmEndPhase = true;
            data.autoPassCounter = true;
            data.autoSelectGauge = false;
            data.confirmAllCounter = false;
            data.BGMisMute = false;
            data.SEisMute = false;
            data.VoiceIsMute = false;

            SaveManager.Instance.SetOptionData(data);		// データ保存
            SaveManager.Instance.Save();
        }

        // Toggles show tutorialData when present, but their handlers still write to data, and the
        // sliders and mute states always use data.
        SaveManager.OptionData displayData = this.tutorialData != null ? this.tutorialData : data;
        bool disable = this.tutorialData != null ? true : false;

        //-------------------------------------------------------------------------------------
        button1.Initialize(displayData.renderCardDraw == true, new OptionButton.OnChange(OnChangeRenderCardDraw), disable);
        button2.Initialize(displayData.renderCardAppear == true, new OptionButton.OnChange(OnChangeRenderCardAppear), disable);
        button3.Initialize(displayData.confirmEndPhase == true, new OptionButton.OnChange(OnChangeConfirmEndPhase), disable);
        button4.Initialize(displayData.autoPassCounter == true, new OptionButton.OnChange(OnChangeAutoPassCounter), disable);
        button5.Initialize(displayData.autoSelectGauge == true, new OptionButton.OnChange(OnChangeAutoSelectGauge), disable);
        button6.Initialize(displayData.confirmAllCounter == true, new OptionButton.OnChange(OnChangeConfirmAllCounter), disable);
        button7.Initialize(displayData.renderTelop == true, new OptionButton.OnChange(OnChangeRenderTelop), disable);

        // Copy the saved mute states into the local flags the slider listeners read.
        BGMisMute = data.BGMisMute == true;
        SEisMute = data.SEisMute == true;
        VoiceIsMute = data.VoiceIsMute == true;


        //  音量変更
        this.BGMSlider.value = data.BGMVolume;
        this.SESlider.value = data.SEVolume;
        this.VoiceSlider.value = data.VoiceVolume;

        //  変更した際の動作
        BGMSlider.onValueChanged.AddListener((value) =>
        {
            data.BGMVolume = value;
            if (BGMisMute == false)
                BGMManager.Instance.volume = value;
            isChange = true;
        });
        SESlider.onValueChanged.AddListener((value) =>
        {
            data.SEVolume = value;
            if (SEisMute == false)
                SEManager.Instance.volume = value;
            isChange = true;
        });
        VoiceSlider.onValueChanged.AddListener((value) =>
        {
            data.VoiceVolume = value;
            if (VoiceIsMute == false)
                VoiceManager.Instance.volume = value;
            isChange = true;
        });

        InitializeSound();
        //-------------------------------------------------------------------------------------
    }

    //-------------------------------------------------------------------------------------
    public void OnClickBGMMute()
    {
        if (BGMisMute == true)
        {
            BGMMuteImage.SetActive(false);
            this.BGMMuteButton.image.color = Color.white;
            BGMisMute = false;
            BGMManager.Instance.volume = data.BGMVolume;
            data.BGMisMute = false;
        }
        else
        {
            BGMMuteImage.SetActive(true);
            this.BGMMuteButton.image.color = Color.grey;
            BGMisMute = true;
            BGMManager.Instance.volume = 0.0f;
            data.BGMisMute = true;
        }
        isChange = true;
    }

    /// <summary>
    /// Same toggle for sound effects, then calls OnPointerUp(1) to play the decide sound after the
    /// new volume is set.
    /// </summary>
    public void OnClickSEMute()
    {
        if (SEisMute == true)
        {
            SEMuteImage.SetActive(false);
            this.SEMuteButton.image.color = Color.white;
            SEisMute = false;
            SEManager.Instance.volume = data.SEVolume;
            data.SEisMute = false;
        }
        else
        {
            SEMuteImage.SetActive(true);
            this.SEMuteButton.image.color = Color.grey;
            SEisMute = true;
            SEManager.Instance.volume = 0.0f;
            data.SEisMute = true;
        }
        isChange = true;

        OnPointerUp(1);
    }

    /// <summary>
    /// Same toggle for voice, then replays the TitleCall line through OnPointerUp(2) after the new
    /// volume is set.
    /// </summary>
    public void OnClickVoiceMute()
    {
        if (VoiceIsMute == true)
        {
            VoiceMuteImage.SetActive(false);
            this.VoiceMuteButton.image.color = Color.white;
            VoiceIsMute = false;
            VoiceManager.Instance.volume = data.VoiceVolume;
            data.VoiceIsMute = false;
        }
        else
        {
            VoiceMuteImage.SetActive(true);
            this.VoiceMuteButton.image.color = Color.grey;
            VoiceIsMute = true;
            VoiceManager.Instance.volume = 0.0f;
            data.VoiceIsMute = true;
        }
        isChange = true;

        OnPointerUp(2);
    }

    /// <summary>
    /// Applies data's saved mute flags to the mute images, button colours and manager volumes at
    /// startup, matching the states the mute handlers set but without touching isChange.
    /// </summary>
    private void InitializeSound()
    {
        if (data.BGMisMute == true)
        {
            BGMMuteImage.SetActive(true);
            this.BGMMuteButton.image.color = Color.gray;
            BGMManager.Instance.volume = 0.0f;
        }
        else
        {
            BGMMuteImage.SetActive(false);
            this.BGMMuteButton.image.color = Color.white;
            BGMManager.Instance.volume = data.BGMVolume;
        }

        if (data.SEisMute == true)
        {
            SEMuteImage.SetActive(true);
            this.SEMuteButton.image.color = Color.grey;
            SEManager.Instance.volume = 0.0f;
        }
        else
        {
            SEMuteImage.SetActive(false);
            this.SEMuteButton.image.color = Color.white;
            SEManager.Instance.volume = data.SEVolume;
        }

        if (data.VoiceIsMute == true)
        {
            VoiceMuteImage.SetActive(true);
            this.VoiceMuteButton.image.color = Color.grey;
            VoiceManager.Instance.volume = 0.0f;
        }
        else
        {
            VoiceMuteImage.SetActive(false);
            this.VoiceMuteButton.image.color = Color.white;
            VoiceManager.Instance.volume = data.VoiceVolume;
        }
    }

    /// <summary>
    /// Each toggle handler writes its field into data, plays the switch sound and sets isChange,
    /// which saves immediately.
    /// </summary>
    void OnChangeRenderCardDraw(bool value)
    {
        data.renderCardDraw = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }

    void OnChangeRenderCardAppear(bool value)
    {
        data.renderCardAppear = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }

    void OnChangeConfirmEndPhase(bool value)
    {
        data.confirmEndPhase = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }

    void OnChangeAutoPassCounter(bool value)
    {
        data.autoPassCounter = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }

    void OnChangeAutoSelectGauge(bool value)
    {
        data.autoSelectGauge = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }

    void OnChangeConfirmAllCounter(bool value)
    {
        data.confirmAllCounter = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }

    void OnChangeRenderTelop(bool value)
    {
        data.renderTelop = value;
        SEManager.Instance.Play("41_switch", true);
        isChange = true;
    }
    //-------------------------------------------------------------------------------------
}
