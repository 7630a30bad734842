/*
 * Decrypts bytes from an inner ResponseStream2 in chunks of up to 65536 bytes through an
 * IBlockCodec and hands them out one byte at a time. ReadByte refills the buffer through
 * FillBuffer whenever it is used up, and Read loops over ReadByte. The chunk whose running total
 * reaches totalLength goes through ProcessBlock, and earlier chunks go through Transform. Helpers
 * read little-endian integers straight from the inner stream and derive two hashes from a key.
 */
using System;
using System.IO;

namespace App.Messaging
{
	internal sealed class DecryptingStream4 : ResponseStream2
	{
		private ResponseStream2 innerStream;
		private SymmetricCipher2 cipher;
		private IBlockCodec codec;
		private long totalLength;
		private int bufferLength;
		private int bufferPosition;
		private int bytesRead;
		private byte[] buffer;
		/// <summary>
		/// Fills two 64-byte pads with 54 and 92, XORs the key into the first key.Length bytes of
		/// each, ignoring key bytes past 64, hashes each pad with Sha1Digest3 and stores the two
		/// hashes back to back; any failure becomes MailException 199.
		/// </summary>
		private byte[] DeriveKeyPads(byte[] key)
		{
			byte[] result = new byte[key.Length * 2];
			try
			{
				byte[] pad = new byte[64];
				for (int index = 0; index < pad.Length; index++)
				{
					pad[index] = 54;
					if (index < key.Length)
					{
						pad[index] ^= key[index];
					}
				}
				Sha1Digest3 digest = new Sha1Digest3();
				byte[] innerHash = digest.ComputeHash(pad);
				ArrayUtil.Copy(innerHash, 0, result, 0, innerHash.Length);
				pad = new byte[64];
				for (int index = 0; index < pad.Length; index++)
				{
					pad[index] = 92;
					if (index < key.Length)
					{
						pad[index] ^= key[index];
					}
				}
				byte[] outerHash = digest.ComputeHash(pad);
				ArrayUtil.Copy(outerHash, 0, result, innerHash.Length, outerHash.Length);
			}
			catch (Exception)
			{
				throw new MailException(199, "Error creating keys.");
			}
			return result;
		}
		private int ReadUInt16()
		{
			return this.ReadLittleEndian(2);
		}
		private int ReadInt32()
		{
			return this.ReadLittleEndian(4);
		}
		/// <summary>
		/// Reads exactly size bytes, throwing IOException if the inner stream ends early.
		/// </summary>
		private int ReadLittleEndian(int size)
		{
			byte[] bytes = new byte[size];
			for (int index = 0; index < size; index++)
			{
				int value = this.innerStream.ReadByte();
				if (value == -1)
				{
					throw new IOException("Could not read from underlying input stream.");
				}
				bytes[index] = (byte)value;
			}
			return this.ToInt32LittleEndian(bytes, 0, size);
		}
		private int ToInt32LittleEndian(byte[] bytes, int offset, int size)
		{
			int value = 0;
			// Builds the value from the last byte down, so bytes 52, 18 give 18 * 256 + 52 = 4660.
			for (int index = size - 1; index >= 0; index--)
			{
				value = (value << 8) + ((int)bytes[offset + index] & 255);
			}
			return value;
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = 0;
			// Stops at the end of the data, so the value returned can be below count.
			while (read < count)
			{
				int value = this.ReadByte();
				if (value == -1)
				{
					break;
				}
				buffer[offset + read] = (byte)value;
				read++;
			}
			return read;
		}
		public override int ReadByte()
		{
			// Once bufferPosition reaches bufferLength the buffer is refilled, and -1 is returned
			// when FillBuffer reports no more data.
			if (this.bufferPosition >= this.bufferLength)
			{
				this.bufferPosition = 0;
				if (!this.FillBuffer())
				{
					return -1;
				}
			}
			return (int)this.buffer[this.bufferPosition++] & 255;
		}
		private bool FillBuffer()
		{
			byte[] input = new byte[65536];
			int read = this.innerStream.Read(input, 0, input.Length);
			if (read < 0)
			{
				return false;
			}
			this.bytesRead += read;
			// Only the chunk that brings bytesRead to totalLength is finished with ProcessBlock,
			// which supplies the whole output buffer.
			if ((long)this.bytesRead == this.totalLength)
			{
				try
				{
					this.buffer = this.codec.ProcessBlock(input, 0, read);
				}
				catch (Exception)
				{
					throw new MailException(199, "Error decrypting data.");
				}
				this.bufferLength = this.buffer.Length;
			}
			else
			{
				// The output buffer is 16 bytes larger than the 65536-byte input chunk.
				this.buffer = new byte[65552];
				try
				{
					this.bufferLength = this.codec.Transform(input, 0, read, this.buffer, 0);
				}
				catch (Exception)
				{
					throw new MailException(199, "Error decrypting data.");
				}
			}
			return true;
		}
	}
}
