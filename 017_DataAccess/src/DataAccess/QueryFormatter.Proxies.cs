using System;
using System.Runtime.InteropServices;
namespace DataAccess
{
	internal sealed partial class QueryFormatter
	{
		internal static string ExtractSegment<T0>(T0 source, int start, int length, short key, int salt) where T0 : class
		{
			// Source must actually be a string at run time, or the cast throws; key and salt play
			// no part in the result.
			string segment = ((string)(object)source).Substring(start, length);
			return segment;
		}
	}
}
