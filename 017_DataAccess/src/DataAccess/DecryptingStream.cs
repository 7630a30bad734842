/*
 * Provides stream wrappers for reading and writing protected data. DecryptingStream undoes a
 * byte-by-byte keystream cipher after checking a 12-byte header. UnreadableStream passes bulk
 * reads through while feeding a Crc32, and checks it on Close. RangeStream exposes a fixed window
 * of a BufferedByteReader. EncryptingWriter writes salt and check bytes, then data encrypted in
 * 16-byte blocks and hashed after encryption, then a 10-byte code from that hash. Cipher state and
 * the writer's partial block carry across calls, and only GetTarget or BeginWrite writes the
 * trailer; EndWrite does not.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class DecryptingStream : MelmeTro.core.j2cs.CoreStream
	{
		internal MelmeTro.core.j2cs.CoreStream InnerStream;
		internal KeyStreamGenerator KeySource;
		internal long SeedA;
		internal long SeedB;

		public DecryptingStream(MelmeTro.core.j2cs.CoreStream inner, byte[] password, long seedA, long seedB)
		{
			InnerStream = inner;
			// The generator's state advances with every decrypted byte, so the header and all
			// later reads share one ordered key sequence.
			KeySource = new KeyStreamGenerator(password);
			SeedA = seedA;
			SeedB = seedB;
			// The header is consumed here, so the first byte a caller reads is already past the 12
			// header bytes.
			this.ReadHeader();
		}

		private void ReadHeader()
		{
			for (int index = 0; index < 12; index++)
			{
				int value = InnerStream.Read();
				// Only the last header byte is checked. For SeedA 0x12345678 and SeedB 0xABCD, the
				// decrypted byte must be 0x12 or 0xAB, or ProtocolException 105 is thrown.
				if (index == 11)
				{
					byte check = (byte)(value ^ KeySource.GenerateByte());
					byte high = (byte)(SeedA >> 24);
					byte low = (byte)(SeedB >> 8);
					if (check != high && check != low)
						throw new ProtocolException(105, MelmeTro.Formatters.toitalic.Ⴃ(991497090, '*', 6));
				}
				// Each header byte feeds the key state just like data bytes do, so skipping this
				// would desynchronise all later decryption.
				KeySource.UpdateKeys((byte)(value ^ KeySource.GenerateByte()));
			}
		}

		public override int Read()
		{
			int value = InnerStream.Read();
			if (value == -1)
				return -1;
			// In C# the & binds tighter than ^, so the input byte is masked before being XORed
			// with the next key byte.
			int plain = value & 255 ^ KeySource.GenerateByte();
			// The keys are updated with the plaintext, not the ciphertext, which matches the
			// header loop.
			KeySource.UpdateKeys((byte)plain);
			return plain & 255;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = InnerStream.Read(buffer, offset, count);
			// Only the bytes actually read are decrypted, so a short read keeps the key state
			// aligned with the input.
			for (int index = 0; index < read; index++)
			{
				buffer[offset + index] = (byte)(buffer[offset + index] & 255 ^ KeySource.GenerateByte());
				KeySource.UpdateKeys(buffer[offset + index]);
			}
			return read;
		}
	}

	internal sealed class UnreadableStream : MelmeTro.core.j2cs.CoreStream
	{
		internal MelmeTro.core.j2cs.CoreStream BaseStream;
		internal Crc32 State;
		internal int Capacity;

		/// <summary>
		/// Without verify, State stays null and both reads and Close skip the Crc32 work.
		/// </summary>
		public UnreadableStream(MelmeTro.core.j2cs.CoreStream baseStream, int expected, bool verify)
		{
			BaseStream = baseStream;
			if (verify)
			{
				State = new Crc32();
				Capacity = expected;
			}
		}

		public override int Available()
		{
			throw new IOException(MelmeTro.Formatters.toitalic.Ⴃ(991531331, '\u0088', 4));
		}

		/// <summary>
		/// Single-byte reads are not supported here; only the buffer overload passes data through
		/// and updates the Crc32.
		/// </summary>
		public override int Read()
		{
			throw new IOException(MelmeTro.Formatters.toitalic.Ⴃ(991531343, '>', 8));
		}

		/// <summary>
		/// Skipped bytes bypass the Crc32, so they are left out of the check in Close.
		/// </summary>
		public override long Skip(long count)
		{
			return BaseStream.Skip(count);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = BaseStream.Read(buffer, offset, count);
			if (State != null)
				State.WriteBuffer(buffer, offset, read);
			return read;
		}

		public override void Close()
		{
			BaseStream.Close();
			// The base stream is closed first, so a mismatch throws ProtocolException 127 only
			// after the underlying stream is released.
			if (State != null && (uint)Capacity != State.GetLength())
				throw new ProtocolException(127, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 1, 675232887));
		}
	}

	internal sealed class RangeStream : MelmeTro.core.j2cs.CoreStream
	{
		internal BufferedByteReader Source;
		internal long Position;
		internal long End;

		/// <summary>
		/// The window covers [start, start + length); for start 100 and length 50, End is 150.
		/// </summary>
		public RangeStream(BufferedByteReader source, long start, long length)
		{
			Source = source;
			Position = start;
			End = start + length;
		}

		public override int Available()
		{
			return (int)(End - Position);
		}

		public override int Read()
		{
			if (Position == End)
				return -1;
			// Seeking before every read makes the window's own Position decide where the byte
			// comes from, whatever the reader's current position is.
			Source.Seek(Position++);
			return Source.ReadByte() & 255;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Requests are clipped to the remaining window. With Position 140 and End 150, a
			// request for 20 bytes reads 10, and a later clipped request returns -1.
			if (count > End - Position)
			{
				count = (int)(End - Position);
				if (count == 0)
					return -1;
			}
			Source.Seek(Position);
			int read = Source.Read(buffer, offset, count);
			if (read > 0)
				Position += read;
			return read;
		}

		/// <summary>
		/// Skipping only moves Position and is clamped to the window. A negative count moves
		/// nothing and returns 0.
		/// </summary>
		public override long Skip(long count)
		{
			if (count < 0L)
				return 0L;
			if (count > End - Position)
				count = End - Position;
			Position += count;
			return count;
		}
	}

	internal sealed class Limits
	{
		public static long MaxOffset = 4200000000L;
		public static long MaxLength = 4294967294L;
	}

	internal sealed class EncryptingWriter : IStreamSink
	{
		internal IStreamSink Target = null;
		internal byte[] Key = null;
		internal byte[] Iv = null;
		internal byte[] Salt = null;
		internal byte[] Checksum = null;
		internal CounterModeTransform Cipher = null;
		internal KeyedHashVariantC Hasher = null;
		internal int BytesWritten = 0;
		internal bool HeaderWritten = false;
		internal byte[] BlockBuffer = new byte[16];
		internal int BufferedCount = 0;

		public EncryptingWriter(IStreamSink target, int keyStrength, byte[] password, KeyMaterial3 material)
		{
			Target = target;
			try
			{
				this.InitializeKeys(keyStrength, password, material);
			}
			catch (Exception e)
			{
				throw new IOException(ProtocolException.FormatException(e));
			}
			// The salt and then the check bytes come before any data, and they count toward
			// BytesWritten. Data bytes are not added to BytesWritten.
			target.WriteSegment(Salt, 0, Salt.Length);
			target.WriteSegment(Checksum, 0, Checksum.Length);
			BytesWritten += Salt.Length + Checksum.Length;
		}

		private void InitializeKeys(int keyStrength, byte[] password, KeyMaterial3 material)
		{
			material.Initialize(password, new CipherParameters(keyStrength));
			Salt = material.GetCipherText();
			// The first half becomes the cipher key, and the second half keys the hash in
			// InitializeKeys.
			Key = material.GetFirstHalf();
			Iv = material.GetSecondHalf();
			Checksum = material.GetCheckBytes();
			try
			{
				Cipher = new CounterModeTransform(Key);
				Hasher = new KeyedHashVariantC(Iv);
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(Hasher, 177, '\u00B5');
			}
			catch (Exception e)
			{
				throw new IOException(ProtocolException.FormatException(e));
			}
		}

		public int GetWrittenCount()
		{
			return BytesWritten;
		}

		public void SetFlushMode(bool flush)
		{
		}

		public void WriteSegment(byte[] buffer, int offset, int count)
		{
			if (HeaderWritten)
				throw new IOException(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '>', 278943732));
			try
			{
				// First the partial block is topped up. With 10 bytes buffered and 20 incoming, 6
				// complete the block, which is encrypted, hashed and written, and 14 remain.
				if (BufferedCount > 0)
				{
					int needed = 16 - BufferedCount;
					if (count < needed)
						needed = count;
					TimeHelper.CopyBlock(buffer, offset, BlockBuffer, BufferedCount, needed);
					BufferedCount += needed;
					if (BufferedCount == 16)
					{
						Cipher.TransformAll(BlockBuffer);
						byte[] hashOutput = new byte[BlockBuffer.Length];
						PushPatternMocker.TransformHashBlock<HashAlgorithm>(Hasher, BlockBuffer, 0, BlockBuffer.Length, hashOutput, 0, '\u0337', 777);
						Target.WriteSegment(BlockBuffer, 0, 16);
						BufferedCount = 0;
					}
					offset += needed;
					count -= needed;
				}
				if (count > 0)
				{
					// Whole blocks are encrypted and hashed before writing. For 40 bytes with
					// nothing buffered, 32 go out now and 8 wait in BlockBuffer.
					int whole = count - count % 16;
					if (whole > 0)
					{
						byte[] block = ByteConverter.SliceBytes(buffer, offset, whole);
						Cipher.TransformAll(block);
						PushPatternMocker.TransformHashBlock<HashAlgorithm>(Hasher, block, 0, block.Length, block, 0, '|', 66);
						Target.WriteSegment(block, 0, block.Length);
					}
					TimeHelper.CopyBlock(buffer, offset + whole, BlockBuffer, 0, count % 16);
					BufferedCount = count % 16;
				}
			}
			catch (Exception e)
			{
				throw new IOException(ProtocolException.FormatException(e));
			}
		}

		/// <summary>
		/// Only the low 8 bits of value are written.
		/// </summary>
		public void WriteInt(int value)
		{
			byte[] single = new byte[1];
			single[0] = (byte)value;
			this.WriteSegment(single, 0, 1);
		}

		/// <summary>
		/// The first call finishes the output by writing any buffered bytes and the trailer.
		/// </summary>
		public IStreamSink GetTarget()
		{
			if (!HeaderWritten)
				WriteTrailer();
			return Target;
		}

		private void WriteTrailer()
		{
			try
			{
				if (BufferedCount > 0)
				{
					// The whole 16-byte buffer goes through the cipher, but only BufferedCount
					// bytes are hashed and written.
					Cipher.TransformAll(BlockBuffer);
					PushPatternMocker.TransformHashBlock<HashAlgorithm>(Hasher, BlockBuffer, 0, BufferedCount, BlockBuffer, 0, '\u03F3', 973);
					Target.WriteSegment(BlockBuffer, 0, BufferedCount);
				}
				execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(Hasher, DeferredResult.EmptyBytes, 0, 0, 617, 630);
				byte[] authCode = CryptoHelper.ComputeHash(Hasher);
				// Only the first 10 bytes of the hash result are written as the trailing code, and
				// HeaderWritten then blocks further writes.
				Target.WriteSegment(authCode, 0, 10);
				BytesWritten += 10;
				HeaderWritten = true;
			}
			catch (Exception e)
			{
				throw new IOException(ProtocolException.FormatException(e));
			}
		}

		/// <summary>
		/// This finishes the output like GetTarget, but throws if the trailer was already written.
		/// </summary>
		public void BeginWrite()
		{
			if (HeaderWritten)
				throw new IOException(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0097', 278943729));
			WriteTrailer();
		}

		public void EndWrite()
		{
			Target.EndWrite();
		}

		public void WriteString(string text)
		{
			throw new IOException(ReturnValueCommand.DecodeTableEntry(1079435256, 1, 2, 3L));
		}

		public bool HasString(string text)
		{
			throw new IOException(ReturnValueCommand.DecodeTableEntry(1079435260, 8, 6, 10L));
		}

		public void Reset()
		{
			throw new IOException(ReturnValueCommand.DecodeTableEntry(1079435259, 22, 1, 6L));
		}

		public bool IsReset()
		{
			return false;
		}
	}
}
