/*
 * Runs the shared chaining modes of a block cipher over byte arrays. A subclass supplies
 * `EncryptBlock`, which transforms `InputBuffer` in place. Each mode loads `IV` into
 * `InputBuffer`, runs its loop, and copies the final register back into `IV`, so the next call
 * continues the same chain. `TransformFinalBlock` picks one of three paths: the pending-final
 * path, the CTS path (`PadFinalBlock`), or padding followed by `ProcessInputBlocks`.
 */
namespace DataAccess
{
	using System;
	using System.Security.Cryptography;

	internal abstract class BlockCipherTransform : SymmetricTransformBase
	{
		internal uint[] RoundKeys;
		internal int RoundCount;
		internal byte[] Scratch;
		internal int ScratchLength;
		internal uint[] InverseKeys;
		internal byte[] SubstitutionBox;
		internal uint[] MixColumnTable;
		internal ushort[] ShiftOffsets;
		internal int[] RoundIndexes;

		protected abstract void EncryptBlock();

		protected BlockCipherTransform(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding, int options)
			: base(iv, blockSize, feedbackSize, mode, padding, options)
		{
		}

		/// <summary>
		/// Each block is transformed on its own in `InputBuffer`. `count` is expected to be a whole
		/// multiple of `InputBlockBytes`.
		/// </summary>
		protected override void ProcessEcbBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			while (count > 0)
			{
				Buffer.BlockCopy(input, inputOffset, this.InputBuffer, 0, this.InputBlockBytes);
				inputOffset += this.InputBlockBytes;
				this.EncryptBlock();
				Buffer.BlockCopy(this.InputBuffer, 0, output, outputOffset, this.InputBlockBytes);
				outputOffset += this.InputBlockBytes;
				count -= this.InputBlockBytes;
			}
		}

