namespace EvdeFen.Functions
{
	partial class LDWEEK
	{
		internal static void ClearBytes<T0>(T0 array, int index, int length, int key1, int key2) where T0 : class
		{
			System.Array.Clear((System.Array)(object)array, index, length);
		}
	}
}
