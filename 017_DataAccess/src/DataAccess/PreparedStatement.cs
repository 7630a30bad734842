/*
 * Holds one prepared statement's id, parsed statement, column and parameter definitions, and its
 * bound values.
 */
using System;

namespace DataAccess
{
	internal sealed class PreparedStatement
	{
		public long Id;

		public SqlStatementInfo Statement;

		public ColumnDefinition[] Columns;

		public ColumnDefinition[] Parameters;

		public object[] Values;

		static PreparedStatement()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Adds the milliseconds only when the short and char XOR to 122. Otherwise it returns
		/// default(DateTime).
		/// </summary>
		internal static DateTime ShiftTime(ref DateTime paramDateTime, double paramDouble, char paramChar, short paramShort)
		{
			if ((paramShort ^ paramChar) - 122 == 0)
			{
				return paramDateTime.AddMilliseconds(paramDouble);
			}
			return default(DateTime);
		}
	}
}
