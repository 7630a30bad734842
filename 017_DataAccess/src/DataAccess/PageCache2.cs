/*
 * Reads entries from a PageConnection built over either an attached ByteStream or the file named
 * by CurrentFile, and passes each one to the base TransferFile under a generated target name. The
 * pageStream field is opened lazily by OpenSource and cleared by RunTransfer or after errors.
 * Setting the current file or attaching a source calls RunTransfer, so a stream opened for the old
 * source is dropped. GetStatusMessage drives the sequence: GetStatusText first, then
 * ProcessEntries, and GetStatusDetail sets the final State. The record field carries the entry
 * counter, name, label and compressed flag that BuildTargetName reads.
 */
using System;
using System.IO;

namespace DataAccess
{
	internal sealed class PageCache2 : FileTransferBase2, App.Messaging.IArchiveSink
	{
		private int compressionLevel;

		/// <summary>
		/// Set true only after GetStatusText finishes its loop, which makes later GetStatusText
		/// calls return early. Cleared when OpenSource runs past its early return and in the
		/// finally of ProcessEntries.
		/// </summary>
		private bool isBusy;

		private ByteStream sourceStream;

		private PageConnection pageStream;

		/// <summary>
		/// Length counts entries read from the current source and is reset to 0 by OpenSource.
		/// </summary>
		private execmodel.MockingDataAccess.RawRecord record;

		public PageCache2(object owner, object config)
			: base(config)
		{
			int length = 0;
			record.Length = length;
			compressionLevel = 9;
			isBusy = false;
			bool compressed = false;
			record.IsCompressed = compressed;
			object name = ResponseParser.DecodeStringAlternate(0, 333513042, '\u009F');
			record.Name = name as string;
			System.ICloneable label = ResponseParser.DecodeStringAlternate(2, 333513040, 'ó');
			record.Label = (string)(object)label;
			sourceStream = null;
			pageStream = null;
			object payload = DataChannelBase.EmptyBytes;
			record.Payload = payload as byte[];
			// Events is assigned only when the owner implements the bzip2 events interface;
			// otherwise it keeps whatever the base set.
			if (owner is nsoftware.core.IBzip2Events)
			{
				Events = (nsoftware.core.IBzip2Events)owner;
			}
		}

