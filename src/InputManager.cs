using UnityEngine;

/// <summary>
/// Input state shared by the screens. UICanvasGroupStack resets it whenever the interactive panels
/// change. Input reaches the screens through the event system, so no touch is held here and a
/// reset has nothing to clear.
/// </summary>
public class InputManager : MonoBehaviour
{
	public static InputManager Instance
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
	}

	public void Reset()
	{
	}
}
