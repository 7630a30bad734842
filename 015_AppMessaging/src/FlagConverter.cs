namespace App.Messaging
{
	/// <summary>Conversions between .NET times and the milliseconds since 1970-01-01 the archives use.</summary>
	internal static class FlagConverter
	{
		private const long EpochTicks = 621355968000000000L;

		/// <summary>.NET ticks as milliseconds since 1970-01-01.</summary>
		public static long ToUnixMillis(long ticks)
		{
			return (ticks - EpochTicks) / 10000L;
		}
	}
}
