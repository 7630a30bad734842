namespace execmodel
{
	partial class ExistsExecutor
	{
		internal static int ParseOrLength<T0>(T0 text, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 53)
			{
				return int.Parse((string)(object)text);
			}
			return ((string)(object)text).Length;
		}

		internal static int GetLength<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int Evaluate<T0>(T0 text, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 53)
			{
				return int.Parse((string)(object)text);
			}
			return ((string)(object)text).Length;
		}

		internal static int LengthOf<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int GetTextLength<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int ToInt32<T0>(T0 text, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 53)
			{
				return int.Parse((string)(object)text);
			}
			return ((string)(object)text).Length;
		}

		internal static int InvokeInt32<T0>(T0 text, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 53)
			{
				return int.Parse((string)(object)text);
			}
			return ((string)(object)text).Length;
		}

		internal static int MeasureLength<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int Apply<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return int.Parse((string)(object)text);
		}

		internal static int Measure<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int GetCount<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int ParseNumber<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return int.Parse((string)(object)text);
		}
	}
}
