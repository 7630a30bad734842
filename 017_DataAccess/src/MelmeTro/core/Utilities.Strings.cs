using System;

namespace MelmeTro.core
{
	public partial class Utilities
	{
		/// <summary>
		/// Equal ignoring case, char by char; two nulls are equal, a null and a text are not.
		/// </summary>
		public static bool EqualIgnoreCase(string first, string second)
		{
			return App.Messaging.StringUtil.EqualsIgnoreCase(first, second);
		}

		/// <summary>
		/// Equal ignoring case by the invariant culture's rules.
		/// </summary>
		public static bool EqualIgnoreCaseInvariant(string first, string second)
		{
			return string.Equals(first, second, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool IsNullOrEmpty(string value)
		{
			return App.Messaging.StringUtil.IsNullOrEmpty(value);
		}

		public static string ToUpper(string value)
		{
			return App.Messaging.StringUtil.ToUpperCase(value);
		}

		/// <summary>
		/// The error's message, or its type name when it has none; "" for no error.
		/// </summary>
		public static string GetExceptionMessage(Exception error)
		{
			return App.Messaging.StringUtil.GetExceptionMessage(error);
		}
	}
}
