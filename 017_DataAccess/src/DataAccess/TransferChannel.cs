/*
 * Runs a line-oriented transfer channel over BufferedDataStream, both reading protocol text and
 * writing transferred data. Incoming bytes reach WriteBlock, gather in ReceiveBuffer, and
 * FlushBuffer cuts complete terminator-ended lines into DecodedText; ThrowPending and
 * IsTransportReady wait on or drain those lines. Outgoing text and bytes all end in WriteChunk,
 * which writes either to an explicit target stream or through WriteWithBuffer. Received data goes
 * to OutputStream if set, else to outputFile, which SetPosition5 opens at a resume offset and
 * GetText closes.
 */
using System;

namespace DataAccess
{
	internal class TransferChannel : BufferedDataStream
	{
		/// <summary>
		/// Both arrays are filled once by the static constructor and shared by every instance.
		/// </summary>
		protected internal static byte[] HeaderBytes;
		protected internal static byte[] TrailerBytes;

		/// <summary>
		/// Holds bytes received but not yet split into lines; FlushBuffer removes each consumed
		/// line from the front.
		/// </summary>
		protected internal ByteBuffer2 ReceiveBuffer;
		/// <summary>
		/// Holds the last complete decoded line; ThrowPending and IsTransportReady clear it first,
		/// so a non-null value means a new line arrived.
		/// </summary>
		protected internal string DecodedText;
		/// <summary>
		/// When set, GetCount measures the remaining length from this stream instead of from
		/// LocalPath.
		/// </summary>
		protected internal MelmeTro.core.j2cs.CoreStream InputStream;
		protected internal string LocalPath;
		protected internal string SourceName;
		/// <summary>
		/// Chooses what SetPosition5 does when the file fails to open: 0 throws, 1 reports via
		/// ReportError, any other value continues without an error.
		/// </summary>
		protected internal int RetryCount3;
		/// <summary>
		/// Takes precedence over outputFile in WriteWithTrailer.
		/// </summary>
		protected internal MelmeTro.core.j2cs.CoreStream OutputStream;

		/// <summary>
		/// Opened by SetPosition5 and closed and nulled by GetText.
		/// </summary>
		private FileHandle outputFile;
		protected internal int BufferSize4;

		/// <summary>
		/// Running total of bytes reported through OnChunk.
		/// </summary>
		internal long Offset5;

		protected internal ProgressTracker2[] Chunks;

		internal int Mode4;

		internal int Status;
		internal string Message;
		internal Base64Writer Options;

		internal string ServerHost;
		internal string UserName5;
		internal string Password;
		internal string Domain;
		internal string AccountId;
		internal string RemoteDirectory;
		internal string RemoteFileName;

		internal bool IsOpen4;
		internal bool IsReady4;

		internal string ResponseCode;
		internal string ResponseText;
		internal string ErrorText;

		internal bool IsSecure;
		internal bool IsAuthenticated;
		internal bool IsCompressed;

		internal ConnectionSettings10 State2;

		internal byte[] Buffer;

		internal string ServerBanner;
		internal string ServerVersion;

		internal long TotalLength;

		internal int BlockIndex;

		internal byte[] Payload5;

		internal int PayloadLength;

		internal int Checksum;

		internal string Protocol;

		internal bool IsClosed;

		/// <summary>
		/// Delegates with a null socket.
		/// </summary>
		internal TransferChannel(object owner, object options) : this(owner, null, options)
		{
		}

		internal TransferChannel(object owner, System.Net.Sockets.Socket socket, object options)
			: base(owner, socket, options)
		{
			ReceiveBuffer = new ByteBuffer2();

			DecodedText = null;
			InputStream = null;
			LocalPath = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0016');
			SourceName = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00b2');
			RetryCount3 = 0;
			OutputStream = null;
			outputFile = null;
			Offset5 = 0;
			{
				ProgressTracker2[] trackers = new ProgressTracker2[2];
				trackers[0] = new ProgressTracker2();
				trackers[1] = new ProgressTracker2();
				Chunks = trackers;
			}
			Mode4 = 0;

			this.SetPosition(60);

			SetBusy(true);
		}

		internal override void UpdateMaxPacketSize()
		{
			// A zero result from IsActive falls back to 2 when the cursor equals Mode4, otherwise
			// 1.
			MaxPacketSize = this.IsActive();

			if (MaxPacketSize == 0)
			{
				MaxPacketSize = this.GetCursor() == Mode4 ? 2 : 1;
			}
		}

