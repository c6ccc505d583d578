/*
 * Drives a battle-scene confirmation window built from a UI prefab. Create loads the prefab into a
 * UIRoot layer and returns its component. Callers then set button visibility, interactability,
 * sprites and message text, and register select and cancel delegates. Each callback setter
 * replaces earlier listeners, so only the latest delegate runs on a click. Close passes the
 * window's GameObject to WindowAnimation.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 戦闘シーン：出撃確認ウインドウ
/// </summary>
public class ConfirmPosition : MonoBehaviour
{

	/// <summary> ボタンのベースパス(Red) </summary>
	private const string buttonBasePathRed = "UI/Textures/button/button_action";

	/// <summary> ボタンのベースパス(Blue) </summary>
	private const string buttonBasePathBlue = "UI/Textures/button/button_action_cancel";

	/// <summary> ボタンのベースパス(Green) </summary>
	private const string buttonBasePathGreen = "UI/Textures/button/button_action_confirmation";

	/// <summary> ボタンのベースパス(Yellow) </summary>
	private const string buttonBasePathYellow = "UI/Textures/button/button_action_caution";

	/// <summary> 選択ボタン </summary>
	[SerializeField]
	private Button selectButton;

	/// <summary> キャンセルボタン </summary>
	[SerializeField]
	private Button cancelButton;

	/// <summary> 選択ボタンの文字画像 </summary>
	[SerializeField]
	private Image selectText;

	/// <summary> キャンセルボタンの文字画像 </summary>
	[SerializeField]
	private Image cancelText;

	/// <summary> テキスト領域 </summary>
	[SerializeField]
	private GameObject textArea;

	/// <summary> 出撃可否テキスト </summary>
	[SerializeField]
	private Text text;

	// コールバック
	private OnSelectCallback callback;

	private OnCancelCallback cancelCallback;

	/// <summary>
	/// インスタンス生成
	/// </summary>
	/// <param name="layer"></param>
	/// <returns></returns>
	public static ConfirmPosition Create(UIRoot.Layer layer)
	{
		var obj = UIRoot.Instance.Load(layer, "Fight/ConfirmPosition");
		if (obj == null)
		{
			return null;
		}
		var instance = obj.GetComponent<ConfirmPosition>();
		// If the loaded prefab lacks this component, the object is destroyed so no stray UI
		// remains; the caller gets null for this failure as well as for a failed load.
		if (instance == null)
		{
			GameObject.Destroy(obj);
			return null;
		}
		return instance;
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public void Close()
	{
		WindowAnimation.Close(base.gameObject);
	}

	#region public関数

	/// <summary>
	/// 選択ボタンのアクティブを設定
	/// </summary>
	/// <param name="active"></param>
	public void SetSelectButtonInteractable(bool active)
	{
		selectButton.interactable = active;
	}

	public void SetSelectButtonActive(bool active)
	{
		selectButton.gameObject.SetActive(active);
	}

	public void SetCancelButtonActive(bool active)
	{
		cancelButton.gameObject.SetActive(active);
	}
	/// <summary>
	/// 選択ボタンのCallBack
	/// </summary>
	public void SetSelectCallBack(OnSelectCallback callback)
	{
		this.callback = null;
		this.callback = callback;

		// RemoveAllListeners drops every runtime listener on this button, including ones added
		// elsewhere. The lambda reads the field when clicked, so a null delegate makes the click
		// do nothing.
		selectButton.onClick.RemoveAllListeners();
		selectButton.onClick.AddListener(() =>
		 {
			 if (this.callback != null)
			 {
				 this.callback();
			 }
		 });
	}

	/// <summary>
	/// キャンセルボタンのCallBack
	/// </summary>
	public void SetCancelCallBack(OnCancelCallback callback)
	{
		cancelCallback = null;
		cancelCallback = callback;

		// Works the same way as the select setup, but for the cancel button and its own delegate
		// field.
		cancelButton.onClick.RemoveAllListeners();
		cancelButton.onClick.AddListener(() =>
		{
			if (cancelCallback != null)
			{
				cancelCallback();
			}
		});
	}

	/// <summary>
	/// OKボタンのテキスト変更
	/// </summary>
	public void SetSelectText(ButtonType type)
	{
		// パス初期化
		string buttonPath = "UI/Textures/button/button_text_decide";
		// Red background and "decide" text are the defaults, so Attack looks the same as an
		// unmatched value. Only BackInfo switches to the green background. For example,
		// SetSelectText(ButtonType.OK) gives "ok" text on red, and UnDo falls through to "decide"
		// on red.
		string backGroundPath = buttonBasePathRed;
		switch (type)
		{
			case ButtonType.OK:
				{
					buttonPath = "UI/Textures/button/button_text_ok";
				}
				break;
			case ButtonType.Attack:
				{
					buttonPath = "UI/Textures/button/button_text_decide";
				}
				break;
			case ButtonType.BackInfo:
				{
					backGroundPath = buttonBasePathGreen;
					buttonPath = "UI/Textures/button/button_text_tocardinfo";
				}
				break;
		}
		// ボタンの取得
		var sprite = ResourceManager.Instance.Load<Sprite>(buttonPath);
		// サイズの変更
		var rect =selectText.GetComponent<RectTransform>();
		// The text image is resized to the loaded sprite's pixel rect, so each label shows at its
		// native size.
		rect.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		// スプライトの変更
		selectText.sprite = sprite;
		// ボタンの変更
		var image = selectButton.GetComponent<Image>();
		var backSprite = ResourceManager.Instance.Load<Sprite>(backGroundPath);
		image.sprite = backSprite;
	}

	/// <summary>
	/// キャンセルボタンのテキスト変更
	/// </summary>
	/// <param name="type"></param>
	public void SetCancelText(ButtonType type)
	{
		// パス初期化
		string spritePath = "UI/Textures/button/button_text_cancel";
		// Only UnDo changes the label; every other type, OK included, keeps "cancel". Unlike
		// SetSelectText, this method leaves the button background as it is.
		switch(type)
		{
			case ButtonType.UnDo:
				{
					spritePath = "UI/Textures/button/button_text_undo"; 
				}
				break;
		}
		// ボタンの取得
		var sprite = ResourceManager.Instance.Load<Sprite>(spritePath);
		// サイズの変更
		var rect = cancelText.GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);

		cancelText.sprite = sprite;
	}

	/// <summary>
	/// テキスト領域のアクティブを設定
	/// </summary>
	/// <param name="active"></param>
	public void SetTextArea(bool active)
	{
		textArea.SetActive(active);
	}
	/// <summary>
	/// テキストを設定
	/// </summary>
	/// <param name="message"></param>
	public void SetText(string message)
	{
		text.text = message;
	}

	#endregion

	#region 逆引きココから

	/// <summary>
	/// ボタンの種類
	/// </summary>
	public enum ButtonType
	{
		/// <summary>
		/// Both text setters share this enum, but each reacts to only part of it: OK and BackInfo
		/// matter for select, and UnDo for cancel.
		/// </summary>
		OK,		// カード効果表示時
		Attack, // 攻撃
		UnDo,	// 元に戻す
		BackInfo,//戻る
	}
	#endregion

	#region デリゲート

	/// <summary>
	/// Confirm
	/// </summary>
	public delegate void OnSelectCallback();

	public delegate void OnCancelCallback();

	#endregion

	/// <summary>
	/// Start and Update are empty; all setup happens through the public setters after Create.
	/// </summary>
	void Start () {
		
	}
	
	void Update () {
		
	}
}
