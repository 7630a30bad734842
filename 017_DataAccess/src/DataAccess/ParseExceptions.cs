using System;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Security.Cryptography.X509Certificates;
using TDS.Core;


namespace DataAccess
{
	/// <summary>
	/// Raised with a numeric code and message when a date-time value can't be parsed.
	/// </summary>
	internal sealed class DateTimeParseException : AppException
	{
		internal DateTimeParseException(int code, string message) : base(code, message)
		{
		}

		/// <summary>
		/// Registers the resource resolver once per type before any message text is produced.
		/// </summary>
		static DateTimeParseException()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns the clock time as written in the offset value, without converting it to UTC or
		/// local time. The offset itself is dropped.
		/// </summary>
		internal static DateTime ExtractDateTime(ref DateTimeOffset value, char seed1, char seed2)
		{
			return value.DateTime;
		}
	}

	internal sealed class ParseException : AppException
	{
		internal ParseException(int code, string message) : base(code, message)
		{
		}

		internal ParseException(Exception inner, int code, string message) : base(inner, code, message)
		{
		}

		static ParseException()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class ErrorSet
		{
			internal ErrorSet()
			{
			}

			internal EvdeFen.Sql.SqlCollection<SqlAssignment> Items;
		}
	}

	internal sealed class ParseWarning : AppException
	{
		internal ParseWarning(int code, string message) : base(code, message)
		{
		}

		internal ParseWarning(Exception inner, int code, string message) : base(inner, code, message)
		{
		}

		static ParseWarning()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
