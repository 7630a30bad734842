/*
 * Moves bytes from an inner ByteStreamBase through a 4096-byte buffer to an IStreamSink, XOR-ing
 * each byte with a keystream when a cipher is set. Write feeds input to the inner stream and pumps
 * out chunks until ႠႰ reports true. Finish and CopyToSink drain what remains and then call
 * BeginWrite on the sink. The cipher starts null, so data passes unchanged until a caller assigns
 * it.
 */
namespace DataAccess
{
	internal class EncryptingStream
	{
		protected internal KeyStreamGenerator cipher;

		protected internal ByteStreamBase innerStream;

		protected internal IStreamSink sink;

		private byte[] buffer;

		internal string label;

		static EncryptingStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public EncryptingStream(IStreamSink target, ByteStreamBase source)
		{
			cipher = null;
			sink = target;
			buffer = new byte[4096];
			innerStream = source;
		}

		public void WriteByte(int value)
		{
			if (innerStream is IChecksumSink)
			{
				((IChecksumSink)innerStream).ႠႷ(value);
			}
		}

		private int TransferChunk()
		{
			int count = innerStream.Read(buffer, 0, buffer.Length);
			WriteEncrypted(buffer, count);
			return count;
		}

		public void WriteEncrypted(byte[] data, int count)
		{
			if (cipher != null)
			{
				for (int i = 0; i < count; i++)
				{
					// The keystream byte is taken before the keys are updated, and UpdateKeys gets
					// the plaintext byte, so this order must be kept.
					byte encrypted = (byte)(data[i] ^ cipher.GenerateByte());
					cipher.UpdateKeys(data[i]);
					// The caller's array is overwritten in place.
					data[i] = encrypted;
				}
			}
			if (count > 0)
			{
				sink.WriteSegment(data, 0, count);
			}
		}

		public virtual void Write(byte[] data, int offset, int count)
		{
			do
			{
				// A count of 2500 goes in slices of 1000, 1000 and 500; a count of zero still
				// makes one call with an empty slice.
				int chunk = (count > 1000) ? 1000 : count;
				innerStream.ႣႭ(data, offset, chunk);
				while (!innerStream.ႠႰ())
				{
					// An empty read with ႠႰ still false would loop forever, so it throws.
					if (TransferChunk() <= 0 && !innerStream.ႠႰ())
					{
						throw new System.IO.IOException(ResponseParser.DecodeStringFromTable(0, 851932002, ' '));
					}
				}
				offset += chunk;
				count -= chunk;
			}
			while (count > 0);
		}

		public virtual void Finish()
		{
			innerStream.ႠႷ();
			while (!innerStream.ႠႭ())
			{
				TransferChunk();
			}
			sink.BeginWrite();
		}

		public virtual void CopyToSink()
		{
			innerStream.ႠႣ();
			while (!innerStream.ႠႠ())
			{
				if (TransferChunk() <= 0 && !innerStream.ႠႠ())
				{
					throw new ProtocolException(199, ReturnValueCommand.DecodeTableEntry(1079428928, 10, 6, 11L));
				}
			}
			int count;
			// After the drain loop, leftover bytes pass through the cipher before reaching
			// the sink.
			while ((count = innerStream.ႣႣ(buffer, 0, buffer.Length)) > 0)
			{
				WriteEncrypted(buffer, count);
			}
			sink.BeginWrite();
		}

		public virtual void Flush()
		{
			sink.EndWrite();
		}

		/// <summary>
		/// Writes the low byte first, so 0x1234 becomes 0x34 then 0x12.
		/// </summary>
		protected internal void WriteInt16(int value)
		{
			sink.WriteInt((byte)value);
			sink.WriteInt((byte)((uint)value >> 8));
		}

		protected internal void WriteInt32(int value)
		{
			WriteInt16(value);
			WriteInt16(value >> 16);
		}

		protected internal void WriteInt64(long value)
		{
			WriteInt32((int)value);
			WriteInt32((int)(value >> 32));
		}
	}
}
