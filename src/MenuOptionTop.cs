/*
 * Top option list. Each button handler passes its Button value to the onSelect callback given to
 * Open, and does nothing if no callback was given. The contact button instead builds a prefilled
 * mail from a template in the Master asset bundle and opens it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;   //Uri
using DG.Tweening;

//オプションのトップメニュ
public class MenuOptionTop : MenuChild.MenuChildBase<MenuOptionTop>, MenuChild.IMenuChild
{
	class StateReady : StateMachine<MenuOptionTop>.State
	{
	}
	public delegate void OnSelect(Button button);
	public enum Button
	{
		PlayerInfo,//プレイヤー情報
		Campaign,//キャンペーン
		Terms,		//利用規約
		PrivacyPolicy,//プライバシー ポリシー
		CopyRight,//コピーライト
		Law,		//特定商取引法
		GameOption,	//ゲームオプション
	}

	private OnSelect onSelect;

	public static MenuOptionTop Open(GameObject parent, OnSelect onSelect)
	{
		var go = UIRoot.Instance.Load(parent, "Menu/MenuOptionTop");
		var menu = go.GetComponent<MenuOptionTop>();

		menu.onSelect = onSelect;
		return menu;
	}

	void Start()
	{
		SetupStateMachine(this);
		RequestState<StateReady>();
	}

	public void OnClickPlayerInfo()
	{
		if (onSelect != null)
		{
			onSelect(Button.PlayerInfo);
		}
	}
	public void OnClickGameSettings()
	{
		if (onSelect != null)
		{
			onSelect(Button.GameOption);
		}
	}

	public void OnClickCampaign()
	{
		if (onSelect != null)
		{
			onSelect(Button.Campaign);
		}
	}

	public void OnClickLaw()
	{
		if (onSelect != null)
		{
			onSelect(Button.Law);
		}
	}
	public void OnClickTerms()
	{
		if (onSelect != null)
		{
			onSelect(Button.Terms);
		}
	}
	public void OnClickPrivacyPolicy()
	{
		if (onSelect != null)
		{
			onSelect(Button.PrivacyPolicy);
		}
	}
	public void OnClickCopyRight()
	{
		if (onSelect != null)
		{
			onSelect(Button.CopyRight);
		}
	}
	public void OnClickContact() //お問い合わせ
	{
		var address = BF.Data.Instance.mailAddress;
		var subject = BF.Data.Instance.mailSubject;

		// The bundle is loaded only for the template and is unloaded once its text has been copied
		// into a string.
		AssetBundleManager.Instance.Load("Master");

		var textAsset = ResourceManager.Instance.LoadABAsset<TextAsset>("Master/mail.txt");
		var bodyString = textAsset.text;
		textAsset = null;

		AssetBundleManager.Instance.Unload("Master");

		// Fills in the placeholders with the user GUID, the OS, the app version and the device
		// model. A placeholder that is missing from the template leaves the text unchanged.
		bodyString = bodyString.Replace("<UID>",SaveManager.Instance.userGuid);
		bodyString = bodyString.Replace("<OSVER>",SystemInfo.operatingSystem);
		bodyString = bodyString.Replace("<APPVER>",Application.version);
		bodyString = bodyString.Replace("<DEVICENAME>",SystemInfo.deviceModel);

		// Escaped so that spaces, line breaks and & in the text cannot break the mailto query; for
		// example, a space becomes %20.
		bodyString = Uri.EscapeDataString(bodyString);
		subject = Uri.EscapeDataString(subject);

		Application.OpenURL("mailto:" + address + "?subject=" + subject + "&body=" + bodyString);
	}
}
