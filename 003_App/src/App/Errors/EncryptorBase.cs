/*
 * Encrypts by running each mode's chaining around EncryptBlock, which derived classes implement
 * over ChainBuffer. CBC and the feedback modes start from IvBuffer and write their final register
 * back to it, so consecutive TransformBlock calls continue one stream. TransformFinalBlock sends
 * the last data to the whole-block path or to FinalizeCts for CTS. Otherwise it pads the data when
 * the mode is not CFB or OFB and the padding mode is not None, then passes it through
 * ProcessBlocks.
 */
using System;
using System.Security.Cryptography;

namespace App.Errors
{
	/// <summary>
	/// Encrypting transform implementing the supported block cipher modes.
	/// </summary>
	internal abstract class EncryptorBase : CipherTransformBase
    {
		/// <summary>
		/// Callers copy a block into ChainBuffer before this call and read the result back from
		/// ChainBuffer after it; the whole-block path first resizes ChainBuffer to the full input.
		/// </summary>
		protected abstract void EncryptBlock();

		protected EncryptorBase(byte[] iv, int blockSize, int outputBlockSize, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, blockSize, outputBlockSize, mode, padding, feedbackSize)
		{ }

		/// <summary>
		/// Works block by block on a whole number of blocks, with no chaining state.
		/// </summary>
		protected override void ProcessEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0)
			{
				System.Array.Copy(inputBuffer, inputOffset, ChainBuffer, 0, this.BlockSize);
				inputOffset += this.BlockSize;
				EncryptBlock();    // each time there's only one round operation
				System.Array.Copy(ChainBuffer, 0, outputBuffer, outputOffset, this.BlockSize);
				outputOffset += this.BlockSize;
				inputCount -= this.BlockSize;
			}
		}

		protected override void ProcessCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// ChainBuffer starts as the IV and after each block holds that block's ciphertext, so
			// XORing the next plaintext into it chains the blocks; the last ciphertext becomes the
			// IV of the next call.
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize);
			while(inputCount > 0)
			{
				for(int i=0; i<this.BlockSize; i++)
				{
					ChainBuffer[i] ^= inputBuffer[inputOffset++];
				}
				EncryptBlock();    // each time there's only one round operation
				System.Array.Copy(ChainBuffer, 0, outputBuffer, outputOffset, this.BlockSize);
				outputOffset += this.BlockSize;
				inputCount -= this.BlockSize;
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}

		protected override void ProcessOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Each EncryptBlock call advances the register in ChainBuffer to the next keystream
			// block. The data never enters the register, and keystream bytes beyond a partial last
			// block are dropped.
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize);
			while(inputCount > 0)
			{
				EncryptBlock();    // each time there's only one round operation
				int count = Math.Min(inputCount, this.BlockSize);
				for(int idx=0; idx<count; idx++)
				{
					outputBuffer[outputOffset++] = (byte)(ChainBuffer[idx] ^ inputBuffer[inputOffset++]);
					inputCount--;
				}
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}

		protected override void ProcessOfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize);
			// register keeps the state from before the cipher call. Afterwards the first keystream
			// byte is used and appended to the left-shifted register: with 16-byte blocks, old
			// bytes 1 to 15 move to 0 to 14 and byte 15 takes the keystream byte.
			byte[] register = new byte[this.BlockSize];
			while(inputCount > 0)
			{
				System.Array.Copy(ChainBuffer, 0, register, 0, this.BlockSize);
				EncryptBlock();    // each time there's only one round operation
				outputBuffer[outputOffset++] = (byte)(ChainBuffer[0] ^ inputBuffer[inputOffset++]);
				inputCount--;
				ChainBuffer[this.BlockSize - 1] = ChainBuffer[0];
				System.Array.Copy(register, 1, ChainBuffer, 0, this.BlockSize - 1);
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}

		protected override void ProcessCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize);
			byte[] register = new byte[this.BlockSize];
			while(inputCount > 0)
			{
				System.Array.Copy(ChainBuffer, 0, register, 0, this.BlockSize);
				EncryptBlock();    // each time there's only one round operation
				// The ciphertext byte is both the output and the byte fed into the register's last
				// position, matching what the decryptor feeds back from its input.
				byte value = (byte)(ChainBuffer[0] ^ inputBuffer[inputOffset++]);
				ChainBuffer[this.BlockSize - 1] = value;
				outputBuffer[outputOffset++] = value;
				inputCount--;
				//shift
				System.Array.Copy(register, 1, ChainBuffer, 0, this.BlockSize - 1);
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}

		protected override void ProcessCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize);
			while(inputCount > 0)
			{
				EncryptBlock();    // each time there's only one round operation
				int count = Math.Min(inputCount, this.BlockSize);
				for(int idx=0; idx<count; idx++)
				{
					// The ciphertext byte overwrites the keystream byte it came from, so a full
					// block leaves ChainBuffer holding that ciphertext block for the next
					// EncryptBlock call.
					byte value = (byte)(ChainBuffer[idx] ^ inputBuffer[inputOffset++]);
					ChainBuffer[idx] = value;
					outputBuffer[outputOffset++] = value;
					inputCount--;
				}
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}

		protected override void ProcessWholeBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// ChainBuffer is resized to exactly inputCount bytes when needed and keeps that
			// length, and EncryptBlock runs once over the whole input with no mode or padding
			// applied.
			bool works = ChainBuffer != null && ChainBuffer.Length == inputCount;
			if(!works)
			{
				ChainBuffer = new byte[inputCount];
			}
			// make a copy of the buffer
			System.Array.Copy(inputBuffer, inputOffset, ChainBuffer, 0, inputCount);
			EncryptBlock();
			System.Array.Copy(ChainBuffer, 0, outputBuffer, outputOffset, inputCount);
		}

		protected override byte[] FinalizeCts(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			// After BufferCtsInput releases whole blocks into head, more than one block must
			// remain pending; e.g. 16 bytes in total with 16-byte blocks throws.
			byte[] head = new byte[inputCount + PendingLength];
			int headLength = BufferCtsInput(inputBuffer, inputOffset, inputCount, head, 0);
			byte[] ret;
			bool works = PendingLength > this.BlockSize;
			if(!works)
			{
				throw new Exception("CTS require the plaintext to be longer than one block.");
			}
			else
			{
				// Encrypting the first pending block through CBC also moves IvBuffer to its
				// ciphertext, so the second encryption chains from it.
				byte[] first = new byte[this.BlockSize];
				ProcessCbc(PendingBuffer, 0, this.BlockSize, first, 0);
				// Zero-filling from PendingLength to the end pads the partial tail to a full
				// block; e.g. 24 pending bytes with 16-byte blocks clear bytes 24 to 31.
				for(int idx = PendingLength; idx < PendingBuffer.Length; idx++)
				{
					PendingBuffer[idx] = (byte)0;
				}
				byte[] second = new byte[this.BlockSize];
				ProcessCbc(PendingBuffer, this.BlockSize, this.BlockSize, second, 0);
				// The full ciphertext of the padded tail comes before the first PendingLength -
				// BlockSize bytes of first. With 24 pending bytes, 16 and then 8 bytes follow
				// head, so nothing is added beyond the buffered and passed-in bytes.
				byte[] result = new byte[headLength + PendingLength];
				System.Array.Copy(head, 0, result, 0, headLength);
				System.Array.Copy(second, 0, result, headLength, second.Length);
				System.Array.Copy(first, 0, result, headLength + second.Length, PendingLength - this.BlockSize);
				ret = result;
			}
			return ret;
		}

		public virtual void PrepareEncryption(byte[] originalData, byte[] data, int dataSize)
		{
			// only if we have to.(extending classes
			// may not need to override this method)
		}

		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
			bool works = inputOffset + inputCount <= inputBuffer.Length;
			if(!works)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			byte[] ret;
			works = WholeBlockEnabled;
			if(works)
			{
				byte[] final = new byte[inputCount];
					ProcessWholeBlocks(inputBuffer, inputOffset, inputCount, final, 0);
					ret = final;
			}
			else
            {
				works = (CurrentMode == CipherMode.CTS);
				if(works)
                {
					ret = FinalizeCts(inputBuffer, inputOffset, inputCount);
                }
			    else
                {
				    // remainder is the number of bytes past the last whole block; CFB and OFB need
				    // no padding and skip the checks below.
				    int remainder = inputCount % this.BlockSize;
				    works = CurrentMode == CipherMode.CFB || CurrentMode == CipherMode.OFB;
				    if(!works)
				    {
                        // Unpadded input must already be aligned; a remainder of 0 passes under
                        // any padding mode.
                        works = remainder <= 0 || Padding != PaddingMode.None;
					    if(!works)
					    {
						    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
					    }
					    else
					    {
						    works = Padding == PaddingMode.None;
						    if(!works)
						    {
							    // A remainder of 0 gives padLength 16 (0 under Zeros), so an aligned input
							    // still gets a full padding block; e.g. 10 bytes gets 6 pad bytes of
							    // value 6 under PKCS7.
							    int padLength = (Padding == PaddingMode.Zeros && remainder == 0) ? 0 : this.BlockSize - remainder; // Determine the required amount of padding.
							    // Zeros with aligned input adds nothing. Every other case copies
							    // the data into a larger array, leaving the caller's buffer
							    // unchanged.
							    works = padLength > 0;
							    if(works)
							    {
								    byte[] padded = new byte[inputCount + padLength];
								    System.Array.Copy(inputBuffer, inputOffset, padded, 0, inputCount);
								    byte padValue = (byte)0;
								    switch(Padding)
								    {
									    case PaddingMode.PKCS7:
									    case PaddingMode.ANSIX923:
									    case PaddingMode.ISO10126:
										    padValue = (byte)padLength;
										    break;
									    case PaddingMode.Zeros:
										    padValue = (byte)0;
										    break;
								    }
								    // The bytes from RandomBytes.k are used only under ISO10126,
								    // indexed by q modulo the block size.
								    byte[] random = RandomBytes.k(this.BlockSize);
								    // The last byte always gets padValue; the bytes before it are
								    // padValue under PKCS7 and Zeros, zero under ANSIX923, and
								    // taken from the RandomBytes.k array under ISO10126. E.g.
								    // ANSIX923 with 20 bytes and 16-byte blocks gives padLength
								    // 12, zeros in bytes 20 to 30 and 12 in byte 31.
								    for(int q = inputCount; q < inputCount + padLength; q++)
								    {
									    byte current = padValue; // Always start with the common byte value
									    works = q < inputCount + padLength - 1;
									    if(works)
									    { // All except the very last byte
										    works = Padding == PaddingMode.ANSIX923;
										    if(works)
										    {
											    current = (byte)0;
										    }
										    works = Padding == PaddingMode.ISO10126;
										    if(works)
										    {
											    current = random[q % this.BlockSize];
										    }
									    }
									    padded[q] = current;
								    }
								    // Pointing the input at the padded copy makes ProcessBlocks
								    // and the output size cover the padding too.
								    inputBuffer = padded;
								    inputOffset = 0;
								    inputCount += padLength;
							    }
						    }
					    }
				    }
				    // Output has the same length as the possibly padded input, since every mode
				    // routine writes one byte per input byte.
				    byte[] output = new byte[inputCount];
				    ProcessBlocks(inputBuffer, inputOffset, inputCount, output, 0);
				    ret = output;
			    }
            }
			return ret;
		}
	}
}
