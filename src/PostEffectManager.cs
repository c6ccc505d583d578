using UnityEngine;

/// <summary>
/// The board's look while something on it is being chosen: with Selected, every PostEffectObject
/// not marked on is dimmed.
/// </summary>
public class PostEffectManager : MonoBehaviour
{
	public enum Type
	{
		NOP,
		Selected,
	}

	public static PostEffectManager Instance { get; private set; }

	public Type type { get; set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
