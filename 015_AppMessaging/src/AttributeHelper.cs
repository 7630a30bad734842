namespace App.Messaging
{
	/// <summary>Conversions between the engine's times and .NET times.</summary>
	internal static class AttributeHelper
	{
		private const long EpochTicks = 621355968000000000L;

		/// <summary>Milliseconds since 1970-01-01 (UTC) as .NET ticks.</summary>
		public static long ToTicks(long millis)
		{
			return millis * 10000L + EpochTicks;
		}
	}
}
