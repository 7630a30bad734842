/*
 * Runs a 16-byte block cipher over byte buffers in several chaining arrangements and pads the
 * final block. Each Process*Blocks method stages data in the shared ChainBlock buffer, calls the
 * subclass's ProcessBlock to transform it in place, and then copies or XORs the result out. Except
 * for the ECB loop, each of these methods starts from Iv and writes the final ChainBlock back to
 * Iv, so a later call continues the same chain. TransformFinalBlock checks bounds and then takes
 * one of three paths: the whole-buffer path, the CTS tail-swapping path, or padding the tail
 * before TransformByMode. RoundKeyTransform supplies ProcessBlock as RijndaelCipher encryption
 * with an expanded key.
 */
namespace DataAccess {
	using System;
	using System.Security.Cryptography;

	abstract class CipherModeTransform : CipherTransformBase {
		internal StreamEncoderState State;
		internal int RoundCount;
		internal uint[] KeySchedule;
		internal uint[] ChainWords;
		internal byte[] ChainBlock2;
		internal int BlockOffset;
		internal int PendingBytes;
		internal uint[] Registers;
		internal int RegisterCount;

		/// <summary>
		/// Contract every caller relies on: transform ChainBlock in place. Callers fill ChainBlock
		/// first and read the result back from it afterwards.
		/// </summary>
		protected abstract void ProcessBlock();

		protected CipherModeTransform(byte[] iv, int blockSize, int feedbackSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding) {
		}

		/// <summary>
		/// Blocks are independent here; nothing carries over between them and Iv is neither read
		/// nor updated. Each pass consumes exactly BlockSize bytes, so count is expected to be a
		/// whole multiple of BlockSize.
		/// </summary>
		protected override void ProcessEcbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			while (count > 0) {
				TimeHelper.CopyBlock(input, inputOffset, ChainBlock, 0, BlockSize);
				inputOffset += BlockSize;
				this.ProcessBlock();
				TimeHelper.CopyBlock(ChainBlock, 0, output, outputOffset, BlockSize);
				outputOffset += BlockSize;
				count -= BlockSize;
			}
		}

