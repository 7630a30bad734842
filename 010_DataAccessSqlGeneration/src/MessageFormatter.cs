using System.Globalization;

namespace DataAccess
{
	/// <summary>
	/// Builds the messages of the SQL generator's exceptions from a composite format and its
	/// arguments.
	/// </summary>
	internal static class MessageFormatter
	{
		public static string Format(string format, object[] args)
		{
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
