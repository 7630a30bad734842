/*
 * Builds the request-level operations of CaldavEventRelay on top of WebdavClient. Most public
 * operations first reset part of the session and then issue one or more base-class calls against a
 * resource. Two reset layers are shared: InitializeFields clears per-request fields, and
 * InitializeDefaults resets the wider header and session fields and then calls InitializeFields.
 * ResetState3 rebuilds everything, including sessionState.Output and Stream2. Most operations
 * begin with GetStatusMessage, and the folderPath field carries a result from one step to the
 * next, for example from GetRetryCount into ExecuteBatch and BuildState.
 */
namespace DataAccess
{
	using System;

	#pragma warning disable 1591

	internal sealed partial class CaldavEventRelay : WebdavClient
	{
		/// <summary>
		/// Calls InitializeFields rather than InitializeDefaults, so lockScope keeps its value and
		/// can be chosen as the ႭႨႨ payload below when CompareLists is true.
		/// </summary>
		public void RunStartupSequence(String resource)
		{
			this.GetStatusMessage();
			this.InitializeFields();
			this.EnsureConnection();
			this.SetFormattedName(StringResolver.DecodeString(15L, null, 994088976, 3));
			this.SetServerAddress(this.CreateCommand().ႠႨ());
			// CompareLists picks the byte payload: lockScope when it returns true, otherwise
			// GetCommandText; either string is encoded with EncodeToBytesRaw before being passed
			// to ႭႨႨ.
			if (this.CompareLists())
			{
				this.ႭႨႨ(StringDecoder.EncodeToBytesRaw(this.lockScope));
			}
			else
			{
				this.ႭႨႨ(StringDecoder.EncodeToBytesRaw(this.GetCommandText()));
			}
			this.ႭႭႠ(resource);
			this.ႭႭႰ(5);
			this.LoadHeaders();
		}

		public void ProcessRequest(String resource)
		{
			this.GetStatusMessage();
			this.InitializeDefaults();
			this.ExecuteGet(resource);
			// folderPath is set from the UTF-8 text of GetRetryCount's bytes; BuildState below
			// decodes GetRetryCount again rather than reusing folderPath.
			folderPath = StringDecoder.BytesToUtf8(this.GetRetryCount());
			this.ExecuteBatch(folderPath, 1);
			this.BuildState(StringDecoder.BytesToUtf8(this.GetRetryCount()));
		}

		public void ProcessFailure(String resource)
		{
			this.GetStatusMessage();
			this.InitializeDefaults();
			this.EnsureConnection();
			this.ႭႭႠ(resource);
			this.ႭႰႷ(TDS.Core.TDS_Token.DecodeCachedString(typeof(PacketSender), 8, 1094140025));
			this.SetServerAddress(this.CreateCommand().ႠႨ());
			// The finally block applies the second ႭႰႷ value even when ApplyMode throws, so the
			// value set before the try does not stay in place after a failure.
			try
			{
				this.ApplyMode(1);
			}
			finally
			{
				this.ႭႰႷ(ResponseParser.DecodeStringAlternate(7, 333513045, '\u0097'));
			}
		}

		public void AppendQuery(String resource)
		{
			this.GetStatusMessage();
			this.InitializeDefaults();
			SendRequestWithHeaders(resource, ResponseParser.DecodeStringAlternate(8, 333556949, '\u0014'), ReadCommandText());
			// Runs the ExecuteQuery overload that takes no arguments, after SendRequestWithHeaders
			// has sent the request built from ReadCommandText.
			this.ExecuteQuery();
		}

		public void ExecuteQuery(String resource)
		{
			this.GetStatusMessage();
			this.InitializeDefaults();
			// Precondition: sessionState.Output must be non-null and its header note must give a
			// nonzero ParseOrLength result; otherwise AppException 704 is thrown before anything
			// is sent. ResetState3 creates Output, while InitializeDefaults leaves it as it is.
			if (sessionState.Output == null || execmodel.ExistsExecutor.ParseOrLength<String>(sessionState.Output.GetHeaderNote(), 'κ', 'Ύ') == 0)
			{
				throw new AppException(704, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'S', 278950597));
			}
			SendRequestWithHeaders(resource, ResponseParser.DecodeStringAlternate(5, 333556952, '´'), BuildCommandText());
			folderPath = StringDecoder.BytesToUtf8(this.GetRetryCount());
			this.SelectFolder(folderPath);
			this.LoadHeaders();
			// The event receives the response, the connection info, the raw data and the folder
			// path read from GetRetryCount after the request.
			this.RaiseEventDetails(this.ReadResponse(), this.GetConnectionInfo(), GetRawData(), folderPath);
		}

