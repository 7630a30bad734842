/*
 * Orders DataRecord rows by their ColumnName field and returns that field as the row key. A null
 * record compares equal, and a FieldAccessException yields 0 or an empty key.
 */
using System;

namespace App.Aggregates
{
	internal class ColumnComparer : RowComparerBase<DataRecord>
	{
		public override int Compare(DataRecord a, DataRecord e)
		{
			if (a != null && e != null)
			{
				String[] k = new[]
				{
					"ColumnName"
				};
				int l = 0;
				// If reading the only key throws, l is still 0, so both rows count as equal.
				try
				{
					for (int m = 0; m < k.Length; m++)
					{
						String n = a.Fr(k[m]);
						String s = e.Fr(k[m]);
						l = n.CompareTo(s);
						if (l != 0)
						{
							break;
						}
					}
				}
				catch (FieldAccessException)
				{
				}
				return l;
			}
			return 0;
		}

		protected internal override String GetKey(DataRecord a)
		{
			try
			{
				return a.Fr("ColumnName");
			}
			catch (FieldAccessException)
			{
			}
			return "";
		}
	}
}
