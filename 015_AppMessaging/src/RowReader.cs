using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>
	/// Reads the rows of a schema table (GetSchema) or of a data reader one at a time, with
	/// values looked up by column name (case ignored). A column that is missing or holds NULL
	/// gives the default.
	/// </summary>
	internal sealed class RowReader
	{
		private readonly DataTable table;
		private readonly IDataReader reader;
		private int row = -1;

		public RowReader(DataTable schemaTable)
		{
			table = schemaTable;
		}

		public RowReader(IDataReader dataReader)
		{
			reader = dataReader;
		}

		public bool MoveNext()
		{
			if (reader != null)
				return reader.Read();
			if (table == null)
				return false;
			row++;
			return row < table.Rows.Count;
		}

		public void Close()
		{
			if (reader != null)
				reader.Close();
		}

		private object GetValue(string name)
		{
			if (reader != null)
			{
				for (int index = 0; index < reader.FieldCount; index++)
				{
					if (string.Equals(reader.GetName(index), name, StringComparison.OrdinalIgnoreCase))
						return reader.IsDBNull(index) ? null : reader.GetValue(index);
				}
				return null;
			}
			if (table == null || row < 0 || row >= table.Rows.Count)
				return null;
			int column = table.Columns.IndexOf(name);
			if (column < 0)
				return null;
			object value = table.Rows[row][column];
			return value == DBNull.Value ? null : value;
		}

		public string GetString(string name)
		{
			return GetStringOrDefault(name, null);
		}

		public string GetStringOrDefault(string name, string defaultValue)
		{
			object value = GetValue(name);
			return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public int GetInt(string name)
		{
			return GetIntOrDefault(name, 0);
		}

		public int GetIntOrDefault(string name, int defaultValue)
		{
			object value = GetValue(name);
			if (value == null)
				return defaultValue;
			if (value is bool)
				return (bool)value ? 1 : 0;
			try
			{
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (OverflowException)
			{
				return defaultValue;
			}
		}

		/// <summary>True for a true boolean, a non-zero number, or the text "true", "yes" or "y".</summary>
		public bool GetBool(string name)
		{
			object value = GetValue(name);
			if (value == null)
				return false;
			if (value is bool)
				return (bool)value;
			string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
			long number;
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				return number != 0;
			return text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("y", StringComparison.OrdinalIgnoreCase);
		}
	}
}
