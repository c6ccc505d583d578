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

	void LateUpdate()
	{
		needReset = false;
	}
}
