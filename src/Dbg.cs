using UnityEngine;

/// <summary>
/// The game's log: a thin wrapper over Debug.
/// </summary>
public static class Dbg
{
	/// <summary>
	/// True in a development build of the player.
	/// </summary>
	public static bool isDebugBuild
	{
		get { return Debug.isDebugBuild; }
	}

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void Warning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void Error(string message)
	{
		Debug.LogError(message);
	}
}
