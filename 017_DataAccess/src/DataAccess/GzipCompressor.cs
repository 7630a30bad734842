/*
 * Reads one archive entry from one of three sources and writes it to a target path. The sources,
 * in order of precedence, are a stream set as the response buffer, the file named by CurrentFile,
 * or an in-memory byte array. In mode 1 it instead passes the input through Bzip2Decoder.Decode
 * into a file. GetPosition parses the entry header once and caches the entry name, output path and
 * timestamp in transferInfo, with Completed marking that the parse is done. GetPayload runs
 * GetPosition, then streams the entry with begin and end notifications and progress events. The
 * reader is opened lazily by OpenReader, and SetCurrentFile and RunTransfer discard it, so the
 * next source gets a fresh open.
 */
using System;
using nsoftware.core;

namespace DataAccess
{
	internal sealed class GzipCompressor : FileTransferBase2, App.Messaging.IArchiveSink
	{
		/// <summary>
		/// Lazily opened by OpenReader; null means no source is open, and IsActive then reports
		/// false.
		/// </summary>
		private GzipEntryReader reader;

		/// <summary>
		/// Directory prefix joined in front of outputPath to form the write target; when empty,
		/// GetPayload writes to outputPath alone.
		/// </summary>
		protected internal string inputPath;

		/// <summary>
		/// A value of 1 switches GetPayload to Compress and makes GetPosition build names from
		/// CurrentFile instead of reading a header.
		/// </summary>
		private int mode;

		/// <summary>
		/// Lowest-precedence source, used only when there is no stream and no file path;
		/// SetCurrentFile clears it.
		/// </summary>
		private byte[] inputData;

		/// <summary>
		/// When true, GetPosition falls back to GetOutputName if the header supplies no entry name.
		/// </summary>
		private bool deriveEntryName;

		private string headerFileName;

		private string outputPath;

		/// <summary>
		/// Shared per-entry state: FileIndex counts finished entries, Completed marks a parsed
		/// header, and EntrySize receives the header timestamp.
		/// </summary>
		private EvdeFen.Sql.AddColumnAction.TransferInfo transferInfo;

		static GzipCompressor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public GzipCompressor(object events, object owner) : base(owner)
		{
			this.transferInfo = new EvdeFen.Sql.AddColumnAction.TransferInfo();
			this.transferInfo.FileIndex = 0;
			this.transferInfo.Completed = false;
			this.reader = null;
			this.inputPath = ResponseParser.DecodeStringAlternate(8, 333513050, 'L');
			this.mode = 0;
			this.transferInfo.Stream = null;
			this.inputData = null;
			this.transferInfo.Data = DataChannelBase.EmptyBytes;
			this.deriveEntryName = false;
			this.headerFileName = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00BF');
			this.transferInfo.EntryName = ResponseParser.DecodeStringAlternate(3, 333513041, 'X');
			this.outputPath = ResponseParser.DecodeStringAlternate(4, 333513046, '\u00B2');
			this.transferInfo.EntrySize = 0L;
			// Events is assigned only when the argument implements IGzipEvents; any other object
			// is ignored.
			bool flag = events is IGzipEvents;
			if (flag)
			{
				this.Events = (IGzipEvents)events;
			}
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			// A zero offset passes the buffer as is, with count bounding the data; any other
			// offset hands WriteChunk a CopyRange of the buffer instead.
			this.WriteChunk(offset == 0 ? buffer : App.Messaging.StringUtilities.CopyRange(buffer, offset, count), count, this.CurrentFile, this.BytesTransferred);
		}

		public string IsInitialized()
		{
			return this.outputPath;
		}

		public void SetOutputPath(string path)
		{
			// Error 125 is reported while State is 2, before the path is normalized and stored.
			bool flag = this.State == 2;
			if (flag)
			{
				this.ReportError(125, ResponseParser.DecodeStringFromTable(5, 851919347, '\u0083'));
			}
			this.outputPath = this.NormalizePath(path);
		}

		/// <summary>
		/// Before the header is read, or when no reader is open, this reports the size of the file at
		/// the output path, or -1 when that file does not exist; otherwise it returns the reader's checksum.
		/// </summary>
		public long IsFlagSet()
		{
			// Completed with a live reader means a header has been parsed, so the reader's
			// checksum is meaningful.
			bool flag = !this.transferInfo.Completed || this.reader == null;
			if (flag)
			{
				FileLocator locator = new FileLocator(this.IsInitialized());
				if (!locator.HasFile())
				{
					return -1L;
				}
				return locator.Size();
			}
			return this.reader.GetChecksum();
		}