		public void SendCommandRaw(String command, String argument)
		{
			this.GetStatusMessage();
			SendCommand(command, argument);
		}

		public void NotifyResourceProperties(String command, String argument)
		{
			this.GetStatusMessage();
			// base. is required because this class declares its own SendCommandRaw with the same
			// parameters, which an unqualified call would select; it also skips the SendCommand
			// call used above.
			base.SendCommandRaw(command, argument);
		}

		public void ReportError(String resource)
		{
			// Unlike most operations here, the formatted name is set before GetStatusMessage runs.
			this.SetFormattedName(ResponseParser.DecodeStringAlternate(2, 333556936, '¯'));
			this.GetStatusMessage();
			this.ExecuteHead(resource);
		}

		public void WriteOutput(String resource)
		{
			// Same order as ReportError with a different formatted name, ending in ExecuteRequest
			// instead of ExecuteHead.
			this.SetFormattedName(ResponseParser.DecodeStringAlternate(5, 333556943, '_'));
			this.GetStatusMessage();
			this.ExecuteRequest(resource);
		}

		public void FlushBuffer(String resource)
		{
			this.GetStatusMessage();
			base.ExecuteMkcol(resource);
			this.LoadHeaders();
		}

		/// <summary>
		/// Returns a statement string in one of three ways: BuildStatement(true) when CompareLists
		/// is false; lockScope unchanged when it already contains the first marker; otherwise
		/// lockScope rewritten around a second marker, passed to BuildState and then to
		/// BuildStatement(true). folderPath is updated on both BuildStatement paths.
		/// </summary>
		public String GetCurrentValue()
		{
			if (!this.CompareLists())
			{
				folderPath = this.BuildStatement(true);
				return folderPath;
			}
			if (IndexEncoder.IndexOfSequence<String, String>(this.lockScope, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675248786), 614, 633) != -1)
			{
				return this.lockScope;
			}
			String marker = MelmeTro.Formatters.toitalic.Ⴃ(991499236, '\u0081', 6);
			int index = IndexEncoder.IndexOfSequence<String, String>(this.lockScope, marker, 876, 883);
			// Without the second marker the string cannot be split, so AppException 704 is raised.
			if (index == -1)
			{
				throw new AppException(704, StringResolver.DecodeString(4L, null, 994088965, 6));
			}
			// Head and tail are both cut at index plus the marker's ParseOrLength value, then
			// joined with an inserted string between them; for example, an index of 3 and a value
			// of 4 keep the head up to offset 7 and resume the tail at 7.
			String url = StringDecoder.Substring(this.lockScope, 0, index + execmodel.ExistsExecutor.ParseOrLength<String>(marker, 'ȇ', 'ȳ'));
			url = QueryPreparationStatement.ConcatenateValues<String, String>(url, ResponseParser.DecodeStringFromTable(4, 851930716, 'Ñ'), 258, 276);
			url = QueryPreparationStatement.ConcatenateValues<String, String>(url, StringDecoder.SubstringFrom(this.lockScope, index + execmodel.ExistsExecutor.ParseOrLength<String>(marker, 'Ǐ', 'ǻ')), 1022, 1000);
			this.BuildState(url);
			folderPath = this.BuildStatement(true);
			return folderPath;
		}

		public void StoreValue(String value)
		{
			// Same ending as ProcessRequest, but it uses a value supplied by the caller instead of
			// one read from GetRetryCount.
			folderPath = value;
			this.ExecuteBatch(value, 1);
			this.BuildState(value);
		}

		public void AddEntry(String name, String value)
		{
			// lockScope is reset before each entry is added. inputStore is created on first use
			// and then kept, so entries accumulate across calls.
			this.lockScope = ResponseParser.DecodeStringAlternate(4, 333513046, '|');
			if (inputStore == null)
			{
				inputStore = new ItemList();
			}
			MelmeTro.core.ValueResultSet.AddToList<Object, System.Collections.ArrayList>(inputStore, new StringRecord(name, value), 399, 446);
		}

		/// <summary>
		/// Full reset: base state, then InitializeFields, then InitializeDefaults (which runs
		/// InitializeFields again). It also sets a new ResultSession for sessionState.Output,
		/// zeroes the page and session counters, and clears IsComplete.
		/// </summary>
		public void ResetState3()
		{
			base.InitializeState();
			this.ႭႨႰ(true);
			this.InitializeFields();
			this.InitializeDefaults();
			sessionState.Output = new ResultSession();
			CompareOrdinal(ResponseParser.DecodeStringAlternate(5, 333518489, ','), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'r', 278950601));
			CompareOrdinal(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ê', 278979836), DaemonDataSourceFactory.ResolveName('t', 4, 1485164966, typeof(MarkerType)));
			pageSize = 0;
			sessionState.Count = 0;
			sessionState.Offset = 0;
			ctagValue = ResponseParser.DecodeStringAlternate(4, 333513046, 'C');
			sessionState.Label = ResponseParser.DecodeStringAlternate(6, 333513044, '7');
			tableName2 = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ï');
			keyName = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0018');
			Reason = StringResolver.DecodeString(3L, null, 994088976, 3);
			Payload4 = ResponseParser.DecodeStringFromTable(5, 851953128, 'A');
			sessionState.Name = MelmeTro.core.ConnectionOption.DecodeString(3, 1116068883, 5);
			sessionState.IsComplete = false;
			// Stream2 is created only once and is cleared on later resets, so the same buffer
			// object is reused.
			if (Stream2 == null)
			{
				Stream2 = new ByteBuffer6();
			}
			Stream2.Clear();
			this.ႭႰႰ(0L);
		}

		private void InitializeFields()
		{
			// One decoded string is shared by etag, Recipient, folderPath and lastModified; Header
			// gets a new ItemList, which drops any earlier entries.
			String text = ResponseParser.DecodeStringAlternate(6, 333513044, 'Q');
			this.etag = text;
			sessionState.Recipient = text;
			folderPath = text;
			this.lastModified = text;
			sessionState.Header = new ItemList();
			tableName = ResponseParser.DecodeStringAlternate(8, 333513050, 'Ð');
			Title2 = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0013');
		}

		/// <summary>
		/// Assigns new Header, Cache, Store and Tokens objects and zeroes retryCount, Line and
		/// Column.
		/// </summary>
		private void InitializeDefaults()
		{
			tableName = ResponseParser.DecodeStringAlternate(0, 333513042, 'i');
			Title2 = ResponseParser.DecodeStringAlternate(1, 333513043, '\u001F');
			this.lockScope = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0008');
			sessionState.Header = new ItemList();
			Cache = new ItemList();
			Store = new ConnectionSettings5();
			Payload4 = ResponseParser.DecodeStringFromTable(6, 851953131, ';');
			tableName = ResponseParser.DecodeStringAlternate(0, 333513042, '¥');
			lastModified2 = ResponseParser.DecodeStringAlternate(5, 333513047, ':');
			authToken = ResponseParser.DecodeStringAlternate(7, 333513045, 'ü');
			realm = ResponseParser.DecodeStringAlternate(1, 333513043, '\u001B');
			cookieHeader = ResponseParser.DecodeStringAlternate(5, 333513047, 'y');
			contentType = ResponseParser.DecodeStringAlternate(2, 333513040, '±');
			sessionState.Subject = ResponseParser.DecodeStringAlternate(3, 333513041, '(');
			this.serverAddress = ResponseParser.DecodeStringAlternate(1, 333513043, '\u009D');
			referer = ResponseParser.DecodeStringAlternate(8, 333513050, ':');
			sessionState.Sender = ResponseParser.DecodeStringAlternate(8, 333513050, 'ø');
			userAgent = ResponseParser.DecodeStringAlternate(1, 333513043, '!');
			contentLanguage = ResponseParser.DecodeStringAlternate(6, 333513044, '\u001A');
			Tokens = new CustomerRecord();
			resourceName = ResponseParser.DecodeStringAlternate(6, 333513044, '`');
			sessionState.Charset = ResponseParser.DecodeStringAlternate(5, 333513047, '\u001E');
			destinationUrl = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0091');
			overwriteFlag = ResponseParser.DecodeStringAlternate(8, 333513050, 't');
			sessionState.Boundary = ResponseParser.DecodeStringAlternate(0, 333513042, '\r');
			depthValue = ResponseParser.DecodeStringAlternate(8, 333513050, '°');
			sessionState.ContentType = ResponseParser.DecodeStringAlternate(4, 333513046, 'g');
			retryCount = 0;
			sessionState.Line = 0;
			sessionState.Column = 0;
			// Runs last, so the tableName and Title2 values set above are replaced by the ones
			// InitializeFields writes.
			InitializeFields();
		}
	}
}
