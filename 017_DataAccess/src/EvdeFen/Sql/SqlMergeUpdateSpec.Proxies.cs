namespace EvdeFen.Sql
{
	partial class SqlMergeUpdateSpec
	{
		internal static char CharAt<T0>(T0 text, int index, char key1, int key2) where T0 : class
		{
			return ((string)(object)text)[index];
		}

		internal static char GetCharAt<T0>(T0 text, int index, char key1, int key2) where T0 : class
		{
			return ((string)(object)text)[index];
		}

		internal static char GetChar<T0>(T0 text, int index, char key1, int key2) where T0 : class
		{
			return ((string)(object)text)[index];
		}

		internal static char GetCharCode<T0>(T0 text, int index, char key1, int key2) where T0 : class
		{
			return ((string)(object)text)[index];
		}
	}
}
