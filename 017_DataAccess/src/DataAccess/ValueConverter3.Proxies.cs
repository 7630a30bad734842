namespace DataAccess
{
	partial class ValueConverter3
	{
		internal static int DateDigitSum(ref System.DateTime date, int key1, int key2)
		{
			if ((key1 ^ key2) == 5)
			{
				return date.Day;
			}
			return date.Year;
		}

		internal static string ToRadixString(long value, int toBase, int key1, int key2)
		{
			return System.Convert.ToString(value, toBase);
		}
	}
}