		protected override void ProcessCfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			TimeHelper.CopyBlock(Iv, 0, ChainBlock, 0, BlockSize);
			while (count > 0) {
				for (int index = 0; index < BlockSize; index++) {
					// The input block is folded into the previous output, which starts as Iv. Each
					// output block therefore depends on all blocks before it.
					ChainBlock[index] ^= input[inputOffset++];
				}
				this.ProcessBlock();
				TimeHelper.CopyBlock(ChainBlock, 0, output, outputOffset, BlockSize);
				outputOffset += BlockSize;
				count -= BlockSize;
			}
			TimeHelper.CopyBlock(ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessCbcBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			TimeHelper.CopyBlock(Iv, 0, ChainBlock, 0, BlockSize);
			while (count > 0) {
				this.ProcessBlock();
				// Only the first length bytes of the transformed ChainBlock are XORed with input.
				// The input never enters ChainBlock, so the next pass transforms the previous
				// transform's output.
				int length = TableBuilder.ComputeSlot(count, BlockSize, 104, '\t');
				for (int index = 0; index < length; index++) {
					output[outputOffset++] = (byte)(ChainBlock[index] ^ input[inputOffset++]);
					count--;
				}
			}
			TimeHelper.CopyBlock(ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessOfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			TimeHelper.CopyBlock(Iv, 0, ChainBlock, 0, BlockSize);
			// Holds ChainBlock as it was before the transform, so the register can be shifted by
			// one byte afterwards.
			byte[] saved = new byte[BlockSize];
			while (count > 0) {
				TimeHelper.CopyBlock(ChainBlock, 0, saved, 0, BlockSize);
				this.ProcessBlock();
				output[outputOffset++] = (byte)(ChainBlock[0] ^ input[inputOffset++]);
				count--;
				// Shifts the register left by one byte and feeds the transformed byte 0 back into
				// the last slot. One byte is processed per transform, so 16 input bytes cost 16
				// ProcessBlock calls.
				ChainBlock[BlockSize - 1] = ChainBlock[0];
				TimeHelper.CopyBlock(saved, 1, ChainBlock, 0, BlockSize - 1);
			}
			TimeHelper.CopyBlock(ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessCtrBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			TimeHelper.CopyBlock(Iv, 0, ChainBlock, 0, BlockSize);
			byte[] saved = new byte[BlockSize];
			while (count > 0) {
				TimeHelper.CopyBlock(ChainBlock, 0, saved, 0, BlockSize);
				this.ProcessBlock();
				byte value = (byte)(ChainBlock[0] ^ input[inputOffset++]);
				// Unlike the loop above, the feedback byte is the output byte (input XOR
				// keystream), so the register follows the produced data.
				ChainBlock[BlockSize - 1] = value;
				output[outputOffset++] = value;
				count--;
				TimeHelper.CopyBlock(saved, 1, ChainBlock, 0, BlockSize - 1);
			}
			TimeHelper.CopyBlock(ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessCtsBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			TimeHelper.CopyBlock(Iv, 0, ChainBlock, 0, BlockSize);
			while (count > 0) {
				this.ProcessBlock();
				int length = TableBuilder.ComputeSlot(count, BlockSize, 793, '\u0378');
				for (int index = 0; index < length; index++) {
					byte value = (byte)(ChainBlock[index] ^ input[inputOffset++]);
					// The produced bytes replace the keystream bytes in ChainBlock. The next
					// block's transform is then driven by this output, and a short last block only
					// overwrites its first length bytes.
					ChainBlock[index] = value;
					output[outputOffset++] = value;
					count--;
				}
			}
			TimeHelper.CopyBlock(ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessWholeBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			// ChainBlock is resized to the whole input so a single ProcessBlock call covers all
			// count bytes. The buffer is reused when the length already matches.
			if (ChainBlock == null || ChainBlock.Length != count) {
				ChainBlock = new byte[count];
			}
			TimeHelper.CopyBlock(input, inputOffset, ChainBlock, 0, count);
			this.ProcessBlock();
			TimeHelper.CopyBlock(ChainBlock, 0, output, outputOffset, count);
		}

		protected override byte[] FinishBlock(byte[] input, int inputOffset, int count) {
			byte[] buffered = new byte[count + BufferedCount];
			int written = this.TransformBuffered(input, inputOffset, count, buffered, 0);
			// The swap below needs one full block plus at least one more byte pending.
			if (BufferedCount <= BlockSize) {
				throw new System.Exception(MelmeTro.core.ConnectionOption.DecodeString(count, 1116045930, 2));
			}
			byte[] first = new byte[BlockSize];
			// Both halves go through the chaining loop, which updates Iv, so the second block is
			// chained from the first. Example with BlockSize 16 and BufferedCount 20: bytes 0..15
			// are encrypted, bytes 20..31 are zeroed, and then bytes 16..31 are encrypted.
			ProcessCfbBlocks(PendingBuffer, 0, BlockSize, first, 0);
			for (int index = BufferedCount; index < PendingBuffer.Length; index++) {
				PendingBuffer[index] = 0;
			}
			byte[] last = new byte[BlockSize];
			ProcessCfbBlocks(PendingBuffer, BlockSize, BlockSize, last, 0);
			byte[] result = new byte[written + BufferedCount];
			TimeHelper.CopyBlock(buffered, 0, result, 0, written);
			TimeHelper.CopyBlock(last, 0, result, written, last.Length);
			// The full second block comes first, then the first block cut to BufferedCount -
			// BlockSize bytes. In the example that is 16 + 4 bytes after the written output.
			TimeHelper.CopyBlock(first, 0, result, written + last.Length, BufferedCount - BlockSize);
			return result;
		}

		public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int count) {
			if (inputOffset + count > input.Length) {
				throw new System.Exception(DaemonDataSourceFactory.ResolveName('°', 0, 1485170724, typeof(Community.CsharpSqlite.Sqlite3.Pager)));
			}
			// When IsPrimed is set, the whole range is transformed as one block, with no padding
			// or mode handling.
			if (IsPrimed) {
				byte[] whole = new byte[count];
				ProcessWholeBlocks(input, inputOffset, count, whole, 0);
				return whole;
			}
			if (Mode == System.Security.Cryptography.CipherMode.CTS) {
				return FinishBlock(input, inputOffset, count);
			}
			int remainder = count % BlockSize;
			// Padding applies only outside CFB and OFB; those two enum modes pass a partial tail
			// through unchanged.
			if (Mode != System.Security.Cryptography.CipherMode.CFB && Mode != System.Security.Cryptography.CipherMode.OFB) {
				if (remainder > 0 && Padding == System.Security.Cryptography.PaddingMode.None) {
					throw new System.Exception(ResponseParser.DecodeStringFromTable(1, 851925260, '\u009A'));
				}
				if (Padding != System.Security.Cryptography.PaddingMode.None) {
					int padCount = (Padding == System.Security.Cryptography.PaddingMode.Zeros && remainder == 0) ? 0 : BlockSize - remainder;
					if (padCount > 0) {
						byte[] padded = new byte[count + padCount];
						TimeHelper.CopyBlock(input, inputOffset, padded, 0, count);
						byte padValue = 0;
						byte[] randomBytes = null;
						// Zeros has no case, so padValue stays 0 and every pad byte is zero.
						switch (Padding) {
						case System.Security.Cryptography.PaddingMode.PKCS7:
						case System.Security.Cryptography.PaddingMode.ANSIX923:
							padValue = (byte)padCount;
							break;
						case System.Security.Cryptography.PaddingMode.ISO10126:
							padValue = (byte)padCount;
							randomBytes = CryptoHelper.CreateRandomBytes(BlockSize);
							break;
						}
						// Example: BlockSize 16 and count 20 give remainder 4 and padCount 12.
						// PKCS7 writes twelve 12s. ANSIX923 writes eleven zeros and then 12.
						// ISO10126 writes eleven random bytes and then 12. When remainder is 0,
						// padCount is 16 (0 under Zeros), so a whole extra block is added.
						for (int index = count; index < count + padCount; index++) {
							byte value = padValue;
							// Only the last pad byte keeps padValue; the bytes before it are
							// replaced for ANSIX923 and ISO10126.
							if (index < count + padCount - 1) {
								if (Padding == System.Security.Cryptography.PaddingMode.ANSIX923) {
									value = 0;
								}
								if (Padding == System.Security.Cryptography.PaddingMode.ISO10126) {
									// index % BlockSize keeps the read inside the BlockSize random
									// bytes, because every index here is at least count.
									value = randomBytes[index % BlockSize];
								}
							}
							padded[index] = value;
						}
						input = padded;
						inputOffset = 0;
						count += padCount;
					}
				}
			}
			byte[] result = new byte[count];
			// The result is sized to count after padding, so padded output is longer than the
			// input by padCount.
			this.TransformByMode(input, inputOffset, count, result, 0);
			return result;
		}

		internal static long ConvertToLong(double value, int key, char check) {
			// The conversion runs only when key XOR check minus 106 is zero; any other pair
			// returns 3.
			if (((key ^ check) - 106) == 0) {
				return System.Convert.ToInt64(value);
			}
			return 3L;
		}

		internal static void ApplyDialogResult<T0>(T0 form, System.Windows.Forms.DialogResult result, char key, short check) where T0 : System.Windows.Forms.Form {
			// The form's DialogResult is set only when key XOR check equals 110; otherwise nothing
			// changes.
			if (((key ^ check) - 110) == 0) {
				form.DialogResult = result;
			}
		}
	}

	sealed class RoundKeyTransform : CipherModeTransform {
		int rounds;
		MelmeTro.Formatters.mathsub.WordBuffer roundKeys;

		/// <summary>
		/// Block size and feedback size are both fixed at 16 bytes.
		/// </summary>
		internal RoundKeyTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding) {
			roundKeys = new MelmeTro.Formatters.mathsub.WordBuffer();
			roundKeys.Words = new uint[64];
			// The round count returned by ExpandKey is kept and later passed to every EncryptBlock
			// call. The second 64-word array is created only for this call and is not kept.
			rounds = RijndaelCipher.ExpandKey(key, roundKeys.Words, new uint[64]);
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock() {
			RijndaelCipher.EncryptBlock(ChainBlock, roundKeys.Words, rounds);
		}

		/// <summary>
		/// The C# runtime runs this registration once, before the type is first used.
		/// </summary>
		static RoundKeyTransform() {
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
