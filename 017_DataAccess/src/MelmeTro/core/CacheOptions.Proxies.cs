namespace MelmeTro.core
{
	partial class CacheOptions
	{
		internal static decimal Multiply(decimal a, decimal b, int key1, int key2)
		{
			return decimal.Multiply(a, b);
		}
	}
}