		/// <summary>
		/// Each plaintext block is XORed into the previous output still held in `InputBuffer`, then
		/// encrypted. The loop starts from `IV`, so the first block is chained to it.
		/// </summary>
		protected override void ProcessCbcBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			Buffer.BlockCopy(this.IV, 0, this.InputBuffer, 0, this.InputBlockBytes);
			while (count > 0)
			{
				for (int i = 0; i < this.InputBlockBytes; i++)
				{
					this.InputBuffer[i] ^= input[inputOffset++];
				}
				this.EncryptBlock();
				Buffer.BlockCopy(this.InputBuffer, 0, output, outputOffset, this.InputBlockBytes);
				outputOffset += this.InputBlockBytes;
				count -= this.InputBlockBytes;
			}
			Array.Copy(this.InputBuffer, 0, this.IV, 0, this.InputBlockBytes);
		}

		protected override void ProcessCfbBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			Buffer.BlockCopy(this.IV, 0, this.InputBuffer, 0, this.InputBlockBytes);
			while (count > 0)
			{
				this.EncryptBlock();
				// The value returned here caps how many keystream bytes this pass uses. The
				// register is encrypted again on each pass without taking in any output.
				int blockLength = TableBuilder.ComputeSlot(count, this.InputBlockBytes, 686, 'ˏ');
				for (int i = 0; i < blockLength; i++)
				{
					output[outputOffset++] = (byte)(this.InputBuffer[i] ^ input[inputOffset++]);
					count--;
				}
			}
			Array.Copy(this.InputBuffer, 0, this.IV, 0, this.InputBlockBytes);
		}

		/// <summary>
		/// Works one byte per block encryption. The register shifts left by one byte, and the
		/// keystream byte `InputBuffer[0]` goes into its last slot.
		/// </summary>
		protected override void ProcessOfbBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			Buffer.BlockCopy(this.IV, 0, this.InputBuffer, 0, this.InputBlockBytes);
			byte[] shiftRegister = new byte[this.InputBlockBytes];
			while (count > 0)
			{
				Buffer.BlockCopy(this.InputBuffer, 0, shiftRegister, 0, this.InputBlockBytes);
				this.EncryptBlock();
				output[outputOffset++] = (byte)(this.InputBuffer[0] ^ input[inputOffset++]);
				count--;
				// This must run before the shift below, which overwrites `InputBuffer[0]`. The old
				// register is read back from `shiftRegister`.
				this.InputBuffer[this.InputBlockBytes - 1] = this.InputBuffer[0];
				Buffer.BlockCopy(shiftRegister, 1, this.InputBuffer, 0, this.InputBlockBytes - 1);
			}
			Array.Copy(this.InputBuffer, 0, this.IV, 0, this.InputBlockBytes);
		}

		/// <summary>
		/// Same one-byte shift as `ProcessOfbBlock`, except the output byte is fed back into the
		/// register instead of the keystream byte.
		/// </summary>
		protected override void EncryptBlockCore(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			Buffer.BlockCopy(this.IV, 0, this.InputBuffer, 0, this.InputBlockBytes);
			byte[] shiftRegister = new byte[this.InputBlockBytes];
			while (count > 0)
			{
				Buffer.BlockCopy(this.InputBuffer, 0, shiftRegister, 0, this.InputBlockBytes);
				this.EncryptBlock();
				byte value = (byte)(this.InputBuffer[0] ^ input[inputOffset++]);
				this.InputBuffer[this.InputBlockBytes - 1] = value;
				output[outputOffset++] = value;
				count--;
				Buffer.BlockCopy(shiftRegister, 1, this.InputBuffer, 0, this.InputBlockBytes - 1);
			}
			Array.Copy(this.InputBuffer, 0, this.IV, 0, this.InputBlockBytes);
		}

		/// <summary>
		/// Each output byte is also written back into the register, so the next block encryption
		/// runs on this pass's output.
		/// </summary>
		protected override void ProcessCtsBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			Buffer.BlockCopy(this.IV, 0, this.InputBuffer, 0, this.InputBlockBytes);
			while (count > 0)
			{
				this.EncryptBlock();
				int blockLength = TableBuilder.ComputeSlot(count, this.InputBlockBytes, 76, '-');
				for (int i = 0; i < blockLength; i++)
				{
					byte value = (byte)(this.InputBuffer[i] ^ input[inputOffset++]);
					this.InputBuffer[i] = value;
					output[outputOffset++] = value;
					count--;
				}
			}
			Array.Copy(this.InputBuffer, 0, this.IV, 0, this.InputBlockBytes);
		}

		/// <summary>
		/// Resizes `InputBuffer` to exactly `count` bytes and runs one `EncryptBlock` over the
		/// whole span.
		/// </summary>
		protected override void DecryptBlockCore(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			if (this.InputBuffer == null || this.InputBuffer.Length != count)
			{
				this.InputBuffer = new byte[count];
			}
			Buffer.BlockCopy(input, inputOffset, this.InputBuffer, 0, count);
			this.EncryptBlock();
			Array.Copy(this.InputBuffer, 0, output, outputOffset, count);
		}

		/// <summary>
		/// Requires more than one block buffered. With 16-byte blocks and 20 buffered bytes, the
		/// first 16 become `lastBlock`. Bytes 20–31 are zeroed and encrypted as `stolenBlock`,
		/// chained to `lastBlock` through `IV`. The result is `written` + 16 + 4 bytes.
		/// </summary>
		protected override byte[] PadFinalBlock(byte[] input, int inputOffset, int count)
		{
			byte[] transformed = new byte[count + this.BufferedCount];
			int written = this.BufferAndTransform(input, inputOffset, count, transformed, 0);
			if (this.BufferedCount <= this.InputBlockBytes)
			{
				throw new Exception(MelmeTro.core.ConnectionOption.DecodeString(count, 1116045935, 7));
			}
			byte[] lastBlock = new byte[this.InputBlockBytes];
			this.ProcessCbcBlock(this.OutputBuffer, 0, this.InputBlockBytes, lastBlock, 0);
			for (int i = this.BufferedCount; i < this.OutputBuffer.Length; i++)
			{
				this.OutputBuffer[i] = 0;
			}
			byte[] stolenBlock = new byte[this.InputBlockBytes];
			this.ProcessCbcBlock(this.OutputBuffer, this.InputBlockBytes, this.InputBlockBytes, stolenBlock, 0);
			byte[] result = new byte[written + this.BufferedCount];
			Buffer.BlockCopy(transformed, 0, result, 0, written);
			Buffer.BlockCopy(stolenBlock, 0, result, written, stolenBlock.Length);
			// Only the first `BufferedCount` − `InputBlockBytes` bytes of `lastBlock` are kept, so
			// the output is no longer than the input.
			Buffer.BlockCopy(lastBlock, 0, result, written + stolenBlock.Length, this.BufferedCount - this.InputBlockBytes);
			return result;
		}

		public virtual void ResetState(byte[] key, byte[] iv, int options)
		{
		}

		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception(DaemonDataSourceFactory.ResolveName('H', 2, 1485170726, typeof(QueryPreparationStatement.TypeNameFunction)));
			}
			if (this.FinalBlockPending)
			{
				byte[] data = new byte[inputCount];
				this.DecryptBlockCore(inputBuffer, inputOffset, inputCount, data, 0);
				return data;
			}
			if (this.Mode == CipherMode.CTS)
			{
				return this.PadFinalBlock(inputBuffer, inputOffset, inputCount);
			}
			// Example: 20 input bytes with 16-byte blocks give a remainder of 4 and a `padLength`
			// of 12. Since `padLength` is always between 1 and 16, any padding mode adds at least
			// one byte, and a full block when the input is already aligned.
			int remainder = inputCount % this.InputBlockBytes;
			// CFB and OFB work byte by byte here, so they take any length without padding.
			if (this.Mode != CipherMode.CFB && this.Mode != CipherMode.OFB)
			{
				if (remainder > 0 && this.Padding == PaddingMode.None)
				{
					throw new Exception(ResponseParser.DecodeStringFromTable(2, 851925263, 'O'));
				}
				if (this.Padding != PaddingMode.None)
				{
					int padLength = this.InputBlockBytes - remainder;
					if (padLength > 0)
					{
						byte[] padded = new byte[inputCount + padLength];
						Buffer.BlockCopy(inputBuffer, inputOffset, padded, 0, inputCount);
						// Modes outside the three named cases keep 0 for every pad byte.
						byte padValue = 0;
						switch (this.Padding)
						{
							case PaddingMode.PKCS7:
							case PaddingMode.ANSIX923:
							case PaddingMode.ISO10126:
								padValue = (byte)padLength;
								break;
						}
						byte[] randomBytes = CryptoHelpers.CreateRandomBytes(this.InputBlockBytes);
						for (int j = inputCount; j < inputCount + padLength; j++)
						{
							byte value = padValue;
							// The last pad byte always keeps `padValue`. Earlier bytes are zero
							// for ANSIX923, random for ISO10126, and `padValue` for PKCS7.
							if (j < inputCount + padLength - 1)
							{
								if (this.Padding == PaddingMode.ANSIX923)
								{
									value = 0;
								}
								if (this.Padding == PaddingMode.ISO10126)
								{
									value = randomBytes[j % this.InputBlockBytes];
								}
							}
							padded[j] = value;
						}
						inputBuffer = padded;
						inputOffset = 0;
						inputCount += padLength;
					}
				}
			}
			byte[] result = new byte[inputCount];
			this.ProcessInputBlocks(inputBuffer, inputOffset, inputCount, result, 0);
			return result;
		}

		internal sealed class RoundState
		{
			internal int Offset;
			internal int Length;
			internal ByteBuffer6 Owner;
			internal int Count;

			internal RoundState()
			{
			}
		}

		/// <summary>
		/// The cast throws if `array` is not an array. Per `Marshal`, the array must stay pinned
		/// while the returned address is used.
		/// </summary>
		internal static System.IntPtr GetElementAddress<T0>(T0 array, int index, int key1, char key2) where T0 : class
		{
			return System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement((System.Array)(object)array, index);
		}
	}
}
