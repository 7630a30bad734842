using System;
using System.Collections;
using System.Globalization;

namespace DataAccess
{
	/// <summary>
	/// Sends requests to the service and keeps the position within the returned results.
	/// </summary>
	internal sealed partial class EventRouter : ChunkedStreamWriter
	{
		/// <summary>
		/// Returns the number of rows in the current result list.
		/// </summary>
		public int GetRowCount()
		{
			int value = 0;
			ResultListBase results = GetResultList();
			if (results != null)
				value = ((StringResultList)results).GetHeaderSeparator().CountItems();
			return value;
		}

		/// <summary>
		/// Returns the last position that was moved to.
		/// </summary>
		public int GetLastValue()
		{
			return pendingValue;
		}

		/// <summary>
		/// Moves to the given row.
		/// </summary>
		/// <param name="value">Row index. Min value is 0, Max is GetRowCount() - 1.</param>
		public void MoveTo(int value)
		{
			// With zero rows every value is rejected, since the upper bound is GetRowCount() - 1 =
			// -1.
			if (value < 0 || value >= GetRowCount())
				throw new AppException(432, ReturnValueCommand.DecodeTableEntry(1079324852, 9, 2, 5L));
			ApplyPosition(value);
		}

		/// <summary>
		/// Helper method to set the current row.
		/// </summary>
		private void ApplyPosition(int value)
		{
			// Out-of-range values do not throw here; they reset the position to 0, and MoveTo is
			// the caller that rejects them.
			if (value >= 0 && value < GetRowCount())
			{
				pendingValue = value;
				// The page index comes from the tag of the current column, so pendingValue must be
				// set before this lookup.
				state.pageIndex = FindColumnIndex(state.rightOperand, GetCurrentColumn().GetTag(), true);
				// Moving to a row always resets the field position to the first field.
				StoreFieldIndex(0);
			}
			else
				pendingValue = 0;
		}

		/// <summary>
		/// Gets the current row.
		/// </summary>
		public ResultListBase GetCurrentRow()
		{
			// Returns null when pageIndex falls outside rightOperand, so callers check for null
			// rather than catching.
			if (state.pageIndex >= 0 && state.pageIndex < state.rightOperand.CountItems())
				return (ResultListBase)state.rightOperand.GetValueAt(state.pageIndex);
			return null;
		}

		/// <summary>
		/// Gets the current field of the current row.
		/// </summary>
		public ColumnReader GetCurrentField()
		{
			ResultListBase row = GetCurrentRow();
			if (row == null)
				return null;
			// endRow is used as the field index within the current row; it is returned only if it
			// still fits that row.
			if (state.endRow >= 0 && state.endRow < row.GetHeaderSeparator().CountItems())
				return (ColumnReader)row.GetHeaderSeparator().GetValueAt(state.endRow);
			return null;
		}

		/// <summary>
		/// Returns the number of fields in the current row.
		/// </summary>
		public int GetFieldCount()
		{
			ResultListBase row = GetCurrentRow();
			if (row == null)
				return 0;
			return row.GetHeaderSeparator().CountItems();
		}

		/// <summary>
		/// Returns the index of the current field.
		/// </summary>
		public int GetFieldIndex()
		{
			return state.endRow;
		}

		/// <summary>
		/// Sets the index of the current field.
		/// </summary>
		/// <param name="value">Field index. Min value is 0, Max is GetFieldCount() - 1.</param>
		public void SetFieldIndex(int value)
		{
			// With no current row GetFieldCount() is 0, so every index is rejected.
			if (value < 0 || value >= GetFieldCount())
				throw new AppException(432, ReturnValueCommand.DecodeTableEntry(1079324850, 14, 4, 0L));
			StoreFieldIndex(value);
		}

		/// <summary>
		/// Helper method to store the field index.
		/// </summary>
		private void StoreFieldIndex(int value)
		{
			state.endRow = value;
		}

		public string GetSourceName()
		{
			return state.queryText;
		}

		public void SetSourceName(string value)
		{
			state.queryText = value;
		}

		private int GetPageSize()
		{
			return pageSize;
		}

		/// <summary>
		/// Sets the page size. Min value is 0, Max is 2.
		/// </summary>
		private void SetPageSize(int value)
		{
			if (value < 0 || value > 2)
				throw new AppException(905, MelmeTro.Formatters.toitalic.DecodeMessage(991506163, 'u', 7));
			pageSize = value;
		}

		/// <summary>
		/// Clears the results and resets the request state.
		/// </summary>
		private void ResetState5()
		{
			NextMonthRange2.ClearList<ArrayList>(state.leftOperand, 'đ', 352);
			NextMonthRange2.ClearList<ArrayList>(pageFooter, 'Α', 992);
			NextMonthRange2.ClearList<ArrayList>(state.rightOperand, '\u0013', 98);
			state.startRow = 0;
			pendingValue = 0;
			state.endRow = 0;
			state.pageSize = 0;
			state.pageIndex = 0;
			state.hostName = ResponseParser.DecodeStringAlternate(6, 333513044, '8');
			state.filterClause = new ValueStore2();
			state.joinType = new SqlExpression3();
			retryCount = 0;
			NextMonthRange2.ClearList<ArrayList>(pageBuffer, 'Ŭ', 285);
			state.sortClause.Clear();
			columnMap.InitializeSession();
			state.timeout = 0;
			state.useCache = true;
			// Status is set before StopThreads, after all lists and state fields are reset.
			SetStatus(3);
			StopThreads();
		}

