/*
 * Each IBinaryWriter call is forwarded to Inner. WriteReader may first emit a pending directory
 * offset, and Close closes this object and then Inner.
 */
namespace DataAccess
{
	internal sealed partial class WriterDecorator : ArchiveReader, IBinaryWriter
	{
		public void WriteFlag(bool a)
		{
			this.Inner.WriteFlag(a);
		}

		public void SetFlag(bool a)
		{
			this.Inner.SetFlag(a);
		}

		public override void Close()
		{
			base.Close();
			this.Inner.Close();
		}

		public void WriteReader(DataRecord a)
		{
			// A zero DirectoryOffset means no offset is pending. Otherwise Reader and Label move
			// to it, and it is written and flushed through Inner before the record.
			bool flag = this.DirectoryOffset != 0L;
			if (flag)
			{
				this.Reader.SeekTo(this.DirectoryOffset);
				this.Label.SetPosition(this.DirectoryOffset);
				this.Inner.WriteLong(this.DirectoryOffset);
				this.Inner.Flush();
				// Clearing the offset means later WriteReader calls skip this block, so the offset
				// is emitted only once.
				this.DirectoryOffset = 0L;
			}
			this.Inner.WriteReader(a);
		}

		public void Write(byte[] a, int b, int c)
		{
			this.Inner.Write(a, b, c);
		}

		public void Write(int a)
		{
			this.Inner.Write(a);
		}

		public void WriteByteValue(int a)
		{
			this.Inner.WriteByteValue(a);
		}

		public void Finish()
		{
			this.Inner.Finish();
		}

		public void Commit()
		{
			this.Inner.Commit();
		}

		public void WriteName(string a)
		{
			this.Inner.WriteName(a);
		}

		public void WriteLong(long a)
		{
			this.Inner.WriteLong(a);
		}
	}
}
