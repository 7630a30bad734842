/*
 * Wraps data in a versioned CFB block-cipher envelope with an integrity trailer, in both
 * directions. Encryption sends a version number, then a header of blockSize+2 bytes whose last two
 * bytes repeat the two before them, then the payload, a two-byte marker (211, 20) and a hash
 * digest; everything except the digest is hashed. Decryption reads the version in OnStart and
 * checks the repeated header bytes in InitializeDecryption. It then either decrypts all buffered
 * input in FinalizeStream or streams it through ProcessBlock, holding back the last 22 bytes for
 * IsMarked to verify. The Transform and checksum created by an Initialize method are shared by
 * every later call, so the header must be processed first.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class EncryptedStream : BufferedCipherStream
	{
		/// <summary>
		/// Read by ReadValue in OnStart and written back by OnBufferReady; OnStart accepts only 1.
		/// </summary>
		private int version;
		/// <summary>
		/// Cipher block length in bytes (the algorithm's bit size divided by 8), set by either
		/// Initialize method; all block-aligned chunking uses it.
		/// </summary>
		private int blockSize;
		/// <summary>
		/// When decrypting, holds the plaintext decrypted together with the header but lying past
		/// it; when encrypting, holds the header itself until FinishBlock or WriteHeaderAndData
		/// puts it first.
		/// </summary>
		private ByteBuffer6 prefix;
		/// <summary>
		/// Ciphertext not yet decrypted by ProcessBlock, sized at twice its 131072-byte read chunk
		/// so a leftover partial block always fits beside a new read.
		/// </summary>
		private byte[] inputBuffer;
		private int inputLength;
		/// <summary>
		/// Running hash over header, plaintext and marker; IsMarked, WriteHeaderAndData and
		/// OnFlushed each finalize it through WriteHashResult.
		/// </summary>
		internal HashAlgorithm checksum;

		static EncryptedStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public EncryptedStream()
		{
			base.PendingBuffer = new ByteBuffer6();
			this.prefix = new ByteBuffer6();
			this.SpareBuffer = new ByteBuffer6();
			this.inputBuffer = new byte[262144];
			this.SetMode(18);
			// Version 1 is the only value OnStart accepts, so an encrypting stream writes that by
			// default.
			this.version = 1;
			this.blockSize = 0;
			this.inputLength = 0;
		}

		public int GetHeaderSeparator()
		{
			((Envelope2)this).Process();
			int item = this.version;
			return item;
		}

		public byte[] Reset()
		{
			((Envelope2)this).Process();
			object obj = base.PendingBuffer.GetBytes();
			return (byte[])obj;
		}

		public int GetOsMajorVersion()
		{
			((Envelope2)this).Process();
			int num = base.PendingBuffer.GetLength();
			return num;
		}

		/// <summary>
		/// Reports 1 so callers can pass any byte count; cipher block alignment is handled
		/// internally by ProcessBlock and FinishBlock.
		/// </summary>
		public override int GetBlockSize()
		{
			int length = 1;
			return length;
		}

		public void InitializeDecryption(byte[] data, int off, int len)
		{
			try
			{
				// The algorithm is chosen from len, and the decryptor gets the key in data and a
				// zero-filled IV of one block; the same Transform keeps its CFB state from the
				// header on through the body.
				SymmetricAlgorithm algorithm = CryptoHelpers2.CreateSymmetricAlgorithm(len) as SymmetricAlgorithm;
				CryptoHelpers2.SetCipherMode(algorithm, CipherMode.CFB);
				CryptoHelpers2.SetPaddingMode(algorithm, PaddingMode.None);
				this.blockSize = CryptoHelpers2.GetBlockSize(algorithm) / 8;
				this.Transform = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(algorithm, data, new byte[this.blockSize], 786, 827);
				ByteBuffer6 header = new ByteBuffer6();
				// num is the header length and num1 the amount decrypted up front; blockSize 16
				// gives an 18-byte header and up to 32 decrypted bytes, the other 14 being the
				// start of the plaintext.
				int num = this.blockSize + 2;
				int num1 = this.blockSize * 2;
				byte[] encrypted = new byte[num1];
				// When base.GetOsMajorVersion() is true the ciphertext comes from ReadData;
				// otherwise it is taken from the start of PendingBuffer, which OnStart filled.
				if (base.GetOsMajorVersion())
				{
					int read = this.ReadData(encrypted, num1);
					num1 = CryptoHelpers2.MinInt(num1, read);
				}
				else
				{
					num1 = CryptoHelpers2.MinInt(num1, this.GetOsMajorVersion());
					CryptoHelpers2.CopyBytes(this.Reset(), 0, encrypted, 0, num1);
				}
				if (num1 < num)
				{
					throw new AppException(130, nsoftware.IPWorks.ECertMgr.Ⴍ(off, 7, 675239085));
				}
				byte[] decrypted = new byte[num1];
				this.Transform.TransformBlock(encrypted, 0, num1, decrypted, 0);
				header.AppendBytes(decrypted);
				// The last two header bytes must repeat the two before them, as
				// InitializeEncryption writes them; with num 18 this compares byte 15 with 17 and
				// byte 14 with 16.
				if (header.GetByte(num - 3) != header.GetByte(num - 1) || header.GetByte(num - 4) != header.GetByte(num - 2))
				{
					throw new AppException(130, ResponseParser.DecodeStringAlternate(4, 333564876, 'ß'));
				}
				// The header bytes start the hash, in the same order the encrypting side hashes
				// them.
				this.checksum = CryptoHelpers2.CreateHashAlgorithm(2);
				CryptoHelpers2.ComputeHashChunk(this.checksum, header.GetBytes(), num);
				this.prefix.Assign(header);
				this.prefix.Remove(num);
				// When base.GetOsMajorVersion() is true, these plaintext bytes move to SpareBuffer
				// so ProcessBlock emits them ahead of later plaintext and counts them in its
				// 22-byte hold-back.
				if (base.GetOsMajorVersion())
				{
					this.SpareBuffer.Assign(this.prefix);
					this.prefix.Clear();
				}
			}
			catch (Exception exception)
			{
				throw new AppException(exception, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void FinalizeStream(byte[] data, int off, int len, ByteBuffer6 buf)
		{
			try
			{
				this.InitializeDecryption(data, off, len);
				// num equals the PendingBuffer bytes InitializeDecryption already decrypted
				// (header plus prefix), so the final transform resumes exactly where the CFB state
				// stopped.
				int num = this.prefix.GetLength() + this.blockSize + 2;
				buf.Assign(this.prefix);
				buf.AppendBytes(this.Transform.TransformFinalBlock(this.Reset(), num, this.GetOsMajorVersion() - num));
				// The hash takes everything except the last 22 bytes and stays open; the 0xD3 0x14
				// marker is hashed by IsMarked, which closes it before the SHA-1 digest is compared.
				CryptoHelpers2.ComputeHashChunk(this.checksum, buf.GetBytes(), buf.GetLength() - 22);
				// These 22 bytes are the 2-byte marker and the 20-byte digest that IsMarked
				// checks; buf is then cut down to the plaintext alone.
				this.SpareBuffer.SetBytes(buf.GetBytesFrom(buf.GetLength() - 22), 22);
				buf.SetLength(buf.GetLength() - 22);
			}
			catch (Exception exception)
			{
				throw new AppException(exception, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void InitializeEncryption(byte[] data, int off, int len)
		{
			try
			{
				SymmetricAlgorithm algorithm = CryptoHelpers2.CreateSymmetricAlgorithm(len) as SymmetricAlgorithm;
				CryptoHelpers2.SetCipherMode(algorithm, CipherMode.CFB);
				CryptoHelpers2.SetPaddingMode(algorithm, PaddingMode.None);
				this.blockSize = CryptoHelpers2.GetBlockSize(algorithm) / 8;
				ByteBuffer6 header = new ByteBuffer6();
				// The decrypting side expects blockSize+2 header bytes whose last two repeat the
				// two before them; the two SetByte calls make that hold.
				CryptoHelpers2.WriteInt32Value(header, this.blockSize + 2);
				header.SetByte(header.GetLength() - 1, header.GetByte(header.GetLength() - 3));
				header.SetByte(header.GetLength() - 2, header.GetByte(header.GetLength() - 4));
				this.prefix.Assign(header);
				this.Transform = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(algorithm, data, new byte[this.blockSize], 684, 'ʲ');
				this.checksum = CryptoHelpers2.CreateHashAlgorithm(2);
			}
			catch (CryptographicException cryptographicException)
			{
				throw new AppException(cryptographicException, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void WriteHeaderAndData(byte[] data, int off, int len, byte[] hmac, int hmacOffset)
		{
			try
			{
				// One-shot path: the header is hashed, then the first hmacOffset bytes of hmac as
				// payload, then the marker, so the digest also covers the marker.
				this.InitializeEncryption(data, off, len);
				CryptoHelpers2.ComputeHashChunk(this.checksum, this.prefix.GetBytes(), this.prefix.GetLength());
				CryptoHelpers2.ComputeHashChunk(this.checksum, hmac, hmacOffset);
				byte[] numArray = new byte[] { 211, 20 };
				CryptoHelpers2.HashBytesInto(this.checksum, numArray, 2);
				ByteBuffer6 packet = new ByteBuffer6();
				packet.Append(this.prefix.GetBytes(), this.prefix.GetLength());
				packet.Append(hmac, hmacOffset);
				packet.Append(numArray, 2);
				// The packet is header, payload, 211 20 and digest, encrypted in one final
				// transform and queued in PendingBuffer.
				CryptoHelpers2.WriteHashResult(this.checksum, packet);
				base.PendingBuffer.AppendBytes(this.Transform.TransformFinalBlock(packet.GetBytes(), 0, packet.GetLength()));
			}
			catch (Exception exception)
			{
				throw new AppException(exception, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void IsMarked()
		{
			bool failed = true;
			// The trailer must be exactly 22 bytes starting with 211, 20; any other shape fails
			// without touching the hash.
			bool invalid = this.SpareBuffer.GetLength() != 22 || this.SpareBuffer.GetByte(0) != 211 || this.SpareBuffer.GetByte(1) != 20;
			if (!invalid)
			{
				try
				{
					// Length minus 20 is 2, so only the marker is hashed, completing the data the
					// sender hashed.
					CryptoHelpers2.HashBytesInto(this.checksum, this.SpareBuffer.GetBytes(), this.SpareBuffer.GetLength() - 20);
				}
				catch (Exception exception)
				{
					throw new AppException(exception, 130, CryptoHelpers2.LookupTypeName(130));
				}
				// With the marker dropped, the remaining 20 bytes are the digest that was sent,
				// compared with the one just finalized.
				this.SpareBuffer.Remove(2);
				ByteBuffer6 digest = new ByteBuffer6();
				CryptoHelpers2.WriteHashResult(this.checksum, digest);
				failed = !digest.ContentEquals(this.SpareBuffer.GetBytes(), this.SpareBuffer.GetLength());
			}
			// A malformed trailer and a digest mismatch both raise error 123; only success clears
			// SpareBuffer.
			if (failed)
			{
				throw new AppException(123, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\r', 279026294));
			}
			this.SpareBuffer.Clear();
		}

		protected internal override void OnBufferReady(ByteBuffer6 buf)
		{
			Envelope2.WriteInt(buf, this.version, 1);
			// Pending encrypted bytes follow the version; if Process() is false and nothing is
			// pending, error 113 is raised.
			if (this.Process() || base.PendingBuffer.GetLength() > 0)
			{
				buf.Append(base.PendingBuffer.GetBytes(), base.PendingBuffer.GetLength());
				return;
			}
			throw new AppException(113, CryptoHelpers2.LookupTypeName(113));
		}

		protected internal override void OnStart()
		{
			this.version = this.ReadValue(1);
			// Any other version raises error 108; for version 1 the rest of the input is copied
			// into PendingBuffer for InitializeDecryption and FinalizeStream.
			if (this.version == 1)
			{
				base.PendingBuffer.Clear();
				this.CopyTo(base.PendingBuffer, -1);
				return;
			}
			ByteBuffer6 str = new ByteBuffer6();
			str.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675238963));
			str.AppendInt(this.version);
			str.AppendText(ResponseParser.DecodeStringFromTable(7, 851905958, '½'));
			throw new AppException(108, str.GetText());
		}

		protected internal override void ProcessBlock()
		{
			// Each call fills base.Buffer from its start, so both offsets begin at 0.
			this.ReadOffset = 0;
			this.WriteOffset = 0;
			byte[] chunk = new byte[131072];
			// atEnd is true when base.GetHeaderSeparator() is false, or when GetQuoteString()
			// returns 0 after this read.
			bool atEnd = !base.GetHeaderSeparator();
			int num = this.ReadData(chunk, 131072);
			if (!atEnd && this.GetQuoteString() == 0)
			{
				atEnd = true;
			}
			if (num > 0)
			{
				CryptoHelpers2.CopyBytes(chunk, 0, this.inputBuffer, this.inputLength, num);
				this.inputLength = this.inputLength + num;
			}
			if (this.inputLength > 0)
			{
				try
				{
					// Only whole blocks are decrypted while more input may follow; with blockSize
					// 16 and 37 buffered bytes, 32 are decrypted and 5 move to the front. At the
					// end the rest goes through TransformFinalBlock, unless the aligned part alone
					// reaches 131072 bytes.
					int num2 = this.inputLength / this.blockSize * this.blockSize;
					if (!atEnd || num2 + this.WriteOffset >= 131072)
					{
						byte[] output = new byte[num2];
						this.Transform.TransformBlock(this.inputBuffer, 0, num2, output, 0);
						this.SpareBuffer.Append(output, num2);
						if (num2 < this.inputLength)
						{
							CryptoHelpers2.CopyBytes(this.inputBuffer, num2, this.inputBuffer, 0, this.inputLength - num2);
							this.inputLength = this.inputLength - num2;
						}
						else
						{
							this.inputLength = 0;
						}
					}
					else
					{
						this.SpareBuffer.AppendBytes(this.Transform.TransformFinalBlock(this.inputBuffer, 0, this.inputLength));
						this.inputLength = 0;
					}
				}
				catch (Exception exception)
				{
					throw new AppException(exception, 130, CryptoHelpers2.LookupTypeName(130));
				}
			}
			// The last 22 decrypted bytes are always held back because marker and digest only
			// become distinguishable from plaintext once input ends; bytes before them go to
			// base.Buffer and into the hash.
			if (this.SpareBuffer.GetLength() > 22)
			{
				CryptoHelpers2.CopyBytes(this.SpareBuffer.GetBytes(), 0, base.Buffer, this.WriteOffset, this.SpareBuffer.GetLength() - 22);
				this.WriteOffset = this.WriteOffset + this.SpareBuffer.GetLength() - 22;
				try
				{
					CryptoHelpers2.ComputeHashChunk(this.checksum, this.SpareBuffer.GetBytes(), this.SpareBuffer.GetLength() - 22);
				}
				catch (CryptographicException cryptographicException)
				{
					throw new AppException(cryptographicException, 130, CryptoHelpers2.LookupTypeName(130));
				}
				this.SpareBuffer.Remove(this.SpareBuffer.GetLength() - 22);
			}
		}

		protected internal override void FinishBlock()
		{
			ByteBuffer6 combined = new ByteBuffer6();
			byte[] data = base.Buffer;
			int length = this.WriteOffset;
			// The header goes first only on the first call and is then cleared, so it is hashed
			// and encrypted exactly once.
			if (this.prefix.GetLength() > 0)
			{
				combined.Append(this.prefix.GetBytes(), this.prefix.GetLength());
				this.prefix.Clear();
				combined.Append(base.Buffer, this.WriteOffset);
				data = combined.GetBytes();
				length = combined.GetLength();
			}
			// Only whole blocks are hashed and encrypted; an 18-byte header plus 100 bytes with
			// blockSize 16 gives 118, of which 112 are written and 6 carried to the start of
			// base.Buffer.
			int num = length / this.blockSize * this.blockSize;
			if (num > 0)
			{
				byte[] output = new byte[num];
				try
				{
					// The plaintext is hashed before encryption, mirroring the decrypting side,
					// which hashes after decrypting.
					CryptoHelpers2.ComputeHashChunk(this.checksum, data, num);
					this.Transform.TransformBlock(data, 0, num, output, 0);
				}
				catch (Exception exception)
				{
					throw new AppException(exception, 123, CryptoHelpers2.LookupTypeName(123));
				}
				this.WriteData(output, num);
			}
			this.WriteOffset = length - num;
			CryptoHelpers2.CopyBytes(data, num, base.Buffer, 0, this.WriteOffset);
		}

		protected internal override void OnFlushed()
		{
			ByteBuffer6 buf = new ByteBuffer6();
			try
			{
				ByteBuffer6 array = new ByteBuffer6();
				// Leftover bytes shorter than a block are hashed before the marker, keeping the
				// order header, data, marker.
				if (this.WriteOffset > 0)
				{
					array.Append(base.Buffer, this.WriteOffset);
					CryptoHelpers2.ComputeHashChunk(this.checksum, base.Buffer, this.WriteOffset);
				}
				byte[] numArray = new byte[] { 211, 20 };
				CryptoHelpers2.HashBytesInto(this.checksum, numArray, 2);
				array.Append(numArray, 2);
				CryptoHelpers2.WriteHashResult(this.checksum, array);
				// The tail, marker and digest are encrypted together and written after everything
				// FinishBlock has emitted.
				buf.AppendBytes(this.Transform.TransformFinalBlock(array.GetBytes(), 0, array.GetLength()));
			}
			catch (Exception exception)
			{
				throw new AppException(exception, 123, CryptoHelpers2.LookupTypeName(123));
			}
			this.WriteData(buf.GetBytes(), buf.GetLength());
		}

		public override String ToString()
		{
			base.ToString();
			this.Output.AppendText(ResponseParser.DecodeStringFromTable(1, 851906394, 'ª'));
			this.Output.AppendInt(this.GetHeaderSeparator());
			this.Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313897, 19, 3, 13L));
			// Pending bytes are written in encoded form only when base.GetOsMajorVersion() and
			// Process() are both false; otherwise fixed text is written, followed by
			// GetQuoteString() when base.GetOsMajorVersion() is true.
			if (!base.GetOsMajorVersion() && !this.Process())
			{
				CryptoHelpers2.WriteEncodedBlock(this.Reset(), this.GetOsMajorVersion(), this.Output);
			}
			else
			{
				this.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MIRORELEngine), 6, 1094148853));
				if (base.GetOsMajorVersion())
				{
					this.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.BigDecimalImp), 0, 1094148834));
					this.Output.AppendInt(this.GetQuoteString());
				}
			}
			return this.Output.GetText();
		}
	}
}
