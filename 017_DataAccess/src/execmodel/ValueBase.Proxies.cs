namespace execmodel
{
	partial class ValueBase
	{
		internal static int CompareDecimals(decimal a, decimal b, char key1, int key2)
		{
			return decimal.Compare(a, b);
		}
	}
}
