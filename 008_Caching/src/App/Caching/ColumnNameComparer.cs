/*
 * Orders data rows by the text in their ColumnName cell, and gives that same text as each row's
 * key.
 */
namespace App.Caching
{
	internal class ColumnNameComparer : RowComparerBase<DataRow>
	{
		public override int Compare(DataRow left, DataRow right)
		{
			string[] columns;
			int result, i;
			string leftValue, rightValue;
			// If either row is null, the pair compares equal.
			if(left == null || right == null)
			{
				return 0;
			}
			columns = new string[] { "ColumnName" };
			result = 0;
			try
			{
				for(i = 0; i < columns.Length; i++)
				{
					leftValue = left.gm(columns[i]);
					rightValue = right.gm(columns[i]);
					result = leftValue.CompareTo(rightValue);
					if(result != 0)
					{
						break;
					}
				}
			}
			catch(CellReadException)
			{
			}
			// If a cell read throws, result stays 0, so unreadable rows compare equal.
			return result;
		}

		protected internal override string KeyText(DataRow row)
		{
			try
			{
				return row.gm("ColumnName");
			}
			catch(CellReadException)
			{
				// An unreadable cell gives an empty key instead of throwing.
				return "";
			}
		}
	}
}
