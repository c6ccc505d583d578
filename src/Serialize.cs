using System;
using System.Collections.Generic;

namespace Serialize
{
	/// <summary>
	/// One serialized entry of a table.
	/// </summary>
	[Serializable]
	public class KeyAndValue<TKey, TValue>
	{
		public TKey key;
		public TValue value;

		public KeyAndValue(TKey key, TValue value)
		{
			this.key = key;
			this.value = value;
		}
	}

	/// <summary>
	/// A dictionary kept as a serialized list of entries. GetTable builds the dictionary on first use;
	/// for a repeated key the first entry wins.
	/// </summary>
	[Serializable]
	public class TableBase<TKey, TValue, TPair> where TPair : KeyAndValue<TKey, TValue>
	{
		public List<TPair> list = new List<TPair>();

		[NonSerialized]
		Dictionary<TKey, TValue> table;

		public Dictionary<TKey, TValue> GetTable()
		{
			if (table == null)
			{
				table = new Dictionary<TKey, TValue>();
				foreach (var pair in list)
				{
					if (!table.ContainsKey(pair.key))
					{
						table.Add(pair.key, pair.value);
					}
				}
			}
			return table;
		}
	}
}
