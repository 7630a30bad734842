/*
 * Converts trimmed strings to int, long or bool. Null maps to 0 or false, and text that cannot be
 * parsed raises a ServiceException that carries the input.
 */
using System;

namespace App.Errors
{
	/// <summary>
	/// Parses integer, long and boolean values from strings.
	/// </summary>
	internal class ValueParser
	{
		public static int ParseInt(string value)
		{
			int ret;
            bool works = value != null;
			if(!works)
			{
				ret = 0;
			}
			else
			{
				try
				{
					// " 42 " parses to 42; "abc" and an out-of-range value such as "3000000000"
					// both end in the ServiceException below.
					ret = int.Parse(value.Trim());
				}
				catch(Exception)
				{
					throw new ServiceException("mirorel:StrFormat", "Error parsing integer value [" + value + "]");
				}
			}
			return ret;
		}

		public static long ParseLong(string value)
		{
			long ret;
            bool works = value != null;
			if(!works)
			{
				ret = 0;
			}
			else
			{
				try
				{
					ret = long.Parse(value.Trim());
				}
				catch(Exception)
				{
					throw new ServiceException("mirorel:StrFormat", "Error parsing long value [" + value + "]");
				}
			}
			return ret;
		}

		public static bool ParseBool(string value)
		{
			bool ret;
            bool works = value != null;
			if(!works)
			{
				ret = false;
			}
			else
			{
				value = value.Trim();
				// The word matches are case-insensitive through ToLower: "Yes" and "TRUE" give
				// true, "No" gives false, and anything else, including an empty string, throws.
				works = value.Equals("1") || value.ToLower().Equals("yes") || value.ToLower().Equals("true");
				if(works)
				{
					ret = true;
					return ret;
				}
				works = value.Equals("0") || value.ToLower().Equals("no") || value.ToLower().Equals("false");
				if(works)
				{
					ret = false;
					return ret;
				}
				throw new ServiceException("mirorel:StrFormat", "Error parsing boolean value [" + value + "]");
			}
			return ret;
		}
	}
}
