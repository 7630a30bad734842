using System;

namespace DataAccess
{
	/// <summary>
	/// The writing twin of FileByteSource: one output file, or, with a part size, a numbered series
	/// from a pattern whose run of '?' takes the zero-padded number (the next file opens when a
	/// part is full). GetCount is the number of files written.
	/// </summary>
	internal sealed class CountSource : ByteStream
	{
		private readonly string pathTemplate;

		private readonly long partSize;

		private long written;

		private int count;

		public CountSource(string fileName, long partSize)
		{
			this.pathTemplate = fileName;
			this.partSize = partSize;
			this.OpenFile();
		}

		private void OpenFile()
		{
			if (this.stream != null)
			{
				this.stream.Close();
			}
			string fileName = this.pathTemplate;
			int start = fileName.IndexOf('?');
			if (start >= 0)
			{
				int width = 0;
				while (start + width < fileName.Length && fileName[start + width] == '?')
				{
					width++;
				}
				fileName = fileName.Substring(0, start) + this.count.ToString().PadLeft(width, '0') + fileName.Substring(start + width);
			}
			this.stream = new FileInputStream(fileName);
			this.count++;
			this.written = 0;
		}

		public override void WriteByte(int value)
		{
			this.Write(new byte[] { (byte)value }, 0, 1);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				if (this.partSize > 0 && this.written >= this.partSize)
				{
					this.OpenFile();
				}
				int part = this.partSize > 0 ? (int)Math.Min(count, this.partSize - this.written) : count;
				this.stream.Write(buffer, offset, part);
				this.written += part;
				offset += part;
				count -= part;
			}
		}

		public int GetCount()
		{
			return this.count;
		}
	}
}
