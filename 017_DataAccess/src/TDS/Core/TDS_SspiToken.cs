namespace TDS.Core
{
	internal static class TDS_SspiToken
	{
		internal static int GetHashCodeOf<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.GetHashCode();
		}

		internal static int GetSocketId<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.GetHashCode();
		}

		internal static int GetSocketKey<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.GetHashCode();
		}
	}
}
