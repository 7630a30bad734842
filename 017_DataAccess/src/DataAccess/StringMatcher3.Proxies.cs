namespace DataAccess
{
	partial class StringMatcher3
	{
		internal static bool Matches<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			if ((key1 ^ key2) == 97)
			{
				return ((string)(object)text).EndsWith((string)(object)value);
			}
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool StartsWith<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			if ((key1 ^ key2) == 97)
			{
				return ((string)(object)text).EndsWith((string)(object)value);
			}
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool AreEqual<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			if ((key1 ^ key2) == 97)
			{
				return ((string)(object)text).EndsWith((string)(object)value);
			}
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool EndsWith<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).EndsWith((string)(object)value);
		}

		internal static bool EndsWithText<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).EndsWith((string)(object)value);
		}

		internal static bool Contains<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			if ((key1 ^ key2) == 97)
			{
				return ((string)(object)text).EndsWith((string)(object)value);
			}
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool HasPrefix<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool MatchesText<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool ContainsText<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).StartsWith((string)(object)value);
		}

		internal static bool IsMatch<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).EndsWith((string)(object)value);
		}

		internal static bool Differs(string text, string value, char key1, char key2)
		{
			return !text.StartsWith(value);
		}
	}
}
