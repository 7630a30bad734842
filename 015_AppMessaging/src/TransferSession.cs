/*
 * Runs a text command and reply exchange over a proxied socket and moves file or stream data
 * alongside it. Commands go out as UTF-8 bytes through WriteChunk. WaitForResponse then pumps the
 * connection until a reply has been cut out of ReadBuffer at the terminator from GetSendBuffer and
 * stored in ResponseText. Outgoing content comes from InputStream when one is set, otherwise from
 * a file path, and is copied in buffer-sized chunks through WriteChunk. Data bound for local
 * storage goes through WriteToStreamOrFile to OutputStream or to the file opened by
 * OpenFileForWrite, and CloseStreams releases those destinations. Progress counts flow from
 * RaiseReserved into OnDataChunk.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace App.Messaging
{
	internal class TransferSession : ProxySocketClient
	{
		internal TransferSession(object owner, object eventSink) : this(owner, null, eventSink)
		{
		}

		/// <summary>
		/// ProcessPeriod(60) is applied to every new session. The socket may be null, which is what
		/// the shorter constructor passes.
		/// </summary>
		internal TransferSession(object owner, Socket socket, object eventSink) : base(owner, socket, eventSink)
		{
			this.ProcessPeriod(60);
			this.y(true);
		}

		internal static string CombineKeys(string first, string second)
		{
			return StringUtilities.CombinePath(first, second);
		}

		/// <summary>
		/// Uses the firewall type when it is non-zero. Otherwise it picks 2 when the remote port
		/// equals ExpectedCode and 1 when it does not. For example, with ExpectedCode 5000, remote
		/// port 5000 gives 2 and port 5001 gives 1.
		/// </summary>
		internal override void UpdateSslMode()
		{
			this.sslMode = this.GetFirewallType();
			if (this.sslMode == 0)
			{
				this.sslMode = ((this.GetRemotePort() == this.ExpectedCode) ? 2 : 1);
			}
		}

		/// <summary>
		/// Returns ProgressPercent, the same field that SetProgress writes.
		/// </summary>
		public int GetConnectionTimeout()
		{
			return this.ProgressPercent;
		}

		public virtual void SetProgress(int n)
		{
			this.ProgressPercent = n;
		}

		/// <summary>
		/// Returns the last captured reply, or an empty string while none is held.
		/// </summary>
		public string GetNtlmSpn()
		{
			if (this.ResponseText == null)
			{
				return "";
			}
			return this.ResponseText;
		}

		public string GetTargetPath()
		{
			return this.TargetPath;
		}

		/// <summary>
		/// Null is stored as an empty string. A non-empty path clears OutputStream, because
		/// WriteToStreamOrFile prefers a set stream and would otherwise ignore the path.
		/// </summary>
		public void SetTargetPath(string path)
		{
			this.TargetPath = StringUtilities.NullToEmpty(path);
			if (this.TargetPath.Length != 0)
			{
				this.OutputStream = null;
			}
		}

		public ByteStream2 GetTls13SignatureAlgorithms()
		{
			return this.OutputStream;
		}

		/// <summary>
		/// Does not clear TargetPath. If both are set, the stream wins in WriteToStreamOrFile.
		/// </summary>
		public void SetOutputStream(ByteStream2 stream)
		{
			this.OutputStream = stream;
		}

		public string GetSourcePath()
		{
			return this.SourcePath;
		}

		/// <summary>
		/// Follows the same rule as SetTargetPath: a non-empty path drops InputStream.
		/// SendFileOrStream and GetAutoSend would otherwise use the stream before the path.
		/// </summary>
		public void SetSourcePath(string path)
		{
			this.SourcePath = StringUtilities.NullToEmpty(path);
			if (this.SourcePath.Length != 0)
			{
				this.InputStream = null;
			}
		}

		public ByteStream2 GetInputStream()
		{
			return this.InputStream;
		}

		public void SetInputStream(ByteStream2 stream)
		{
			this.InputStream = stream;
		}

		internal void GetTls13DheGroups()
		{
			this.cM();
			this.Gi = 1;
		}

		/// <summary>
		/// Sends the bytes, then blocks until a reply is stored.
		/// </summary>
		internal void SendBytes3(byte[] data)
		{
			this.SendBuffer(data, 1);
			this.WaitForResponse();
		}

		internal void SendCommand(string command, string suffix)
		{
			this.SendFormatted(command, null, suffix);
		}

		/// <summary>
		/// Builds command, then a space and argument when argument is non-empty, then suffix. For
		/// example, "LIST", "dir" and "\r\n" give "LIST dir\r\n", while a null or empty argument
		/// gives "LIST\r\n".
		/// </summary>
		internal void SendFormatted(string command, string argument, string suffix)
		{
			if (command != null)
			{
				if (argument != null && argument.Length > 0)
				{
					command = command + " " + argument;
				}
				this.SendText(command + suffix);
			}
			// Waits even when command is null, so a caller can read a reply without sending
			// anything.
			this.WaitForResponse();
		}

		internal void SendEncodedText(string text, int mode)
		{
			this.SendBuffer(StringUtil2.GetUtf8Bytes(text), mode);
		}

		internal void SendText(string text)
		{
			this.SendTextTo(text, null);
		}

		/// <summary>
		/// With a null target the bytes go to the connection; with a stream target the stream
		/// receives them instead.
		/// </summary>
		internal void SendTextTo(string text, ByteStream2 target)
		{
			this.QueueBytesTo(StringUtil2.GetUtf8Bytes(text), 1, target);
		}

		internal void SendRaw(byte[] data)
		{
			this.SendBuffer(data, 1);
		}

		private void SendBuffer(byte[] data, int mode)
		{
			this.WriteChunk(data, 0, data.Length, mode, null);
		}

		internal void QueueBytesTo(byte[] data, int mode, ByteStream2 target)
		{
			this.WriteChunk(data, 0, data.Length, mode, target);
		}

		/// <summary>
		/// Writes count bytes from offset either to target or, when target is null, through x with
		/// the given mode.
		/// </summary>
		internal void WriteChunk(byte[] data, int offset, int count, int mode, ByteStream2 target)
		{
			if (target != null)
			{
				try
				{
					target.Write(data, offset, count);
					if (mode != 1)
					{
						// Only target writes with a mode other than 1 report progress through
						// RaiseReserved.
						this.RaiseReserved(count, data);
					}
					return;
				}
				catch (IOException ex)
				{
					// An IOException from the target becomes a MailException with FileWriteError
					// and the original message.
					throw new MailException(PlatformInfo.FileWriteError, ex.Message);
				}
			}
			this.x(data, offset, count, mode);
		}

		/// <summary>
		/// Under SyncRoot, and only when not connected, this turns sending off and empties
		/// ReadBuffer, then calls Process(true, true). Emptying ReadBuffer keeps TryReceive from
		/// matching bytes left over from an earlier exchange.
		/// </summary>
		internal void GetKerberosLog()
		{
			lock (this.SyncRoot)
			{
				if (!this.IsConnected())
				{
					this.SetSendEnabled(false);
					this.ReadBuffer.Reset();
					this.Process(true, true);
				}
			}
		}

		/// <summary>
		/// Turns sending on and calls NN under the lock until the connection reports closed. The
		/// loop body runs at least once, even when the connection is already closed.
		/// </summary>
		internal void GetDataFlag()
		{
			lock (this.SyncRoot)
			{
				this.SetSendEnabled(true);
				do
				{
					((ArchiveEntryBase)this).NN();
				}
				while (this.IsConnected());
			}
		}

		/// <summary>
		/// Returns the header ending in exactly one CRLF, cut at the first blank line. For example,
		/// "A: 1" becomes "A: 1\r\n\r\n", which is cut at index 4 plus 2, giving "A: 1\r\n". A
		/// header ending in "\r" gets only "\n\r\n". For "A\r\n\r\nB", the earlier blank line wins
		/// and the result is "A\r\n". Null or empty input gives "".
		/// </summary>
		protected internal static string EnsureHeaderTerminator(string header)
		{
			if (header == null || header.Length == 0)
			{
				return "";
			}
			string text = header.EndsWith("\r") ? (header + "\n\r\n") : (header + "\r\n\r\n");
			int num = text.IndexOf("\r\n\r\n");
			return StringHelper.Substring(text, 0, num + 2);
		}

		/// <summary>
		/// Passes payload through a ByteEncoder and hashes the encoder's output with an Md5Hasher
		/// keyed by the bytes of key. It then writes prefix, a space and the digest as lowercase
		/// hex into the encoder, and returns the encoder's final bytes.
		/// </summary>
		internal byte[] SignPayload(byte[] payload, string prefix, string key)
		{
			ByteEncoder encoder = new ByteEncoder(null, this.SyncRoot);
			encoder.yI = 1;
			encoder.Wr(false);
			encoder.y(payload);
			encoder.H();
			Md5Hasher hasher = new Md5Hasher(StringUtilities.ToBytes(key));
			string text = "";
			byte[] array = hasher.ComputeHash(encoder.M());
			for (int i = 0; i < array.Length; i++)
			{
				// ToHexUpper followed by ToLower gives lowercase hex, and a single digit gets a
				// leading zero. For example, byte 0x0A gives "a" and then "0a", and 0xFF gives
				// "ff".
				string text2 = StringUtilities.ToHexUpper((int)(array[i] & byte.MaxValue)).ToLower();
				text += ((text2.Length == 1) ? ("0" + text2) : text2);
			}
			encoder.s(StringUtilities.ToBytes(prefix + " " + text));
			encoder.p();
			return encoder.d();
		}

		/// <summary>
		/// True when received data has somewhere to go, either a stream or a non-empty target path.
		/// </summary>
		protected internal bool GetTls12SignatureAlgorithms()
		{
			return this.OutputStream != null || this.TargetPath.Length != 0;
		}

		/// <summary>
		/// Returns the number of bytes left to send. For a stream this is the length minus the
		/// current position, with Available() as the fallback when that fails, and 0 on any other error. A
		/// source path that does not exist raises an error. With no source set, it returns 0.
		/// </summary>
		protected internal long GetAutoSend()
		{
			if (this.InputStream != null)
			{
				try
				{
					try
					{
						Stream stream = this.InputStream.BaseStream;
						return stream.Length - stream.Position;
					}
					catch (IOException)
					{
					}
					// Reached only when Length or Position on the base stream throws IOException.
					// Other exceptions, here or from Available, go to the outer catch and give 0.
					return this.InputStream.Available();
				}
				catch (Exception)
				{
					return 0L;
				}
			}
			if (this.SourcePath != null && this.SourcePath.Length > 0)
			{
				CommandDetector file = new CommandDetector(this.SourcePath);
				if (!file.Exists())
				{
					throw new MailException(PlatformInfo.FileOpenError, "Specified file does not exist.");
				}
				return file.Length;
			}
			return 0L;
		}

		/// <summary>
		/// Opens TargetPath to write from offset. With offset 0, any existing file is deleted first
		/// so writing starts from nothing. A positive offset leaves the file in place and is passed
		/// on to the opened handle.
		/// </summary>
		protected internal virtual void OpenFileForWrite(long offset)
		{
			try
			{
				if (offset == 0L)
				{
					CommandDetector file = new CommandDetector(this.TargetPath);
					if (file.Exists())
					{
						file.Delete();
					}
				}
				this.outputFile = new FileSourceBase(this.TargetPath, "w");
				this.outputFile.v(offset);
				if (offset > 0L)
				{
					this.outputFile.A(offset);
				}
			}
			catch (IOException)
			{
				MailException e = new MailException(PlatformInfo.FileWriteError, "Cannot open/write file \"" + this.TargetPath + "\".");
				// ErrorAction decides the outcome: 0 throws, 1 hands the error to ReportMailError
				// and returns, and any other value drops it silently.
				switch (this.ErrorAction)
				{
				case 0:
					throw e;
				case 1:
					((PlatformInfo)this).ReportMailError(e);
					break;
				default:
					return;
				}
			}
		}

		protected internal void WriteWithTrailer(byte[] data, byte[] trailer)
		{
			this.WriteToStreamOrFile(data, 0, data.Length, trailer);
		}

		/// <summary>
		/// OutputStream takes priority over outputFile; with neither set, the data is not written
		/// anywhere. The trailer follows the data only when it is non-empty, and it must not be
		/// null. On a write failure, both destinations are closed before the MailException is
		/// thrown.
		/// </summary>
		protected internal void WriteToStreamOrFile(byte[] data, int offset, int count, byte[] trailer)
		{
			if (this.OutputStream != null)
			{
				try
				{
					this.OutputStream.Write(data, offset, count);
					if (trailer.Length != 0)
					{
						this.OutputStream.WriteBytes(trailer);
					}
					return;
				}
				catch (IOException)
				{
					this.CloseStreams();
					throw new MailException(PlatformInfo.FileWriteError, "Cannot write to local stream.");
				}
			}
			if (this.outputFile != null)
			{
				try
				{
					this.outputFile.w(data, offset, count);
					if (trailer.Length != 0)
					{
						this.outputFile.B(trailer);
					}
				}
				catch (IOException)
				{
					this.CloseStreams();
					throw new MailException(PlatformInfo.FileWriteError, "Cannot write file \"" + this.TargetPath + "\".");
				}
			}
		}

		/// <summary>
		/// OutputStream is closed and cleared only when GetCloseStreamAfterTransfer is true;
		/// otherwise it stays set. The file handle is always released and set to null. Close errors
		/// are ignored, and the finally blocks clear the fields even when closing fails.
		/// </summary>
		protected internal void CloseStreams()
		{
			if (this.OutputStream != null && this.GetCloseStreamAfterTransfer())
			{
				try
				{
					this.OutputStream.Close();
				}
				catch (IOException)
				{
				}
				finally
				{
					this.OutputStream = null;
				}
			}
			if (this.outputFile != null)
			{
				try
				{
					this.outputFile.A();
				}
				catch (IOException)
				{
				}
				finally
				{
					this.outputFile = null;
				}
			}
		}

		protected internal void SendFile(string path, int mode, int encoding, bool flag)
		{
			this.SendFileOrStream(path, mode, encoding, flag, null);
		}

		/// <summary>
		/// A set InputStream takes precedence over path.
		/// </summary>
		protected internal void SendFileOrStream(string path, int mode, int encoding, bool flag, ByteStream2 target)
		{
			if (this.InputStream == null)
			{
				this.SendFileThrough(path, mode, encoding, flag, target);
				return;
			}
			this.SendStreamWithCleanup(this.InputStream, mode, encoding, flag, target);
		}

		protected internal void SendLocalFile(string path, int mode, int encoding, bool flag)
		{
			this.SendFileThrough(path, mode, encoding, flag, null);
		}

		/// <summary>
		/// Opens path, wraps it in DotStuffedStream when encoding is 1, and sends it. Any
		/// IOException that escapes the send is also reported here, as a FileOpenError naming the
		/// path.
		/// </summary>
		protected internal void SendFileThrough(string path, int mode, int encoding, bool flag, ByteStream2 target)
		{
			ByteStream2 stream = null;
			try
			{
				stream = new FileContentStream(path);
				if (encoding == 1)
				{
					stream = new DotStuffedStream(stream);
				}
				this.SendStreamWithCleanup(stream, mode, encoding, flag, target);
			}
			catch (IOException)
			{
				throw new MailException(PlatformInfo.FileOpenError, "Cannot open file \"" + path + "\".");
			}
			finally
			{
				// The stream is still null if opening failed. The exception Close then raises is
				// swallowed, along with any other close error.
				try
				{
					stream.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		protected internal void SendStream(ByteStream2 source, int mode, int encoding, bool flag)
		{
			this.SendStreamWithCleanup(source, mode, encoding, flag, null);
		}

		/// <summary>
		/// When no InputStream is configured, source is closed afterwards, even on failure; the
		/// same happens when close-after-transfer is on. Otherwise a configured InputStream is left
		/// open for later use.
		/// </summary>
		protected internal void SendStreamWithCleanup(ByteStream2 source, int mode, int encoding, bool flag, ByteStream2 target)
		{
			try
			{
				this.CopyStream(source, mode, target);
			}
			finally
			{
				if (this.InputStream == null || this.GetCloseStreamAfterTransfer())
				{
					try
					{
						source.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void CopyStream(ByteStream2 source, int mode, ByteStream2 target)
		{
			// Uses a buffer of GetOutBufferSize bytes, or PlatformInfo.DefaultBufferSize when that
			// size is 0.
			byte[] array = new byte[(this.GetOutBufferSize() == 0) ? PlatformInfo.DefaultBufferSize : this.GetOutBufferSize()];
			for (;;)
			{
				int num;
				try
				{
					num = source.Read(array, 0, array.Length);
				}
				catch (IOException ex)
				{
					throw new MailException(305, ex.Message);
				}
				// End of input is signalled by -1 from Read, not 0. Each read is forwarded through
				// WriteChunk with the same mode and target.
				if (num == -1)
				{
					break;
				}
				this.WriteChunk(array, 0, num, mode, target);
			}
		}

		internal bool TryReceive()
		{
			return this.TryReadResponse(true);
		}

		/// <summary>
		/// Looks for the terminator from GetSendBuffer in ReadBuffer. When the terminator is found
		/// and capture is true, the text before it becomes ResponseText, and the text plus the
		/// terminator is dropped. For example, with "250 OK\r\nX" and terminator "\r\n", num is 6,
		/// ResponseText is "250 OK", 8 bytes are removed and "X" remains. With capture false, the
		/// method only reports whether a reply is present.
		/// </summary>
		internal bool TryReadResponse(bool capture)
		{
			int num = -1;
			int num2 = 0;
			byte[] terminator = this.GetSendBuffer();
			// With an empty terminator nothing is ever found, so the method returns false.
			if (terminator.Length != 0)
			{
				num = this.ReadBuffer.Find(terminator);
				num2 = terminator.Length;
			}
			if (!(num == -1) && capture)
			{
				byte[] array = this.ReadBuffer.ToArray();
				this.ResponseText = this.DecodeText(array, 0, num);
				this.ReadBuffer.DropRange(0, num + num2);
			}
			return !(num == -1);
		}

		internal virtual void WaitForResponse()
		{
			((PlatformInfo)this).ClearError();
			this.ResponseText = null;
			// A reply that is already complete in ReadBuffer is taken without touching the socket.
			if (this.ReadBuffer.CountBytes() > 0 && this.TryReceive())
			{
				return;
			}
			this.SetSendEnabled(true);
			this.ProcessTimeout(0);
			// RaiseDataReceived sets ResponseText, and NN is repeated until that has happened or
			// the connection is gone.
			while (this.ResponseText == null)
			{
				if (!this.IsConnected())
				{
					// A stored session error is rethrown in preference to the generic "Connection
					// closed" error.
					if (((PlatformInfo)this).pendingMailError != null)
					{
						throw ((PlatformInfo)this).pendingMailError;
					}
					throw new MailException(ProxySocketClient.ErrorGeneral, "Connection closed.");
				}
				else
				{
					((ArchiveEntryBase)this).NN();
				}
			}
		}

		/// <summary>
		/// Locked single pass: at most one NN call, after which ResponseText may still be null.
		/// Sending is turned back off before the lock is released.
		/// </summary>
		internal virtual void WaitForResponseLocked()
		{
			lock (this.SyncRoot)
			{
				((PlatformInfo)this).ClearError();
				this.ResponseText = null;
				if (this.ReadBuffer.CountBytes() <= 0 || !this.TryReceive())
				{
					this.SetSendEnabled(true);
					((ArchiveEntryBase)this).NN();
					this.SetSendEnabled(false);
				}
			}
		}

		/// <summary>
		/// Overridable hook that turns reply bytes into a string; both reply paths go through it.
		/// </summary>
		protected internal virtual string DecodeText(byte[] data, int offset, int count)
		{
			return StringUtilities.GetString(data, offset, count);
		}

		public override void RaiseDataReceived(byte[] data, bool complete)
		{
			// Fast path: with nothing buffered, a chunk flagged complete is the whole reply, and
			// no terminator search is done.
			if (this.ReadBuffer.CountBytes() == 0 && complete)
			{
				this.ResponseText = this.DecodeText(data, 0, data.Length);
				this.SetSendEnabled(false);
				return;
			}
			this.ReadBuffer.AppendBytes(data);
			if (complete)
			{
				// A complete chunk gets the terminator appended, so TryReceive can cut out the
				// last reply even without one in the data.
				this.ReadBuffer.AppendString(StringUtilities.ToText(this.GetSendBuffer()));
			}
			// Sending is turned off once a reply has been stored in ResponseText.
			if (this.TryReceive())
			{
				this.SetSendEnabled(false);
			}
		}

		public override void RaiseReserved(int count, byte[] data)
		{
			// Progress stops accumulating while a mail error is pending. Otherwise count is added
			// to the running total, and OnDataChunk receives code 0 with the new total.
			if (((PlatformInfo)this).pendingMailError == null)
			{
				this.BytesTransferred += (long)count;
				this.OnDataChunk(0, this.BytesTransferred, data);
			}
		}

		/// <summary>
		/// Returns -1 when done exceeds total. A total of 0 with done at 0 counts as complete and
		/// gives 100. For example, done 50 and total 200 gives 25.
		/// </summary>
		internal static int CalculatePercent(long done, long total)
		{
			if (done > total)
			{
				return -1;
			}
			if (total == 0L)
			{
				return 100;
			}
			// Integer division truncates: for example, done 1 and total 3 give 33.
			return (int)(done * 100L / total);
		}

		public override void RaiseError(int code, string message)
		{
		}

		public virtual void OnReplyMessage(int code, string message)
		{
		}

		public virtual void OnStarted(int code)
		{
		}

		public virtual void OnBlockReceived(int code, long position, byte[] data, int offset, int count)
		{
			// Copies just the offset and count slice, so overrides of OnDataChunk get an array of
			// exactly that length.
			this.OnDataChunk(code, position, StringUtilities.CopyRange(data, offset, count));
		}

		public virtual void OnDataChunk(int code, long position, byte[] data)
		{
		}

		public virtual void OnFinished(int code)
		{
		}

		protected internal const int ModeDefault = 0;

		/// <summary>
		/// In WriteChunk, mode 1 writes to a target stream skip RaiseReserved.
		/// </summary>
		protected internal const int ModeAlternate = 1;

		/// <summary>
		/// Null while a reply is awaited. WaitForResponse resets it, and the receive paths fill it.
		/// </summary>
		protected internal string ResponseText;

		protected internal ByteStream2 InputStream;

		/// <summary>
		/// In OpenFileForWrite, 0 throws open failures, 1 reports them, and other values ignore
		/// them.
		/// </summary>
		protected internal int ErrorAction;

		protected internal ByteStream2 OutputStream;

		/// <summary>
		/// Set by OpenFileForWrite and used by WriteToStreamOrFile when no OutputStream is set.
		/// CloseStreams clears it.
		/// </summary>
		private FileSourceBase outputFile;

		protected internal int ProgressPercent;

		/// <summary>
		/// The running total that RaiseReserved passes to OnDataChunk.
		/// </summary>
		internal long BytesTransferred;

		/// <summary>
		/// Compared with the remote port in UpdateSslMode.
		/// </summary>
		internal int ExpectedCode;

		/// <summary>
		/// Holds received bytes that have not yet formed a complete reply.
		/// </summary>
		protected internal ByteBuffer5 ReadBuffer = new ByteBuffer5();

		protected internal string SourcePath = "";

		/// <summary>
		/// The setters map null to an empty string, and GetTls12SignatureAlgorithms reads its
		/// Length without a null check.
		/// </summary>
		protected internal string TargetPath = "";

		protected internal ProgressTracker2[] ProgressTrackers = new ProgressTracker2[]
		{
			new ProgressTracker2(),
			new ProgressTracker2()
		};

		protected internal static byte[] SpaceBytes = StringUtilities.ToBytes(" ");

		protected internal static byte[] DashBytes = StringUtilities.ToBytes("-");
	}
}
