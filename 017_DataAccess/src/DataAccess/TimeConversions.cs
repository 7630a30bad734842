/*
 * Converts between DateTime tick counts and milliseconds since 1970-01-01, using an offset between
 * 1970-01-01 and 0001-01-01 that the static constructor works out once, in milliseconds.
 */
using System;

namespace DataAccess
{
	internal sealed class TimeConversions
	{
		private static long epochOffsetMilliseconds;

		static TimeConversions()
		{
			QueryNormalizer2.RegisterResourceResolver();
			DateTime epoch = new DateTime(1970, 1, 1);
			DateTime start = new DateTime(1, 1, 1);
			TimeSpan span = EvdeFen.Functions.OCTET_LENGTH.SubtractDates(epoch, start, 486, 393);
			// Dividing by 10000 turns ticks into milliseconds, which matches how both conversions
			// use the offset.
			epochOffsetMilliseconds = WrapperEntity.ComputeTickKey(ref span, '˃', 687) / 10000L;
		}

		public static long ToUnixMilliseconds(long ticks)
		{
			DateTime time = new DateTime(ticks);
			time = DateTimeAdjuster.ToUniversalTime(ref time, 105, 106);
			return MelmeTro.Formatters.urldecode.GetTicks(ref time, 76, 88) / 10000L - epochOffsetMilliseconds;
		}

		public static long FromUnixMilliseconds(long milliseconds)
		{
			// Multiplying by 10000 turns milliseconds back into ticks; new DateTime throws
			// ArgumentOutOfRangeException if the tick count falls outside its range.
			DateTime time = new DateTime((milliseconds + epochOffsetMilliseconds) * 10000L);
			time = nsoftware.IPWorksEncrypt.DefaultEJWEEvents.ConvertToLocalTime(ref time, 805, 780);
			return MelmeTro.Formatters.urldecode.GetTicks(ref time, 460, 472);
		}
	}
}
