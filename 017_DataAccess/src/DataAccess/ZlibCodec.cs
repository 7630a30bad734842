namespace DataAccess
{
#pragma warning disable 1591

	using System.IO;

	/// <summary>
	/// The ZlibCodec class compresses data in memory into the zlib format.
	/// 
	/// <para>The zlib format is specified by RFC 1950.</para>
	/// </summary>
	internal sealed class ZlibCodec
	{
		/// <summary>
		/// Shared by every instance and never changed after the static constructor.
		/// </summary>
		private static byte[] header;
		/// <summary>
		/// Keeps the header to one copy per codec, even when CompressBuffer is called repeatedly.
		/// </summary>
		private bool headerWritten;
		private Adler32Checksum checksum;
		private BulkInsertStatement.CachedState state;

		public ZlibCodec()
		{
			state = new BulkInsertStatement.CachedState();
			headerWritten = false;
			checksum = new Adler32Checksum();
			// Scratch buffer, so each ReadOutput call drains at most 4096 bytes.
			state.Payload = new byte[4096];
			state.Owner = new DeflateCompressor();
		}

		static ZlibCodec()
		{
			header = new byte[] { 120, 156 };
		}

		private int ReadOutput(ByteBuffer7 output)
		{
			var count = state.Owner.Read(state.Payload, 0, state.Payload.Length);

			if (count > 0)
				output.InsertBytes(state.Payload, 0, count);

			return count;
		}

		/// <summary>
		/// Compresses the whole buffer.
		/// </summary>
		public byte[] Compress(byte[] buffer)
		{
			return this.CompressBuffer(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Compresses part of the buffer, in chunks of at most 1000 bytes.
		/// </summary>
		public byte[] CompressBuffer(byte[] buffer, int offset, int length)
		{
			var output = new ByteBuffer7();

			if (!headerWritten)
			{
				WriteHeader(output);
				headerWritten = true;
			}

			// The checksum covers all the uncompressed input at once, before it is split into
			// chunks.
			checksum.Update(buffer, offset, length);

			// A 2500-byte range is fed to the compressor as 1000, 1000 and 500 bytes. A zero
			// length adds only the header.
			while (length > 0)
			{
				var count = length < 1000 ? length : 1000;

				state.Owner.SetInput(buffer, offset, count);

				while (!state.Owner.InputEmpty())
				{
					// A drain that yields nothing while input remains would loop forever, so it
					// throws instead.
					if (ReadOutput(output) <= 0 && !state.Owner.InputEmpty())
						throw new IOException("Compression error.");
				}

				offset += count;
				length -= count;
			}

			return output.ToArray();
		}

		/// <summary>
		/// Finishes the compressed data and appends the checksum.
		/// </summary>
		public byte[] FinishCompression()
		{
			var output = new ByteBuffer7();

			if (!headerWritten)
				WriteHeader(output);

			output.WriteBuffer(this.TakeOutput());

			state.Owner.BeginStream();

			while (!state.Owner.IsFinished())
				ReadOutput(output);

			// The trailer goes last, after all compressed output.
			WriteChecksum(output);

			return output.ToArray();
		}

		public byte[] TakeOutput()
		{
			var output = new ByteBuffer7();

			state.Owner.EndStream();

			while (!state.Owner.IsIdle())
			{
				if (ReadOutput(output) <= 0 && !state.Owner.IsIdle())
					throw new AppException(199, "Compression error.");
			}

			var count = state.Owner.ReadAndFlush(state.Payload, 0, state.Payload.Length); //This will return the amount written

			output.InsertBytes(state.Payload, 0, count);

			return output.ToArray();
		}

		private void WriteHeader(ByteBuffer7 output)
		{
			output.InsertBytes(header, 0, 2);
		}

		private void WriteChecksum(ByteBuffer7 output)
		{
			var sum = checksum.GetBytes();
			output.InsertBytes(sum, 0, sum.Length);
		}
	}
}
