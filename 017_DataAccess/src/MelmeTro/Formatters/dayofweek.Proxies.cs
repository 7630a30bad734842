namespace MelmeTro.Formatters
{
	partial class dayofweek
	{
		internal static decimal AddDecimals(decimal a, decimal b, int key1, int key2)
		{
			return decimal.Add(a, b);
		}
	}
}
