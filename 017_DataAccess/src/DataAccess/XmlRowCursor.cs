/*
 * Reads one result-set column as JSON and walks the children of the element at a label path as
 * rows, resolving column names as XPath lookups under the current child. The shared context holds
 * the parse state: IsComplete says the label element is an object or array, ColumnIndex holds its
 * child count and RowIndex holds the current child. IsNullable drives iteration: its first call
 * parses through Load, and later calls step through MoveNext. SetStrict rewinds the cursor so the
 * next IsNullable call parses the column again.
 */
using System;
using System.Net;
using EvdeFen.Sql;
using nsoftware.IPWorks;

namespace DataAccess
{
	internal sealed class XmlRowCursor : IColumnResolver
	{
		private EJSON json;
		private int valueIndex;
		private bool started;
		private CloseCommand.ResultContext context = new CloseCommand.ResultContext();

		public XmlRowCursor(IResultSet resultSet, int valueIndex, SqlCrossApply crossApply)
		{
			this.context.ResultSet = resultSet;
			this.valueIndex = valueIndex;
			// If the cross apply's second parameter gives a null or empty label, a fixed path from
			// the string table is used instead.
			this.context.Label = CrossApplyRewriter.EvaluateSecondParameterAsString(crossApply) as string;
			this.context.CrossApply = crossApply;
			if (MelmeTro.core.Utilities.IsNullOrEmpty(this.context.Label))
			{
				this.context.Label = ResponseParser.DecodeStringAlternate(7, 333518718, ':') as string;
			}
			this.started = false;
		}

		/// <summary>
		/// Passing true also drops the parsed document, so ResolveName returns null until the next
		/// IsNullable call. Either way RowIndex -1 and ColumnIndex 0 mean no row is current.
		/// </summary>
		public void SetStrict(bool reset)
		{
			if (reset)
			{
				this.json = null;
			}
			this.started = false;
			this.context.IsComplete = false;
			this.context.ColumnIndex = 0;
			this.context.RowIndex = -1;
		}

		/// <summary>
		/// First call parses and positions on element 0, reporting whether that element exists;
		/// later calls advance and report whether a row remains. A column that is empty or holds
		/// no object or array has no rows.
		/// </summary>
		public bool IsNullable()
		{
			bool result;
			if (!this.started)
			{
				this.Load();
				// The IsComplete test is needed: when the label element is not a container, both
				// indexes stay at their rewound values, and -1 < 0 would wrongly report a row.
				// With 3 children, MoveNext puts RowIndex at 0, so this returns true. Later calls
				// return true at 1 and 2 and false at 3.
				result = this.context.IsComplete && (this.context.RowIndex < this.context.ColumnIndex);
			}
			else
			{
				this.MoveNext();
				result = (this.context.RowIndex < this.context.ColumnIndex);
			}
			return result;
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		public bool IsResolved()
		{
			bool result = false;
			return result;
		}

		public string ResolveName(string name)
		{
			if (this.json == null)
			{
				return null;
			}
			if (this.context.RowIndex >= this.context.ColumnIndex)
			{
				return null;
			}
			if (!this.json.TryXPath(name))
			{
				return null;
			}
			string value;
			// Element type 2 text goes through Unquote; types 3 and 4 return the raw text, and any
			// other type resolves to null.
			switch (this.json.GetXElementType())
			{
			case 2:
				value = this.Unquote(this.json.GetXText());
				break;
			case 3:
				value = this.json.GetXText();
				break;
			case 4:
				value = this.json.GetXText();
				break;
			default:
				value = null;
				break;
			}
			// Resets the XPath to a fixed path after each lookup, whether or not a value was
			// found.
			this.json.SetXPath(ResponseParser.DecodeStringFromTable(5, 851954060, '\u0007') as string);
			return value;
		}

		private string Unquote(string value)
		{
			string result;
			if (value != null && execmodel.ExistsExecutor.ParseOrLength<string>(value, '©', '\u009D') != 0)
			{
				result = MelmeTro.core.j2cs.Converter.GetSubstring(value, 1, execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ϥ', 'ϑ') - 1);
			}
			else
			{
				result = value;
			}
			return result;
		}

		public SqlColumnDefinition GetColumnDefinition(SqlColumn column)
		{
			return this.context.CrossApply.GetColumnDef(column);
		}

		public bool IsCrossApply(SqlCrossApply crossApply)
		{
			return (object)this.context.CrossApply == (object)crossApply;
		}

		private void Load()
		{
			this.started = true;
			if (this.valueIndex < 0)
			{
				return;
			}
			// A negative valueIndex or an empty column leaves json null and IsComplete unchanged,
			// so no rows are reported.
			string data = (string)this.context.ResultSet.GetValue(this.valueIndex);
			if (MelmeTro.core.Utilities.IsNullOrEmpty(data))
			{
				return;
			}
			this.json = new EJSON();
			this.json.SetBuildDOM(true);
			this.json.SetInputData(data);
			this.json.Parse();
			this.json.SetXPath(this.context.Label);
			if (this.json.GetXElementType() == 1 || this.json.GetXElementType() == 0)
			{
				this.context.IsComplete = true;
				this.context.ColumnIndex = this.json.GetXChildren_Count();
				this.context.RowIndex = -1;
				this.MoveNext();
			}
			else
			{
				this.context.IsComplete = false;
				this.context.ColumnIndex = 0;
				this.context.RowIndex = -1;
			}
		}

		private void MoveNext()
		{
			// The index always advances, so after the last child RowIndex equals ColumnIndex and
			// later lookups return null.
			this.context.RowIndex = this.context.RowIndex + 1;
			if (this.context.IsComplete && this.context.RowIndex < this.context.ColumnIndex)
			{
				// Points the XPath at the current child, using a path joined from the label, the
				// row index and two decoded fragments.
				this.json.SetXPath(ArrayJoiner.JoinValues(new object[]
				{
					this.context.Label,
					MelmeTro.Formatters.toitalic.Ⴃ(991545759, '¼', 5),
					this.context.RowIndex,
					StringResolver.DecodeString(7L, null, 994157579, 6)
				}, 'ˆ', 'ʬ'));
			}
		}

		static XmlRowCursor()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void ConfigureRedirects<T>(T request, bool allowAutoRedirect, short key1, short key2) where T : HttpWebRequest
		{
			request.AllowAutoRedirect = allowAutoRedirect;
		}
	}
}
