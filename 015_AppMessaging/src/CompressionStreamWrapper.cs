/*
 * Wraps streams with the codec chosen by Format (raw, deflate or AES) and drives those codecs in
 * both directions from pending byte arrays. On the encode side, SetPendingInput and FlushEncoder
 * push data through an encoder into a memory buffer and hand the output to the IBufferSink through
 * PushBytes. On the decode side, ProcessInput first consumes a format-specific header with a
 * ChunkDecoder, feeds the rest into ChunkOutput and reads decoded blocks out through PullBytes.
 * FinishStream and ProcessRemaining turn on the digest for a single call, and Reset returns every
 * field to its defaults.
 */
namespace App.Messaging
{
	internal sealed class CompressionStreamWrapper : ArchiveEntryBase
	{
		public int Format;
		private byte[] _Data;
		private IBufferSink compressedStream;
		private MemoryStreamBuffer inputBufferStream;
		private ByteStream2 entrySeparatedBytesOS;
		private ZlibInflateBase compressor;
		private bool doCalculateCrc32;
		private ChunkDecoder headerDecoder;
		private bool encrypted;
		private string EntryPath = "";
		private ByteBuffer5 crc = new ByteBuffer5();
		private int compLevel = 4;

		public CompressionStreamWrapper(object ip, object logfileobj) : base(logfileobj)
		{
			if (ip is IBufferSink)
			{
				// When ip is not an IBufferSink, output is still computed but not delivered
				// anywhere.
				this.compressedStream = (IBufferSink) ip;
			}
		}

		public int GetCompressionLevel()
		{
			return compLevel;
		}

		public void SetCompressionLevel(int compLevel)
		{
			this.compLevel = compLevel;
		}

		public bool IsEncrypted()
		{
			return this.encrypted;
		}

		public void SetEncrypted(bool encrypted)
		{
			this.encrypted = encrypted;
		}

		public int GetFormat()
		{
			return Format;
		}

		public void SetFormat(int format)
		{
			this.Format = format;
		}

		/// <summary>
		/// Builds the decoding stream for Format; any other value returns null. For deflate, the
		/// zlib header is flagged as already read before returning.
		/// </summary>
		private ZlibInflateBase GetCompressor(System.IO.Stream os)
		{
			try
			{
				ZlibInflateBase compr = null;
				if (Format == FormatAes)
				{
					compr = new SequentialStream((ByteStream2) os);
				}
				else if (Format == FormatDeflate)
				{
					compr = new ZlibInputStream((ByteStream2) os, false);
					((ZlibInputStream)compr).SetHeaderRead(true);
				}
				else if (Format == FormatRaw)
				{
					compr = new ZlibInflateBase((ByteStream2) os);
				}
				if (compr != null)
				{
					compr.SetEncrypted(encrypted);
				}
				return compr;
			}
			catch (System.IO.IOException e)
			{
				throw new MailException(e);
			}
		}

		/// <summary>
		/// Reads the leading header (the AES open or the zlib header) before wrapping, so
		/// DecoderStream starts at the payload. An IOException from that read is ignored.
		/// </summary>
		public System.IO.Stream WrapForReading(System.IO.Stream ps)
		{
			ByteStream2 o = new ByteStream2(ps);
			ZlibInflateBase encryptStream = GetCompressor(o);

			if (encryptStream is SequentialStream) {
				try
				{
					((SequentialStream)encryptStream).Open(EntryPath);
				}
				catch (System.IO.IOException)
				{
				}
			}
			else if (encryptStream is ZlibInputStream)
			{
				try
				{
					((ZlibInputStream)encryptStream).ReadZlibHeader();
				}
				catch (System.IO.IOException)
				{
				}
			}
			return new DecoderStream(encryptStream);
		}

		private ByteStream2 GetOSFilter(System.IO.Stream os)
		{
			ZlibDeflateBase theOutputStream = null;
			if (Format == FormatAes)
			{
				theOutputStream = new AesEncryptStream((ByteStream2) os);
			}
			else if (Format == FormatDeflate)
			{
				theOutputStream = new ZipOutputStream2((ByteStream2) os);
			}
			else if (Format == FormatRaw)
			{
				theOutputStream = new ZlibDeflateBase((ByteStream2) os);
			}
			if (theOutputStream != null)
			{
				theOutputStream.SetEncrypted(encrypted);
			    theOutputStream.SetLevel(compLevel);
            }
            return (ByteStream2)(System.IO.Stream)new EncoderStream(theOutputStream);
		}

		public System.IO.Stream WrapForWriting(System.IO.Stream os)
		{
			return GetOSFilter(os);
		}

        /// <summary>
        /// Sends pending input through the encoder, creating the buffer and encoder on first use.
        /// With writeHeader true, the encoder is closed so its last bytes land in the buffer and
        /// the next call starts a fresh encoder. The buffer is then emptied after each call, so
        /// only new output is passed on.
        /// </summary>
        public void FlushEncoder(bool writeHeader)
		{
			try
			{
				if (entrySeparatedBytesOS == null)
				{
                    if (inputBufferStream == null)
                    {
                        inputBufferStream = new MemoryStreamBuffer();
                    }
					entrySeparatedBytesOS = GetOSFilter(inputBufferStream);
				}
				if (_Data != null && _Data.Length != 0)
				{
					entrySeparatedBytesOS.Write(_Data, 0, _Data.Length);
					_Data = null;
				}
				if (writeHeader)
				{
					entrySeparatedBytesOS.Flush();
					entrySeparatedBytesOS.Close();
					entrySeparatedBytesOS = null;
				}
				byte[] sz = inputBufferStream.GetBytes();
				updateCrc(sz);
				if (writeHeader)
				{
					inputBufferStream = null;
				}
				else
				{
					inputBufferStream.Reset();
				}
			}
			catch (System.IO.IOException ioe)
			{
				throw new MailException(ioe);
			}
		}

