/*
 * Reads an item expected under tag 2 and decodes its content of up to four bytes as a big-endian
 * signed integer into Checksum, which Accept writes back; for example, FF 7F gives -129.
 */
namespace DataAccess
{
	internal class CountingReader : BufferReader
	{
		public CountingReader()
		{
			this.Level = 2;
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			buffer.WriteInteger(this.Checksum, this.Level);
		}

		protected internal override void Reset()
		{
			if (this.BlockLength > 4)
			{
				throw new ProtocolException(446, "too long");
			}
			this.Checksum = ((this.Payload[0] & 128) != 0) ? -1 : 0;
			for (int i = 0; i < this.BlockLength; i++)
			{
				this.Checksum = (this.Checksum << 8 | (int)(this.Payload[i] & 255));
			}
		}

		internal int Checksum;
	}
}
