namespace DataAccess
{
	/// <summary>
	/// The gzip twin of Compressor: a gzip member header (deflate, no flags, no time, unknown OS)
	/// before the data written to it, and the CRC-32 and size of that data, both little-endian,
	/// after it.
	/// </summary>
	internal sealed class GzipEntryWriter : ChecksumWriterBase
	{
		private static byte[] header = new byte[] { 31, 139, 8, 0, 0, 0, 0, 0, 0, 255 };

		private long size;

		public GzipEntryWriter(ByteStream baseOutputStream)
		: base(baseOutputStream)
		{
			Algorithm = new Crc322();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			base.Write(buffer, offset, count);
			Algorithm.Update(buffer, offset, count);
			size += count;
		}

		protected internal override void OnBeforeFinish()
		{
			digest.WriteStreamBytes(header, 0, header.Length);
		}

		protected internal override void OnAfterFinish()
		{
			long crc = Algorithm.GetValue();
			byte[] trailer = new byte[8];
			for (int i = 0; i < 4; i++)
			{
				trailer[i] = (byte)(crc >> 8 * i);
				trailer[4 + i] = (byte)(size >> 8 * i);
			}
			digest.WriteStreamBytes(trailer, 0, trailer.Length);
		}
	}
}
