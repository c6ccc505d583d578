using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result of the battle, shown until the player closes it; isClosed tells that they did.
/// </summary>
public class GameResultUI : MonoBehaviour
{
	public enum Type
	{
		Win,
		Lose,
		Draw,
	}

	/// <summary>
	/// The results' images, indexed by Type.
	/// </summary>
	public List<Sprite> resultImages = new List<Sprite>();
	public Image resultImage;

	public Type type { get; private set; }
	public bool isClosed { get; private set; }

	/// <summary>
	/// Null when the prefab can't be loaded.
	/// </summary>
	public static GameResultUI Open(UIRoot.Layer layer, Type type)
	{
		GameObject obj = UIRoot.Instance.Load(layer, "Fight/UI/GameResult");
		if (obj == null)
		{
			return null;
		}
		GameResultUI script = obj.GetComponent<GameResultUI>();
		script.type = type;
		return script;
	}

	void Start()
	{
		if ((int)type < resultImages.Count)
		{
			resultImage.sprite = resultImages[(int)type];
		}
	}

	public void OnClickClose()
	{
		if (isClosed)
		{
			return;
		}
		isClosed = true;
		WindowAnimation.Close(gameObject, null, true);
	}
}
