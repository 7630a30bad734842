/*
 * Returns the UTC time zone when its two int arguments XOR to 63, and null otherwise.
 */
namespace DataAccess
{
	using System;
	using System.Runtime.Serialization;
	
	internal sealed class TimeZoneHelper : StreamFormatter
	{
		public TimeZoneHelper()
		{
			this.ConfigureWithFlag(28, 1, false);
			this.Depth = 3;
		}

		static TimeZoneHelper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static TimeZoneInfo GetUtcTimeZone(int i, int j)
		{
			int num = 0;
			IDeserializationCallback deserializationCallback;
			// TimeZoneInfo implements IDeserializationCallback, so Utc passes through this
			// variable and the as cast gives it back. Null stays null.
			switch (((i ^ j) - 63 ^ num))
			{
			case 0:
				deserializationCallback = TimeZoneInfo.Utc;
				break;
			default:
				deserializationCallback = null;
				break;
			}
			return deserializationCallback as TimeZoneInfo;
		}
	}
}
