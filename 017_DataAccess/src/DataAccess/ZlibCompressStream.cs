/*
 * Copies outgoing bytes to an optional ByteStream and an optional archive sink, holding single
 * bytes in a 1000-byte buffer that every other write path drains first so output order is kept.
 * With an output and no sink, named positions can be recorded and revisited: WriteStreamText
 * stores a name with the current offset, HasStreamText saves the current position and seeks to the
 * newest match, and CloseStream seeks back to the saved spot. FlushStream and ResetStream drain
 * the buffer before flushing or, when the flag is set, closing the output.
 */
using System;
using System.IO;
using nsoftware.IPWorks;

namespace DataAccess
{
	internal sealed class ZlibCompressStream : IStreamOperations
	{
		static ZlibCompressStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ZlibCompressStream(ByteStream stream, App.Messaging.IArchiveSink listener)
		{
			this.Names = new ItemList();
			this.Offsets = new ItemList();
			this.SavedPosition = 0L;
			this.Buffer = new byte[1000];
			this.BufferUsed = 0;
			// streamFlag starts false, so ResetStream leaves the output open unless
			// SetStreamFlag(true) is called first.
			this.streamFlag = false;
			this.output = stream;
			this.listener = listener;
		}

		public void SetStreamFlag(bool value)
		{
			this.streamFlag = value;
		}

		public void WriteStreamBytes(byte[] bytes, int offset, int count)
		{
			// Pending single bytes go out before the new block, so both targets receive bytes in
			// call order; a null array with count 0 only drains the buffer, which the other
			// methods rely on.
			if (this.BufferUsed != 0)
			{
				if (this.output != null)
				{
					this.output.Write(this.Buffer, 0, this.BufferUsed);
				}
				if (this.listener != null)
				{
					this.listener.Write(this.Buffer, 0, this.BufferUsed);
				}
				this.BufferUsed = 0;
			}
			if (count != 0)
			{
				if (this.output != null)
				{
					this.output.Write(bytes, offset, count);
				}
				if (this.listener != null)
				{
					this.listener.Write(bytes, offset, count);
				}
			}
		}

		public void SeekStream(int value)
		{
			// A full buffer is written out before the byte is stored, so at most 1000 bytes wait
			// at any time.
			if (this.BufferUsed == this.Buffer.Length)
			{
				if (this.output != null)
				{
					this.output.Write(this.Buffer, 0, this.Buffer.Length);
				}
				if (this.listener != null)
				{
					this.listener.Write(this.Buffer, 0, this.Buffer.Length);
				}
				this.BufferUsed = 0;
			}
			this.Buffer[this.BufferUsed++] = (byte)value;
		}

		public void FlushStream()
		{
			this.WriteStreamBytes(null, 0, 0);
			if (this.output != null)
			{
				this.output.Flush();
			}
		}

		public void ResetStream()
		{
			this.WriteStreamBytes(null, 0, 0);
			if (this.output != null && this.streamFlag)
			{
				this.output.CloseStream();
			}
		}

		public void WriteStreamText(string name)
		{
			// Named positions are kept only when writing to the output alone; with a sink attached
			// nothing is recorded.
			if (this.output == null || this.listener != null)
			{
				return;
			}
			this.WriteStreamBytes(null, 0, 0);
			this.Names.Add(name);
			this.Offsets.Add(Pkcs1Padder.GetStreamOffset<Stream>(this.output.BaseStream, 612, 599));
		}

		public bool HasStreamText(string name)
		{
			if (this.listener != null)
			{
				return false;
			}
			bool canSeek = this.output != null && DefaultEXMLpEvents.CheckStreamCapability<Stream>(this.output.BaseStream, 24, 101);
			if (!canSeek)
			{
				return false;
			}
			this.WriteStreamBytes(null, 0, 0);
			this.SavedPosition = Pkcs1Padder.GetStreamOffset<Stream>(this.output.BaseStream, 602, 617);
			// Searching from the end makes the most recently added entry win when a name was
			// recorded more than once.
			for (int index = this.Names.CountItems() - 1; index >= 0; index--)
			{
				if (SmpSessionTable.KeysEqual<string, string>((string)this.Names.GetValueAt(index), name, '\u0261', '\u020f'))
				{
					AesManagedCipher.SeekPosition<Stream>(this.output.BaseStream, (long)this.Offsets.GetValueAt(index), SeekOrigin.Begin, 71, 87);
					return true;
				}
			}
			return false;
		}

		public void CloseStream()
		{
			if (this.listener != null)
			{
				return;
			}
			bool canSeek = this.output != null && DefaultEXMLpEvents.CheckStreamCapability<Stream>(this.output.BaseStream, 77, 48);
			if (canSeek)
			{
				this.WriteStreamBytes(null, 0, 0);
				this.output.BaseStream.Seek(this.SavedPosition, SeekOrigin.Begin);
			}
		}

		public bool IsStreamOpen()
		{
			if (this.listener != null || this.output == null)
			{
				return true;
			}
			return !DefaultEXMLpEvents.CheckStreamCapability<Stream>(this.output.BaseStream, 479, 418);
		}

		private bool streamFlag;

		private ByteStream output;

		internal ItemList Names;

		internal ItemList Offsets;

		internal long SavedPosition;

		private App.Messaging.IArchiveSink listener;

		internal byte[] Buffer;

		internal int BufferUsed;
	}
}