		public virtual void SetBufferSize5(int value)
		{
			BufferSize4 = value;
		}

		/// <summary>
		/// Returns SourceName only; nothing is closed here.
		/// </summary>
		public string CloseFile()
		{
			return SourceName;
		}

		public void SetSourceName(string value)
		{
			// When the normalized name gives a nonzero ParseOrLength result, OutputStream is
			// dropped, so WriteWithTrailer writes to the file opened for SourceName instead.
			SourceName = ByteConverter.EnsureText(value);

			if (execmodel.ExistsExecutor.ParseOrLength<string>(SourceName, 'b', 'V') != 0)
			{
				OutputStream = null;
			}
		}

		internal void OpenFile()
		{
			this.Reset2();
			this.State = 1;
		}

		internal void SendText(string text, int mode)
		{
			SendBytes(TextUtility.ႨႤ(text), mode);
		}

		internal void SendString(string text)
		{
			// A null target sends the text through the buffered path in WriteChunk.
			WriteString(text, null);
		}

		internal void WriteString(string text, MelmeTro.core.j2cs.CoreStream target)
		{
			this.WriteBytesTo(TextUtility.ႨႤ(text), 1, target);
		}

		internal void WriteEncoded(byte[] data)
		{
			SendBytes(data, 1);
		}

		private void SendBytes(byte[] data, int mode)
		{
			// The whole array is sent, so data must not be null.
			WriteChunk(data, 0, data.Length, mode, null);
		}

		internal void WriteBytesTo(byte[] data, int mode, MelmeTro.core.j2cs.CoreStream target)
		{
			WriteChunk(data, 0, data.Length, mode, target);
		}

		/// <summary>
		/// With a target, data is written straight to it, and OnChunk reports progress for every
		/// mode except 1; an IOException becomes ProtocolException 304. Without a target,
		/// WriteWithBuffer receives the same range and mode.
		/// </summary>
		internal void WriteChunk(byte[] data, int offset, int count, int mode, MelmeTro.core.j2cs.CoreStream target)
		{
			if (target != null)
			{
				try
				{
					target.Write(data, offset, count);
					if (mode != 1)
					{
						OnChunk(count, data);
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new ProtocolException(304, prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, 'ǖ', 479));
				}
			}
			else
			{
				WriteWithBuffer(data, offset, count, mode);
			}
		}

		internal void GetException()
		{
			object syncRoot;
			// The matching Release on the same object runs in finally, so it happens even if Load
			// throws.
			QueryParser3.Release<object>(syncRoot = CurrentValue, 30, 58);
			try
			{
				// Only a channel that is not open has its dirty state cleared, its receive buffer
				// emptied and Load called.
				if (!this.IsOpen())
				{
					this.ApplyDirtyState(false);
					ReceiveBuffer.ResetBuffer();
					Load(true, true);
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 162, 135);
			}
		}

		/// <summary>
		/// Null or zero-length input returns a fixed default. Otherwise one of two suffixes is
		/// appended, depending on the match, and the result is cut two characters past the first
		/// marker; a marker at index 5 keeps 7 characters, and a missing marker (-1) keeps 1.
		/// </summary>
		protected internal static string TrimToDirectory(string path)
		{
			string combined;
			int index;

			if (path == null || execmodel.ExistsExecutor.ParseOrLength<string>(path, 'Ǝ', 'ƺ') == 0)
			{
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u0019');
			}

			if (StringMatcher3.Matches<string, string>(path, ReturnValueCommand.DecodeTableEntry(1079443482, 4, 1, 3L), 'ϳ', 'Β'))
			{
				combined = QueryPreparationStatement.ConcatenateValues<string, string>(path, ResponseParser.DecodeStringFromTable(3, 851921595, '\u0017'), 281, 271);
			}
			else
			{
				combined = QueryPreparationStatement.ConcatenateValues<string, string>(path, ReturnValueCommand.DecodeTableEntry(1079440681, 22, 4, 12L), 111, 121);
			}

			index = combined.IndexOf(ReturnValueCommand.DecodeTableEntry(1079440685, 11, 0, 14L));

			return (string)MelmeTro.core.j2cs.Converter.GetSubstring(combined, 0, index + 2);
		}

		/// <summary>
		/// True when OutputStream is set; otherwise the result depends on ParseOrLength of
		/// SourceName being nonzero.
		/// </summary>
		protected internal bool UpdateTimeout()
		{
			bool temp_bool = true;

			if (OutputStream == null)
			{
				temp_bool = execmodel.ExistsExecutor.ParseOrLength<string>(SourceName, 'ʢ', 'ʖ') != 0;
			}

			return temp_bool;
		}

