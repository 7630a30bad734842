/*
 * Stores the last activity time in timeRecord and reports expiry by comparing the span since then
 * with thresholdTicks; UpdateTimestamp resets that time, restarting the interval.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

namespace MelmeTro.core
{
	public partial class EHttpRequest2
	{
		#region httprequest2

		/// <summary>
		/// Tracks the last activity time and reports whether it has expired.
		/// </summary>
		internal sealed partial class RequestTimer
		{
			static RequestTimer()
			{
				// The runtime runs this once, before RequestTimer is first used.
				global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
			}

			public bool IsExpired()
			{
				bool expired = default;
				TimeSpan span = EvdeFen.Functions.OCTET_LENGTH.SubtractDates(global::DataAccess.DateParameterHelper.GetCurrentDate(920, 916), timeRecord.Time, 156, 243);
				// The comparison is strict, so a span exactly equal to thresholdTicks is not yet
				// expired.
				if (global::DataAccess.NotCriteriaNormalizer.TimeSpanToDouble(ref span, 11, 72) > thresholdTicks)
				{
					expired = true;
				}
				else
				{
					expired = false;
				}
				return expired;
			}
			public void UpdateTimestamp()
			{
				timeRecord.Time = global::DataAccess.DateParameterHelper.GetCurrentDate(827, 823);
			}
		}
		#endregion
	}
}
