namespace MenuChild
{
	public delegate void MenuChildCallback();

	/// <summary>
	/// A menu screen that MenuTop or a parent menu closes.
	/// </summary>
	public interface IMenuChild
	{
		void Close(MenuChildCallback onClosed);
	}
}
