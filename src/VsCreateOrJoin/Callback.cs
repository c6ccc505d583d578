namespace VsCreateOrJoin
{
	/// <summary>
	/// How the create or join screen ended.
	/// </summary>
	public enum Callback
	{
		CANCEL,
		GOTO_DECK_SELECT,
	}

	/// <summary>
	/// The enemy's names and guid are set for GOTO_DECK_SELECT, null for CANCEL.
	/// </summary>
	public delegate void OnCallback(Callback type, string enemyName, string enemyNameOriginal, string enemyGuid);
}
