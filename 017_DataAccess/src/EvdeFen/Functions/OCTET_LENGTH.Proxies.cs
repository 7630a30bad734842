namespace EvdeFen.Functions
{
	partial class OCTET_LENGTH
	{
		internal static System.TimeSpan SubtractDates(System.DateTime a, System.DateTime b, int key1, int key2)
		{
			return a - b;
		}
	}
}
