using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>
	/// One column's inferred type: the narrowest of bool, int, long, double, currency, datetime and
	/// string that holds every non-empty value seen, "unknown" while none was seen.
	/// </summary>
	internal class ColumnTypeInferrer
	{
		private string columnName;
		private string typeName = "unknown";

		public ColumnTypeInferrer(string columnName)
		{
			this.columnName = columnName;
		}

		public string GetColumnName()
		{
			return columnName;
		}

		public string GetTypeName()
		{
			return typeName;
		}

		public void SetTypeFromName(string typeName)
		{
			this.typeName = typeName;
		}

		/// <summary>
		/// Widens the type so it also holds the value; empty values change nothing.
		/// </summary>
		public void AddValue(string value, CultureInfo culture)
		{
			if (StringUtil.IsNullOrEmpty(value))
			{
				return;
			}
			typeName = Combine(typeName, TypeOf(value.Trim(), culture));
		}

		private static string TypeOf(string value, CultureInfo culture)
		{
			bool flag;
			int intValue;
			long longValue;
			double doubleValue;
			DateTime dateValue;
			if (bool.TryParse(value, out flag))
			{
				return "bool";
			}
			if (int.TryParse(value, NumberStyles.Integer, culture, out intValue))
			{
				return "int";
			}
			if (long.TryParse(value, NumberStyles.Integer, culture, out longValue))
			{
				return "long";
			}
			if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, culture, out doubleValue))
			{
				return "double";
			}
			string stripped = ConnectionHelper.StripCurrency(value);
			if (stripped.Length < value.Length && double.TryParse(stripped, NumberStyles.Float | NumberStyles.AllowThousands, culture, out doubleValue))
			{
				return "currency";
			}
			if (DateTime.TryParse(value, culture, DateTimeStyles.None, out dateValue))
			{
				return "datetime";
			}
			return "string";
		}

		private static string Combine(string current, string next)
		{
			if (current == "unknown" || current == next)
			{
				return next;
			}
			int currentRank = NumericRank(current);
			int nextRank = NumericRank(next);
			if (currentRank > 0 && nextRank > 0)
			{
				return currentRank > nextRank ? current : next;
			}
			return "string";
		}

		private static int NumericRank(string typeName)
		{
			switch (typeName)
			{
				case "int":
					return 1;
				case "long":
					return 2;
				case "double":
					return 3;
				case "currency":
					return 4;
				default:
					return 0;
			}
		}
	}
}
