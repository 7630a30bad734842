namespace App.Messaging
{
	/// <summary>
	/// Buffers incoming bytes and hands them on in chunks of a requested size.
	/// </summary>
	internal class ChunkDecoder
	{
		/// <summary>
		/// Bytes still wanted for the current chunk; zero means the decoder is done.
		/// </summary>
		private int StreamBytesToWrite;
		/// <summary>
		/// Offset into the buffer where unconsumed bytes start.
		/// </summary>
		private int internalstring;
		private string buffer = "";

		public ChunkDecoder()
		{
			Reset();
		}

		public bool IsComplete()
		{
			return StreamBytesToWrite == 0;
		}

		public void Reset()
		{
			buffer = "";
			StreamBytesToWrite = 0;
			internalstring = 0;
		}

		public int GetRemaining()
		{
			return StreamBytesToWrite;
		}

		/// <summary>
		/// Sets the number of bytes the next chunk must hold.
		/// </summary>
		/// <param name="byteslength">Number of bytes to buffer.</param>
		public void SetRemaining(int byteslength)
		{
			StreamBytesToWrite = byteslength;
		}

		/// <summary>
		/// Appends data to the buffer and emits chunks while a size is pending. Returns how much of
		/// the input was consumed, so the caller can pass on the rest.
		/// </summary>
		public int Decode(byte[] data, int offset, int size)
		{
			int count;
			count = offset;
			buffer += StringUtilities.GetString(data, offset, size);
			while (StreamBytesToWrite > 0 && size > 0)
			{
				int z = buffer.Length - internalstring;
                if (StreamBytesToWrite <= z)
                {
                    // Consumes only the part of this call's input that completed the chunk;
                    // earlier buffered bytes count first.
                    int Lusize = size + StreamBytesToWrite + internalstring - buffer.Length;
                    count += Lusize;
                    size -= Lusize;
                    int len = StreamBytesToWrite;
                    OnChunk(StringUtilities.ToBytes(buffer), internalstring, len);
                    internalstring += len;
                }
                else
                {
                    count += size;
                    size = 0;
                    break;
                }
			}
			return (count - offset);
		}

		public virtual void OnChunk(byte[] bytesArray, int offset, int length)
		{
		}
	}
}
