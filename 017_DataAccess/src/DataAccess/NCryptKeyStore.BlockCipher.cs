/*
 * Streams data through a block transform paired with a running hash, in two directions that share
 * the fields pendingBuffer, MacData, CurrentTransform and Padding. One path, ProcessBlocks then
 * FinalizeBlock, emits any pending prefix, transforms whole blocks, feeds that output into Padding
 * and ends by appending the value from ComputePbkdfBlock. The other path, InitializeKey then
 * EncryptBlocks, first collects a TagLength-byte header starting with 4 and builds the cipher from
 * its two halves. It then hashes input before transforming it, holding back one block and a
 * hash-sized tail. SignAndAppend runs that second path over one whole buffer and appends whatever
 * non-empty result Decrypt returns.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		public byte[] SignAndAppend(byte[] a)
		{
			InitializeKey();
			int num = a.Length;
			byte[] array = EncryptBlocks(a, 0, num);
			byte[] array2 = Decrypt();
			bool flag = array2 != null && array2.Length != 0;
			if (!flag)
			{
				return array;
			}
			byte[] array3 = new byte[array.Length + array2.Length];
			Buffer.BlockCopy(array, 0, array3, 0, array.Length);
			Buffer.BlockCopy(array2, 0, array3, array.Length, array2.Length);
			return array3;
		}

		public byte[] ProcessBlocks(byte[] a, int b, int c)
		{
			if (c == 0)
			{
				return EmptyBuffer;
			}
			bool flag = false;
			// The transform is built only on the first call of a stream; FinalizeBlock nulls both
			// fields, so the next stream rebuilds them.
			bool flag2 = CurrentTransform != null || Padding != null;
			if (!flag2)
			{
				InitializeTransform();
			}
			bool flag3 = pendingBuffer != null;
			if (flag3)
			{
				flag = true;
			}
			int num = CryptoHelpers.GetInputBlockSize(CurrentTransform);
			int num2;
			if (MacData == null)
			{
				num2 = 0;
			}
			else
			{
				num2 = MacData.Length;
			}
			// Output holds the prefix plus whole blocks only, and bytes that do not fill a block
			// stay in MacData; with 16-byte blocks, 5 carried bytes and 30 new ones give 32 bytes
			// now and 3 kept.
			int num3;
			if (flag)
			{
				num3 = pendingBuffer.Length + c / num * num;
			}
			else
			{
				num3 = (c + num2) / num * num;
			}
			byte[] array = new byte[num3];
			int num4 = 0;
			if (flag)
			{
				Buffer.BlockCopy(pendingBuffer, 0, array, num4, pendingBuffer.Length);
				num4 += pendingBuffer.Length;
				pendingBuffer = null;
			}
			byte[] array2;
			int num5;
			int num6;
			if (num2 > 0)
			{
				num6 = num2 + c;
				num5 = 0;
				array2 = new byte[num6];
				Buffer.BlockCopy(MacData, 0, array2, 0, num2);
				Buffer.BlockCopy(a, b, array2, num2, c);
				MacData = null;
			}
			else
			{
				array2 = a;
				num5 = b;
				num6 = c;
			}
			while (num6 / num > 0)
			{
				int num7;
				try
				{
					num7 = CurrentTransform.TransformBlock(array2, num5, num6 / num * num, array, num4);
				}
				catch (Exception ex)
				{
					// Any failure of the transform is rethrown as a CryptographicException
					// carrying only the original message.
					throw new CryptographicException(ex.Message);
				}
				// Padding is fed the bytes just produced, so the running hash covers the
				// transformed data in order.
				Padding.TransformBlock(array, num4, num7, array, num4);
				num4 += num7;
				num5 += num7;
				num6 -= num7;
			}
			bool flag4 = num6 > 0;
			if (flag4)
			{
				MacData = new byte[num6];
				Array.Copy(array2, num5, MacData, 0, num6);
			}
			return array;
		}

		public byte[] FinalizeBlock()
		{
			int num = CryptoHelpers.GetInputBlockSize(CurrentTransform);
			int num2;
			if (MacData == null)
			{
				num2 = 0;
			}
			else
			{
				num2 = MacData.Length;
			}
			// Room for one final block plus the hash size in bytes, since GetHashSize is divided
			// by 8.
			int num3 = num + CryptoHelpers.GetHashSize(Padding) / 8;
			byte[] array = new byte[num3];
			int num4 = 0;
			bool flag = MacData == null;
			if (flag)
			{
				MacData = EmptyBuffer;
			}
			byte[] array2;
			try
			{
				array2 = CurrentTransform.TransformFinalBlock(MacData, 0, num2);
			}
			catch (Exception ex)
			{
				throw new CryptographicException(ex.Message);
			}
			Buffer.BlockCopy(array2, 0, array, num4, array2.Length);
			num4 += array2.Length;
			Padding.TransformBlock(array2, 0, array2.Length, array2, 0);
			byte[] array3 = ComputePbkdfBlock(Padding, SessionKey, options.LengthInMac);
			Buffer.BlockCopy(array3, 0, array, num4, array3.Length);
			// Clearing these three fields ends the stream, so the next ProcessBlocks call builds a
			// new transform.
			CurrentTransform = null;
			Padding = null;
			MacData = null;
			return array;
		}

		public void InitializeKey()
		{
			bool flag = keyBlob != null && InputBuffer != null && OutputBuffer != null;
			if (!flag)
			{
				throw new CryptographicException(ReturnValueCommand.DecodeTableEntry(1079321454, 26, 3, 4L));
			}
			// Header bytes from an earlier stream are discarded, so EncryptBlocks starts
			// collecting a fresh header.
			pendingBuffer = null;
			OpenStorage();
			// With 256 significant bits both branches give (32 << 1) + 1 = 65; they differ only
			// when the bit count leaves a remainder of 1 modulo 8, e.g. 521 bits gives 131 here
			// and 133 when Capacity is 24577.
			bool flag2 = state.Capacity != 24577;
			if (flag2)
			{
				TagLength = (CipherState2.CountSignificantBits(state.Header) + 7 - 1 >> 3 << 1) + 1;
			}
			else
			{
				TagLength = (CipherState2.CountSignificantBits(state.Header) + 7 >> 3 << 1) + 1;
			}
		}

		public byte[] EncryptBlocks(byte[] a, int b, int c)
		{
			if (c == 0)
			{
				return EmptyBuffer;
			}
			byte[] array;
			int num;
			int num2;
			// Until pendingBuffer holds TagLength bytes, input is treated as header; pendingBuffer
			// is kept afterwards, so later calls take the else branch.
			bool flag = pendingBuffer != null && pendingBuffer.Length >= TagLength;
			if (!flag)
			{
				int num3;
				if (pendingBuffer == null)
				{
					num3 = 0;
				}
				else
				{
					num3 = pendingBuffer.Length;
				}
				int num4 = Math.Min(c, TagLength - num3);
				byte[] array2 = new byte[num4 + num3];
				bool flag2 = num3 > 0;
				if (flag2)
				{
					Buffer.BlockCopy(pendingBuffer, 0, array2, 0, num3);
				}
				Buffer.BlockCopy(a, b, array2, num3, num4);
				b += num4;
				pendingBuffer = array2;
				bool flag3 = TagLength != pendingBuffer.Length;
				if (flag3)
				{
					// The header is still incomplete, so nothing is emitted and the bytes wait in
					// pendingBuffer.
					return EmptyBuffer;
				}
				bool flag4 = pendingBuffer[0] == 4;
				if (!flag4)
				{
					throw new CryptographicException(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0001', 278950127));
				}
				// The bytes after the leading 4 are split into two equal halves; with TagLength
				// 65, each half is 32 bytes.
				int num5 = TagLength - 1 >> 1;
				byte[] array3 = new byte[num5];
				byte[] array4 = new byte[num5];
				Buffer.BlockCopy(pendingBuffer, 1, array3, 0, num5);
				Buffer.BlockCopy(pendingBuffer, 1 + num5, array4, 0, num5);
				CipherTransform2 cipherTransform = new CipherTransform2();
				cipherTransform.Trailer = array3;
				cipherTransform.Digest = array4;
				cipherTransform.Position = BlockSize;
				InitializeCipher(OutputBuffer, cipherTransform, pendingBuffer, false);
				// Input left after the header becomes MacData and goes through the block
				// processing below.
				num4 = c - num4;
				bool flag5 = num4 <= 0;
				if (flag5)
				{
					return EmptyBuffer;
				}
				MacData = new byte[num4];
				Buffer.BlockCopy(a, b, MacData, 0, num4);
				array = MacData;
				num = 0;
				num2 = num4;
			}
			else
			{
				int num6;
				if (MacData == null)
				{
					num6 = 0;
				}
				else
				{
					num6 = MacData.Length;
				}
				bool flag6 = num6 > 0;
				if (flag6)
				{
					num2 = num6 + c;
					num = 0;
					array = new byte[num2];
					Buffer.BlockCopy(MacData, 0, array, 0, num6);
					Buffer.BlockCopy(a, b, array, num6, c);
				}
				else
				{
					array = a;
					num = b;
					num2 = c;
				}
			}
			int num7 = CryptoHelpers.GetHashSize(Padding) / 8;
			byte[] array5 = EmptyBuffer;
			bool flag7 = num2 > num7;
			if (flag7)
			{
				int num8 = num2 - num7;
				int num9 = CryptoHelpers.GetInputBlockSize(CurrentTransform);
				// One whole block beyond the hash-sized tail is always held back; with 100 bytes,
				// a 32-byte hash and 16-byte blocks, num8 is 68, num10 is 3, and 48 bytes are
				// transformed while 52 are kept.
				int num10 = num8 / num9 - 1;
				bool flag8 = num10 > 0;
				if (flag8)
				{
					array5 = new byte[num10 * num9];
					int num11 = 0;
					// The bytes are hashed before they are transformed, the reverse of
					// ProcessBlocks, which hashes its output.
					Padding.TransformBlock(array, num, array5.Length, array, num);
					while (num10 > 0)
					{
						int num12;
						try
						{
							num12 = CurrentTransform.TransformBlock(array, num, array5.Length, array5, num11);
						}
						catch (Exception ex)
						{
							throw new CryptographicException(ex.Message);
						}
						num11 += num12;
						num += num12;
						num2 -= num12;
						num8 -= num12;
						num10 = num8 / num9 - 1;
					}
				}
			}
			// The held-back bytes wait in MacData for the next call or for the finishing step.
			MacData = new byte[num2];
			Array.Copy(array, num, MacData, 0, num2);
			return array5;
		}
	}
}
