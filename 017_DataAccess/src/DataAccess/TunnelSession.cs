/*
 * Decrypts a password-protected entry stream. KeyMaterial3 derives two keys and two check bytes
 * from the password and a salt, with sizes set by CipherParameters. EncryptedReadStream reads the
 * salt and check bytes from its source and rejects a wrong password. It then reads in chunks,
 * updates a keyed hash with the raw bytes and decrypts them in place with CounterModeTransform. At
 * the end of the data it compares the hash against a trailing 10-byte tag. TunnelSession only ties
 * a SessionOwner to its decrypt context.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace DataAccess
{
	internal class TunnelSession : SecureSession, KeywordMarker
	{
		internal long length;
		internal int packetCount;
		internal int retryCount;
		private PayloadDecryptor.DecryptContext decryptContext = new PayloadDecryptor.DecryptContext();
		internal string hostName;
		internal string userName;
		internal MelmeTro.core.IPBlocker IpBlocker;
		public TunnelSession(object owner, object options) : base(owner, options)
		{
			// Only a SessionOwner owner gets its context holder set and SetState(0) run; a
			// ProtocolException from SetState is swallowed, so construction still succeeds.
			bool notOwner = !(owner is SessionOwner);
			if (!notOwner)
			{
				TunnelSession session = this;
				object sessionOwner = (SessionOwner)owner;
				session.decryptContext.Holder = sessionOwner as SessionOwner;
				try
				{
					this.SetState(0);
				}
				catch (ProtocolException)
				{
				}
			}
		}
	}
}
namespace DataAccess
{
	/// <summary>
	/// Maps strength 1, 2 or 3 to a key size of 16, 24 or 32 bytes; half that size is the salt
	/// length, e.g. 3 gives 32 and 16. Any other strength throws IOException.
	/// </summary>
	internal sealed class CipherParameters
	{
		private int blockSize = 0;
		private int halfBlockSize = 0;
		public int BlockSize()
		{
			return blockSize;
		}
		public int HalfBlockSize()
		{
			return halfBlockSize;
		}
		public CipherParameters(int strength)
		{
			bool b = !(strength == 3);
			if (!b)
			{
				blockSize = 32;
			}
			else
			{
				b = !(strength == 2);
				if (!b)
				{
					blockSize = 24;
				}
				else
				{
					b = !(strength == 1);
					if (!b)
					{
						blockSize = 16;
					}
					else
					{
						throw new IOException(ResponseParser.DecodeStringFromTable(2, 851919541, 'ò'));
					}
				}
			}
			halfBlockSize = blockSize / 2;
		}
	}
}
namespace DataAccess
{
	/// <summary>
	/// Caches derived key material together with the password and salt it came from; plainText
	/// holds the password and cipherText the salt.
	/// </summary>
	internal sealed class KeyMaterial3
	{
		internal byte[] firstHalf = null;
		internal byte[] secondHalf = null;
		internal byte[] checkBytes = null;
		internal int keyBlockSize = 0;
		internal byte[] cipherText = new byte[0];
		internal byte[] plainText = new byte[0];
		internal bool isEncrypted = false;
		public KeyMaterial3()
		{
		}
		public void SetEncrypted(bool value)
		{
			isEncrypted = value;
		}
		public byte[] GetFirstHalf()
		{
			return firstHalf;
		}
		public byte[] GetSecondHalf()
		{
			return secondHalf;
		}
		public byte[] GetCheckBytes()
		{
			return checkBytes;
		}
		public byte[] GetCipherText()
		{
			return cipherText;
		}
		/// <summary>
		/// Skips derivation when password, salt and block size all match the last call. The first
		/// call never matches, because keyBlockSize starts at 0. For size 32 it asks for 2 + 64 =
		/// 66 bytes: bytes 0-31 go to firstHalf, 32-63 to secondHalf and 64-65 to checkBytes.
		/// </summary>
		public void DeriveKeys(byte[] password, byte[] salt, CipherParameters parameters)
		{
			if (ByteConverter.BytesEqual(password, plainText) && ByteConverter.BytesEqual(salt, cipherText) && keyBlockSize == parameters.BlockSize())
			{
				return;
			}
			KeyDeriver deriver = new KeyDeriver(password, salt, 1000);
			int size = parameters.BlockSize();
			byte[] derived = deriver.DeriveKey(2 + 2 * size) as byte[];
			firstHalf = new byte[size];
			secondHalf = new byte[size];
			this.checkBytes = new byte[2];
			TimeHelper.CopyBlock(derived, 0, this.firstHalf, 0, size);
			TimeHelper.CopyBlock(derived, size, this.secondHalf, 0, size);
			TimeHelper.CopyBlock(derived, size * 2, this.checkBytes, 0, 2);
			plainText = password;
			cipherText = salt;
			keyBlockSize = parameters.BlockSize();
		}
		/// <summary>
		/// Reuses the stored salt only when isEncrypted is set and that salt has the right length;
		/// otherwise it makes a random salt of HalfBlockSize bytes.
		/// </summary>
		public void Initialize(byte[] password, CipherParameters parameters)
		{
			byte[] salt;
			if (isEncrypted && cipherText.Length == parameters.HalfBlockSize())
			{
				salt = cipherText;
			}
			else
			{
				salt = CryptoHelper.CreateRandomBytes(parameters.HalfBlockSize());
			}
			this.DeriveKeys(password, salt, parameters);
		}
	}
}
namespace DataAccess
{
	/// <summary>
	/// Builds a counter-mode keystream by encrypting a 16-byte counter with a block cipher in ECB
	/// mode; XOR with the keystream both encrypts and decrypts.
	/// </summary>
	internal sealed class CounterModeTransform
	{
		internal SymmetricAlgorithm algorithm = null;
		internal ICryptoTransform encryptor = null;
		internal byte[] counter = new byte[16];
		internal int blockSize = 16;
		public CounterModeTransform(byte[] key)
		{
			algorithm = CryptoHelper.CreateSymmetricAlgorithm(MelmeTro.Formatters.toitalic.DecodeText(991527722, 'r', 3));
			CryptoHelper.SetCipherMode(algorithm, CipherMode.ECB);
			encryptor = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, new byte[blockSize], 385, 'Ɵ');
			for (int i = 1; i < this.counter.Length; i++)
			{
				this.counter[i] = 0;
			}
			// The counter starts at 1, and byte 0 is the least significant.
			this.counter[0] = 1;
		}
		public int GetBlockSize()
		{
			return blockSize;
		}
		/// <summary>
		/// Carries upward from byte 0, so {255,0,...} becomes {0,1,...}; once all 16 bytes are 255
		/// it wraps to zero.
		/// </summary>
		private void IncrementCounter()
		{
			for (int i = 0; i < this.counter.Length; i++)
			{
				this.counter[i] = (byte)(this.counter[i] + 1 & 255);
				if (this.counter[i] != 0)
				{
					break;
				}
			}
		}
		public byte[] GetKeyStream()
		{
			byte[] keyStream = new byte[this.counter.Length];
			encryptor.TransformBlock(this.counter, 0, 16, keyStream, 0);
			IncrementCounter();
			return keyStream;
		}
		public void TransformAll(byte[] data)
		{
			this.TransformBlocks(data, 0, data.Length);
		}
		/// <summary>
		/// count must be a multiple of 16, or it throws IOException. Each block uses a fresh
		/// keystream block, so blocks must be processed in stream order. Any failure in the loop is
		/// rethrown as IOException.
		/// </summary>
		public void TransformBlocks(byte[] data, int offset, int count)
		{
			if (count % blockSize != 0)
			{
				throw new IOException(ReturnValueCommand.DecodeTableEntry(1079443040, 29, 0, 14L));
			}
			try
			{
				while (count > 0)
				{
					byte[] keyStream = GetKeyStream();
					for (int i = 0; i < keyStream.Length; i++)
					{
						data[offset + i] ^= keyStream[i];
					}
					offset += blockSize;
					count -= blockSize;
				}
			}
			catch (Exception)
			{
				throw new IOException(MelmeTro.core.MIMEPart.DecodeText(null, 8, '¨', 278922575));
			}
		}
	}
}
namespace DataAccess
{
	/// <summary>
	/// totalLength covers the whole entry: salt, 2 check bytes, data and the 10-byte tag. bytesRead
	/// counts from the start of that entry.
	/// </summary>
	internal sealed class EncryptedReadStream : MelmeTro.core.j2cs.CoreStream
	{
		internal MelmeTro.core.j2cs.CoreStream innerStream;
		internal byte[] header = null;
		internal byte[] expectedCheck = new byte[2];
		internal byte[] sessionKey = null;
		internal byte[] iv = null;
		internal CounterModeTransform cipher = null;
		internal CipherParameters parameters = null;
		internal byte[] buffer = new byte[16000];
		internal int readOffset = 0;
		internal int bufferEnd = 0;
		internal bool reachedEnd = false;
		internal long totalLength = 0;
		internal long bytesRead = 0;
		internal byte[] tagBuffer = null;
		internal KeyedHashVariantC hash = null;
		public EncryptedReadStream(MelmeTro.core.j2cs.CoreStream source, byte[] password, int strength, long length, KeyMaterial3 keys)
		{
			try
			{
				innerStream = source;
				tagBuffer = new byte[10];

				parameters = new CipherParameters(strength);
				header = new byte[parameters.HalfBlockSize()];
				// The salt and check bytes must be read before DeriveKeys, since the salt feeds
				// the derivation.
				source.Read(header, 0, parameters.HalfBlockSize());
				source.Read(expectedCheck, 0, 2);

				keys.DeriveKeys(password, header, parameters);
				// The first key drives the cipher and the second keys the hash.
				sessionKey = keys.GetFirstHalf();
				this.iv = keys.GetSecondHalf();
				byte[] check = keys.GetCheckBytes();
				bool matches = ByteConverter.BytesEqual(check, expectedCheck);
				if (!matches)
				{
					throw new ProtocolException(105, MelmeTro.core.MIMEPart.DecodeText(null, 1, 'É', 278922687));
				}
				cipher = new CounterModeTransform(sessionKey);
				hash = new KeyedHashVariantC(this.iv);
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(hash, 646, 'ʂ');
			}
			catch (CryptographicException)
			{
				throw new ProtocolException(199, nsoftware.IPWorks.ECertMgr.DecodeText(8, 8, 675233203));
			}
			totalLength = length;
			bytesRead = header.Length + 2;
		}
		/// <summary>
		/// Rounds value up to a whole multiple, e.g. RoundUp(17, 16) = 32.
		/// </summary>
		private int RoundUp(int value, int multiple)
		{
			return (value + (multiple - 1)) / multiple * multiple;
		}
		/// <summary>
		/// Makes sure up to count decrypted bytes sit between readOffset and bufferEnd. It returns
		/// the number available, or -1 once the end is reached and nothing is left. The buffer only
		/// resets when readOffset reaches its full length.
		/// </summary>
		private int FillBuffer(int count)
		{
			if (readOffset == buffer.Length)
			{
				readOffset = 0;
				bufferEnd = 0;
			}
			int start = bufferEnd;
			int available = bufferEnd - readOffset;
			if (!(available < count))
			{
				return count;
			}
			if (reachedEnd)
			{
				if (available <= 0)
				{
					return -1;
				}
				return available;
			}
			int toRead = 0;
			bool isLast = false;
			if (bufferEnd < buffer.Length)
			{
				// Reads at least 1024 bytes, or enough blocks to cover the shortfall, but never
				// more than the free space left.
				toRead = 1024;
				if (!(count <= toRead + available))
				{
					toRead = RoundUp(count - available, cipher.GetBlockSize());
				}
				if (!(toRead <= buffer.Length - bufferEnd))
				{
					toRead = buffer.Length - bufferEnd;
				}
				// Stops before the tag. With a 10-byte header read, totalLength 120 and nothing
				// buffered, 10 + 0 + 10 + 1024 >= 120, so toRead becomes 100 and this becomes the
				// last chunk.
				if (!(bytesRead + available + 10L + toRead < totalLength))
				{
					toRead = (int)(totalLength - available - 10L - bytesRead);
					isLast = true;
				}
			}
			while (toRead > 0)
			{
				int received = innerStream.Read(buffer, bufferEnd, toRead);
				if (received == -1)
				{
					throw new IOException(ReturnValueCommand.DecodeTableEntry(1079443121, 31, 5, 14L));
				}
				toRead -= received;
				bufferEnd += received;
			}
			int length = bufferEnd - start;
			if (isLast)
			{
				reachedEnd = true;
				// The last chunk may be partial, so its length is rounded up for TransformBlocks,
				// e.g. 100 to 112. The extra bytes past bufferEnd are never handed out.
				length = RoundUp(length, cipher.GetBlockSize());
				for (int i = 0; i < 10; i++)
				{
					int value = innerStream.Read();
					if (value == -1)
					{
						throw new IOException(MelmeTro.Formatters.toitalic.DecodeText(991511718, 'W', 6));
					}
					tagBuffer[i] = (byte)value;
				}
			}
			try
			{
				// The hash is updated with the bytes as read, before they are decrypted below.
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, buffer, start, bufferEnd - start, buffer, start, '\u0315', 811);
				if (isLast)
				{
					// On the last chunk the hash is finished and its first 10 bytes must equal the
					// trailing tag, or an IOException is thrown.
					execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, DeferredResult.EmptyBytes, 0, 0, 560, 559);
					byte[] computed = CryptoHelper.ComputeHash(hash);
					for (int i = 0; i < tagBuffer.Length; i++)
					{
						if (tagBuffer[i] != computed[i])
						{
							throw new IOException(DaemonDataSourceFactory.ResolveName('â', 7, 1485172735, typeof(InnerStream2)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new IOException(ProtocolException.FormatException(ex));
			}
			cipher.TransformBlocks(buffer, start, length);
			available = bufferEnd - readOffset;
			if (available < count)
			{
				return available;
			}
			return count;
		}
		public override int Read()
		{
			if (FillBuffer(1) == -1)
			{
				return -1;
			}
			// Returns -1 once every data byte has been consumed, which leaves only the 10-byte
			// tag.
			if (bytesRead + 10L == totalLength)
			{
				return -1;
			}
			bytesRead++;
			return buffer[readOffset++];
		}
		/// <summary>
		/// A request for zero bytes returns 0 without touching the source; otherwise this may
		/// return fewer than count bytes.
		/// </summary>
		public override int Read(byte[] destination, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int copied = FillBuffer(count);
			if (copied == -1)
			{
				return -1;
			}
			TimeHelper.CopyBlock(buffer, readOffset, destination, offset, copied);
			readOffset += copied;
			bytesRead += copied;
			return copied;
		}
	}
}
