/*
 * Gives the current Unix time in milliseconds and a pass-through array copy, and declares a plain
 * holder for flags, an expiry, a key and a value.
 */
using System;

namespace DataAccess
{
	internal sealed class TimeHelper
	{
		internal static long GetUnixTimeMilliseconds()
		{
			DateTime now = ChannelRouter.GetUtcStamp(522, 'Ɇ');
			// 621355968000000000 is the tick count of 1970-01-01, so subtracting it and dividing
			// by 10000 gives whole milliseconds since that date.
			return (MelmeTro.Formatters.urldecode.GetTicks(ref now, 669, 649) - 621355968000000000L) / 10000L;
		}

		internal static void CopyBlock(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			// Passes all five arguments, in order, to ByteArrayBridge.CopyArray.
			ByteArrayBridge.CopyArray<Array, Array>(source, sourceIndex, destination, destinationIndex, length, 299, 364);
		}

		/// <summary>
		/// One frame's flags, payload length, mask key and payload.
		/// </summary>
		internal sealed class CacheEntry
		{
			internal bool IsValid;
			internal bool IsDirty;
			internal long Expires;
			internal byte[] Key;
			internal byte[] Value;
		}

		static TimeHelper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
