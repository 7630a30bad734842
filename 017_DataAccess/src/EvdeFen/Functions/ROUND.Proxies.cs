namespace EvdeFen.Functions
{
	partial class ROUND
	{
		internal static bool ParseDecimal<T0>(T0 text, ref decimal value, int key1, int key2) where T0 : class
		{
			return decimal.TryParse((string)(object)text, out value);
		}
	}
}
