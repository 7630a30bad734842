namespace DataAccess
{
	/// <summary>
	/// A stream that writes a zlib header before the data written to it
	/// and an Adler-32 checksum of that data after it.
	/// </summary>
	internal sealed class Compressor : ChecksumWriterBase
	{
		static byte[] header;

		BufferedRecordWriter.SourceHolder checksumHolder;

		static Compressor()
		{
			header = new byte[] { 120, 156 };
		}

		public Compressor(ByteStream baseOutputStream)
		: base(baseOutputStream)
		{
			checksumHolder = new BufferedRecordWriter.SourceHolder();
			checksumHolder.Source = new Adler32Checksum();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			base.Write(buffer, offset, count);
			// The checksum is taken over exactly the bytes the caller passed, after the base write
			// succeeds.
			checksumHolder.Source.Update(buffer, offset, count);
		}

		protected internal override void OnBeforeFinish()
		{
			// The header goes out before finishing and the checksum after, giving header, data,
			// trailer order.
			digest.WriteStreamBytes(header, 0, 2);
		}

		protected internal override void OnAfterFinish()
		{
			byte[] sum = checksumHolder.Source.GetBytes();
			digest.WriteStreamBytes(sum, 0, sum.Length);
		}
	}
}
