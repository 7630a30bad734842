namespace prirolor
{
	internal static class RedShiftDataAccess
	{
		internal static char[] ToCharArray<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).ToCharArray();
		}
	}
}