		private void OpenReader()
		{
			// Returning early keeps the open reader and its position; FileIndex and Completed are
			// reset only when a new reader is created.
			bool flag = this.reader != null;
			if (flag)
			{
				return;
			}
			try
			{
				// Stream first, then file path, then bytes; when none is present the reader stays
				// null and no exception is raised.
				if (base.ResponseBuffer != null)
				{
					this.reader = new GzipEntryReader(base.ResponseBuffer);
					this.reader.SetAtEnd(this.CreateDirectories);
				}
				else if (this.CurrentFile.Length > 0)
				{
					this.reader = new GzipEntryReader(new FileBuffer(this.CurrentFile));
				}
				else if (this.inputData != null && this.inputData.Length > 0)
				{
					this.reader = new GzipEntryReader(new MemoryWrapper(this.inputData));
				}
			}
			catch (System.IO.IOException ex)
			{
				// Errors from the close are swallowed so that the original IOException is the one
				// wrapped and rethrown.
				try
				{
					if (this.reader != null)
					{
						this.reader.CloseStream();
					}
				}
				catch (System.IO.IOException)
				{
				}
				throw new AppException(ex);
			}
			// Resetting Completed makes the next GetPosition parse the new reader's header.
			this.transferInfo.FileIndex = 0;
			this.transferInfo.Completed = false;
		}

		public bool IsActive()
		{
			// A failed open is swallowed here, so IsActive reports false instead of throwing.
			try
			{
				this.OpenReader();
			}
			catch (AppException)
			{
			}
			if (this.reader == null)
			{
				return false;
			}
			if (this.reader.IsClosed)
			{
				return false;
			}
			return this.reader.TryReadHeader();
		}