		/// <summary>
		/// With InputStream, the result is length minus position, so 1000 and 200 give 800. An
		/// IOException falls back to Available, and any other exception gives 0. Without a stream,
		/// the LocalPath file length is used: a missing file throws 303, and an empty path gives 0.
		/// </summary>
		protected internal long GetCount()
		{
			long result;

			if (InputStream != null)
			{
				try
				{
					try
					{
						System.IO.Stream stream = InputStream.BaseStream;
						result = ExceptionHelper.GetStreamLength<System.IO.Stream>(stream, '\u0080', 'á') - Pkcs1Padder.GetStreamOffset<System.IO.Stream>(stream, 545, 530);
					}
					catch (System.IO.IOException)
					{
						result = InputStream.Available();
					}
				}
				catch (Exception)
				{
					result = 0L;
				}
			}
			else
			{
				if ((LocalPath != null) && (execmodel.ExistsExecutor.ParseOrLength<string>(LocalPath, 'Ώ', 'λ') > 0))
				{
					var localFile = new MelmeTro.core.j2cs.JavaFile(LocalPath);

					if (!localFile.Exists())
					{
						throw new ProtocolException(303, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ö', 278923872));
					}

					result = localFile.Length();
				}
				else
				{
					result = 0L;
				}
			}

			return result;
		}

		protected internal virtual void SetPosition5(long position)
		{
			try
			{
				// Position 0 starts over, so any existing file is deleted first.
				if (position == 0L)
				{
					var existingFile = new MelmeTro.core.j2cs.JavaFile(SourceName);

					if (existingFile.Exists())
					{
						existingFile.Delete();
					}
				}

				outputFile = new FileHandle(SourceName, ReturnValueCommand.DecodeTableEntry(1079453605, 1, 3, position));
				outputFile.Seek(position);

				// A resume truncates the file to exactly position bytes: 4096 cuts it to 4096 and
				// new writes follow from there.
				if (position > 0)
				{
					outputFile.SetLength(position);
				}
			}
			catch (System.IO.IOException)
			{
				var error = new ProtocolException(304, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(13, 1116050143, 0), SourceName, TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockCipherWriter), 3, 1094186478), 'ε', 991));

