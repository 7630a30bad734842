/*
 * Runs a block cipher over byte buffers in several chaining modes, with subclasses supplying
 * ProcessBlock, which transforms ChainBlock in place. Each mode method loads ChainBlock from the
 * input or from Iv, calls ProcessBlock, combines the result with the input and writes the output.
 * Most of them copy ChainBlock back into Iv at the end, so the next call carries on the chain.
 * TransformFinalBlock chooses the path for the last call: whole-buffer processing when IsPrimed is
 * set, FinishBlock for CTS, or otherwise the mode dispatch followed by padding removal.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	abstract class BlockModeTransform : CipherTransformBase
	{
		internal int Rounds;

		internal UInt32[] EncryptionKeys;

		internal UInt32[] DecryptionKeys;

		internal StreamEncoderState Workspace;

		internal byte[] Iv2;

		internal int Position;

		/// <summary>
		/// Every mode method reads its result back from ChainBlock after this call, so
		/// implementations must write their output there.
		/// </summary>
		protected abstract void ProcessBlock ();

		protected BlockModeTransform (byte[] iv, Int32 blockSize, Int32 feedbackSize, CipherMode mode, PaddingMode padding) : base (iv, blockSize, feedbackSize, mode, padding)
		{
		}

		protected override void ProcessEcbBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			// Blocks are independent, and inputCount must be a multiple of BlockSize; for example,
			// 32 bytes with a BlockSize of 16 gives two passes.
			while (inputCount > 0) {
				TimeHelper.CopyBlock (input, inputOffset, ChainBlock, 0, BlockSize);
				inputOffset += BlockSize;
				this.ProcessBlock ();
				TimeHelper.CopyBlock (ChainBlock, 0, output, outputOffset, BlockSize);
				outputOffset += BlockSize;
				inputCount -= BlockSize;
			}
		}

		protected override void ProcessCfbBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			while (inputCount > 0) {
				TimeHelper.CopyBlock (input, inputOffset, ChainBlock, 0, BlockSize);
				this.ProcessBlock ();
				// Each Iv byte is used in the XOR before it is replaced by the input byte, so the
				// next block chains on this block's input.
				for (int i = 0; i < BlockSize; i++) {
					ChainBlock [i] ^= Iv [i];
					Iv [i] = input [inputOffset++];
				}
				TimeHelper.CopyBlock (ChainBlock, 0, output, outputOffset, BlockSize);
				outputOffset += BlockSize;
				inputCount -= BlockSize;
			}
		}

		protected override void ProcessCbcBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			TimeHelper.CopyBlock (Iv, 0, ChainBlock, 0, BlockSize);
			while (inputCount > 0) {
				this.ProcessBlock ();
				// The loop ends only when inputCount reaches zero, so count must be positive; the
				// last pass may be shorter than a block.
				int count = TableBuilder.ComputeSlot (inputCount, BlockSize, 1019, 'Κ');
				for (int i = 0; i < count; i++) {
					output [outputOffset++] = (byte)(ChainBlock [i] ^ input [inputOffset++]);
					inputCount--;
				}
			}
			// Saving the register lets the next call resume where this one stopped.
			TimeHelper.CopyBlock (ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessOfbBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			TimeHelper.CopyBlock (Iv, 0, ChainBlock, 0, BlockSize);
			byte[] previous = new byte[BlockSize];
			// Only one output byte is produced for each ProcessBlock call.
			while (inputCount > 0) {
				TimeHelper.CopyBlock (ChainBlock, 0, previous, 0, BlockSize);
				this.ProcessBlock ();
				output [outputOffset++] = (byte)(ChainBlock [0] ^ input [inputOffset++]);
				inputCount--;
				// This line and the next shift the register left by one byte and append the
				// transformed first byte. With BlockSize 8, register r0..r7 becomes r1..r7
				// followed by k.
				ChainBlock [BlockSize - 1] = ChainBlock [0];
				TimeHelper.CopyBlock (previous, 1, ChainBlock, 0, BlockSize - 1);
			}
			TimeHelper.CopyBlock (ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessCtrBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			TimeHelper.CopyBlock (Iv, 0, ChainBlock, 0, BlockSize);
			byte[] previous = new byte[BlockSize];
			while (inputCount > 0) {
				TimeHelper.CopyBlock (ChainBlock, 0, previous, 0, BlockSize);
				this.ProcessBlock ();
				byte value = (byte)(ChainBlock [0] ^ input [inputOffset]);
				// Here the input byte is appended instead of the keystream byte, and it is read
				// before inputOffset advances.
				ChainBlock [BlockSize - 1] = input [inputOffset++];
				output [outputOffset++] = value;
				inputCount--;
				TimeHelper.CopyBlock (previous, 1, ChainBlock, 0, BlockSize - 1);
			}
			TimeHelper.CopyBlock (ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessCtsBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			TimeHelper.CopyBlock (Iv, 0, ChainBlock, 0, BlockSize);
			while (inputCount > 0) {
				this.ProcessBlock ();
				int count = TableBuilder.ComputeSlot (inputCount, BlockSize, 354, 'ă');
				for (int i = 0; i < count; i++) {
					byte value = (byte)(ChainBlock [i] ^ input [inputOffset]);
					// Each keystream byte used is overwritten by its input byte, so later passes
					// depend on earlier input.
					ChainBlock [i] = input [inputOffset++];
					output [outputOffset++] = value;
					inputCount--;
				}
			}
			TimeHelper.CopyBlock (ChainBlock, 0, Iv, 0, BlockSize);
		}

		protected override void ProcessWholeBlocks (byte[] input, Int32 inputOffset, Int32 inputCount, byte[] output, Int32 outputOffset)
		{
			// ChainBlock is resized to exactly inputCount, so ProcessBlock sees the whole buffer
			// as one block.
			bool sameSize = ChainBlock != null && ChainBlock.Length == inputCount;
			if (!sameSize) {
				ChainBlock = new byte[inputCount];
			}
			TimeHelper.CopyBlock (input, inputOffset, ChainBlock, 0, inputCount);
			this.ProcessBlock ();
			TimeHelper.CopyBlock (ChainBlock, 0, output, outputOffset, inputCount);
		}

		protected override byte[] FinishBlock (byte[] input, Int32 inputOffset, Int32 inputCount)
		{
			byte[] buffered = new byte[inputCount + BufferedCount];
			int written = this.TransformBuffered (input, inputOffset, inputCount, buffered, 0);
			// At least one byte beyond a full block must be buffered, and the copy below needs
			// BufferedCount to be at most 2 * BlockSize.
			if (BufferedCount <= BlockSize) {
				throw new Exception (MelmeTro.core.ConnectionOption.DecodeString (15, 1116045984, 1));
			}
			byte[] savedIv = new byte[BlockSize];
			TimeHelper.CopyBlock (Iv, 0, savedIv, 0, BlockSize);
			// Iv becomes the tail bytes past the first block, zero-filled up to BlockSize. With
			// BlockSize 16 and BufferedCount 20, that is four tail bytes followed by twelve zeros.
			TimeHelper.CopyBlock (PendingBuffer, BlockSize, Iv, 0, BufferedCount - BlockSize);
			for (int i = BufferedCount - BlockSize; i < BlockSize; i++) {
				Iv [i] = 0;
			}
			byte[] first = new byte[BlockSize];
			ProcessCfbBlocks (PendingBuffer, 0, BlockSize, first, 0);
			// The original Iv is restored, so the second block chains from it.
			TimeHelper.CopyBlock (savedIv, 0, Iv, 0, BlockSize);
			byte[] second = new byte[BlockSize];
			TimeHelper.CopyBlock (PendingBuffer, BlockSize, second, 0, BufferedCount - BlockSize);
			// The second block is the tail followed by the trailing bytes of first; in the
			// example, that is 4 tail bytes plus first[4..16].
			TimeHelper.CopyBlock (first, BufferedCount - BlockSize, second, BufferedCount - BlockSize, 2 * BlockSize - BufferedCount);
			byte[] last = new byte[BlockSize];
			ProcessCfbBlocks (second, 0, BlockSize, last, 0);
			// The result is laid out as the earlier output, then the full last block, then first
			// truncated to the tail length, for written + 20 bytes in the example.
			byte[] result = new byte[written + BufferedCount];
			TimeHelper.CopyBlock (buffered, 0, result, 0, written);
			TimeHelper.CopyBlock (last, 0, result, written, last.Length);
			TimeHelper.CopyBlock (first, 0, result, written + last.Length, BufferedCount - BlockSize);
			return result;
		}

		public override byte[] TransformFinalBlock (byte[] inputBuffer, Int32 inputOffset, Int32 inputCount)
		{
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception (DaemonDataSourceFactory.ResolveName ('½', 2, 1485170726, typeof (RssItemAttributes)));
			}
			// The primed path bypasses the mode selection, the length check and the padding
			// removal.
			if (IsPrimed) {
				byte[] block = new byte[inputCount];
				ProcessWholeBlocks (inputBuffer, inputOffset, inputCount, block, 0);
				return block;
			}
			if (Mode == CipherMode.CTS) {
				return FinishBlock (inputBuffer, inputOffset, inputCount);
			}
			bool isStreamMode = Mode == CipherMode.CFB || Mode == CipherMode.OFB;
			if (!isStreamMode && inputCount % BlockSize != 0) {
				throw new Exception (ResponseParser.DecodeStringFromTable (7, 851926883, '\u0080'));
			}
			byte[] output = new byte[inputCount];
			this.TransformByMode (inputBuffer, inputOffset, inputCount, output, 0);
			if (!isStreamMode) {
				int padding = 0;
				switch (Padding) {
				case PaddingMode.PKCS7:
				case PaddingMode.ANSIX923:
				case PaddingMode.ISO10126:
					// The last byte gives the pad length, so a final byte of 4 drops four bytes; a
					// value longer than the output throws below.
					padding = output.Length > 0 ? output [output.Length - 1] : 0;
					break;
				case PaddingMode.Zeros:
					// This counts trailing zero bytes and stops at the start, so an all-zero
					// output trims to empty.
					while (padding < output.Length && output [output.Length - (1 + padding)] == 0) {
						padding++;
					}
					break;
				}
				if (padding > output.Length) {
					throw new CryptographicException (MelmeTro.core.ConnectionOption.DecodeString (inputOffset, 1116046275, 7));
				}
				// Any other padding mode leaves padding at zero and returns the output untrimmed.
				if (padding > 0) {
					byte[] trimmed = new byte[output.Length - padding];
					TimeHelper.CopyBlock (output, 0, trimmed, 0, trimmed.Length);
					output = trimmed;
				}
			}
			return output;
		}
	}
}