		protected internal override string ReadValue(QueryParser query)
		{
			// In each branch, HasNoSeparator marks a read that returns the current value;
			// otherwise the value is set from the query and a fixed acknowledgment string is
			// returned.
			if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ReversibleOperandBase), 4, 1094131780)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.StopThreads(), '\u0382', 961);
				}
				this.SetTextMode(query.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(7, 333513045, 'B');
			}
			if (query.ContainsValue(StringResolver.DecodeString(4L, null, 994102787, 3)))
			{
				if (query.HasNoSeparator())
				{
					return this.headerFileName;
				}
				this.headerFileName = query.GetSourceValue();
				return ResponseParser.DecodeStringAlternate(7, 333513045, 'B');
			}
			// This key is read-only here; a set request for it falls through to base.ReadValue.
			if (query.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079316965, 15, 0, 13L)) && query.HasNoSeparator())
			{
				return SubExpressionWrapper.ToText<object>(this.IsFlagSet(), '\u0321', 866);
			}
			if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MirorelItemReader.ColumnBinding), 3, 1094152876)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.deriveEntryName, '\u0295', 726);
				}
				this.deriveEntryName = query.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(7, 333513045, 'B');
			}
			return base.ReadValue(query);
		}

		public override void SetCurrentFile(string path)
		{
			// Clearing inputData makes the new path the source; the finally block nulls the reader
			// even if the close throws, so the next OpenReader reopens.
			base.SetCurrentFile(path);
			this.inputData = null;
			bool flag = this.reader != null;
			if (flag)
			{
				try
				{
					this.reader.CloseStream();
				}
				catch (System.IO.IOException ex)
				{
					throw new AppException(ex);
				}
				finally
				{
					this.reader = null;
				}
			}
		}

		public void SetInputStream(ByteStream stream)
		{
			// A stream set here takes precedence over CurrentFile and inputData in OpenReader.
			base.ResponseBuffer = stream;
		}

		public void GetPayload()
		{
			this.IsCancelled = false;
			if (this.PumpWorker())
			{
				this.ReportError(125, ResponseParser.DecodeStringFromTable(5, 851919347, '\u00AA'));
			}
			// At least one source must exist: a stream, a CurrentFile different from the fixed
			// default, or non-empty bytes.
			bool hasSource = base.ResponseBuffer != null
				|| !SmpSessionTable.KeysEqual<string, string>(this.CurrentFile, ResponseParser.DecodeStringAlternate(5, 333513047, 'l'), '\u03BF', '\u03D1')
				|| (this.inputData != null && this.inputData.Length > 0);
			if (!hasSource)
			{
				this.ReportError(119, ResponseParser.DecodeStringFromTable(8, 851911438, 't'));
			}
			// Mode 1 returns before the try block, so the State changes below do not happen on
			// that path.
			if (this.mode == 1)
			{
				this.Compress();
				return;
			}
			try
			{
				try
				{
					this.BytesTransferred = 0L;
					// FileSize always comes from the file at CurrentFile, even when the data comes
					// from a stream or bytes.
					this.FileSize = new FileLocator(this.CurrentFile).Size();
					this.OpenReader();
					this.GetPosition();
					this.State = 3;
					// The handler of NotifyBeginFile may set skip[0]; a skipped entry is still
					// drained through CopyStream, so progress advances and no output is written.
					bool[] skip = new bool[1];
					this.NotifyBeginFile(this.transferInfo.FileIndex, skip);
					if (skip[0])
					{
						this.CopyStream(this.reader, 0);
					}
					else
					{
						if (!SmpSessionTable.KeysEqual<string, string>(this.inputPath, ResponseParser.DecodeStringAlternate(3, 333513041, '\u001D'), '\u0144', '\u012A'))
						{
							new FileLocator(this.inputPath).TryEnsureDirectory();
						}
						string target = this.inputPath.Length > 0
							? QueryPreparationStatement.ConcatenateValues<string, string>(this.inputPath, this.outputPath, 682, 700)
							: this.outputPath;
						// When TransferFile returns false, the entry is drained instead so the
						// reader still reaches its end.
						bool handled = this.TransferFile(target, this.transferInfo.EntryName, this.reader, this.reader.GetTimestampMillis(), 0, false);
						if (!handled)
						{
							this.CopyStream(this.reader, 0);
						}
					}
					// On cancellation, finalization, the FileIndex increment and the end
					// notification are all skipped.
					if (!this.IsCancelled)
					{
						this.reader.OnClosing();
						this.reader.CopyToOutput();
						// The index is captured before the increment so NotifyEndFile gets the
						// same index NotifyBeginFile received; for example, the first entry
						// reports 0 and leaves FileIndex at 1.
						int index = this.transferInfo.FileIndex;
						this.transferInfo.FileIndex = index + 1;
						this.NotifyEndFile(index);
						this.FireProgress(0);
					}
					this.State = 1;
					// Clearing Completed lets a later GetPosition parse the next header.
					this.transferInfo.Completed = false;
				}
				catch (Exception ex)
				{
					try
					{
						if (this.reader != null)
						{
							this.reader.CloseStream();
						}
					}
					catch (Exception)
					{
					}
					// Reader close errors are ignored so RethrowError receives the original
					// exception.
					this.RethrowError(ex);
				}
			}
			finally
			{
				// State ends at 0 whether the transfer succeeded or failed, replacing the 1 set
				// above.
				this.State = 0;
			}
		}

		private void CopyStream(ByteStream stream, int unused)
		{
			// BytesTransferred is taken from the reader's GetLength rather than summed from the
			// reads, and the cast requires a GzipEntryReader; every caller shown passes
			// this.reader.
			byte[] buffer = new byte[FileTransferBase2.BufferSize6];
			while (stream.Read(buffer, 0, buffer.Length) > 0 && !this.IsCancelled)
			{
				this.BytesTransferred = ((GzipEntryReader)stream).GetLength();
				this.FireProgress(0);
			}
		}

		public void GetPosition()
		{
			if (this.PumpWorker())
			{
				this.ReportError(125, ResponseParser.DecodeStringFromTable(1, 851919351, '('));
			}
			bool hasSource = base.ResponseBuffer != null
				|| !SmpSessionTable.KeysEqual<string, string>(this.CurrentFile, ResponseParser.DecodeStringAlternate(2, 333513040, '\u009D'), '\u0256', '\u0238')
				|| (this.inputData != null && this.inputData.Length > 0);
			if (!hasSource)
			{
				this.ReportError(119, DaemonDataSourceFactory.ResolveName('\u0016', 7, 1485170561, typeof(SqlQueryNormalizer.ColumnExpander)));
			}
			try
			{
				// Returns without reparsing once a header has been handled for the current reader.
				if (this.transferInfo.Completed)
				{
					return;
				}
				if (this.mode == 1)
				{
					string name = ResponseParser.DecodeStringAlternate(5, 333513047, '\u00B2');
					if (!SmpSessionTable.KeysEqual<string, string>(this.CurrentFile, ResponseParser.DecodeStringAlternate(0, 333513042, '\u000C'), '\u017F', '\u0111'))
					{
						// Takes the parent path of CurrentFile, cuts it at the last occurrence of
						// a fixed marker when it ends with another fixed text, then appends a
						// fixed suffix.
						name = this.GetParentPath(this.CurrentFile);
						if (StringMatcher3.EndsWith<string, string>(name, MelmeTro.core.MIMEPart.DecodeString(null, 6, '[', 279021322), '\u011F', '\u017E'))
						{
							name = StringDecoder.Substring(name, 0, BufferEncoder.FindLastIndex<string, string>(name, MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0016', 279021324), 608, 579));
						}
						name = QueryPreparationStatement.ConcatenateValues<string, string>(name, ResponseParser.DecodeStringFromTable(2, 851911363, '0'), 181, 163);
					}
					else
					{
						name = nsoftware.IPWorks.ECertMgr.DecodeString(9, 1, 675194983);
					}
					// In mode 1 the entry name and the output path are the same string.
					this.transferInfo.EntryName = name;
					this.outputPath = name;
					this.transferInfo.Completed = true;
					return;
				}
				this.OpenReader();
				// If no header can be read, the cached fields keep their old values, but Completed
				// is still set.
				if (this.IsActive())
				{
					this.reader.ParseHeaderFields(this.DefaultPath);
					this.reader.ReadHeader();
					this.headerFileName = this.reader.GetFileName();
					this.transferInfo.EntryName = this.reader.GetComment();
					if (StringDecoder.IsNullOrEmpty(this.transferInfo.EntryName) && this.deriveEntryName)
					{
						this.transferInfo.EntryName = this.GetOutputName();
					}
					this.outputPath = this.GetArchiveName();
					this.transferInfo.EntrySize = this.reader.GetTimestampMillis();
				}
				this.transferInfo.Completed = true;
			}
			catch (System.IO.IOException ex)
			{
				// The reader is closed and nulled so the next call reopens the source from the
				// start.
				try
				{
					if (this.reader != null)
					{
						this.reader.CloseStream();
					}
				}
				catch (System.IO.IOException)
				{
				}
				this.reader = null;
				throw new AppException(ex);
			}
		}

		private string GetOutputName()
		{
			// The default is CurrentFile plus a fixed suffix; a non-default outputPath overrides
			// it. Failing that, a name longer than 4 characters whose normalized form ends with a
			// fixed text loses its last 3 characters; for example, a 10-character name becomes 7
			// characters.
			string name = QueryPreparationStatement.ConcatenateValues<string, string>(this.CurrentFile, DaemonDataSourceFactory.ResolveName('=', 5, 1485146851, typeof(Community.CsharpSqlite.Sqlite3.dxOpen)), 20, 2);
			if (!SmpSessionTable.KeysEqual<string, string>(this.outputPath, ResponseParser.DecodeStringAlternate(4, 333513046, 'L'), '\u0397', '\u03F9'))
			{
				name = this.outputPath;
			}
			else if (this.CurrentFile.Length > 4
				&& StringMatcher3.EndsWith<string, string>(StringConverter2.Normalize<string>(this.CurrentFile, '\u0001', '\u001B'), ReturnValueCommand.DecodeTableEntry(1079317022, 4, 2, 6L), '\u03EC', '\u038D'))
			{
				name = StringDecoder.Substring(this.CurrentFile, 0, this.CurrentFile.Length - 3);
			}
			return this.GetParentPath(name);
		}

		private string GetArchiveName()
		{
			// The default joins CurrentFile, a fixed text, FileIndex and another fixed text. A
			// non-default EntryName overrides it. Otherwise the last 3 characters are trimmed, and
			// for FileIndex 2 a fixed text followed by "2" is appended, while index 0 adds a
			// different fixed string.
			object[] parts = new object[4];
			parts[0] = this.CurrentFile;
			parts[1] = TDS.Core.TDS_Token.DecodeCachedString(typeof(ServerSettings), 5, 1094158635);
			parts[2] = this.transferInfo.FileIndex;
			parts[3] = StringResolver.DecodeString(6L, null, 994102836, 2);
			string name = ArrayJoiner.JoinValues(parts, '\u01AA', '\u01C0');
			if (!SmpSessionTable.KeysEqual<string, string>(this.transferInfo.EntryName, ResponseParser.DecodeStringAlternate(7, 333513045, '\u001F'), '\u02E6', '\u0288'))
			{
				name = this.transferInfo.EntryName;
			}
			else if (this.CurrentFile.Length > 4
				&& StringMatcher3.EndsWith<string, string>(StringConverter2.Normalize<string>(this.CurrentFile, '\u02B8', '\u02A2'), ReturnValueCommand.DecodeTableEntry(1079317017, 14, 5, 5L), '\u011B', '\u017A'))
			{
				name = StringDecoder.Substring(this.CurrentFile, 0, this.CurrentFile.Length - 3)
					+ (this.transferInfo.FileIndex > 0
						? string.Concat((object)TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ResultInfo), 5, 1094158635), (object)this.transferInfo.FileIndex)
						: ResponseParser.DecodeStringAlternate(1, 333513043, '\u00A5'));
			}
			return this.GetParentPath(name);
		}

		private void Compress()
		{
			if (this.PumpWorker())
			{
				this.ReportError(125, ResponseParser.DecodeStringFromTable(7, 851919345, '\u00DE'));
			}
			bool hasSource = !SmpSessionTable.KeysEqual<string, string>(this.CurrentFile, ResponseParser.DecodeStringAlternate(1, 333513043, 'W'), '\u00C0', '\u00AE')
				|| (this.inputData != null && this.inputData.Length > 0);
			if (!hasSource)
			{
				this.ReportError(119, DaemonDataSourceFactory.ResolveName('\u00B2', 0, 1485170566, typeof(EvdeFen.SQLBroker.Program)));
			}
			// Any State other than 1 runs GetPosition first, so outputPath is filled before the
			// output file is opened.
			if (this.State != 1)
			{
				this.GetPosition();
			}
			ByteStream input = null;
			ByteStream output = null;
			// A caller-supplied stream is closed only when CreateDirectories is true; streams
			// built here are always closed.
			bool closeInput = true;
			try
			{
				if (base.ResponseBuffer != null)
				{
					input = base.ResponseBuffer;
					closeInput = this.CreateDirectories;
				}
				else if (SmpSessionTable.KeysEqual<string, string>(this.CurrentFile, ResponseParser.DecodeStringAlternate(7, 333513045, 'N'), '\u00BB', '\u00D5'))
				{
					input = new MemoryWrapper(this.inputData);
				}
				else
				{
					input = new FileBuffer(this.CurrentFile);
				}
				output = new FileInputStream(QueryPreparationStatement.ConcatenateValues<string, string>(this.inputPath, this.outputPath, 660, 642));
			}
			catch (System.IO.IOException)
			{
				// Any failure opening input or output is reported as error 119, naming
				// CurrentFile.
				throw new AppException(119, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(5L, null, 994102856, 5), this.CurrentFile, MelmeTro.core.ConnectionOption.DecodeString(4, 1115950309, 6), '\u01B5', 479));
			}
			try
			{
				try
				{
					try
					{
						// Available may throw; a size of 0 is then passed to the decoder.
						this.FileSize = input.Available();
					}
					catch (Exception)
					{
						this.FileSize = 0L;
					}
					Bzip2Decoder.Decode(input, output, this.Events, this.FileSize);
				}
				catch (System.IO.IOException ex)
				{
					throw new AppException(ex);
				}
			}
			finally
			{
				// Close errors are ignored so they cannot replace an exception already
				// propagating.
				try
				{
					if (closeInput && input != null)
					{
						input.CloseStream();
					}
					if (output != null)
					{
						output.CloseStream();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}

		protected internal override void RunTransfer()
		{
			bool flag = this.reader == null;
			if (!flag)
			{
				try
				{
					// The reader is nulled in the finally block even when the close fails, so a
					// later OpenReader starts over.
					this.reader.CloseStream();
				}
				catch (Exception ex)
				{
					throw new AppException(ex);
				}
				finally
				{
					this.reader = null;
				}
			}
		}
	}
}
