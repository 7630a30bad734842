/*
 * Computes a 128-bit Poly1305 tag over data taken from a supplied stream, from a file named by the
 * input string, or from the bytes held in the output buffer, and reports progress and errors to an
 * owning component. ProcessStream opens the source and feeds each chunk to ComputeMac as a
 * non-final update. It ends with an empty final call that produces the tag. ComputeMac moves a
 * shared Poly1305Authenticator through initial, keyed and finished states, keying it from the
 * 32-byte key buffer on first use. GetMac then reshapes the stored tag according to the flag set
 * through SetAutoFinalize.
 */
using System;
using System.IO;

namespace App.Messaging
{
	internal sealed class Poly1305MacStream : AuthenticatorSettings
	{
		private const int MacBits = 128;

		/// <summary>
		/// ComputeMac moves state from initial to keyed to finished, and a call made after finished
		/// starts a new tag.
		/// </summary>
		private const int StateInitial = 0;

		private const int StateKeyed = 1;

		private const int StateFinished = 2;

		protected internal BufferComponentBase owner;

		protected internal ByteStream dataSource;

		private int state;

		private long totalBytes;

		private long processedBytes;

		private bool encodeMac;

		private bool closeSource;

		private Poly1305Authenticator authenticator = new Poly1305Authenticator();

		protected internal ByteBuffer2 inputBuffer = new ByteBuffer2();

		protected internal BinaryBuffer outputBuffer = new BinaryBuffer();

		private ByteBuffer2 mac = new ByteBuffer2();

		private BinaryBuffer keyBuffer = new BinaryBuffer();

		/// <summary>
		/// Applies only to a stream given through SetDataSource; sources that OpenSource creates
		/// itself are marked to be closed.
		/// </summary>
		private bool closeInputAfterProcessing = true;

		public Poly1305MacStream(object component, object settings)
			: base(settings)
		{
			if (component is BufferComponentBase)
			{
				owner = (BufferComponentBase)component;
			}
			ResetState();
		}

		public byte[] GetOutputBuffer()
		{
			return outputBuffer.GetBytes();
		}

		public void SetOutputBuffer(byte[] value)
		{
			outputBuffer.SetBytes(value);
		}

		public string GetInputString()
		{
			return inputBuffer.GetText();
		}

		public void SetInputString(string value)
		{
			inputBuffer.SetText(value);
		}

		public byte[] GetMac()
		{
			// A length other than GetMacSize()/8 = 16 sets sizeMismatch. With the flag on and 16
			// bytes, the tag is replaced by the ComputeHashBytes output; with the flag off and
			// another length, the buffer's text is hex-decoded into it. The other two cases leave
			// mac as it is. The buffer is rewritten in place, so later calls see the new contents.
			bool sizeMismatch = !(mac.Length() == GetMacSize() / 8);
			if (encodeMac || sizeMismatch)
			{
				ByteBuffer2 current = new ByteBuffer2();
				current.SetRange(mac.GetBytes(), mac.Length());
				if (encodeMac && !sizeMismatch)
				{
					mac.Clear();
					SignatureHelpers.ComputeHashBytes(current.GetBytes(), current.Length(), mac);
				}
				else if (!encodeMac && sizeMismatch)
				{
					mac.Clear();
					SignatureHelpers.DecodeHexInto(current.GetText(), mac);
				}
			}
			return mac.GetBytes();
		}

		public void SetKey(byte[] value)
		{
			keyBuffer.SetBytes(value);
		}

		public byte[] GetKeyBytes()
		{
			return keyBuffer.GetBytes();
		}

		public void SetAutoFinalize(bool value)
		{
			encodeMac = value;
		}

		public bool GetAutoFinalize()
		{
			return encodeMac;
		}

		public int GetMacSize()
		{
			return 128;
		}

