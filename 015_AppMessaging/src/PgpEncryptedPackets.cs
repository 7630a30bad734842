/*
 * Implements three symmetric-encryption packets: plain encrypted data, integrity-protected
 * encrypted data with a hash trailer, and a password-based session key. The two data packets work
 * in two ways: Decrypt, Encrypt or InitializeCipher build a CFB codec and handle the random check
 * prefix; then either the one-shot methods or the FillBuffer, FlushBuffer and OnFinish overrides
 * run the remaining bytes through that same codec. Those setup calls set blockSize, the codec and
 * the hash, so they must run before any streaming override. After decryption of the integrity
 * packet, VerifyIntegrity checks the saved trailer.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Plain encrypted data packet: after the check prefix, a second codec resynchronised on the
	/// ciphertext processes all remaining bytes.
	/// </summary>
	internal sealed class SymmetricallyEncryptedPacket:StreamPacket
	{
		/// <summary>
		/// Block size in bytes; it stays 0 until Decrypt or Encrypt runs, and FillBuffer and
		/// FlushBuffer divide by it.
		/// </summary>
		private int blockSize = 0;

		/// <summary>
		/// Replaced once the prefix is handled: the second codec uses ciphertext bytes 2 to
		/// blockSize+1 as its IV and processes every later byte.
		/// </summary>
		private IStreamCodec codec = null;

		/// <summary>
		/// While decrypting, holds ciphertext read past the prefix; while encrypting, holds the
		/// plaintext random prefix.
		/// </summary>
		private ByteBuffer2 prefixData = new ByteBuffer2();

		/// <summary>
		/// Ciphertext waiting for decryption while streaming; FillBuffer leaves any partial block
		/// here for its next call.
		/// </summary>
		private ByteBuffer2 pendingData = new ByteBuffer2();

		/// <summary>
		/// Holds the raw body after ReadBody, or the encrypted prefix and data built by Encrypt and
		/// EncryptData for WriteBody.
		/// </summary>
		private ByteBuffer2 packetData = new ByteBuffer2();

		// Public <cons>/<decon> 

		public SymmetricallyEncryptedPacket() : base()
		{
			// In this packet, the <basic-pkt>.<tag>, which is 9, indicates a symmetrically encrypted data.
			SetTag(9);
		}

		public override int GetPacketTag()
		{
			return 0;
		}

		public byte[] GetDecryptedData()
		{
			EnsureParsed();
			return packetData.GetBytes();
		}

		public int GetDecryptedLength()
		{
			EnsureParsed();
			return packetData.GetLength();
		}

		/// <summary>
		/// Tests the key against the encrypted prefix and leaves the codec ready for the data after
		/// it. The prefix is blockSize random bytes followed by copies of the last two, so a wrong
		/// key makes the comparison fail unless the check bytes happen to match. Example with an
		/// 8-byte block: prefixLength is 10 and 16 bytes are read; decrypted byte 7 must equal byte
		/// 9, and byte 6 must equal byte 8. keyLength is not used here.
		/// </summary>
		public void Decrypt(byte[] key, int keyLength, int algorithm)
		{
			try
			{
				SymmetricAlgorithm cipher = PgpHelper.CreateSymmetricCipher(algorithm);
				PgpHelper.InitializeCipher(cipher, CipherMode2.CFB);
				PgpHelper.ConfigureCipher(cipher, CacheLevel.None);
				blockSize = PgpHelper.GetCipherBlockSize(cipher) / 8;
				codec = cipher.CreateDecryptor(key, new byte[blockSize]);
				int prefixLength = blockSize + 2;
				// Two blocks are read so that the prefix and the ciphertext bytes needed for the
				// resync IV are both present.
				int readLength = blockSize * 2;
				byte[] firstBlock = new byte[readLength];
				// <sym-encrypted-data> ::= <random-data> <encrypted random-data>
				// Read first block of data.
				if (HasInput())
				{
					int bytesRead = 0;
					// When streaming, the first bytes come from the input; a short read lowers
					// readLength so the check below sees the real count.
					bytesRead = ReadChunk(firstBlock, readLength);
					readLength = PgpHelper.MinOf(readLength, bytesRead);
				}
				else
				{
					// When the body is already in memory, the first bytes are copied from it,
					// capped by the body length.
					readLength = PgpHelper.MinOf(readLength, GetBodyLength());
					PgpHelper.CopyBytes(GetBody(), 0, firstBlock, 0, readLength);
				}
				// Decrypt.
				if (readLength < prefixLength)
				{
					// Fewer than blockSize+2 bytes cannot hold the prefix and its two check bytes.
					throw new CodedException(130, "No enought data.");
				}
				ByteBuffer2 check = new ByteBuffer2();
				byte[] decrypted = new byte[readLength];
				// The whole read is decrypted, but only the prefix bytes are compared.
				codec.Transform(firstBlock, 0, readLength, decrypted, 0);
				check.SetBytes(decrypted);
				if (check.GetByte(prefixLength - 3) != check.GetByte(prefixLength - 1) || check.GetByte(prefixLength - 4) != check.GetByte(prefixLength - 2))
				{
					throw new CodedException(130, "The key is invalid.");
				}
				// Resync: with an 8-byte block the new IV is ciphertext bytes 2 to 9, and the new
				// codec starts at ciphertext offset 10.
				codec = cipher.CreateDecryptor(key, StringUtil2.CopyRange(firstBlock, 2, blockSize));
				// Keeps the raw ciphertext past the prefix (blockSize-2 bytes when two full blocks
				// were read) for the resynced codec.
				prefixData.SetBytes(firstBlock, readLength);
				prefixData.RemoveHead(prefixLength);
				if (HasInput())
				{
					// In streaming mode these leftover bytes go to the front of pendingData, so
					// FillBuffer decrypts them before new input.
					pendingData.AppendBuffer(prefixData);
					prefixData.Clear();
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the prefix checks above, is rethrown wrapped with code
				// 130.
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		/// <summary>
		/// One-shot decryption of an in-memory body: after Decrypt, the resynced codec processes
		/// the body from offset blockSize+2 to its end, and output's contents are replaced by the
		/// result.
		/// </summary>
		public void DecryptTo(byte[] key, int keyLength, int algorithm, ByteBuffer2 output)
		{
			try
			{
				Decrypt(key, keyLength, algorithm);
				output.SetBytes(codec.Process(GetBody(), blockSize + 2, GetBodyLength() - blockSize - 2));
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		/// <summary>
		/// Builds a random prefix of blockSize+2 bytes whose last two bytes copy the two before
		/// them. It encrypts the prefix with a fresh codec into packetData, then starts a second
		/// encryptor whose IV is encrypted bytes 2 to blockSize+1, mirroring the resync in Decrypt.
		/// With an 8-byte block, bytes 9 and 8 are set from bytes 7 and 6.
		/// </summary>
		public void Encrypt(byte[] key, int keyLength, int algorithm)
		{
			try
			{
				SymmetricAlgorithm cipher = PgpHelper.CreateSymmetricCipher(algorithm);
				PgpHelper.InitializeCipher(cipher, CipherMode2.CFB);
				PgpHelper.ConfigureCipher(cipher, CacheLevel.None);
				blockSize = PgpHelper.GetCipherBlockSize(cipher) / 8;
				// <sym-encrypted-data> ::= <random-data> <encrypted random-data>
				ByteBuffer2 prefix = new ByteBuffer2();
				PgpHelper.AppendRandomBytes(prefix, blockSize + 2);
				prefix.SetByte(prefix.GetLength() - 1, prefix.GetByte(prefix.GetLength() - 3));
				prefix.SetByte(prefix.GetLength() - 2, prefix.GetByte(prefix.GetLength() - 4));
				prefixData.AppendBuffer(prefix);
				// Encrypt
				codec = cipher.CreateEncryptor(key, new byte[blockSize]);
				packetData.SetBytes(codec.Process(prefixData.GetBytes(), 0, prefixData.GetLength()));
				codec = cipher.CreateEncryptor(key, StringUtil2.CopyRange(packetData.GetBytes(), 2, blockSize));
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		/// <summary>
		/// Runs Encrypt, then appends the ciphertext of the first length bytes of data behind the
		/// encrypted prefix in packetData.
		/// </summary>
		public void EncryptData(byte[] key, int keyLength, int algorithm, byte[] data, int length)
		{
			try
			{
				Encrypt(key, keyLength, algorithm);
				packetData.AppendBytes(codec.Process(data, 0, length));
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		// Protected <Internal Method> 

		protected internal override void FillBuffer()
		{
			// Each call refills buffer from offset 0 with only this call's plaintext.
			readOffset = 0;
			bufferedLength = 0;
			byte[] chunk = new byte[131072];
			// A false result from Reset, or a zero body length after the read, marks this as the
			// last part of the input.
			bool isLast = !Reset();
			// Read bytes from packet.
			int bytesRead = 0;
			// Reads up to 131072 bytes; the same size limits how much plaintext may go into buffer
			// below.
			bytesRead = ReadChunk(chunk, 131072);
			if (!isLast && GetBodyLength() == 0)
			{
				isLast = true; // last packet
			}
			if (bytesRead > 0)
			{
				pendingData.Append(chunk, bytesRead);
			}
			// Read actural data from queue buffer.
			if (pendingData.GetLength() > 0)
			{
				try
				{
					// In the middle of the stream only whole blocks are decrypted: with a 16-byte
					// block and 100 pending bytes, 96 are decrypted and 4 stay queued.
					int blockBytes = pendingData.GetLength() / blockSize * blockSize;
					ByteBuffer2 decrypted = new ByteBuffer2();
					// On the last part, if the result fits below 131072 bytes, all pending bytes,
					// including a trailing partial block, go through one Process call.
					if (isLast && blockBytes + bufferedLength < 131072)
					{
						decrypted.SetBytes(codec.Process(pendingData.GetBytes(), 0, pendingData.GetLength()));
						pendingData.Clear();
						// Copy data to target buffer.
						PgpHelper.CopyBytes(decrypted.GetBytes(), 0, buffer, bufferedLength, decrypted.GetLength());
						bufferedLength += decrypted.GetLength();
					}
					else
					{
						// Otherwise the whole blocks are transformed straight into buffer and
						// dropped from the queue.
						codec.Transform(pendingData.GetBytes(), 0, blockBytes, buffer, bufferedLength);
						pendingData.RemoveHead(blockBytes);
						bufferedLength += blockBytes;
					}
				}
				catch (Exception ex)
				{
					throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
				}
			}
		}

		/// <summary>
		/// Encrypts as many whole blocks as buffer holds, writes them, and moves the partial block
		/// to the front of buffer. Any plaintext prefix is discarded, because Encrypt has already
		/// encrypted it into packetData.
		/// </summary>
		protected internal override void FlushBuffer()
		{
			if (prefixData.GetLength() > 0)
			{
				prefixData.Clear();
			}
			// Example with an 8-byte block and 20 buffered bytes: 16 are encrypted and written,
			// and 4 move to the front.
			int blockBytes = bufferedLength / blockSize * blockSize;
			if (blockBytes > 0)
			{
				byte[] output = new byte[blockBytes];
				try
				{
					codec.Transform(buffer, 0, blockBytes, output, 0);
				}
				catch (Exception ex)
				{
					throw new CodedException(ex, 123, PgpHelper.GetPgpPacketError(123));
				}
				WriteChunk(output, blockBytes);
			}
			bufferedLength -= blockBytes;
			PgpHelper.CopyBytes(buffer, blockBytes, buffer, 0, bufferedLength);
		}

		/// <summary>
		/// Ends a streamed encryption: the leftover partial block, possibly empty, goes through
		/// Process and the result is written.
		/// </summary>
		protected internal override void OnFinish()
		{
			ByteBuffer2 output = new ByteBuffer2();
			try
			{
				ByteBuffer2 remaining = new ByteBuffer2();
				if (bufferedLength > 0)
				{
					remaining.Append(buffer, bufferedLength);
				}
				output.SetBytes(codec.Process(remaining.GetBytes(), 0, remaining.GetLength()));
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 123, PgpHelper.GetPgpPacketError(123));
			}
			WriteChunk(output.GetBytes(), output.GetLength());
		}

		protected internal override void WriteBody(ByteBuffer2 output)
		{
			// Fails with code 113 when there is neither an output stream nor any stored packet
			// data.
			if (!HasOutput() && packetData.GetLength() <= 0)
			{
				throw new CodedException(113, PgpHelper.GetPgpPacketError(113));
			}
			output.Append(packetData.GetBytes(), packetData.GetLength());
		}

		protected internal override void ReadBody()
		{
			// Cleared first so that parsing again does not append to old content.
			packetData.Clear();
			CopyBytes(packetData, -1);
		}

		// Public <Method>

		public override string ToString()
		{
			// The return value of base.ToString is discarded; the text returned comes from
			// summaryBuffer.
			base.ToString();
			summaryBuffer.AppendText("\r\n\tEncrypted Data: ");
			// Streaming packets print a placeholder, plus the body length when reading; otherwise
			// the stored body bytes are printed.
			if (HasInput() || HasOutput())
			{
				summaryBuffer.AppendText("[Dynamic Data]");
				if (HasInput())
				{
					summaryBuffer.AppendText(", len = ");
					summaryBuffer.AppendNumber(GetBodyLength());
				}
			}
			else
			{
				PgpHelper.AppendSaltString(GetBody(), GetBodyLength(), summaryBuffer);
			}
			return summaryBuffer.GetText();
		}
	}

	/// <summary>
	/// Integrity-protected variant. The plaintext is the check prefix, the data, and a 22-byte
	/// trailer made of a two-byte MDC header and a 20-byte SHA-1 digest over everything before the
	/// digest. A single CFB codec runs over the whole body with no resync. When decrypting, the
	/// last 22 plaintext bytes are held back in boundaryData until VerifyIntegrity compares them.
	/// </summary>
	internal sealed class SymmetricallyEncryptedIntegrityPacket:StreamPacket
	{
		private int version = 0;				// Version number.

		private int blockSize = 0;				// Cipher block size in bytes.

		private IStreamCodec codec = null;			// CFB cipher object.

		/// <summary>
		/// Number of ciphertext bytes in residueBuffer that are not yet decrypted.
		/// </summary>
		private int residueLength = 0;				// Residue buffer length.

		/// <summary>
		/// Receives plaintext in stream order; Decrypt or InitializeCipher must create it before
		/// any streaming override uses it.
		/// </summary>
		internal HashAlgorithmBase IntegrityHash = null;			// SHA-1 engine.

		/// <summary>
		/// After ReadBody holds the body after the version byte; after EncryptData holds the
		/// encrypted body.
		/// </summary>
		private ByteBuffer2 decryptedData = new ByteBuffer2();	// Decrypted data.

		/// <summary>
		/// Plaintext prefix while encrypting; decrypted bytes past the prefix while decrypting in
		/// memory.
		/// </summary>
		private ByteBuffer2 prefixData = new ByteBuffer2();	// An buffer to store residue data.

		/// <summary>
		/// While streaming, holds the newest decrypted bytes and never releases its last 22; after
		/// DecryptTo, holds the trailer alone.
		/// </summary>
		private ByteBuffer2 boundaryData = new ByteBuffer2();	// Used for packet boundary process.

		/// <summary>
		/// Twice the 131072-byte read size, so a new chunk fits beside a leftover partial block.
		/// </summary>
		private byte[] residueBuffer = new byte[262144];

		// Public <cons>/<decon> 

		public SymmetricallyEncryptedIntegrityPacket() : base()
		{
			SetTag(18);
			version = 1;
			blockSize = 0;
			residueLength = 0;
		}

		// Public <Method>

		public int GetBodyLength()
		{
			EnsureParsed();
			return version;
		}

		public byte[] MarkNeedsParse()
		{
			EnsureParsed();
			return decryptedData.GetBytes();
		}

		public int GetDecryptedLength()
		{
			EnsureParsed();
			return decryptedData.GetLength();
		}

		public override int GetPacketTag()
		{
			return 1;
		}

		/// <summary>
		/// Checks the prefix as the plain packet does, but keeps the same codec for all later bytes
		/// and starts the hash with the decrypted prefix. Example with a 16-byte block: 32 bytes
		/// are decrypted, bytes 14 and 15 are checked against 16 and 17, the first 18 are hashed,
		/// and the other 14 are kept as plaintext in prefixData.
		/// </summary>
		public void Decrypt(byte[] key, int keyLength, int algorithm)
		{
			try
			{
				SymmetricAlgorithm cipher = PgpHelper.CreateSymmetricCipher(algorithm);
				PgpHelper.InitializeCipher(cipher, CipherMode2.CFB);
				PgpHelper.ConfigureCipher(cipher, CacheLevel.None);
				blockSize = PgpHelper.GetCipherBlockSize(cipher) / 8;
				codec = cipher.CreateDecryptor(key, new byte[blockSize]);
				ByteBuffer2 check = new ByteBuffer2();
				int prefixLength = blockSize + 2;
				int readLength = blockSize * 2;
				byte[] firstBlock = new byte[readLength];
				// <sym-encrypted-data> ::= <random-data> <encrypted random-data>
				// Read first block of date from current packet.
				if (HasInput())
				{
					int bytesRead = 0;
					bytesRead = ReadChunk(firstBlock, readLength);
					readLength = PgpHelper.MinOf(readLength, bytesRead);
				}
				else
				{
					// The in-memory case reads from the body bytes that ReadBody stored.
					readLength = PgpHelper.MinOf(readLength, GetDecryptedLength());
					PgpHelper.CopyBytes(MarkNeedsParse(), 0, firstBlock, 0, readLength);
				}
				if (readLength < prefixLength)
				{
					throw new CodedException(130, "No enought data.");
				}
				// Decrypt first block.
				byte[] decrypted = new byte[readLength];
				codec.Transform(firstBlock, 0, readLength, decrypted, 0);
				check.SetBytes(decrypted);
				// Test first block.
				if (check.GetByte(prefixLength - 3) != check.GetByte(prefixLength - 1) || check.GetByte(prefixLength - 4) != check.GetByte(prefixLength - 2))
				{
					throw new CodedException(130, "The key is invalid.");
				}
				IntegrityHash = PgpHelper.CreateHashAlgorithm(2);
				PgpHelper.HashBytes(IntegrityHash, check.GetBytes(), prefixLength);
				this.prefixData.AppendBuffer(check);
				this.prefixData.RemoveHead(prefixLength);
				// Move residue data to an external buffer for next decryption loop.
				if (HasInput())
				{
					// In streaming mode the decrypted leftover goes to boundaryData, so FillBuffer
					// hands it out and hashes it ahead of new data.
					boundaryData.AppendBuffer(this.prefixData);
					this.prefixData.Clear();
				}
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		public void DecryptTo(byte[] key, int keyLength, int algorithm, ByteBuffer2 output)
		{
			try
			{
				Decrypt(key, keyLength, algorithm);
				// Get residue data, the first block and packet header of MDC field.
				int offset = this.prefixData.GetLength() + blockSize + 2;
				output.AppendBuffer(this.prefixData);
				output.AppendBytes(codec.Process(MarkNeedsParse(), offset, GetDecryptedLength() - offset));
				// Update SHA-1
				PgpHelper.HashBytes(IntegrityHash, output.GetBytes(), output.GetLength() - 22);
				// Copy MDC field.
				boundaryData.SetBytes(output.GetBytesFrom(output.GetLength() - 22), 22);
				output.SetLength(output.GetLength() - 22);
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		/// <summary>
		/// Encryption setup: builds the check prefix, stores it unencrypted in prefixData, and
		/// starts the encryptor and hash. Nothing is encrypted yet, so EncryptData or the first
		/// FlushBuffer runs the prefix through the codec.
		/// </summary>
		public void InitializeCipher(byte[] key, int keyLength, int algorithm)
		{
			try
			{
				SymmetricAlgorithm cipher = PgpHelper.CreateSymmetricCipher(algorithm);
				PgpHelper.InitializeCipher(cipher, CipherMode2.CFB);
				PgpHelper.ConfigureCipher(cipher, CacheLevel.None);
				blockSize = PgpHelper.GetCipherBlockSize(cipher) / 8;
				ByteBuffer2 prefix = new ByteBuffer2();
				PgpHelper.AppendRandomBytes(prefix, blockSize + 2);
				prefix.SetByte(prefix.GetLength() - 1, prefix.GetByte(prefix.GetLength() - 3));
				prefix.SetByte(prefix.GetLength() - 2, prefix.GetByte(prefix.GetLength() - 4));
				prefixData.AppendBuffer(prefix);
				codec = cipher.CreateEncryptor(key, new byte[blockSize]);
				IntegrityHash = PgpHelper.CreateHashAlgorithm(2);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		/// <summary>
		/// One-shot integrity encryption: prefix, data, MDC header and digest are joined and
		/// encrypted by one Process call into decryptedData.
		/// </summary>
		public void EncryptData(byte[] key, int keyLength, int algorithm, byte[] data, int length)
		{
			try
			{
				InitializeCipher(key, keyLength, algorithm);
				// Update SHA-1 and add MDC packet header.
				PgpHelper.HashBytes(IntegrityHash, prefixData.GetBytes(), prefixData.GetLength());
				PgpHelper.HashBytes(IntegrityHash, data, length);
				byte[] mdcHeader = new byte[2];
				mdcHeader[0] = 211;
				mdcHeader[1] = 20;
				// The header is hashed before the hash is finished, so the digest appended next
				// covers every byte before it.
				PgpHelper.FinishHash(IntegrityHash, mdcHeader, 2);
				ByteBuffer2 plain = new ByteBuffer2();
				plain.Append(prefixData.GetBytes(), prefixData.GetLength());
				plain.Append(data, length);
				plain.Append(mdcHeader, 2);
				PgpHelper.AppendDigest(IntegrityHash, plain);
				decryptedData.SetBytes(codec.Process(plain.GetBytes(), 0, plain.GetLength()));
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		/// <summary>
		/// Checks the saved trailer: it must be 22 bytes that start with the MDC header, and the
		/// finished hash must equal its last 20 bytes. Any other case, including a missing or short
		/// trailer, throws code 123. The trailer is cleared only on success. Call this only after
		/// all data has been hashed.
		/// </summary>
		public void VerifyIntegrity()
		{
			bool modified = true;
			if (boundaryData.GetLength() == 22 && boundaryData.GetByte(0) == 211 && boundaryData.GetByte(1) == 20)
			{
				// MDC Encryption Type: Modification Detection Code Packet
				try
				{
					PgpHelper.FinishHash(IntegrityHash, boundaryData.GetBytes(), boundaryData.GetLength() - 20);
				}
				catch (Exception ex)
				{
					throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
				}
				boundaryData.RemoveHead(2);
				ByteBuffer2 digest = new ByteBuffer2();
				PgpHelper.AppendDigest(IntegrityHash, digest);
				modified = !digest.Matches(boundaryData.GetBytes(), boundaryData.GetLength());
			}
			if (modified)
			{
				throw new CodedException(123, "The decrypted data was modified.");
			}
			boundaryData.Clear();
		}

		// Protected <Internal Method> 

		protected internal override void WriteBody(ByteBuffer2 output)
		{
			// The version byte comes first, then the stored body.
			PgpPacket.WriteNumber(output, version, 1);
			if (!HasOutput() && decryptedData.GetLength() <= 0)
			{
				throw new CodedException(113, PgpHelper.GetPgpPacketError(113));
			}
			output.Append(decryptedData.GetBytes(), decryptedData.GetLength());
		}

		protected internal override void ReadBody()
		{
			version = ReadNumber(1);
			// Only version 1 is accepted; for any other version the body is not read.
			if (version == 1)
			{
				decryptedData.Clear();
				CopyBytes(decryptedData, -1);
			}
			else
			{
				ByteBuffer2 message = new ByteBuffer2();
				message.Append("Do not support version ");
				message.AppendNumber(version);
				message.AppendText(" symmetrically encrypted integrity protected data packet.");
				throw new CodedException(108, message.GetText());
			}
		}

		/// <summary>
		/// Streaming decryption: ciphertext collects in residueBuffer, and whole blocks (or
		/// everything, on the last part) are decrypted into boundaryData. All but the newest 22
		/// decrypted bytes then move to buffer and into the hash.
		/// </summary>
		protected internal override void FillBuffer()
		{
			readOffset = 0;
			bufferedLength = 0;
			byte[] chunk = new byte[131072];
			bool isLast = !Reset();
			// Read raw bytes from packet.
			int bytesRead = 0;
			bytesRead = ReadChunk(chunk, 131072);
			if (!isLast && base.GetBodyLength() == 0)
			{
				isLast = true; // last packet
			}
			if (bytesRead > 0)
			{
				PgpHelper.CopyBytes(chunk, 0, this.residueBuffer, residueLength, bytesRead);
				residueLength += bytesRead;
			}
			// Decrypte raw bytes in temp buffer.
			if (residueLength > 0)
			{
				try
				{
					int blockBytes = residueLength / this.blockSize * this.blockSize;
					if (isLast && blockBytes + bufferedLength < 131072)
					{
						boundaryData.AppendBytes(codec.Process(this.residueBuffer, 0, residueLength));
						// All decrypted will be checked later.
						residueLength = 0;
					}
					else
					{
						byte[] decrypted = new byte[blockBytes];
						codec.Transform(this.residueBuffer, 0, blockBytes, decrypted, 0);
						boundaryData.Append(decrypted, blockBytes);
						if (blockBytes < residueLength)
						{
							// A leftover partial block moves to the front of residueBuffer for the
							// next call.
							PgpHelper.CopyBytes(this.residueBuffer, blockBytes, this.residueBuffer, 0, residueLength - blockBytes);
							residueLength -= blockBytes;
						}
						else
						{
							residueLength = 0;
						}
					}
				}
				catch (Exception ex)
				{
					throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
				}
			}
			// Read actural data from queue buffer.
			if (boundaryData.GetLength() > 22)
			{
				// Example: 30 bytes in boundaryData means 8 are copied to buffer and hashed while
				// 22 stay. With 22 or fewer, nothing is released in this call.
				PgpHelper.CopyBytes(boundaryData.GetBytes(), 0, buffer, bufferedLength, boundaryData.GetLength() - 22);
				bufferedLength += boundaryData.GetLength() - 22;
				try
				{
					PgpHelper.HashBytes(IntegrityHash, boundaryData.GetBytes(), boundaryData.GetLength() - 22);
				}
				catch (CryptoException ex)
				{
					throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
				}
				boundaryData.RemoveHead(boundaryData.GetLength() - 22);
			}
		}

		/// <summary>
		/// On the first flush the plaintext prefix is placed ahead of the buffered data, so it is
		/// hashed and encrypted before any data. Whole blocks are then hashed, encrypted and
		/// written, and the rest moves to the front of buffer.
		/// </summary>
		protected internal override void FlushBuffer()
		{
			ByteBuffer2 combined = new ByteBuffer2();
			byte[] source = buffer;
			int sourceLength = bufferedLength;
			if (this.prefixData.GetLength() > 0)
			{
				combined.Append(this.prefixData.GetBytes(), this.prefixData.GetLength());
				this.prefixData.Clear();
				combined.Append(buffer, bufferedLength);
				source = combined.GetBytes();
				sourceLength = combined.GetLength();
			}
			int blockBytes = sourceLength / this.blockSize * this.blockSize;
			if (blockBytes > 0)
			{
				byte[] output = new byte[blockBytes];
				try
				{
					PgpHelper.HashBytes(IntegrityHash, source, blockBytes);
					codec.Transform(source, 0, blockBytes, output, 0);
				}
				catch (Exception ex)
				{
					throw new CodedException(ex, 123, PgpHelper.GetPgpPacketError(123));
				}
				WriteChunk(output, blockBytes);
			}
			bufferedLength = sourceLength - blockBytes;
			PgpHelper.CopyBytes(source, blockBytes, buffer, 0, bufferedLength);
		}

		/// <summary>
		/// Ends a streamed encryption: hashes the leftover bytes, appends the MDC header, finishes
		/// the hash with it, appends the digest, and encrypts this tail in one Process call.
		/// </summary>
		protected internal override void OnFinish()
		{
			ByteBuffer2 output = new ByteBuffer2();
			try
			{
				ByteBuffer2 remaining = new ByteBuffer2();
				if (bufferedLength > 0)
				{
					remaining.Append(buffer, bufferedLength);
					PgpHelper.HashBytes(IntegrityHash, buffer, bufferedLength);
				}
				byte[] mdcHeader = new byte[2];
				mdcHeader[0] = 211;
				mdcHeader[1] = 20;
				PgpHelper.FinishHash(IntegrityHash, mdcHeader, 2);
				remaining.Append(mdcHeader, 2);
				PgpHelper.AppendDigest(IntegrityHash, remaining);
				output.SetBytes(codec.Process(remaining.GetBytes(), 0, remaining.GetLength()));
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 123, PgpHelper.GetPgpPacketError(123));
			}
			WriteChunk(output.GetBytes(), output.GetLength());
		}

		// Public <Method>

		public override string ToString()
		{
			base.ToString();
			summaryBuffer.AppendText("\r\n\tVersion: ");
			summaryBuffer.AppendNumber(GetBodyLength());
			summaryBuffer.AppendText("\r\n\tEncrypted Data: ");
			if (HasInput() || HasOutput())
			{
				summaryBuffer.AppendText("[Dynamic Data]");
				if (HasInput())
				{
					summaryBuffer.AppendText(", len = ");
					summaryBuffer.AppendNumber(base.GetBodyLength());
				}
			}
			else
			{
				PgpHelper.AppendSaltString(MarkNeedsParse(), GetDecryptedLength(), summaryBuffer);
			}
			return summaryBuffer.GetText();
		}
	}

	/// <summary>
	/// Password-based session key packet: a version, an algorithm id, a StringToKey specifier and
	/// optional encrypted key bytes, which ReadBody and WriteBody handle in that order.
	/// </summary>
	internal sealed class SymmetricKeyEncryptedSessionKeyPacket:PgpPacket
	{
		private int version = 0;		// Version number

		private byte symmetricAlgorithm = 0;		// Symmetric algorithm which you want to encrypt(or decrypte) secret key with.

		private StringToKey stringToKey = new StringToKey();	// String to Key instance.

		private ByteBuffer2 encryptedKey = new ByteBuffer2();	// S2K mode and encrypted secret key.

		public SymmetricKeyEncryptedSessionKeyPacket() : base()
		{
			SetTag(3);
			version = 4; // Current version of the packet is 4, otherwise it is not supported.
			symmetricAlgorithm = 3; // CAST5
		}

		// Public <Method>

		public int GetVersion()
		{
			EnsureParsed();
			return version;
		}

		public byte GetSymmetricAlgorithm()
		{
			EnsureParsed();
			return symmetricAlgorithm;
		}

		public void SetSymmetricAlgorithm(byte algorithm)
		{
			// The packet is marked dirty only when the value changes.
			if (symmetricAlgorithm != algorithm)
			{
				symmetricAlgorithm = algorithm;
				MarkDirty();
			}
		}

		public StringToKey IsSubpacket()
		{
			EnsureParsed();
			return stringToKey;
		}

		public byte[] GetEncryptedKey()
		{
			EnsureParsed();
			return encryptedKey.GetBytes();
		}

		public int GetBodyLength()
		{
			EnsureParsed();
			return encryptedKey.GetLength();
		}

		/// <summary>
		/// Derives a key of the size GetKeySizeBits gives for symmetricAlgorithm into sessionKey.
		/// When encrypted key bytes exist, they are decrypted in CFB with that derived key and a
		/// fresh blockSize-byte IV, and the result replaces sessionKey unparsed; otherwise the
		/// derived key itself is left as the session key.
		/// </summary>
		public void DecryptSessionKey(string password, ByteBuffer2 sessionKey)
		{
			try
			{
				IsSubpacket().DeriveKey(sessionKey, password, PgpHelper.GetKeySizeBits(symmetricAlgorithm));
				if (GetEncryptedKey() != null && GetBodyLength() > 0)
				{
					SymmetricAlgorithm cipher = PgpHelper.CreateSymmetricCipher(symmetricAlgorithm);
					PgpHelper.InitializeCipher(cipher, CipherMode2.CFB);
					PgpHelper.ConfigureCipher(cipher, CacheLevel.None);
					IStreamCodec decryptor = (cipher.CreateDecryptor(sessionKey.GetBytes(), new byte[(PgpHelper.GetCipherBlockSize(cipher) / 8)]));
					sessionKey.SetBytes(decryptor.Process(GetEncryptedKey(), 0, GetBodyLength()));
				}
			}
			catch (Exception ex)
			{
				throw new CodedException(ex, 130, PgpHelper.GetPgpPacketError(130));
			}
		}

		// Protected <Internal Method>

		protected internal override void WriteBody(ByteBuffer2 output)
		{
			PgpPacket.WriteNumber(output, version, 1);
			PgpPacket.WriteNumber(output, symmetricAlgorithm & 255, 1);
			PgpPacket.WriteItem(output, stringToKey);
			if (encryptedKey.GetLength() >= 0)
			{
				output.Append(encryptedKey.GetBytes(), encryptedKey.GetLength());
			}
		}

		protected internal override void ReadBody()
		{
			// Every field is read and overwritten before the version is checked, so a rejected
			// packet still leaves its fields changed.
			version = ReadNumber(1);
			symmetricAlgorithm = (byte) ReadNumber(1);
			ReadItem(stringToKey);
			encryptedKey.Clear();
			CopyBytes(encryptedKey, -1);
			if (version != 4)
			{
				ByteBuffer2 message = new ByteBuffer2();
				message.Append("Do not support version ");
				message.AppendNumber(version);
				message.AppendText(" symmetric key encrypted session key packet.");
				throw new CodedException(108, message.GetText());
			}
		}

		// Public <Emthod>

		public override string ToString()
		{
			base.ToString();
			summaryBuffer.AppendText("\r\n\tVersion: ");
			summaryBuffer.AppendNumber(GetVersion());
			summaryBuffer.AppendText("\r\n\tSymmetric Algorithm: ");
			summaryBuffer.AppendText(PgpHelper.GetSymmetricName(GetSymmetricAlgorithm()));
			summaryBuffer.AppendText("\r\n\tS2K: ");
			summaryBuffer.AppendText(stringToKey.ToString());
			summaryBuffer.AppendText("\r\n\tEncrypted Session Key: ");
			// The encrypted key is printed with its stored length.
			PgpHelper.AppendSaltString(GetEncryptedKey(), GetBodyLength(), summaryBuffer);
			return summaryBuffer.GetText();
		}
	}
}
