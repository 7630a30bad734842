/*
 * Runs one transfer between an input and an output stream, then applies the routine chosen by
 * mode. CopyStream first claims bufferPosition, inside two QueryParser3.Release calls on
 * CurrentValue, so a second call cannot start while one is marked active. Operation 2 reads from
 * Stream, a file at Hostname, or the bytes in options.Ⴍ, and writes to destinationPath or memory.
 * Other operations read from destinationPath or options.Ⴈ, and write to Hostname, charset or
 * memory. ReportProgress depends on options.Ⴗ and options.Ⴄ, which CopyStream sets before the mode
 * routine runs.
 */
using System;
using System.IO;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class Base64Writer : ConnectionBuffer
	{
		private void CopyStream(int operation)
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = CurrentValue, 344, 380);
			try
			{
				// A nonzero bufferPosition means a transfer is already marked active, so the call
				// is rejected before any state changes.
				if (bufferPosition != 0)
				{
					throw new ProtocolException(9, ReturnValueCommand.DecodeTableEntry(1079389822, 12, 5, 2L));
				}
				bufferPosition = operation;
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 785, 820);
			}
			// When options.Ⴀ is nonzero, ႼႤ(0) is called, and options.Ⴄ restarts at 1 so
			// ReportProgress counts from the first multiple.
			if (options.Ⴀ != 0)
			{
				ႼႤ(0);
			}
			options.Ⴄ = 1;
			try
			{
				try
				{
					// A Stream set by the caller takes precedence. endOfData becomes true only
					// when CopyStream creates the input itself.
					inputStream = Stream;
					outputStream = options.Ⴐ;
					options.Ⴓ = false;
					endOfData = false;
					if (operation == 2)
					{
						if (inputStream == null)
						{
							// An existing file at Hostname is read. Otherwise the input is the
							// bytes in options.Ⴍ. If the file disappears between the check and the
							// open, the result is ProtocolException 4.
							if (new JavaFile(Hostname).Exists())
							{
								try
								{
									inputStream = new FileReadStream(Hostname);
								}
								catch (FileNotFoundException)
								{
									throw new ProtocolException(4, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('\r', 5, 1485111959, typeof(nsoftware.IPWorks.ECalDAV)), Hostname, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultEKeyMgrEvents), 0, 1094186477), '\u007F', 21));
								}
							}
							else
							{
								inputStream = new MemoryBufferStream(options.Ⴍ);
							}
							endOfData = true;
						}
						if (outputStream == null)
						{
							// When ParseOrLength gives a non-positive result for destinationPath,
							// output goes to a TruncatingStream. Its bytes are copied into
							// options.Ⴈ after the mode routine.
							if (execmodel.ExistsExecutor.ParseOrLength<string>(destinationPath, '`', 'T') <= 0)
							{
								outputStream = new TruncatingStream();
							}
							else
							{
								// options.ႠႠ is cleared before the path is reopened. options.Ⴜ
								// records that the output came from destinationPath, and the
								// finally block resets it.
								options.ႠႠ = 0;
								ReopenStream(destinationPath);
								options.Ⴜ = true;
							}
						}
						options.Ⴓ = true;
						if (options.Ⴀ != 0)
						{
							try
							{
								// If Available fails, OnError reports it and options.Ⴗ becomes 0.
								// That value makes ReportProgress return without dividing.
								options.Ⴗ = inputStream.Available();
							}
							catch (Exception)
							{
								OnError(20, TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.RoutingData), 2, 1094123670));
								options.Ⴗ = 0;
							}
						}
						switch (mode)
						{
						case 0:
							// In mode 0, an empty charset is filled from destinationPath when the
							// output came from that path. An empty charset with any other output
							// throws code 7.
							if (options.Ⴜ && execmodel.ExistsExecutor.ParseOrLength<string>(charset, 'ș', 'ȭ') == 0)
							{
								charset = destinationPath;
							}
							else if (!options.Ⴜ && execmodel.ExistsExecutor.ParseOrLength<string>(charset, 'Ȏ', 'Ⱥ') == 0)
							{
								throw new ProtocolException(7, TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha224), 2, 1094123629));
							}
							UpdateStart();
							break;
						case 1:
							EncodeFinalBlock();
							break;
						case 2:
							EncodeQuotedPrintable();
							break;
						case 3:
							GetEnabled();
							break;
						case 4:
							IsFlagSet();
							break;
						case 5:
							EncodeStreamContent();
							break;
						case 6:
							WriteHash(ReturnValueCommand.DecodeTableEntry(1079458853, 17, 8, 6L));
							break;
						case 7:
							WriteHash(ReturnValueCommand.DecodeTableEntry(1079448487, 29, 4, 1L));
							break;
						case 8:
							CopyStream();
							break;
						case 9:
							WriteEncodedText();
							break;
						case 10:
							WriteHashedContent();
							break;
						case 11:
							TranscodeStreamChunked();
							break;
						case 12:
							Decode(null);
							break;
						case 13:
							EncodeBase64Stream();
							break;
						case 14:
							GetShiftJisFlag();
							break;
						case 15:
							WriteHash(ReturnValueCommand.DecodeTableEntry(1079458880, 20, 8, 8L));
							break;
						default:
							throw new ProtocolException(7, TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha224), 2, 1094123629));
						}
						// The final output position or in-memory bytes are read only after the
						// mode routine has written everything.
						if (outputStream is SeekableStream)
						{
							options.ႠႠ = ((SeekableStream)outputStream).ႥႤ();
						}
						if (outputStream is TruncatingStream)
						{
							options.Ⴈ = ((TruncatingStream)outputStream).ToByteArray();
						}
					}
					else
					{
						// Any operation other than 2 takes this branch, but default streams are
						// picked only for operation 1.
						if (operation == 1)
						{
							if (inputStream == null)
							{
								if (execmodel.ExistsExecutor.ParseOrLength<string>(destinationPath, 'ɉ', 'ɽ') <= 0)
								{
									inputStream = new MemoryBufferStream(options.Ⴈ);
								}
								else
								{
									inputStream = new TextFileStream(destinationPath);
								}
								endOfData = true;
							}
							// For mode 0, charset is read first because it can serve as the output
							// file name.
							if (mode == 0)
							{
								charset = GetValue2();
							}
							if (outputStream == null)
							{
								// Hostname is tried before charset. A TruncatingStream is used
								// only when neither gives a positive result.
								if (execmodel.ExistsExecutor.ParseOrLength<string>(Hostname, '\u0015', '!') > 0)
								{
									OpenFile(Hostname);
									options.Ⴜ = true;
								}
								else if (mode == 0 && execmodel.ExistsExecutor.ParseOrLength<string>(charset, 'Ȣ', 'Ȗ') > 0)
								{
									OpenFile(charset);
									options.Ⴜ = true;
								}
								else
								{
									outputStream = new TruncatingStream();
								}
							}
						}
						options.Ⴓ = true;
						if (options.Ⴀ != 0)
						{
							try
							{
								options.Ⴗ = inputStream.Available();
							}
							catch (Exception)
							{
								OnError(20, TDS.Core.TDS_Token.DecodeCachedString(typeof(CsvUtilities), 8, 1094123676));
								options.Ⴗ = 0;
							}
						}
						switch (mode)
						{
						case 0:
							UpdateDeadline();
							break;
						case 1:
							EncodeWithoutLineBreaks();
							break;
						case 2:
							Flush4();
							break;
						case 3:
							GetCount2();
							break;
						case 4:
							FinishFlush();
							break;
						case 5:
							IsActive();
							break;
						case 8:
							RunTransfer();
							break;
						case 9:
							WriteEscapedText();
							break;
						case 11:
							TranscodeStream();
							break;
						case 12:
							Encode(null);
							break;
						case 13:
							Stop();
							break;
						case 14:
							EncodeWithLineBreaks();
							break;
						default:
							throw new ProtocolException(19, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EHttpRequest2.ႭႭ), 0, 1094123615));
						}
						if (inputStream is TextFileStream)
						{
							options.ႠႠ = ((TextFileStream)inputStream).GetPosition();
						}
						if (outputStream is TruncatingStream)
						{
							options.Ⴍ = ((TruncatingStream)outputStream).ToByteArray();
						}
					}
				}
				catch (IOException ex)
				{
					throw new ProtocolException((Exception)ex);
				}
			}
			finally
			{
				// The finally block runs after success or an exception. Clearing bufferPosition
				// lets the next call pass the check.
				CloseStreams();
				bufferPosition = 0;
				options.Ⴜ = false;
			}
		}

		private void ReportProgress()
		{
			// Returning early when options.Ⴗ is 0 avoids dividing by zero below.
			if (!isOpen || options.Ⴀ == 0 || options.Ⴗ == 0)
			{
				return;
			}
			try
			{
				// The long cast keeps the product from overflowing int. For example, options.Ⴗ=200
				// with 50 available gives 150*100/200 = 75.
				int percent = (int)((long)(options.Ⴗ - inputStream.Available()) * 100 / options.Ⴗ);
				// With options.Ⴀ=10, options.Ⴄ=1 and percent 75, the loop calls ႼႤ with 10, 20 and
				// so on up to 70, and leaves options.Ⴄ at 8.
				while (percent >= options.Ⴀ * options.Ⴄ)
				{
					ႼႤ(options.Ⴀ * options.Ⴄ);
					options.Ⴄ++;
				}
			}
			catch (IOException)
			{
				throw new ProtocolException(5, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675274502));
			}
		}
	}
}
