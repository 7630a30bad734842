/*
 * Splits one text column of the current result-set row into a list of values and walks that list
 * with a cursor for a cross apply. The text is parsed lazily on the first cursor move, using the
 * cross apply's second argument as the delimiter, and the nested capture writer keeps only the
 * first parsed row. IsNullable steps forward, IsResolved steps back, and ResolveName ignores its
 * argument and returns the value under the cursor.
 */
using System.Collections;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	internal sealed class ColumnValueReader : IColumnResolver
	{
		private EvdeFen.Sql.SqlCrossApply crossApply;
		private int position;
		private EvdeFen.Sql.IResultSet resultSet;
		private int columnIndex;
		private JavaVector<string> values;
		public ColumnValueReader(EvdeFen.Sql.IResultSet resultSet, int columnIndex, EvdeFen.Sql.SqlCrossApply sqlCrossApply)
		{
			this.resultSet = resultSet;
			this.columnIndex = columnIndex;
			this.crossApply = sqlCrossApply;
			this.values = null;
			// Position -1 means before the first value, so the first IsNullable call lands on
			// index 0.
			this.position = -1;
		}
		/// <summary>
		/// Rewinds the cursor; passing true also drops the parsed values so the next move re-reads
		/// the column.
		/// </summary>
		public void SetStrict(bool reset)
		{
			if (reset)
			{
				this.values = null;
			}
			this.position = -1;
		}
		public bool IsResolved()
		{
			if (this.values == null)
			{
				this.Parse();
			}
			// Stepping back from -1 gives -2 and false; from 2 it gives 1 and true.
			this.position--;
			return this.position >= 0;
		}
		public bool IsNullable()
		{
			if (this.values == null)
			{
				this.Parse();
			}
			this.position++;
			// With three values, successive calls return true at 0, 1 and 2, then false at 3.
			return this.position < this.values.Size();
		}
		public string ResolveName(string name)
		{
			if (this.values == null)
			{
				return null;
			}
			if (this.position < 0 || this.position >= this.values.Size())
			{
				return null;
			}
			object result = this.values.Get(this.position);
			return result as string;
		}
		public EvdeFen.Sql.SqlColumnDefinition GetColumnDefinition(EvdeFen.Sql.SqlColumn column)
		{
			// The as cast yields null instead of throwing when the definition has another type.
			return this.crossApply.GetColumnDef(column) as EvdeFen.Sql.SqlColumnDefinition;
		}
		public bool IsCrossApply(EvdeFen.Sql.SqlCrossApply sqlCrossApply)
		{
			return this.crossApply == sqlCrossApply;
		}
		private string GetDelimiter()
		{
			string result;
			string delimiter = CrossApplyRewriter.EvaluateSecondParameterAsString(this.crossApply);
			if (!Utilities.IsNullOrEmpty(delimiter))
			{
				result = delimiter;
			}
			else
			{
				result = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675265675);
			}
			return result;
		}
		private void Parse()
		{
			string text = (string)this.resultSet.GetValue(this.columnIndex);
			if (!Utilities.IsNullOrEmpty(text))
			{
				string delimiter = this.GetDelimiter();
				ColumnValueReader.RowCapture capture = new ColumnValueReader.RowCapture();
				App.Messaging.CsvParser parser = new App.Messaging.CsvParser(capture, delimiter, true);
				parser.Append(text);
				parser.Finish();
				this.values = capture.GetRow();
			}
			else
			{
				// Null or empty text gives an empty list, so IsNullable returns false at once.
				this.values = new JavaVector<string>();
			}
		}
		static ColumnValueReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal sealed class RowCapture : App.Messaging.ILogWriter
		{
			private bool rowEnded = false;
			private JavaVector<string> row = new JavaVector<string>();
			public JavaVector<string> GetRow()
			{
				return this.row;
			}
			public void WriteLog(string value)
			{
				// ClearLog marks the end of a row, so values that arrive after the first row ends
				// are dropped.
				if (!this.rowEnded)
				{
					ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.row, value, 753, 704);
				}
			}
			public void ClearLog()
			{
				this.rowEnded = true;
			}
			static RowCapture()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