		/// <summary>
		/// Each of the three recognised keys works the same way. With no separator it returns the
		/// current value as text; otherwise it stores the new value from the query and returns a
		/// fixed string. Unmatched keys fall through to the base.
		/// </summary>
		protected internal override string ReadValue(QueryParser a)
		{
			if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(RsaKeyLoader), 6, 1094131782)))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>((object)base.StopThreads(), 'Ù', 154) as string;
				}
				SetTextMode(a.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(8, 333513050, 'K');
			}
			if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675232496)))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>((object)compressionLevel, 'Ĕ', 343) as string;
				}
				// The new level is taken as is from GetCharCount of the query.
				compressionLevel = a.GetCharCount();
				return ResponseParser.DecodeStringAlternate(1, 333513043, 'Î');
			}
			if (a.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333567491, 'Ý')))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>((object)record.IsCompressed, 'Ĝ', 351) as string;
				}
				record.IsCompressed = a.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(5, 333513047, '{');
			}
			return base.ReadValue(a);
		}

		public void SetPageContent(string value)
		{
			if (base.State == 2)
			{
				ReportError(125, ResponseParser.DecodeStringFromTable(3, 851919349, '\u001C'));
			}
			System.ICloneable normalized = this.NormalizePath(value);
			record.Name = (string)(object)normalized;
		}

		public override void SetCurrentFile(string value)
		{
			base.SetCurrentFile(value);
			this.RunTransfer();
		}

		public void AttachSource(ByteStream source)
		{
			base.ResponseBuffer = source;
			this.RunTransfer();
		}

		/// <summary>
		/// Resets IsCancelled, prepares and transfers all entries, then sets State to 0 if
		/// GetStatusDetail holds. Otherwise it sets State to 1 and calls ႳႥႰ on any open stream.
		/// </summary>
		public void GetStatusMessage()
		{
			if (base.PumpWorker())
			{
				ReportError(125, ResponseParser.DecodeStringFromTable(8, 851919358, '\u0019'));
			}
			IsCancelled = false;
			this.GetStatusText();
			this.ProcessEntries();
			if (GetStatusDetail())
			{
				base.State = 0;
				return;
			}
			base.State = 1;
			if (pageStream != null)
			{
				pageStream.ႳႥႰ();
			}
		}

		/// <summary>
		/// pageStream is nulled in the finally, so the next OpenSource rebuilds from the current
		/// source even when ႳႥႰ throws. Any exception is rethrown as AppException.
		/// </summary>
		protected internal override void RunTransfer()
		{
			if (pageStream == null)
			{
				return;
			}
			try
			{
				try
				{
					pageStream.ႳႥႰ();
				}
				catch (Exception ex)
				{
					throw new AppException(ex);
				}
			}
			finally
			{
				pageStream = null;
			}
		}

		/// <summary>
		/// An AppException from OpenSource is swallowed here, so a source that cannot be opened
		/// yields false through the null check.
		/// </summary>
		public bool GetStatusDetail()
		{
			try
			{
				OpenSource();
			}
			catch (AppException)
			{
			}
			if (pageStream == null)
			{
				return false;
			}
			return pageStream.ႠႨ();
		}

		public void GetStatusText()
		{
			if (base.PumpWorker())
			{
				ReportError(125, ResponseParser.DecodeStringFromTable(4, 851919346, 'Q'));
			}
			if (base.ResponseBuffer == null && SmpSessionTable.KeysEqual<string, string>(CurrentFile, ResponseParser.DecodeStringAlternate(8, 333513050, 'b'), '͇', '̩'))
			{
				ReportError(119, DaemonDataSourceFactory.ResolveName('P', 3, 1485170565, typeof(LookupTables.FixedBlock15)));
			}
			// A second call after a completed preparation does nothing until isBusy is cleared.
			if (isBusy)
			{
				return;
			}
			try
			{
				OpenSource();
				while (GetStatusDetail())
				{
					pageStream.ႠႭ();
					OpenSource();
				}
				isBusy = true;
			}
			catch (AppException ex)
			{
				// ႳႥႰ is called only for a stream built from CurrentFile, not for an attached
				// buffer. In both cases pageStream is cleared before the rethrow.
				if (pageStream != null)
				{
					if (base.ResponseBuffer == null)
					{
						pageStream.ႳႥႰ();
					}
					pageStream = null;
				}
				throw ex;
			}
		}

		public void Write(byte[] buffer, int offset, int length)
		{
			// With a nonzero offset only the range is copied. For example, offset 4 and length 10
			// pass bytes 4 to 13.
			this.WriteChunk(offset == 0 ? buffer : App.Messaging.StringUtilities.CopyRange(buffer, offset, length), length, CurrentFile, BytesTransferred);
		}

		private void ProcessEntries()
		{
			if (base.ResponseBuffer == null && SmpSessionTable.KeysEqual<string, string>(CurrentFile, ResponseParser.DecodeStringAlternate(3, 333513041, '\u009E'), 'ʮ', 'ˀ'))
			{
				ReportError(119, ResponseParser.DecodeStringFromTable(1, 851911431, '\u0089'));
			}
			// The saved name is restored in the finally, so names built per entry do not persist
			// after the run.
			object savedName = record.Name;
			string targetName = BuildTargetName();
			record.Name = targetName;
			try
			{
				BytesTransferred = 0L;
				OpenSource();
				FileSize = pageStream.ႠႷ();
				pageStream.ႥႠႠ(false);
				do
				{
					base.State = 3;
					// Each iteration rebuilds from the saved name, so entry n's target does not
					// build on entry n-1's.
					record.Name = savedName as string;
					targetName = BuildTargetName();
					record.Name = targetName;
					// NotifyBeginFile can set skip[0]; a skipped entry is read to its end by
					// DrainSource and not transferred.
					bool[] skip = new bool[1];
					string previousName = record.Name;
					this.NotifyBeginFile(record.Length, skip);
					// A listener may rename the entry during NotifyBeginFile; the target name is
					// then rebuilt again, but a case-only change keeps the old name.
					if (!StringDecoder.EqualsIgnoreCase(record.Name, previousName))
					{
						targetName = BuildTargetName();
					}
					bool skipped = skip[0];
					if (skipped)
					{
						DrainSource();
					}
					else
					{
						DateTime now = DateParameterHelper.GetCurrentDate(452, 456);
						long timestamp = UnixTime.TicksToUnixMs(MelmeTro.Formatters.urldecode.GetTicks(ref now, 560, 548));
						// The compressed flag is passed only for entries after the first (counter
						// above 0). The timestamp is the current time in Unix milliseconds.
						if (!TransferFile(targetName, targetName, pageStream, timestamp, 0, record.Length != 0 && record.IsCompressed))
						{
							DrainSource();
						}
					}
					// NotifyEndFile is not raised for skipped entries or after cancellation.
					if (!IsCancelled && !skipped)
					{
						this.NotifyEndFile(record.Length);
						this.ႳႤႥ(0);
					}
					// The counter advances for skipped entries too, so numbering follows the
					// entry's position in the source.
					record.Length++;
				}
				while (!GetStatusDetail());
			}
			catch (Exception ex)
			{
				// Errors from closing the stream are ignored, so RethrowError receives the
				// original exception.
				try
				{
					if (pageStream != null)
					{
						pageStream.ႳႥႰ();
					}
					pageStream = null;
				}
				catch (Exception)
				{
				}
				RethrowError(ex);
			}
			finally
			{
				record.Name = savedName as string;
				base.State = 1;
				isBusy = false;
			}
		}

		private void DrainSource()
		{
			if (pageStream == null)
			{
				return;
			}
			// Reads and discards values until ႳႥႠ returns -1.
			while (pageStream.ႳႥႠ() != -1)
			{
			}
		}

		private void OpenSource()
		{
			// An existing stream is kept, and then neither the counter nor isBusy is reset.
			if (pageStream != null)
			{
				return;
			}
			try
			{
				// An attached buffer takes precedence over CurrentFile. If neither is usable,
				// pageStream stays null, yet the counter and isBusy are still reset.
				if (base.ResponseBuffer != null)
				{
					pageStream = new PageConnection(base.ResponseBuffer);
					pageStream.ႥႠႥ(CreateDirectories);
				}
				else if (execmodel.ExistsExecutor.ParseOrLength<string>(CurrentFile, 'Υ', 'Α') > 0)
				{
					object locator = new FileLocator(CurrentFile);
					pageStream = new PageConnection((ByteStream)new FileBuffer(CurrentFile), (locator as FileLocator).Size());
				}
			}
			catch (IOException ex)
			{
				try
				{
					if (pageStream != null)
					{
						pageStream.ႳႥႰ();
					}
				}
				catch (Exception)
				{
				}
				// IOException is wrapped as AppException after a best-effort ႳႥႰ.
				throw new AppException((Exception)ex);
			}
			record.Length = 0;
			isBusy = false;
		}

		private string BuildTargetName()
		{
			// When both label and name are empty, a fixed name is returned without any numbering.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(record.Label, 'Ɍ', 'ɸ') == 0 && execmodel.ExistsExecutor.ParseOrLength<string>(record.Name, 'Ʌ', 'ɱ') == 0)
			{
				return ResponseParser.DecodeStringAlternate(4, 333513046, 'þ');
			}
			string path = ResponseParser.DecodeStringAlternate(3, 333513041, '¸');
			if (execmodel.ExistsExecutor.ParseOrLength<string>(record.Label, 'Ĵ', 'Ā') > 0)
			{
				GetValueLength(record.Label);
				path = record.Label;
			}
			string directory = this.GetDirectoryPart(record.Name);
			if (execmodel.ExistsExecutor.ParseOrLength<string>(record.Label, 'Å', 'ñ') == 0 && execmodel.ExistsExecutor.ParseOrLength<string>(record.Name, 'ʏ', 'ʻ') > 0)
			{
				path = QueryPreparationStatement.ConcatenateValues<string, string>(path, record.Name, 744, 766);
			}
			// The name is used as the base only when it has no directory part; otherwise the
			// parent path of CurrentFile is used.
			bool useName = execmodel.ExistsExecutor.ParseOrLength<string>(directory, 'ˊ', '˾') == 0 && execmodel.ExistsExecutor.ParseOrLength<string>(record.Name, 'ψ', 'ϼ') > 0;
			string fileName = this.GetParentPath(useName ? record.Name : CurrentFile);
			if (StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(fileName, 'ɒ', 'Ɉ'), DaemonDataSourceFactory.ResolveName('k', 6, 1485146857, typeof(nsoftware.IPWorks.EWebUpload)), 'Ĕ', 'ŵ'))
			{
				// Drops the last four characters when the lowercased name matches the resolved
				// suffix.
				fileName = StringDecoder.Substring(fileName, 0, execmodel.ExistsExecutor.ParseOrLength<string>(fileName, '̯', '̛') - 4);
			}
			// The counter and a fixed separator are inserted for every entry after the first. They
			// are also inserted for the first entry when neither useName nor the compressed flag
			// applies. For example, the third entry (Length 2) gets 2 before the file name.
			if (record.Length > 0 || !(useName || record.IsCompressed))
			{
				path = string.Concat((object)path, (object)record.Length, (object)ResponseParser.DecodeStringAlternate(1, 333518608, '¥'));
			}
			path = path + fileName;
			if (path.Length == 0)
			{
				path = ResponseParser.DecodeStringFromTable(6, 851911368, 'f');
			}
			return path;
		}

		/// <summary>
		/// The resource resolver is registered once, before any instance is created.
		/// </summary>
		static PageCache2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class StateHolder
		{
			internal HashState2 hashState;

			internal StateHolder()
			{
			}
		}
	}
}
