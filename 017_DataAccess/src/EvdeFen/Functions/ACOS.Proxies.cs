namespace EvdeFen.Functions
{
	partial class ACOS
	{
		internal static bool Contains<T0, T1>(T0 text, T1 value, char key1, int key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).Contains((string)(object)value);
		}
	}
}
