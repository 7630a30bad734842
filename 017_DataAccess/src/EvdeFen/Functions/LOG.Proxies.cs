namespace EvdeFen.Functions
{
	partial class LOG
	{
		internal static decimal ToDecimal(int value, int key1, char key2)
		{
			return new decimal(value);
		}
	}
}
