/*
 * Implements a symmetric cipher stream in CFB mode with no padding, where each message starts with
 * a prefix of blockSize + 2 bytes whose last two bytes repeat the two bytes before them.
 * EncryptPacket and EncryptFinal build and encrypt that prefix under a zero IV, then restart the
 * encryptor with an IV cut from the encrypted prefix. DecryptRecord checks the repeated bytes and
 * restarts the decryptor the same way. The buffer hooks then transform streamed data in whole
 * blocks and pass any short tail to TransformFinalBlock. All methods share the cipherState fields
 * and blockSize, so a key method must run before streaming.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class CfbStream : BufferedCipherStream
	{
		private int blockSize;

		private EvdeFen.Functions.SQUARE.dx cipherState;

		public CfbStream()
		{
			// The three ByteBuffer6 fields are created here because every other method reads them
			// without a null check.
			cipherState = new EvdeFen.Functions.SQUARE.dx();
			cipherState.Ⴃ = new ByteBuffer6();
			cipherState.Ⴗ = new ByteBuffer6();
			cipherState.Ⴐ = new ByteBuffer6();
			SetMode(9);
		}

		public override int GetBlockSize()
		{
			int result = default(int);
			result = 0;
			return result;
		}

		/// <summary>
		/// Decrypts the first 2 * blockSize bytes, checks the prefix, and leaves a decryptor ready
		/// for the data that follows the prefix.
		/// </summary>
		public void DecryptRecord(byte[] key, int keyLength, int algorithmId)
		{
			try
			{
				SymmetricAlgorithm algorithm = CryptoHelpers2.CreateSymmetricAlgorithm(algorithmId) as SymmetricAlgorithm;
				CryptoHelpers2.SetCipherMode(algorithm, CipherMode.CFB);
				CryptoHelpers2.SetPaddingMode(algorithm, PaddingMode.None);
				// GetBlockSize reports bits, so dividing by 8 gives bytes: a 128-bit block gives
				// 16.
				blockSize = CryptoHelpers2.GetBlockSize(algorithm) / 8;
				cipherState.Ⴍ = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(algorithm, key, new byte[blockSize], 191, 150) as ICryptoTransform;
				int prefixLength = blockSize + 2;
				int length = blockSize * 2;
				byte[] data = new byte[length];
				// The two bytes come either from the data already held by the Envelope2 side or
				// from ReadData, and are capped at what is actually available.
				if (!GetOsMajorVersion())
				{
					length = CryptoHelpers2.MinInt(length, ((Envelope2)this).GetQuoteString());
					CryptoHelpers2.CopyBytes(((Envelope2)this).GetHeaderSeparator(), 0, data, 0, length);
				}
				else
				{
					int read = ReadData(data, length);
					length = CryptoHelpers2.MinInt(length, read);
				}
				// A source shorter than blockSize + 2 cannot hold the prefix, so it is rejected
				// before the check reads past it.
				if (length < prefixLength)
				{
					throw new AppException(130, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 8, 675239074));
				}
				ByteBuffer6 decrypted = new ByteBuffer6();
				byte[] array = new byte[length];
				cipherState.Ⴍ.TransformBlock(data, 0, length, array, 0);
				decrypted.AppendBytes(array);
				// With blockSize 16, prefixLength is 18, so byte 15 must equal byte 17 and byte 14
				// must equal byte 16; otherwise the key or data is rejected.
				if (decrypted.GetByte(prefixLength - 3) != decrypted.GetByte(prefixLength - 1) || decrypted.GetByte(prefixLength - 4) != decrypted.GetByte(prefixLength - 2))
				{
					throw new AppException(130, ResponseParser.DecodeStringAlternate(4, 333564876, '\u0012'));
				}
				// The decryptor is rebuilt with an IV sliced from the ciphertext with arguments 2
				// and blockSize, which mirrors the encryptor restart in EncryptPacket.
				cipherState.Ⴍ = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(algorithm, key, StringDecoder.SliceBytes(data, 2, blockSize), 218, 243) as ICryptoTransform;
				cipherState.Ⴃ.ႠႳ(data, length);
				cipherState.Ⴃ.ႤႤႣ(prefixLength);
				cipherState.Ⴗ.ႤႥႷ(cipherState.Ⴃ);
				cipherState.Ⴃ.ႠႠ();
			}
			catch (Exception exc)
			{
				throw new AppException(exc, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void DecryptTo(byte[] key, int keyLength, int algorithmId, ByteBuffer6 output)
		{
			try
			{
				DecryptRecord(key, keyLength, algorithmId);
				// Everything after the blockSize + 2 prefix bytes is decrypted in one final call,
				// so the held length must be at least blockSize + 2.
				output.AppendBytes(cipherState.Ⴍ.TransformFinalBlock(((Envelope2)this).GetHeaderSeparator(), blockSize + 2, ((Envelope2)this).GetQuoteString() - blockSize - 2));
			}
			catch (Exception exObj)
			{
				throw new AppException(exObj, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void EncryptPacket(byte[] key, int keyLength, int algorithmId)
		{
			try
			{
				SymmetricAlgorithm algorithm = CryptoHelpers2.CreateSymmetricAlgorithm(algorithmId) as SymmetricAlgorithm;
				CryptoHelpers2.SetCipherMode(algorithm, CipherMode.CFB);
				CryptoHelpers2.SetPaddingMode(algorithm, PaddingMode.None);
				blockSize = CryptoHelpers2.GetBlockSize(algorithm) / 8;
				ByteBuffer6 prefix = new ByteBuffer6();
				// The last two bytes of the buffer are overwritten with copies of the two bytes
				// before them, which forms the pattern DecryptRecord later checks.
				CryptoHelpers2.WriteInt32Value(prefix, blockSize + 2);
				prefix.SetByte(prefix.GetLength() - 1, prefix.GetByte(prefix.GetLength() - 3));
				prefix.SetByte(prefix.GetLength() - 2, prefix.GetByte(prefix.GetLength() - 4));
				cipherState.Ⴃ.ႤႥႷ(prefix);
				cipherState.Ⴍ = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, new byte[blockSize], 492, 'ǲ') as ICryptoTransform;
				// The prefix is encrypted under a zero IV, matching the first decryptor in
				// DecryptRecord.
				cipherState.Ⴐ.ႠႣ(cipherState.Ⴍ.TransformFinalBlock(cipherState.Ⴃ.ႠႰ(), 0, cipherState.Ⴃ.ႠႭ()));
				// Both sides derive the restarted IV from the same encrypted prefix bytes, so they
				// stay in step.
				cipherState.Ⴍ = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, StringDecoder.SliceBytes(cipherState.Ⴐ.ႠႰ(), 2, blockSize), 530, 'Ȍ') as ICryptoTransform;
			}
			catch (Exception exObj)
			{
				throw new AppException(exObj, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		public void EncryptFinal(byte[] key, int keyLength, int algorithmId, byte[] data, int dataLength)
		{
			try
			{
				EncryptPacket(key, keyLength, algorithmId);
				cipherState.Ⴐ.ႠႤ(cipherState.Ⴍ.TransformFinalBlock(data, 0, dataLength));
			}
			catch (Exception exObj)
			{
				throw new AppException(exObj, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		protected internal override void ProcessBlock()
		{
			ReadOffset = 0;
			WriteOffset = 0;
			byte[] readBuffer = new byte[131072];
			// The input is treated as final when GetHeaderSeparator is false, or when
			// GetQuoteString returns 0.
			bool isFinal = !GetHeaderSeparator();
			int read = 0;
			read = ReadData(readBuffer, 131072);
			if (!isFinal && GetQuoteString() == 0)
			{
				isFinal = true;
			}
			if (read > 0)
			{
				cipherState.Ⴗ.ႠႭ(readBuffer, read);
			}
			if (cipherState.Ⴗ.ႠႭ() <= 0)
			{
				return;
			}
			try
			{
				// Rounds down to whole blocks: with blockSize 16 and 100 pending bytes, length is
				// 96.
				int length = cipherState.Ⴗ.ႠႭ() / blockSize * blockSize;
				ByteBuffer6 transformed = new ByteBuffer6();
				// TransformFinalBlock runs only when the input is final and the output still fits
				// below 131072. Otherwise only whole blocks are transformed and the remainder
				// waits for the next call.
				if (isFinal && length + WriteOffset < 131072)
				{
					transformed.AppendBytes(cipherState.Ⴍ.TransformFinalBlock(cipherState.Ⴗ.ႠႰ(), 0, cipherState.Ⴗ.ႠႭ()));
					cipherState.Ⴗ.ႠႠ();
					CryptoHelpers2.CopyBytes(transformed.GetBytes(), 0, Buffer, WriteOffset, transformed.GetLength());
					WriteOffset += transformed.GetLength();
				}
				else
				{
					cipherState.Ⴍ.TransformBlock(cipherState.Ⴗ.ႠႰ(), 0, length, Buffer, WriteOffset);
					cipherState.Ⴗ.ႤႤႣ(length);
					WriteOffset += length;
				}
			}
			catch (Exception exObj)
			{
				throw new AppException(exObj, 130, CryptoHelpers2.LookupTypeName(130));
			}
		}

		protected internal override void FinishBlock()
		{
			if (cipherState.Ⴃ.ႠႭ() > 0)
			{
				cipherState.Ⴃ.ႠႠ();
			}
			// Only whole blocks are written. With blockSize 8 and WriteOffset 21, 16 bytes are
			// transformed and 5 stay buffered.
			int length = WriteOffset / blockSize * blockSize;
			if (length > 0)
			{
				byte[] array = new byte[length];
				try
				{
					cipherState.Ⴍ.TransformBlock(Buffer, 0, length, array, 0);
				}
				catch (Exception exObj)
				{
					throw new AppException(exObj, 123, CryptoHelpers2.LookupTypeName(123));
				}
				WriteData(array, length);
			}
			WriteOffset -= length;
			// The untransformed tail moves to the front of Buffer so the next call continues from
			// offset 0.
			CryptoHelpers2.CopyBytes(Buffer, length, Buffer, 0, WriteOffset);
		}

		/// <summary>
		/// Transforms whatever partial tail is left with TransformFinalBlock, which CFB without
		/// padding allows. WriteData is still called when nothing was left.
		/// </summary>
		protected internal override void OnFlushed()
		{
			ByteBuffer6 transformed = new ByteBuffer6();
			try
			{
				ByteBuffer6 pending = new ByteBuffer6();
				if (WriteOffset > 0)
				{
					pending.Append(Buffer, WriteOffset);
					transformed.AppendBytes(cipherState.Ⴍ.TransformFinalBlock(pending.GetBytes(), 0, pending.GetLength()));
				}
			}
			catch (Exception exObj)
			{
				throw new AppException(exObj, 123, CryptoHelpers2.LookupTypeName(123));
			}
			WriteData(transformed.GetBytes(), transformed.GetLength());
		}

		protected internal override void OnBufferReady(ByteBuffer6 output)
		{
			// Error 113 is raised only when Process() returns false and the Ⴐ buffer reports no
			// content.
			if (!Process() && cipherState.Ⴐ.ႠႭ() <= 0)
			{
				throw new AppException(113, CryptoHelpers2.LookupTypeName(113));
			}
			output.Append(cipherState.Ⴐ.ႠႰ(), cipherState.Ⴐ.ႠႭ());
		}

		protected internal override void OnStart()
		{
			cipherState.Ⴐ.ႠႠ();
			CopyTo(cipherState.Ⴐ, -1);
		}

		public override string ToString()
		{
			object result = default(object);
			base.ToString();
			Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313903, 25, 5, 6L));
			// The held header bytes are written only when both GetOsMajorVersion and Process() are
			// false.
			if (!GetOsMajorVersion() && !Process())
			{
				CryptoHelpers2.WriteEncodedBlock(((Envelope2)this).GetHeaderSeparator(), ((Envelope2)this).GetQuoteString(), Output);
			}
			Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(ExpressionParser), 8, 1094148859));
			if (GetOsMajorVersion())
			{
				Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.YEAR), 3, 1094148833));
				Output.AppendInt(GetQuoteString());
			}
			result = Output.GetText();
			return result as string;
		}

		static CfbStream()
		{
			// Runs once before first use of the type, so the resolver is registered before any
			// instance exists.
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Holds a single SqlParser reference in its Parser field.
		/// </summary>
		internal sealed class ParserHolder
		{
			internal EvdeFen.Sql.SqlParser Parser;

			internal ParserHolder()
			{
			}
		}
	}
}
