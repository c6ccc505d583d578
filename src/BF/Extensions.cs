namespace BF
{
	public static class Extensions
	{
		/// <summary>
		/// True when the array holds the value; a null array holds nothing.
		/// </summary>
		public static bool Contains<T>(this T[] array, T value)
		{
			return array != null && System.Array.IndexOf(array, value) >= 0;
		}
	}
}
