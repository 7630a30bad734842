/*
 * Reads a wrapped ByteStream through a 4096-byte buffer, refilling it whenever position reaches
 * length, and lets callers put bytes back in front of the unread data with PushBack. Read,
 * ReadByte and PushBack share position and length, so pushed-back bytes come out before anything
 * still in the source.
 */
using App.Messaging;
using System.IO;

namespace App.Messaging
{
	internal sealed class BufferedReadStream : ByteStream
	{
		private const int BufferSize = 4096;

		private byte[] buffer = new byte[BufferSize];

		private int position;

		private int length;

		private ByteStream source;

		public BufferedReadStream(ByteStream pSrc)
		{
			source = pSrc;
		}

		/// <summary>
		/// Adds the unread buffered bytes to the source's count and clamps a non-positive total to
		/// 0.
		/// </summary>
		public override int Available()
		{
			int num = length - position + source.Available();
			if (num <= 0)
			{
				return 0;
			}
			return num;
		}

		/// <summary>
		/// Keeps copying and refilling until pSize bytes are delivered; at end of source it returns
		/// the partial count, or -1 if nothing was copied.
		/// </summary>
		public override int Read(byte[] pBuffer, int pPosition, int pSize)
		{
			int num = 0;
			while (num < pSize)
			{
				if (position >= length)
				{
					FillBuffer();
					if (length == 0)
					{
						if (num != 0)
						{
							return num;
						}
						return -1;
					}
				}
				int num2 = pSize - num;
				if (length - position < num2)
				{
					num2 = length - position;
				}
				ArrayUtil.Copy(buffer, position, pBuffer, pPosition, num2);
				position += num2;
				pPosition += num2;
				num += num2;
			}
			return num;
		}

		public override int Read(byte[] pBuffer)
		{
			return Read(pBuffer, 0, pBuffer.Length);
		}

		/// <summary>
		/// Unlike Read, an exhausted source raises IOException here instead of returning -1.
		/// </summary>
		public override int ReadByte()
		{
			if (position >= length)
			{
				FillBuffer();
				if (length == 0)
				{
					throw new System.IO.IOException("No more data.");
				}
			}
			return buffer[position++] & 0xFF;
		}

		public override void Close()
		{
			source.Close();
		}

		/// <summary>
		/// Example: 10 unread bytes plus 5 pushed gives a 4096-byte array holding the 5 and then
		/// the 10, with position 0 and length 15.
		/// </summary>
		public void PushBack(byte[] pBuffer)
		{
			int num = pBuffer.Length + length - position;
			byte[] array = new byte[(num > BufferSize) ? num : BufferSize];
			ArrayUtil.Copy(pBuffer, 0, array, 0, pBuffer.Length);
			ArrayUtil.Copy(buffer, position, array, pBuffer.Length, length - position);
			buffer = array;
			position = 0;
			length = num;
		}

		private void FillBuffer()
		{
			position = (length = 0);
			// A negative count from the source is stored as 0, so callers test length == 0 for end
			// of data.
			length = source.Read(buffer, position, BufferSize);
			if (length < 0)
			{
				length = 0;
			}
		}
	}
}
