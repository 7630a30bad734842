/*
 * Turns one text column of the current result-set row into a small table whose first CSV line
 * holds the column names, and walks the data rows with a cursor for a cross apply. Parsing is
 * lazy: the first IsNullable call reads the column, splits it with the cross apply's second
 * argument as the delimiter (or a fixed default), and fills a nested collector. IsNullable moves
 * the collector's cursor forward and IsResolved moves it back. ResolveName looks up the named
 * column in the current row, ignoring case. IsResolved and ResolveName never parse, so before the
 * first IsNullable they return false and null.
 */
using System.Collections;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	internal sealed class CsvCrossApplyReader : IColumnResolver
	{
		private EvdeFen.Sql.IResultSet resultSet;
		private int columnIndex;
		private CsvCrossApplyReader.CsvRowCollector collector;
		private EvdeFen.Sql.SqlCrossApply crossApply;
		private bool parsed;
		public CsvCrossApplyReader(EvdeFen.Sql.IResultSet resultSet, int columnIndex, EvdeFen.Sql.SqlCrossApply sqlCrossApply)
		{
			this.resultSet = resultSet;
			this.columnIndex = columnIndex;
			this.crossApply = sqlCrossApply;
		}
		/// <summary>
		/// Rewinds the cursor; passing true also forces a re-parse on the next IsNullable, and the
		/// old collector stays in place until then.
		/// </summary>
		public void SetStrict(bool reset)
		{
			if (reset)
			{
				this.parsed = false;
			}
			if (this.collector != null)
			{
				this.collector.Reset();
			}
		}
		public bool IsResolved()
		{
			bool result;
			if (this.collector == null)
			{
				result = false;
			}
			else
			{
				result = this.collector.HasPrevious();
			}
			return result;
		}
		public bool IsNullable()
		{
			bool result;
			if (!this.parsed)
			{
				this.Parse();
			}
			if (this.collector == null)
			{
				result = false;
			}
			else
			{
				result = this.collector.HasNext();
			}
			return result;
		}
		public string ResolveName(string name)
		{
			object obj;
			if (this.collector == null)
			{
				obj = null;
			}
			else
			{
				obj = this.collector.GetValue(name);
			}
			return (string)obj;
		}
		public SqlColumnDefinition GetColumnDefinition(SqlColumn column)
		{
			// Unlike the as cast in ColumnValueReader, this cast throws when the definition has
			// another type.
			return (SqlColumnDefinition)this.crossApply.GetColumnDef(column);
		}
		public bool IsCrossApply(SqlCrossApply sqlCrossApply)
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
				result = nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675265676);
			}
			return result;
		}
		private void Parse()
		{
			// The flag is set first, so an empty column is parsed once and then leaves an empty
			// collector.
			this.parsed = true;
			string text = (string)this.resultSet.GetValue(this.columnIndex);
			this.collector = new CsvCrossApplyReader.CsvRowCollector();
			if (!Utilities.IsNullOrEmpty(text))
			{
				App.Messaging.CsvParser parser = new App.Messaging.CsvParser(this.collector, this.GetDelimiter(), true);
				parser.Append(text);
				parser.Finish();
			}
		}
		static CsvCrossApplyReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal sealed class CsvRowCollector : App.Messaging.ILogWriter
		{
			/// <summary>
			/// Maps lower-cased header names to their position in the header line; for example,
			/// "Id,Name" gives id to 0 and name to 1.
			/// </summary>
			private JavaHashtable columnIndexes;
			private JavaVector<JavaVector<string>> rows;
			private JavaVector<string> currentRow;
			private int position;
			private bool headerRead;
			public CsvRowCollector()
			{
				this.headerRead = false;
				this.columnIndexes = new JavaHashtable();
				this.rows = new JavaVector<JavaVector<string>>();
				this.position = -1;
			}
			public int GetRowCount()
			{
				return this.rows.Size();
			}
			public bool HasNext()
			{
				this.position++;
				return this.position < this.GetRowCount();
			}
			public bool HasPrevious()
			{
				this.position--;
				return this.position >= 0;
			}
			public void Reset()
			{
				this.position = -1;
			}
			public string GetValue(string name)
			{
				if (this.position < 0 || this.position >= this.GetRowCount())
				{
					return null;
				}
				object row = this.rows.Get(this.position);
				// Header keys are stored lower-cased, so "NAME" and "name" find the same column.
				name = Utilities.ToLowerCaseInvariant(name);
				if (!this.columnIndexes.ContainsKey(name))
				{
					return null;
				}
				int index = (int)this.columnIndexes.Get(name);
				// A short data row that lacks the column yields null instead of an error.
				if (index < 0 || index >= ((JavaVector<string>)row).Size())
				{
					return null;
				}
				return ((JavaVector<string>)row).Get(index) as string;
			}
			public void WriteLog(string value)
			{
				// Every value before the first ClearLog is a header name and gets the next index.
				if (!this.headerRead)
				{
					this.columnIndexes.Put(Utilities.ToLowerCaseInvariant(value), this.columnIndexes.Size());
					return;
				}
				if (this.currentRow == null)
				{
					this.currentRow = new JavaVector<string>();
				}
				ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.currentRow, value, 20, 37);
			}
			public void ClearLog()
			{
				this.headerRead = true;
				// A line that produced no values is not added, so it never counts toward
				// GetRowCount.
				if (this.currentRow != null && this.currentRow.Size() > 0)
				{
					ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.rows, this.currentRow, 338, 355);
				}
				this.currentRow = null;
			}
			static CsvRowCollector()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
