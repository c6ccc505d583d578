using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text label. SetDirectText shows a string at once, after the set text or in its place, without
/// changing the set text.
/// </summary>
public class UIText : Text
{
	[SerializeField]
	string mText = "";

	/// <summary>
	/// An icon named in the text as "[@path:]": its help text, and what a tap on it calls.
	/// </summary>
	public class IconData
	{
		public string path;
		public string detail;
		public Action<string> callback;
	}

	List<IconData> iconDatas = new List<IconData>();

	/// <summary>
	/// True from setting text until the label is laid out at the end of the frame.
	/// </summary>
	public bool needReset
	{
		get;
		private set;
	}

	public override string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			base.text = mText;
			needReset = true;
		}
	}

	public void SetDirectText(string s, bool append = true)
	{
		base.text = append ? mText + s : s;
	}

	/// <summary>
	/// The icons a tap in the text can open; each is called back with its detail.
	/// </summary>
	public void SetIconData(List<IconData> datas)
	{
		iconDatas = datas;
	}

	/// <summary>
	/// A tap on the icon of the path calls its callback with its detail; nothing happens when the
	/// text has no such icon.
	/// </summary>
	public void OnTapIcon(string path)
	{
		IconData icon = iconDatas.Find(i => i.path == path);
		if (icon == null || icon.callback == null)
		{
			return;
		}
		icon.callback(icon.detail);
	}

	void LateUpdate()
	{
		needReset = false;
	}
}
