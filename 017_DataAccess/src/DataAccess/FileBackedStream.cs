/*
 * Wraps a file stream opened in one of three modes, picked by comparing the mode string, and reads
 * or writes it by byte, block or line. Unknown modes and access denials both surface as
 * IOException. Block reads report end of file as -1, while the single-byte value read throws
 * instead.
 */
using System;
using System.IO;

namespace DataAccess
{
	// A file opened in a given mode with byte, block and line access.
	internal sealed class FileBackedStream
	{
		private Stream stream;

		internal FileBackedStream()
		{
		}

		internal FileBackedStream(FileLocator file, string mode)
		{
			Open(file.GetFullName(), mode);
		}

		internal FileBackedStream(string path, string mode)
		{
			Open(path, mode);
		}

		private void Open(string path, string mode)
		{
			try
			{
				if (mode == MelmeTro.Formatters.toitalic.DecodeString(991548647, 'V', 6))
					stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				else if (mode == ReturnValueCommand.DecodeTableEntry(1079453605, 7, 3, 9L))
					stream = File.Create(path);
				else if (mode == ReturnValueCommand.DecodeTableEntry(1079389156, 19, 1, 12L))
					stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				else
					throw new IOException(nsoftware.IPWorks.ECertMgr.DecodeString(8, 5, 675267249));
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new IOException(ex.Message);
			}
		}

		public void Close()
		{
			stream.Close();
		}

		internal long GetLength()
		{
			return stream.Length;
		}

		public int ReadInt()
		{
			return stream.ReadByte();
		}

		public int ReadBuffer(byte[] buffer)
		{
			return this.ReadRange(buffer, 0, buffer.Length);
		}

		public int ReadRange(byte[] buffer, int offset, int count)
		{
			if (count == 0)
				return 0;
			int read = stream.Read(buffer, offset, count);
			// Stream.Read gives 0 only at end of file once count is positive, so 0 becomes -1
			// here.
			return read == 0 ? -1 : read;
		}

		public string ReadString()
		{
			ByteBuffer7 line = new ByteBuffer7();
			int b;
			while ((b = stream.ReadByte()) != -1)
			{
				if (b == 13)
				{
					// After a CR the next byte is peeked; unless it is LF or end of file, the
					// position steps back so that byte starts the next line.
					b = stream.ReadByte();
					if (b != 10 && b != -1)
						stream.Position = stream.Position - 1L;
					break;
				}
				if (b == 10)
					break;
				line.WriteByte((byte)b);
			}
			// At end of file the loop exits at once, so the result is the same as for an empty
			// line.
			return StringDecoder.DecodeDefault(line.ToArray());
		}

		public byte ReadByteValue()
		{
			int value = stream.ReadByte();
			if (value == -1)
				throw new IOException(DaemonDataSourceFactory.ResolveName('\u0092', 8, 1485112070, typeof(execmodel.BaseValue.NegatedSingle)));
			return (byte)value;
		}

		public void Seek(long position)
		{
			stream.Seek(position, SeekOrigin.Begin);
		}

		public void SetLength(long length)
		{
			try
			{
				stream.SetLength(length);
			}
			catch (Exception)
			{
				// A failure is ignored when the stream already has the requested length.
				if (stream.Length != length)
					throw;
			}
		}

		public void Write(byte[] buffer)
		{
			this.WriteRange(buffer, 0, buffer.Length);
		}

		public void WriteRange(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}
	}
}
