namespace DataAccess
{
	partial class DateTimeAdjuster
	{
		internal static System.DateTime ToUniversalTime(ref System.DateTime time, int key1, int key2)
		{
			return time.ToUniversalTime();
		}
	}
}
