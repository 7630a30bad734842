using System.IO;

namespace DataAccess
{
	internal class PayloadState
	{

		private int flags;

		private byte[] payload;

		private MelmeTro.Formatters.googlemeter.ScanState state;

		internal byte[] Data;

		internal bool isDirty;

		internal int kind;

		internal int version;

		internal int reserved;

		internal PacketWriter writer;

		public int GetCount()
		{
			return this.state.bpc;
		}

		public int GetFlags()
		{
			return this.flags;
		}

		public int GetVersion()
		{
			return this.state.Ⴐ;
		}

		public byte[] GetPayload()
		{
			return this.payload;
		}

		public void SetKind(int value)
		{
			this.state.Ⴓ = value;
		}

		public void SetFlags(int value)
		{
			this.flags = value;
		}

		public void SetVersion(int value)
		{
			this.state.Ⴐ = value;
		}

		public void SetPayload(byte[] value)
		{
			this.payload = value;
		}

		/// <summary>
		/// Frame layout: a 3-byte length, then one kind byte, one flags byte, a 4-byte version,
		/// then the payload. The length counts only payload bytes, not the 9-byte header.
		/// </summary>
		public virtual byte[] Serialize()
		{
			ByteBuffer3 buffer = new ByteBuffer3();
			// Placeholder for the length. It is patched at offset 0 once the payload has been
			// written.
			buffer.WriteInt24(0);
			buffer.WriteByte((byte)this.state.Ⴓ);
			buffer.WriteByte((byte)this.flags);
			buffer.WriteInt32(this.state.Ⴐ);
			if (this.payload != null)
			{
				buffer.WriteBytes(this.payload);
			}
			// A null payload is recorded as length 0, so it reads back as an empty payload rather
			// than null.
			buffer.WriteInt24At(0, this.payload == null ? 0 : this.payload.Length);
			return buffer.ToArray();
		}

		public virtual void Deserialize(byte[] data)
		{
			ByteBuffer3 reader = new ByteBuffer3(data);
			this.state.bpc = reader.ReadInt24();
			// The mask keeps kind and flags in 0..255 whatever ReadByte returns.
			this.state.Ⴓ = reader.ReadByte() & 255;
			this.flags = reader.ReadByte() & 255;
			this.state.Ⴐ = reader.ReadInt32();
			// The payload is exactly the header's count of bytes. Any trailing bytes in the frame
			// are ignored.
			this.payload = reader.ReadByteArray(this.state.bpc);
		}

		public PayloadState()
		{
			this.state = new MelmeTro.Formatters.googlemeter.ScanState();
			this.state.bpc = 0;
			this.state.Ⴓ = 0;
			this.flags = 0;
			this.state.Ⴐ = 0;
			this.payload = null;
		}

		static PayloadState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static byte[] ExtractBytes<T0>(T0 stream, short selector, int key) where T0 : MemoryStream
		{
			return stream.ToArray();
		}
	}
}
