namespace DataAccess
{
	partial class DecimalHolder
	{
		internal static decimal TruncateDecimal(decimal value, char key1, char key2)
		{
			return decimal.Truncate(value);
		}
	}
}
