namespace DataAccess
{
	partial class BlockAsymmetricAlgorithm
	{
		internal static decimal ParseDecimal<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return decimal.Parse((string)(object)text);
		}
	}
}
