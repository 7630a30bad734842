using System.Globalization;

namespace App.Messaging
{
	/// <summary>
	/// Infers the type of every column from the values given, keeping the columns in the order
	/// they were first seen. Numbers and dates are read in the set culture (invariant by default).
	/// </summary>
	internal class TypeInferenceContext
	{
		private KeyValueMap<string, ColumnTypeInferrer> columnTypes = new KeyValueMap<string, ColumnTypeInferrer>();
		private ItemList<string> columnNames = new ItemList<string>();
		private CultureInfo culture = CultureInfo.InvariantCulture;

		public void SetCulture(string name)
		{
			culture = CultureInfo.GetCultureInfo(name);
		}

		public void InferType(string columnName, string value)
		{
			ColumnTypeInferrer column = columnTypes.Get(columnName);
			if (column == null)
			{
				column = new ColumnTypeInferrer(columnName);
				columnTypes.Put(columnName, column);
				columnNames.Add(columnName);
			}
			column.AddValue(value, culture);
		}

		public ItemList<string> GetColumnNames()
		{
			return columnNames;
		}

		public KeyValueMap<string, ColumnTypeInferrer> GetColumnTypes()
		{
			return columnTypes;
		}
	}
}
