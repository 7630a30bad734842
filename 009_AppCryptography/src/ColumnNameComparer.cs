/*
 * Orders two rows by the string each returns for the "ColumnName" key; a null row or a
 * RowLookupException gives 0, so they count as equal.
 */
using System;

namespace App.Cryptography
{
	internal class ColumnNameComparer : RowComparerBase<DataRow>
	{
		public override int Compare(DataRow d, DataRow e)
		{
			int result;
			if (d != null && e != null)
			{
				string[] array = new string[]
				{
					"ColumnName"
				};
				int num = 0;
				try
				{
					for (int i = 0; i < array.Length; i++)
					{
						string o = d.AI(array[i]);
						string value = e.AI(array[i]);
						// Uses string.CompareTo, which compares by the current culture.
						num = o.CompareTo(value);
						if (num != 0)
						{
							break;
						}
					}
				}
				catch (RowLookupException)
				{
				}
				result = num;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		protected internal override string GetColumnName(DataRow d)
		{
			string result;
			try
			{
				result = d.AI("ColumnName");
			}
			catch (RowLookupException)
			{
				// A failed lookup gives an empty string instead of throwing.
				result = "";
			}
			return result;
		}
	}
}