		public void ProcessStream()
		{
			// Each chunk is copied to its read length so the update sees only bytes actually read.
			// The loop stops at the first read returning 0 or less, and the empty final call then
			// finishes the tag.
			byte[] array = new byte[262144];
			int num = 0;
			mac.Clear();
			OpenSource();
			try
			{
				do
				{
					num = dataSource.Read(array);
					if (num > 0)
					{
						ComputeMac(StringUtil2.CopyRange(array, 0, num), false);
					}
					UpdateProgress(num);
				}
				while (num > 0);
				ComputeMac(AuthenticatorSettings.EmptyBytes, true);
			}
			catch (IOException ex)
			{
				throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			finally
			{
				// Runs even when reading fails; whether the source is closed depends on
				// closeSource as set by OpenSource.
				CloseSource();
			}
		}

		public byte[] ComputeMac(byte[] data, bool isFinal)
		{
			int length = data.Length;
			// mac is cleared on every call, so a non-final call returns an empty array and only
			// the final call returns the tag.
			mac.Clear();
			// A call after a finished tag resets the authenticator and rekeys it, so the same
			// object can compute a new tag over fresh data.
			if (state == 2)
			{
				authenticator.Reset();
				state = 0;
			}
			if (state == 0)
			{
				// The key is checked and loaded only when leaving the initial state, so a later
				// SetKey has no effect until the state returns to initial.
				if (keyBuffer.Length() != 32)
				{
					throw new CodedException(108, "Poly1305 requires a 32 byte key.");
				}
				authenticator.SetKey(keyBuffer.GetBytes());
				state = 1;
			}
			if (isFinal)
			{
				try
				{
					if (state == 1)
					{
						authenticator.UpdateBytes(data, length);
						authenticator.ComputeTag();
						// Only GetMacSize()/8 bytes of the tag are copied into mac.
						mac.SetRange(authenticator.GetTag(), GetMacSize() / 8);
						state = 2;
					}
				}
				catch (Exception ex)
				{
					throw new CodedException(0, CodedException.GetMessage(ex));
				}
			}
			else
			{
				try
				{
					if (state == 1)
					{
						authenticator.UpdateBytes(data, length);
					}
				}
				catch (Exception ex2)
				{
					throw new CodedException(0, CodedException.GetMessage(ex2));
				}
			}
			return mac.GetBytes();
		}

		public void Reset()
		{
			ResetState();
		}

		public void SetDataSource(ByteStream source)
		{
			dataSource = source;
		}

		protected internal override string ProcessOption(ConfigRequest request)
		{
			// MacSize is read-only; a set request for it falls through to the base class.
			if (request.IsNamed("MacSize") && request.IsGet())
			{
				return GetMacSize() + "";
			}
			if (request.IsNamed("CloseInputStreamAfterProcessing"))
			{
				if (request.IsGet())
				{
					return closeInputAfterProcessing.ToString();
				}
				closeInputAfterProcessing = request.GetBool();
			}
			else
			{
				return base.ProcessOption(request);
			}
			return "";
		}

		protected internal void ResetState()
		{
			// Besides clearing the buffers and counters, this turns the encoding flag back on. It
			// closes the source only when closeSource marks it as owned here.
			keyBuffer.Clear();
			outputBuffer.Clear();
			inputBuffer.Clear();
			mac.Clear();
			CloseSource();
			totalBytes = 0L;
			processedBytes = 0L;
			state = 0;
			encodeMac = true;
			authenticator.ResetState();
		}

		private void OpenSource()
		{
			totalBytes = (processedBytes = 0L);
			closeSource = false;
			bool flag = false;
			// With no stream set, a non-empty input string is opened as a file path; otherwise the
			// output buffer's bytes are read. Either source is owned and closed here.
			if (dataSource == null)
			{
				closeSource = true;
				if (inputBuffer.Length() > 0)
				{
					flag = true;
					try
					{
						dataSource = new FileInputStream(inputBuffer.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new CodedException(305, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					dataSource = new MemoryByteInputStream(outputBuffer.GetBytes());
				}
			}
			else
			{
				closeSource = closeInputAfterProcessing;
			}
			try
			{
				if (flag)
				{
					// If the size cannot be read, totalBytes is set to -1, which UpdateProgress
					// treats as unknown.
					totalBytes = SignatureHelpers.GetFileSize(inputBuffer.GetText());
				}
				else
				{
					totalBytes = dataSource.GetLength();
				}
			}
			catch (IOException)
			{
				totalBytes = -1L;
			}
		}

		private void CloseSource()
		{
			try
			{
				if (closeSource && dataSource != null)
				{
					dataSource.Close();
					// Only an owned source is set back to null, so the next OpenSource opens a
					// fresh one; an external stream stays set.
					dataSource = null;
				}
			}
			catch (IOException)
			{
				throw new CodedException(304, "Error writing data.");
			}
		}

		public void UpdateProgress(long count)
		{
			// The zero-length read that ends ProcessStream adds nothing and reports nothing.
			if (count <= 0)
			{
				return;
			}
			processedBytes += count;
			long num = -1L;
			if (totalBytes > 0)
			{
				// For example, 300 of 1200 bytes gives 25. The cap at 100 covers a source longer
				// than its reported size, and -1 is reported when the size is unknown.
				num = processedBytes * 100 / totalBytes;
				if (num > 100)
				{
					num = 100L;
				}
			}
			ReportProgress(processedBytes, (int)num);
		}

		/// <summary>
		/// Errors and progress reach the owner only when the constructor received a
		/// BufferComponentBase; otherwise they are dropped.
		/// </summary>
		public override void OnError(int code, string message)
		{
			if (owner != null)
			{
				owner.FireError(code, message);
			}
		}

		public void ReportProgress(long bytesProcessed, int percent)
		{
			if (owner != null)
			{
				owner.FireProgress(bytesProcessed, percent);
			}
		}
	}
}
