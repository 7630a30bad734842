/*
 * Runs one conversion pass that moves bytes from a source to a target, chosen from the configured
 * host, address and buffers, and reports progress as the source is consumed. ExecuteSteps takes a
 * direction: 1 reads from remoteHost or outputBuffer and leaves in-memory output in
 * settings.Buffer, while 2 reads from localAddress or settings.Buffer and leaves in-memory output
 * in outputBuffer. In both directions Mode picks the worker method. settings.Position marks a pass
 * in progress, and ReleaseBuffer turns the input consumed since settings.Offset was captured into
 * progress steps of lineLength, with settings.Length as the step counter.
 */
using System;
using System.IO;

namespace DataAccess
{
	internal sealed partial class ArchiveReader2 : ConnectionHandler2
	{
		private void ExecuteSteps(int a)
		{
			object payload = Payload;
			QueryParser3.Release<object>(payload, 796, 824);
			try
			{
				// A nonzero Position means a pass is already running. It is cleared only in the
				// final finally block, so overlapping calls throw here.
				if (settings.Position != 0)
				{
					throw new AppException(9, ReturnValueCommand.DecodeTableEntry(1079389820, 6, 7, 9L));
				}
				settings.Position = a;
			}
			finally
			{
				QueryParser3.Release<object>(payload, 300, 265);
			}
			if (lineLength != 0)
			{
				// Reports 0 before any data moves. Setting settings.Length to 1 next makes the
				// first threshold in ReleaseBuffer equal to lineLength.
				this.FireProgress(0);
			}
			settings.Length = 1;
			try
			{
				try
				{
					// Source and Target start from preset streams, and the pass builds its own
					// only when these are null. isReady and IsOpen record that it did.
					Source = FallbackStream;
					Target = settings.Kind;
					settings.IsOpen = false;
					isReady = false;
					if (a == 1)
					{
						if (Source == null)
						{
							// An empty remoteHost selects the in-memory outputBuffer as input
							// instead of a file.
							if (execmodel.ExistsExecutor.GetLength<string>(remoteHost, '̨', '̜') <= 0)
							{
								Source = new MemoryWrapper(outputBuffer);
							}
							else
							{
								Source = new FileByteSource(remoteHost);
							}
							isReady = true;
						}
						if (Mode == 0)
						{
							label = this.ReadNextValue();
						}
						if (Target == null)
						{
							// Output goes to localAddress first, then, in Mode 0 only, to the
							// label read from the input, and otherwise to a MemoryBuffer that is
							// collected after the switch.
							if (execmodel.ExistsExecutor.GetLength<string>(localAddress, 'ύ', 'Ϲ') > 0)
							{
								this.OpenStream(localAddress);
								finished = true;
							}
							else if (Mode == 0 && execmodel.ExistsExecutor.GetLength<string>(label, 'Ϊ', 'Ξ') > 0)
							{
								this.OpenStream(label);
								finished = true;
							}
							else
							{
								Target = new MemoryBuffer();
							}
							settings.IsOpen = true;
						}
						if (lineLength != 0)
						{
							try
							{
								// Available() before any read is taken as the total size for
								// percentages. If it throws, an Offset of 0 turns off progress in
								// ReleaseBuffer instead of aborting the pass.
								settings.Offset = Source.Available();
							}
							catch (Exception)
							{
								FireError(20, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.COT), 1, 1094123669));
								settings.Offset = 0;
							}
						}
						switch (Mode)
						{
						case 0:
							this.DecodeUuEncodedLines();
							break;
						case 1:
							this.DecodeChunk();
							break;
						case 2:
							this.EncodeRemaining();
							break;
						case 3:
							this.DecodePercentEscapes();
							break;
						case 4:
							this.CopyBase64Decoded();
							break;
						case 5:
							this.DecodeToOutput();
							break;
						case 8:
							this.RunTransfer();
							break;
						case 9:
							this.EscapeMarkup();
							break;
						case 11:
							this.CopyDecodedText();
							break;
						case 12:
							this.Encode(null);
							break;
						case 13:
							this.ReadBase64();
							break;
						case 14:
							this.DecodeFinal();
							break;
						// Modes 6, 7, 10 and 15 are handled only for direction 2, so in direction
						// 1 they land here.
						default:
							throw new AppException(19, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ESNPP), 5, 1094123610));
						}
						if (Source is FileByteSource)
						{
							this.errorCount = ((FileByteSource)Source).GetFileCount();
						}
						if (Target is MemoryBuffer)
						{
							settings.Buffer = (byte[])((MemoryBuffer)Target).ToArray();
						}
					}
					else if (a == 2)
					{
						if (Source == null)
						{
							// An existing local file is read through a buffered wrapper; otherwise
							// settings.Buffer is the input.
							if (new FileLocator(localAddress).HasFile())
							{
								try
								{
									Source = (ByteStream)(Stream)new BufferedStreamWrapper(new FileBuffer(localAddress));
								}
								catch (FileNotFoundException)
								{
									throw new AppException(4, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('\u0084', 3, 1485111953, typeof(EvdeFen.Sql.SqlExecStatement)), localAddress, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.from_unixtime), 3, 1094186478), 'ͭ', 775));
								}
							}
							else
							{
								Source = new MemoryWrapper(settings.Buffer);
							}
							isReady = true;
						}
						if (Target == null)
						{
							if (execmodel.ExistsExecutor.GetLength<string>(remoteHost, 'Ė', 'Ģ') > 0)
							{
								this.errorCount = 0;
								this.CreateStream(remoteHost);
								finished = true;
							}
							else
							{
								Target = new MemoryBuffer();
							}
							settings.IsOpen = true;
						}
						if (lineLength != 0)
						{
							try
							{
								settings.Offset = Source.Available();
							}
							catch (Exception)
							{
								FireError(20, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ColumnList), 4, 1094123664));
								settings.Offset = 0;
							}
						}
						// Unlike direction 1, this switch has no default, so an unlisted Mode only
						// opens and closes the streams.
						switch (Mode)
						{
						case 0:
							// Mode 0 needs a label. When output went to a remote stream it
							// defaults to remoteHost, and with in-memory output an empty label is
							// an error.
							if (finished && execmodel.ExistsExecutor.GetLength<string>(label, 'ϔ', 'Ϡ') == 0)
							{
								label = remoteHost;
							}
							else if (!finished && execmodel.ExistsExecutor.GetLength<string>(label, 'Ĕ', 'Ġ') == 0)
							{
								throw new AppException(7, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Savepoint), 6, 1094123625));
							}
							this.WriteUuEncodedLines();
							break;
						case 1:
							this.EncodeChunk();
							break;
						case 2:
							this.EncodeQuotedPrintable();
							break;
						case 3:
							this.EncodePercentEscapes();
							break;
						case 4:
							this.CopyBase64Stream();
							break;
						case 5:
							this.EncodeToOutput();
							break;
						case 6:
							this.ComputeFileHash(ReturnValueCommand.DecodeTableEntry(1079458860, 14, 1, 3L));
							break;
						case 7:
							this.ComputeFileHash(ReturnValueCommand.DecodeTableEntry(1079448483, 12, 0, 5L));
							break;
						case 8:
							this.CopyBlocks();
							break;
						case 9:
							this.WriteEscapedChars();
							break;
						case 10:
							this.ValidateArgumentsAndHash();
							break;
						case 11:
							this.CopyEncodedText();
							break;
						case 12:
							this.Decode(null);
							break;
						case 13:
							this.WriteBase64();
							break;
						case 14:
							this.CompleteEncoding();
							break;
						case 15:
							this.ComputeFileHash(ReturnValueCommand.DecodeTableEntry(1079458895, 6, 7, 15L));
							break;
						}
						// Direction 2 takes errorCount from a counting target, while direction 1
						// takes it from a file source.
						if (Target is CountSource)
						{
							this.errorCount = ((CountSource)Target).GetCount();
						}
						if (Target is MemoryBuffer)
						{
							outputBuffer = ((MemoryBuffer)Target).ToArray();
						}
					}
				}
				catch (IOException ex)
				{
					// IOExceptions from any step are rethrown wrapped in AppException, and the
					// finally block still runs.
					throw new AppException(ex);
				}
			}
			finally
			{
				// Runs on success and on failure. Resetting Position lets the next call pass the
				// guard at the top, and clearing finished resets the Mode 0 label check.
				this.CloseStreams();
				settings.Position = 0;
				finished = false;
			}
		}

		private void ReleaseBuffer()
		{
			// A zero Offset also guards the division below.
			if (!isActive || lineLength == 0 || settings.Offset == 0)
			{
				return;
			}
			try
			{
				// Example: Offset 1000 and Available 650 give 350 consumed, so percent is 35. With
				// lineLength 10 and Length 1, the loop fires 10, 20 and 30 and leaves Length at 4,
				// so 40 is next. The multiply by 100 is done in long.
				int percent = (int)((long)(settings.Offset - Source.Available()) * 100 / settings.Offset);
				while (percent >= lineLength * settings.Length)
				{
					this.FireProgress(lineLength * settings.Length);
					settings.Length++;
				}
			}
			catch (IOException)
			{
				throw new AppException(5, nsoftware.IPWorks.ECertMgr.DecodeString(11, 7, 675274496));
			}
		}
	}
}