        /// <summary>
        /// Decodes the pending input in steps and returns early while the header is still
        /// incomplete. A plain ChunkDecoder starts with nothing left to read, so raw data goes
        /// straight into ChunkOutput.
        /// </summary>
        public void ProcessInput()
        {
            try
            {
                if (ChunkOutput == null)
                {
                    ChunkOutput = new ChunkWriter();
                }
                if (headerDecoder == null)
                {
                    if (FormatAes == Format)
                    {
                        headerDecoder = new HeaderDecoder();
                    }
                    else if (FormatDeflate == Format)
                    {
                        headerDecoder = new TrailerDecoder();
                    }
                    else
					{
						headerDecoder = new ChunkDecoder();
					}
				}
                if (!headerDecoder.IsComplete())
                {
                    if (_Data == null)
                    {
                        return;
                    }
                    // x0 is the number of header bytes consumed, and the bytes after them go on as
                    // payload.
                    int x0 = headerDecoder.Decode(_Data, 0, _Data.Length);
					if (headerDecoder.IsComplete())
					{
						ChunkOutput.WriteRange(_Data, x0, _Data.Length);
						_Data = null;
					}
					else
					{
						_Data = null;
						return;
					}
				}
                if (_Data != null && _Data.Length != 0)
                {
                    ChunkOutput.WriteAll(_Data);
                    _Data = null;
                }
                if (compressor == null)
                {
                    compressor = GetCompressor((System.IO.Stream) ChunkOutput);
                    compressor.SetContinuous(true);
                    compressor.SetNonBlocking(true);
                }
                // Decoded bytes are drained in WriteBufferSize blocks until the non-blocking
                // decoder reports nothing available or a read returns zero.
                byte[] info = new byte[WriteBufferSize];
                while (compressor.Available() > 0)
                {
                    int u0 = compressor.Read(info, 0, info.Length);
                    if (u0 <= 0)
                    {
                        break;
                    }
                    ZipCompData(info, 0, u0);
                }
                ChunkOutput.Flush();
            }
            catch (System.IO.IOException ioe)
            {
                throw new MailException(ioe);
            }
        }

		/// <summary>
		/// Release occupied resources and reset variables.
		/// </summary>
		public void Reset()
		{
			// Defaults after a reset: encrypted true, level 4 and Format 0 (FormatRaw). Close
			// errors are ignored so every resource is still released.
			this.encrypted = true;
			compLevel = 4;
			this.Format = 0;
			if (entrySeparatedBytesOS != null)
			{
				try
				{
                    entrySeparatedBytesOS.Close();
				}
				catch (System.IO.IOException)
				{
				}
				entrySeparatedBytesOS = null;
			}
			if (inputBufferStream != null)
			{
				try
                {
                    inputBufferStream.Close();
                }
				catch (System.IO.IOException)
				{
				}
				inputBufferStream = null;
			}
			if (compressor != null)
			{
				try
                {
                    compressor.Close();
                }
                catch (System.IO.IOException)
				{
				}
				compressor = null;
			}
			if (ChunkOutput != null)
			{
				try
				{
					ChunkOutput.Close();
				}
				catch (System.IO.IOException)
				{
				}
                ChunkOutput = null;
            }
            _Data = null;
            crc.Reset();
			doCalculateCrc32 = false;
		}

		/// <summary>
		/// Sets data for writing with next write call
		/// </summary>
		/// <param name="buf">Data byte array</param>
		public void SetPendingInput(byte[] buf)
		{
			_Data = buf;
		}

		/// <summary>
		/// Gets data set for writing with next write call
		/// </summary>
		/// <returns>Data byte array</returns>
		public byte[] GetPendingInput()
		{
			return _Data;
		}

		private void updateCrc(byte[] buf)
		{
			if (buf != null && buf.Length != 0)
			{
				if (doCalculateCrc32)
				{
					crc.Update(buf);
				}
				if (compressedStream != null)
				{
					compressedStream.PushBytes(buf);
				}
			}
		}

        /// <summary>
        /// Copies exactly lengthReturned bytes, so the sink never sees leftover bytes from the
        /// reused read buffer.
        /// </summary>
        private void ZipCompData(byte[] info, int ofset, int lengthReturned)
		{
			if (info != null && info.Length != 0 && lengthReturned > 0)
			{
				byte[] b = new byte[lengthReturned];
				ArrayUtil.Copy(info, ofset, b, 0, lengthReturned);
				if (doCalculateCrc32)
				{
					crc.Update(b);
				}
				if (compressedStream != null)
				{
					compressedStream.PullBytes(b);
				}
			}
		}

		/// <summary>
		/// Gets the digest of the data that passed through the stream.
		/// </summary>
		public byte[] GetDigest()
		{
			return crc.GetBytes();
		}

		/// <summary>
		/// The digest is cleared first and enabled only for this call, so GetDigest afterwards
		/// covers only the bytes produced by the final flush.
		/// </summary>
		public void FinishStream()
		{
			try
			{
				doCalculateCrc32 = true;
				crc.Reset();
				FlushEncoder(true);
			}
			finally
			{
                doCalculateCrc32 = false;
            }
		}

        public void ProcessRemaining()
		{
			try
			{
				doCalculateCrc32 = true;
				crc.Reset();
				ProcessInput();
			}
			finally
			{
                doCalculateCrc32 = false;
            }
		}

        public static int FormatRaw = 0;
        public static int FormatDeflate = 1;
        public static int FormatAes = 2;
    }
}
