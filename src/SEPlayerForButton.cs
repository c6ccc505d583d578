using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a sound effect when the button on the same object is pressed.
/// </summary>
public class SEPlayerForButton : MonoBehaviour
{
	/// <summary>
	/// The sound effect's name; none is played while it is empty.
	/// </summary>
	public string SEName;

	void Start()
	{
		ReSetCallBack();
	}

	/// <summary>
	/// Adds the sound to the button again, after its listeners were removed.
	/// </summary>
	public void ReSetCallBack()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(Play);
		}
	}

	void Play()
	{
		if (!string.IsNullOrEmpty(SEName))
		{
			SEManager.Instance.Play(SEName, true);
		}
	}
}