		/// <summary>
		/// Joins a prefix and a name.
		/// </summary>
		private string ComposeName(string prefix, string name, bool encode)
		{
			// A blank name returns the prefix as it is, even when the prefix is blank too.
			if (IsBlank(name))
				return prefix;
			if (IsBlank(prefix))
				return name;
			if (encode)
				name = EncodeValue(name, false);
			// The separator chosen depends on a match against the prefix; the name is encoded
			// before joining only when encode is true.
			return ConditionNormalizer2.ConcatOrReplace<string, string, string>(prefix, StringMatcher3.Matches<string, string>(prefix, ResponseParser.DecodeStringAlternate(5, 333515557, 'j'), '½', 'Ü') ? ResponseParser.DecodeStringAlternate(7, 333513045, 'Æ') : ResponseParser.DecodeStringAlternate(2, 333515554, '&'), name, 'ȋ', 609);
		}

		/// <summary>
		/// Appends a name to a prefix.
		/// </summary>
		private string ResolveName(string prefix, string name)
		{
			if (IsBlank(name))
				return prefix;
			return ConditionNormalizer2.ConcatOrReplace<string, string, string>(prefix, IndexEncoder.IndexOfSequence<string, string>(prefix, ReturnValueCommand.DecodeTableEntry(1079453053, 22, 6, 14L), 554, 565) < 0 ? ReturnValueCommand.DecodeTableEntry(1079453048, 24, 3, 5L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.atn2), 1, 1094166774), name, 'Ι', 1011);
		}

		/// <summary>
		/// Sends a request with a text body.
		/// </summary>
		private void WriteEntry(int code, string target, string body)
		{
			if (!IsBlank(body))
				ExecuteEntry(code, target, StringUtil.GetBytes(body));
			else
				ExecuteEntry(code, target, DataChannelBase.EmptyBytes);
		}

		/// <summary>
		/// Sends a request and processes the response.
		/// </summary>
		private void ExecuteEntry(int code, string target, byte[] body)
		{
			AppException error = null;
			SetRequestKind(1);
			SetFilter(target);
			SetRequestBody(body);
			// The request target is set only when the query has a length greater than 0.
			if (execmodel.ExistsExecutor.MeasureLength<string>(GetQuery(), '˲', 'ˆ') > 0)
				SetRequestTarget(QueryPreparationStatement.ConcatenateValues<string, string>(IsActive(), GetQuery(), 933, 947));
			try
			{
				// Any AppException from Run is held rather than rethrown at once, so the request
				// target is reset and the response body read before deciding which error to raise.
				Run(code);
			}
			catch (AppException e)
			{
				error = e;
			}
			// Runs on both the success and failure paths, so a later request does not inherit this
			// target.
			SetRequestTarget(ResponseParser.DecodeStringAlternate(8, 333513050, 'D'));
			byte[] response = GetRetryCount();
			string text;
			// When the response begins with keyBytes, that prefix is skipped; a response of
			// exactly keyBytes gives an empty text.
			if (ByteBuffer7.StartsWith(response, keyBytes))
				text = StringUtil.GetString(response, keyBytes.Length, response.Length - keyBytes.Length);
			else
				text = StringUtil.GetString(response);
			if (error != null)
			{
				// With no response text the original exception is rethrown unchanged; otherwise
				// the text becomes the message of a new AppException with code 902.
				if (IsBlank(text))
					throw error;
				// Code 151 keeps the original exception when the connection info matches; every
				// other code with text is replaced by error 902.
				if (error.GetCode() == 151 && StringMatcher3.Matches<string, string>(ExtractText(GetConnectionInfo()), DaemonDataSourceFactory.ResolveName('ß', 6, 1485112605, typeof(TDS.Core.SMPErrors)), '\u0018', 'x'))
					throw error;
				throw new AppException(902, text);
			}
			// A successful call with blank text loads nothing and leaves the current records as
			// they are.
			if (IsBlank(text))
				return;
			// The server name decides whether the text is loaded as records, using a header value
			// from the connection, or as a single record.
			if (SmpSessionTable.KeysEqual<string, string>(GetServerName2(), ResponseParser.DecodeStringAlternate(5, 333538233, 'y'), 'Ū', 'Ą'))
			{
				object header = QueryParser3.FindToken(Connection, ResponseParser.DecodeStringFromTable(2, 851952681, '¶'));
				object value = ((KeyValueEntry)header).GetValue();
				LoadRecords(text, value as string);
			}
			else
				ProcessRecord(text);
		}
	}
}
