/*
 * Sends a request body over the socket transfer and then reads the reply. ReceiveContent checks
 * the status text for a matching entry; when none matches it hands the work to WriteRequestBody,
 * otherwise it sends any buffered bytes, an attached stream or a file through WriteChunks, waits
 * until the state check stops passing, and reads until a header is present before calling
 * ExecuteCommand. CopyStream copies a ByteStream block by block into WriteBlock, adding a count
 * line before each block and CRLF after it when IsOpen3 is set.
 */
namespace DataAccess
{
	using MelmeTro.core;
	using MelmeTro.Formatters;
	using nsoftware.IPWorks;
	using EvdeFen.Sql;
	using System;
	using System.Collections;
	using System.IO;
	using MelmeTro;

	internal partial class ChunkedStreamWriter : SocketTransfer
	{
		/// <summary>
		/// Parameter a is the statement text, which Signature replaces when its ParseOrLength
		/// result is positive; b asks for a length to be announced.
		/// </summary>
		protected internal void ReceiveContent(string a, bool b)
		{
			bool c;
			string[] d;
			long g;
			bool f;
			NextMonthRange2.ClearList<ArrayList>(Connection, '\u0093', 226);
			Buffer6.Reset();
			if (!this.IsStateComplete())
			{
				this.EmitStatement(a);
			}
			if (execmodel.ExistsExecutor.ParseOrLength<string>(this.Signature, '̎', '̺') > 0)
			{
				a = this.Signature;
			}
			if (!this.IsStateComplete())
			{
				if (!SecureChannel.isInitialized)
				{
					// Bit value 4 is set only for the PumpWorker call, and the finally block
					// clears it again even if PumpWorker throws.
					Flags |= 4;
				}
				try
				{
					base.PumpWorker();
					if (reader.HasHeader)
					{
						reader.Align.ႠႤႥ();
					}
				}
				finally
				{
					Flags &= -5;
				}
			}
			// c becomes true if any part of the split status text matches the resolved name; empty
			// status text leaves it false.
			c = false;
			if (execmodel.ExistsExecutor.ParseOrLength<string>(((ProtocolSession2)this).GetStatusText(), 'β', 'Ά') > 0)
			{
				this.ႭႣႰ(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(3, 1116061683, 4), ((ProtocolSession2)this).GetStatusText(), 890, 876), MelmeTro.core.ConnectionOption.DecodeString(7, 1116035863, 1));
			}
			d = StringDecoder.SplitStringSimple(((ProtocolSession2)this).GetStatusText(), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675265673));
			for (int e = 0; e < d.Length; e++)
			{
				if (SmpSessionTable.KeysEqual<string, string>(d[e], DaemonDataSourceFactory.ResolveName('\u009F', 3, 1485174846, typeof(MelmeTro.core.BulkTransferResult)), '͇', '̩'))
				{
					c = true;
				}
			}
			// With no match, the request goes through WriteRequestBody instead, but only after
			// both checks pass; either failure throws code 161.
			if (!c)
			{
				if (!IsAuthenticated3)
				{
					throw new AppException(161, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'ó', 278934531));
				}
				if (!base.ThrowPendingError())
				{
					throw new AppException(161, MelmeTro.Formatters.toitalic.Ⴃ(991516194, 'M', 3));
				}
				FireSSLStatus(ResponseParser.DecodeStringFromTable(4, 851922097, '\u0088'));
				AuthToken = MelmeTro.core.ConnectionOption.DecodeString(14, 1116017359, 0);
				WriteRequestBody(a, b);
				return;
			}
			this.SetHandshakeState(false);
			this.SetPayload(DataChannelBase.EmptyBytes);
			f = false;
			try
			{
				if (!reader.Align.ႠႨ())
				{
					reader.Align.ႠႤႤ();
				}
				if (IsOpen3)
				{
					this.SetBufferingEnabled(true);
				}
				// Example: with b set, an executor present, GetActive() returning 100 and a
				// 20-byte buffer, g is 120; otherwise g stays 0, and the record list is told so
				// through g == 0L.
				g = 0L;
				if (b && this.HasExecutor())
				{
					g = base.GetActive() + buffer.Length;
				}
				ArrayList h = this.BuildRecordList(a);
				reader.Align.ႠႤ(h as ItemList, g == 0L);
				if (g > 0L)
				{
					this.ႭႣႰ(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ReturnValueCommand.DecodeTableEntry(1079428822, 14, 7, 2L), (object)g, 'ʈ', 730), MelmeTro.core.ConnectionOption.DecodeString(8, 1116035863, 1));
					// The announced length is stored in the first slot and Position restarts at 0
					// before any bytes are written.
					Slots[0].Ⴓ = g;
					Position = 0L;
				}
				// A body is streamed in chunked mode, when a pending source stream is attached, or
				// when a length was announced; otherwise only the disabled flag can raise progress.
				f = IsOpen3 || base.Next != null || g > 0L;
				if (f)
				{
					// Progress starts at 0 when Command gives no positive ParseOrLength result, or
					// when isDisabled is set.
					if (execmodel.ExistsExecutor.ParseOrLength<string>(Command, 'K', '\u007F') == 0 || isDisabled)
					{
						this.OnProgress(0);
					}
					if (buffer.Length != 0)
					{
						this.ႭႣႰ(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '(', 278934584), MelmeTro.core.ConnectionOption.DecodeString(12, 1116035858, 4));
						WriteChunks(new MemoryWrapper(buffer), ResponseParser.DecodeStringFromTable(0, 851922151, 'C'), true);
					}
					if (base.Next != null)
					{
						WriteChunks(base.Next, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675231704), isConnected);
						if (isConnected)
						{
							// The attached stream is detached only when isConnected, which is also
							// the last argument passed to WriteChunks.
							base.Next = null;
						}
					}
					else if (FilePath != null && execmodel.ExistsExecutor.ParseOrLength<string>(FilePath, 'ǯ', 'Ǜ') > 0)
					{
						try
						{
							WriteChunks(new BufferedStreamWrapper(new FileBuffer(FilePath)), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0083', 278933765), true);
						}
						catch (IOException ex)
						{
							// Only IOException from the file path is rewrapped here, with code 151
							// and the exception message added.
							throw new AppException(ex, 151, QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(EmptyTextFormatterD), 8, 1094132973), AppException.GetMessage(ex), 411, 397));
						}
					}
					reader.Align.ႷႥ(null, 0, 0, true);
				}
				else if (isDisabled)
				{
					this.OnProgress(0);
				}
				this.ႭႣႰ(MelmeTro.Formatters.toitalic.Ⴃ(991516182, '>', 6), MelmeTro.core.ConnectionOption.DecodeString(12, 1116035870, 8));
				this.SetTransportEnabled(true);
				// Stops when the state check fails or Attempts2 reaches exactly 4.
				while (this.IsStateComplete() && Attempts2 != 4)
				{
					this.ႭႣႳ();
				}
			}
			catch (Exception ex)
			{
				// Every exception from the send phase is wrapped again, including AppException
				// values thrown above.
				throw new AppException(ex);
			}
			try
			{
				// No attempt limit applies here; the loop runs until reader.HasHeader is true.
				while (true)
				{
					reader.Align.ႠႤႠ();
					if (reader.HasHeader)
					{
						break;
					}
					reader.Align.ႠႤႥ();
				}
				this.ExecuteCommand();
			}
			finally
			{
				// OnEnd(0) runs even when reading or ExecuteCommand throws, paired with the
				// earlier OnProgress(0) conditions.
				if ((f && Command.Length == 0) || isDisabled)
				{
					this.OnEnd(0);
				}
			}
		}

		private void CopyStream(ByteStream a, string b, bool c)
		{
			int d = 0;
			byte[] e;
			try
			{
				try
				{
					// The buffer is 8192 bytes unless IsOpen3 is set and reader.End is positive,
					// in which case reader.End sizes it.
					if (!IsOpen3 || reader.End <= 0)
					{
						e = new byte[8192];
					}
					else
					{
						e = new byte[reader.End];
						this.ႭႣႰ(MelmeTro.Formatters.toitalic.Ⴃ(991516243, 'x', 2), MelmeTro.core.ConnectionOption.DecodeString(15, 1116035863, 1));
					}
					// Reading ends at the first Read result of 0 or less; each block of d bytes is
					// written whole.
					while ((d = a.Read(e, 0, e.Length)) > 0)
					{
						if (IsOpen3)
						{
							if (this.Port4 >= 3)
							{
								this.ႭႣႠ(QueryPreparationStatement.ConcatenateValues<string, string>(StringDecoder.IntToLabel(d), DaemonDataSourceFactory.ResolveName('í', 5, 1485138187, typeof(ExtendedItemBuilder)), 294, 304), MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0081', 278934600));
							}
							// In IsOpen3 mode each block is preceded by a line built from its byte
							// count d and followed by CRLF.
							base.SendEncodedText(QueryPreparationStatement.ConcatenateValues<string, string>(StringDecoder.IntToLabel(d), DaemonDataSourceFactory.ResolveName('*', 8, 1485138182, typeof(MelmeTro.core.DB2Dialect)), 523, 541), 1);
						}
						if (this.Port4 >= 3)
						{
							this.ႭႣႠ(StringDecoder.DecodeRange(e, 0, d), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ß', 278934599));
						}
						this.WriteBlock(e, 0, d, 2);
						if (IsOpen3)
						{
							if (this.Port4 >= 3)
							{
								this.ႭႣႠ(DaemonDataSourceFactory.ResolveName('\u009A', 8, 1485138182, typeof(InMemoryDataModel)), MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'p', 278934600));
							}
							WriteAll(DataChannelBase.CrLfBytes, 1);
						}
					}
				}
				catch (Exception ex)
				{
					// Any copy failure becomes code 151 with the label b and the cause's message
					// in the text.
					object message = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991514917, 'ý', 8), b, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '<', 278957399), AppException.GetMessage(ex), 'ρ', 'ϝ');
					throw new AppException(ex, 151, message as string);
				}
			}
			finally
			{
				// The source is closed only when c is true, and an IOException from closing is
				// ignored so it cannot replace an earlier error.
				if (c)
				{
					try
					{
						a.CloseStream();
					}
					catch (IOException)
					{
					}
				}
			}
		}
	}
}
