using System.Collections.Generic;

namespace DataAccess.SqlGeneration
{
	/// <summary>
	/// The value patterns found while generating SQL, by parameter name ("{0}%" for a parameter
	/// that a starts-with test reads); a later pattern for the same name replaces the earlier one.
	/// </summary>
	internal sealed class PatternMap<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> map = new Dictionary<TKey, TValue>();

		public void Add(TKey key, TValue value)
		{
			map[key] = value;
		}

		public bool ContainsKey(TKey key)
		{
			return map.ContainsKey(key);
		}

		public TValue GetValue(TKey key)
		{
			return map[key];
		}
	}
}
