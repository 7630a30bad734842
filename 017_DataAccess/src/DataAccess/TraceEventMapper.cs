/*
 * Translates between the numeric log levels used here and TraceEventType: 0 is Critical, 1
 * Warning, 2 Information and 3 Verbose. For levels 0 to 3 the two methods undo each other.
 */
using System;
using System.Diagnostics;

namespace DataAccess
{
	internal sealed class TraceEventMapper
	{
		internal sealed class LogContext
		{
			internal string Category;

			internal int Index;

			internal string Text;

			internal Exception Exception;
		}

		internal static TraceEventType ToEventType(int level)
		{
			TraceEventType result;
			switch (level)
			{
			case 0:
				result = TraceEventType.Critical;
				break;
			case 1:
				result = TraceEventType.Warning;
				break;
			case 2:
				result = TraceEventType.Information;
				break;
			case 3:
				result = TraceEventType.Verbose;
				break;
			default:
				// Levels above 3 and negative levels both fall back to Verbose, so they read back
				// as 3.
				result = TraceEventType.Verbose;
				break;
			}
			return result;
		}

		internal static int ToLevelIndex(TraceEventType eventType)
		{
			int result;
			if (eventType == TraceEventType.Critical)
			{
				result = 0;
			}
			else if (eventType == TraceEventType.Warning)
			{
				result = 1;
			}
			else if (eventType == TraceEventType.Information)
			{
				result = 2;
			}
			else if (eventType == TraceEventType.Verbose)
			{
				result = 3;
			}
			else
			{
				// Event types with no level of their own, such as Error or Start, map to 3.
				result = 3;
			}
			return result;
		}
	}
}
