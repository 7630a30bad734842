/*
 * Connect prepares the request and checks whether the host list contains one particular resolved
 * name. If it does not, the request goes to ExecuteRequest. Otherwise Connect streams the content
 * itself: it writes headers, passes buffered bytes, the input stream or a local file through
 * DrainStream, and ends the body with an empty final write. It then polls UpdateTimeout until the
 * channel closes or Phase reaches 4, ends output, runs the state machine and signals completion.
 * ReadStreamChunks copies a CoreStream into WriteWithBuffer chunk by chunk and adds framing when
 * IsReadOnly is set.
 */
using DataAccess;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using System;
using System.Collections;
using System.IO;

namespace DataAccess
{
	internal sealed partial class CommandExecutor2 : TransferChannel
	{
		protected internal void Connect(string request, bool useCache)
		{
			NextMonthRange2.ClearList<ArrayList>(BufferList, 'o', 30);
			this.options.Monitor.Reset();
			if (!this.IsOpen())
			{
				this.BuildStatement(request);
			}
			// This runs after BuildStatement, so BuildStatement sees the caller's request while
			// every later step uses a non-empty RequestText instead.
			if (execmodel.ExistsExecutor.GetLength<string>(this.options.RequestText, '˶', '˂') > 0)
			{
				request = this.options.RequestText;
			}
			if (!this.IsOpen())
			{
				// The previous sealed state is restored in finally, so IsSealed ends unchanged
				// even if GetException throws; it is forced to true only when AllowUnsealed is
				// false.
				bool wasSealed = IsSealed;
				if (!SChannelSession.AllowUnsealed)
				{
					((DeferredResult)this).SetSealed(true);
				}
				try
				{
					base.GetException();
				}
				finally
				{
					((DeferredResult)this).SetSealed(wasSealed);
				}
			}
			// An empty host string leaves found false and sends the call down the ExecuteRequest
			// branch.
			bool found = false;
			if (execmodel.ExistsExecutor.GetLength<string>(((BufferedDataStream)this).GetHost(), 'Γ', 'Χ') > 0)
			{
				LogWarning(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(12, 1116061684, 3), ((BufferedDataStream)this).GetHost(), 498, 484), MelmeTro.core.ConnectionOption.DecodeString(11, 1116035870, 8));
				string[] hosts = ByteConverter.SplitTextSimple(((BufferedDataStream)this).GetHost(), nsoftware.IPWorks.ECertMgr.DecodeText(14, 2, 675265672));
				for (int index = 0; index < hosts.Length; index++)
				{
					if (SmpSessionTable.KeysEqual<string, string>(hosts[index], DaemonDataSourceFactory.ResolveName('I', 7, 1485174842, typeof(BufferedSocketBase)), 'ċ', 'ť'))
					{
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				// This branch needs AllowRemote and an active state, or it throws code 161. Its
				// early return skips Output.Begin, Output.End and OnCompleted.
				if (!this.options.AllowRemote)
				{
					throw new ProtocolException(161, MelmeTro.core.MIMEPart.DecodeText(null, 0, '*', 278934531));
				}
				if (!base.IsStateActive())
				{
					throw new ProtocolException(161, MelmeTro.Formatters.toitalic.DecodeText(991516195, '\u00AD', 2));
				}
				this.SendName(ResponseParser.DecodeStringFromTable(7, 851922098, '¹'));
				RemoteFileName = MelmeTro.core.ConnectionOption.DecodeString(8, 1116017354, 5);
				ExecuteRequest(request, useCache);
				return;
			}
			try
			{
				this.options.Output.Begin();
				if (IsReadOnly)
				{
					this.SetFlag2(true);
				}
				long contentLength = 0L;
				// The length is set only for a valid cache: a count of 100 with 20 buffered bytes
				// gives 120. A zero length is passed to WriteHeaders as true.
				if (useCache && this.IsCacheValid())
				{
					contentLength = base.GetCount() + Buffer.Length;
				}
				this.options.Output.WriteHeaders((JavaVector)this.ParseRows(request), contentLength == 0L);
				// A body is sent when the length is positive, or in read-only mode when an input
				// stream exists even though the length is zero.
				if (contentLength > 0L || (IsReadOnly && base.InputStream != null))
				{
					LogWarning(MelmeTro.core.SQLBrokerSettingsBuilder.ConcatenateValues<object, object>(ReturnValueCommand.DecodeTableEntry(1079428825, 18, 8, 3L), contentLength, 'Σ', 1009), MelmeTro.core.ConnectionOption.DecodeString(9, 1116035857, 7));
					Chunks[0].TotalLength = contentLength;
					base.Offset5 = 0L;
					if (execmodel.ExistsExecutor.GetLength<string>(this.options.StatusText, 'Ķ', 'Ă') == 0)
					{
						this.OnProgress(0);
					}
					if (Buffer.Length != 0)
					{
						LogWarning(MelmeTro.core.MIMEPart.DecodeText(null, 1, 'Q', 278934591), MelmeTro.core.ConnectionOption.DecodeString(5, 1116035857, 7));
						DrainStream(new MemoryBufferStream(Buffer), ResponseParser.DecodeStringFromTable(1, 851922150, '\u00AD'), true);
					}
					if (base.InputStream != null)
					{
						// IsConnected3 is passed as the close flag, and the reference is dropped
						// only in that case, so a stream that was kept open stays reusable.
						DrainStream(base.InputStream, nsoftware.IPWorks.ECertMgr.DecodeText(3, 2, 675231698), IsConnected3);
						if (IsConnected3)
						{
							base.InputStream = null;
						}
					}
					else if (LocalPath != null && execmodel.ExistsExecutor.GetLength<string>(LocalPath, 'Å', 'ñ') > 0)
					{
						try
						{
							DrainStream(new FileReadStream(LocalPath), MelmeTro.core.MIMEPart.DecodeText(null, 1, '¡', 278933767), true);
						}
						catch (IOException e)
						{
							// A failure to open or read the local file is rethrown as code 151,
							// with the formatted cause appended.
							throw new ProtocolException(e, 151, QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.Dialect), 1, 1094132964), ProtocolException.FormatException(e), 548, 562));
						}
					}
					// A zero-length write with the final flag set marks the end of the body.
					this.options.Output.Write(new byte[0], 0, 0, true);
				}
				LogWarning(MelmeTro.Formatters.toitalic.DecodeText(991516184, '¦', 8), MelmeTro.core.ConnectionOption.DecodeString(0, 1116035858, 4));
				this.ApplyDirtyState(true);
				// This is a busy loop with no delay; it ends only when the channel closes or Phase
				// becomes 4.
				while (this.IsOpen() && Phase != 4)
				{
					((ConnectionBuffer)this).UpdateTimeout();
				}
			}
			catch (Exception f)
			{
				// Every exception, including a ProtocolException, is wrapped again here.
				throw new ProtocolException(f);
			}
			try
			{
				this.options.Output.End();
				RunStateMachine();
			}
			finally
			{
				// OnCompleted(0) runs even when End or RunStateMachine throws.
				this.OnCompleted(0);
			}
		}

		private void ReadStreamChunks(CoreStream source, string name, bool closeStream)
		{
			try
			{
				int count;
				byte[] buffer;
				// In read-only mode a positive Checksum sets the chunk size; otherwise 8192 bytes
				// are read at a time.
				if (IsReadOnly && Checksum > 0)
				{
					buffer = new byte[Checksum];
					LogWarning(MelmeTro.Formatters.toitalic.DecodeText(991516244, '\u0001', 5), MelmeTro.core.ConnectionOption.DecodeString(9, 1116035861, 3));
				}
				else
				{
					buffer = new byte[8192];
				}
				while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					if (IsReadOnly)
					{
						if (attemptCount >= 3)
						{
							this.LogInfo(QueryPreparationStatement.ConcatenateValues<string, string>(ByteConverter.FormatTimeText(count), DaemonDataSourceFactory.ResolveName('\u001F', 8, 1485138182, typeof(ResultListBase)), 631, 609), MelmeTro.core.MIMEPart.DecodeText(null, 7, '#', 278934599));
						}
						// In read-only mode each chunk is preceded by its formatted byte count and
						// followed by CrLf, so the receiver sees framed chunks.
						this.SendText(QueryPreparationStatement.ConcatenateValues<string, string>(ByteConverter.FormatTimeText(count), DaemonDataSourceFactory.ResolveName('\t', 2, 1485138188, typeof(ColumnNameFilter)), 1002, 1020), 1);
					}
					if (attemptCount >= 3)
					{
						this.LogInfo(ByteConverter.BytesToText(buffer, 0, count), MelmeTro.core.MIMEPart.DecodeText(null, 2, '!', 278934594));
					}
					WriteWithBuffer(buffer, 0, count, 2);
					if (IsReadOnly)
					{
						if (attemptCount >= 3)
						{
							this.LogInfo(DaemonDataSourceFactory.ResolveName('\u000C', 3, 1485138189, typeof(FtpPseudoTable)), MelmeTro.core.MIMEPart.DecodeText(null, 7, '\u0096', 278934599));
						}
						WriteBlocks(DeferredResult.CrLf, 1);
					}
				}
			}
			catch (Exception e)
			{
				// Any read or write failure becomes code 151 with the stream's name in the
				// message.
				string message = EvdeFen.Functions.MINUTE.ConcatenateValues<string, string, string, string>(MelmeTro.Formatters.toitalic.DecodeText(991514920, 'Þ', 5), name, MelmeTro.core.MIMEPart.DecodeText(null, 7, '¶', 278957397), ProtocolException.FormatException(e), 'J', 'V');
				throw new ProtocolException(e, 151, message);
			}
			finally
			{
				if (closeStream)
				{
					// Errors from Close are swallowed so they cannot replace an exception already
					// propagating from the try block.
					try
					{
						source.Close();
					}
					catch (IOException)
					{
					}
				}
			}
		}
	}
}