				switch (RetryCount3)
				{
					case 0:
						throw error;
					case 1:
						ReportError(error);
						break;
				}
			}
		}

		/// <summary>
		/// The trailer must not be null; an empty one is skipped. After a failed write, GetText
		/// closes both outputs before the error is thrown.
		/// </summary>
		protected internal void WriteWithTrailer(byte[] data, int offset, int count, byte[] trailer)
		{
			if (OutputStream != null)
			{
				try
				{
					OutputStream.Write(data, offset, count);

					if (trailer.Length > 0)
					{
						OutputStream.Write(trailer);
					}
				}
				catch (System.IO.IOException)
				{
					this.GetText();
					throw new ProtocolException(304, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 7, 675231817));
				}
			}
			else if (outputFile != null)
			{
				try
				{
					outputFile.Write(data, offset, count);

					if (trailer.Length > 0)
					{
						outputFile.Write(trailer);
					}
				}
				catch (System.IO.IOException)
				{
					this.GetText();
					throw new ProtocolException(304, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(0, 333549363, 'w'), SourceName, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexLeave), 6, 1094186475), 'Ǯ', 388));
				}
			}
		}

		/// <summary>
		/// OutputStream is closed only when GetValue2 is false, and outputFile always; close errors
		/// are ignored and the fields are nulled in finally.
		/// </summary>
		protected internal void GetText()
		{
			if (OutputStream != null && !GetValue2())
			{
				try
				{
					OutputStream.Close();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					OutputStream = null;
				}
			}

			if (outputFile != null)
			{
				try
				{
					outputFile.Close();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					outputFile = null;
				}
			}
		}

		internal bool GetHost()
		{
			return FlushBuffer(true);
		}

		/// <summary>
		/// If 5 bytes are buffered and a 2-byte terminator starts at index 2, the first 2 bytes are
		/// decoded into DecodedText (when decode is true), 4 bytes are removed and 1 remains.
		/// </summary>
		internal bool FlushBuffer(bool decode)
		{
			int index = -1;
			int length = 0;
			byte[] terminator = GetBuffer();

			if (terminator.Length > 0)
			{
				index = ReceiveBuffer.IndexOfInBuffer(terminator);
				length = terminator.Length;
			}

			if (index != -1 && decode)
			{
				DecodedText = DecodeText(ReceiveBuffer.GetBuffer(), 0, index);
			}

			// Consumes the line plus its terminator from the front of the buffer. When no
			// terminator is found, index is -1 and nothing is removed. When the terminator is
			// empty, index stays -1 and length stays 0, so nothing is found and true is never
			// returned.
			if (index != -1)
			{
				ReceiveBuffer.RemoveRange(0, index + length);
			}

			return index != -1;
		}

		/// <summary>
		/// Returns at once if already-buffered bytes hold a line. Otherwise it waits repeatedly
		/// until a line is decoded, and throws PendingException, or error 32000, once the channel
		/// is no longer open.
		/// </summary>
		internal virtual void ThrowPending()
		{
			((DeferredResult)this).ThrowPending();

			DecodedText = null;

			if (ReceiveBuffer.GetPosition() > 0 && GetHost())
			{
				return;
			}

			while (true)
			{
				this.ApplyDirtyState(true);
				this.Wait(0);

				if (DecodedText != null)
				{
					return;
				}

				if (!this.IsOpen())
				{
					throw PendingException ?? new ProtocolException(32000, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 2, 675233437));
				}

				((ConnectionBuffer)this).UpdateTimeout();
			}
		}

		internal virtual void IsTransportReady()
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = CurrentValue, 855, 883);
			try
			{
				((DeferredResult)this).ThrowPending();
				DecodedText = null;

				// Drains every complete buffered line, so DecodedText ends holding the last one.
				if (ReceiveBuffer.GetPosition() > 0)
				{
					while (GetHost())
					{
					}
				}

				this.ApplyDirtyState(true);
				((ConnectionBuffer)this).UpdateTimeout();
				this.ApplyDirtyState(false);
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 32, 5);
			}
		}

		/// <summary>
		/// Virtual, so subclasses can change how received bytes become text.
		/// </summary>
		protected internal virtual string DecodeText(byte[] data, int offset, int count)
		{
			object text = ByteConverter.DecodeTextRange(data, offset, count);
			return (string)text;
		}

		public override void WriteBlock(byte[] data, bool complete)
		{
			// When nothing is buffered and the block is complete, the whole block is decoded
			// directly and skips ReceiveBuffer.
			if (ReceiveBuffer.GetPosition() == 0 && complete)
			{
				DecodedText = DecodeText(data, 0, data.Length);
			}
			else
			{
				ReceiveBuffer.LoadContent(data);

				if (complete)
				{
					ReceiveBuffer.SetTextBytes(ByteConverter.ႠႣ(this.GetBuffer()));
				}

				// With no full line yet, the method returns before ApplyDirtyState(false), so
				// ApplyDirtyState(false) runs only after a line is decoded.
				if (!GetHost())
				{
					return;
				}
			}

			this.ApplyDirtyState(false);
		}

		public override void OnChunk(int count, byte[] data)
		{
			// Progress stops once an exception is pending; otherwise chunks of 512 and 300 bytes
			// raise Offset5 by 812.
			if (PendingException == null)
			{
				Offset5 = Offset5 + count;
				OnDataBlock(0, Offset5, data);
			}
		}

		/// <summary>
		/// Empty hooks that subclasses override to receive events.
		/// </summary>
		public override void OnError(int code, string description)
		{
		}

		public virtual void OnMessage(int code, string text)
		{
		}

		public virtual void OnProgress(int percent)
		{
		}

		public virtual void OnDataChunk(int direction, long position, byte[] data, int offset, int count)
		{
			// Passes a copy of just the given range to OnDataBlock.
			OnDataBlock(direction, position, ByteConverter.SliceBytes(data, offset, count));
		}

		public virtual void OnDataBlock(int direction, long position, byte[] data)
		{
		}

		public virtual void OnCompleted(int code)
		{
		}

		static TransferChannel()
		{
			// Runs once per type: the resolver is registered before the header and trailer bytes
			// are loaded.
			QueryNormalizer2.RegisterResourceResolver();
			HeaderBytes = ByteConverter.LoadDefaultBytes(ReturnValueCommand.DecodeTableEntry(1079453764, 9, 3, 2L));
			TrailerBytes = ByteConverter.LoadDefaultBytes(MelmeTro.core.ConnectionOption.DecodeString(10, 1116017346, 1));
		}
	}
}
