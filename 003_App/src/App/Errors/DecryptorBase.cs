/*
 * Decrypts by running each mode's chaining around DecryptBlock, which works in place on
 * ChainBuffer: callers copy a block in before the call and read the result back after it. CBC
 * updates IvBuffer with each ciphertext block. The feedback modes start from IvBuffer and store
 * their final register back into it, so consecutive calls continue one stream. TransformFinalBlock
 * sends the last data to the whole-block path, to FinalizeCts for CTS, or to ProcessBlocks
 * followed by padding removal for modes other than CFB and OFB.
 */
using System;
using System.Security.Cryptography;

namespace App.Errors
{
	/// <summary>
	/// Decrypting transform implementing the supported block cipher modes.
	/// </summary>
	internal abstract class DecryptorBase : CipherTransformBase
	{
		// implemented by the actual transformation class
		protected abstract void DecryptBlock();

		protected DecryptorBase(byte[] iv, int blockSize, int outputBlockSize, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, blockSize, outputBlockSize, mode, padding, feedbackSize) {}

		/// <summary>
		/// Expects a whole number of blocks: each block is copied into ChainBuffer, decrypted in
		/// place and copied out, with no state carried between blocks.
		/// </summary>
		protected override void ProcessEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0)
			{
				System.Array.Copy(inputBuffer, inputOffset, ChainBuffer, 0, this.BlockSize);
				inputOffset += this.BlockSize;
				DecryptBlock();    // each time there's only one round operation
				System.Array.Copy(ChainBuffer, 0, outputBuffer, outputOffset, this.BlockSize);
				outputOffset += this.BlockSize;
				inputCount -= this.BlockSize;
			}
		}

		// For CBC we need to XOR the previous buffer with the current one.
		protected override void ProcessCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while(inputCount > 0)
			{
				System.Array.Copy(inputBuffer, inputOffset, ChainBuffer, 0, this.BlockSize);
				DecryptBlock();    // each time there's only one round operation
				// IvBuffer holds the previous ciphertext block; the decrypted block is XORed with
				// it, and the matching ciphertext byte is then stored in its place, read from
				// inputBuffer before the plaintext block is written out.
				for(int i=0; i<this.BlockSize; i++)
				{
					ChainBuffer[i] ^= IvBuffer[i];
					IvBuffer[i] = inputBuffer[inputOffset++];
				}
				System.Array.Copy(ChainBuffer, 0, outputBuffer, outputOffset, this.BlockSize);
				outputOffset += this.BlockSize;
				inputCount -= this.BlockSize;
			}
		}

		protected override void ProcessOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Each DecryptBlock call turns the register in ChainBuffer into the next keystream
			// block, which is XORed with up to BlockSize input bytes. E.g. 20 bytes with 16-byte
			// blocks take two calls, and the 12 unused keystream bytes of the second are dropped
			// because the next call starts with a fresh cipher call on the stored register.
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize);
			while(inputCount > 0)
			{
				DecryptBlock();    // each time there's only one round operation
				int count = System.Math.Min(inputCount, this.BlockSize);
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
			// register keeps the state from before the cipher call so it can be shifted after
			// DecryptBlock overwrites ChainBuffer.
			byte[] register = new byte[this.BlockSize];
			while(inputCount > 0)
			{
				System.Array.Copy(ChainBuffer, 0, register, 0, this.BlockSize);
				DecryptBlock();    // each time there's only one round operation
				outputBuffer[outputOffset++] = (byte)(ChainBuffer[0] ^ inputBuffer[inputOffset++]);
				inputCount--;
				// Setting the last byte first, then copying register bytes 1 to BlockSize-1 into
				// positions 0 to BlockSize-2, shifts the old register left by one and appends the
				// keystream byte ChainBuffer[0] before the copy overwrites it.
				ChainBuffer[this.BlockSize - 1] = ChainBuffer[0];
				System.Array.Copy(register, 1, ChainBuffer, 0, this.BlockSize - 1);
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}
		
		protected override void ProcessCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			System.Array.Copy(IvBuffer, 0, ChainBuffer, 0, this.BlockSize); // we need to use original data as an IV
			byte[] register = new byte[this.BlockSize];
			while(inputCount > 0)
			{
				System.Array.Copy(ChainBuffer, 0, register, 0, this.BlockSize);
				DecryptBlock();    // each time there's only one round operation
				// The output byte is computed before the input byte is stored; it is the incoming
				// ciphertext byte, not the output, that fills the register's last position before
				// the left shift.
				byte value = (byte)(ChainBuffer[0] ^ inputBuffer[inputOffset]);
				ChainBuffer[this.BlockSize - 1] = inputBuffer[inputOffset++];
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
				DecryptBlock();    // each time there's only one round operation
				int count = Math.Min(inputCount, this.BlockSize);
				for(int idx=0; idx<count; idx++)
				{
					// Each keystream byte used is replaced by its ciphertext byte, so after a full
					// block ChainBuffer is the ciphertext block the next DecryptBlock call works
					// on; a partial block leaves the unused keystream bytes in the saved register.
					byte value = (byte)(ChainBuffer[idx] ^ inputBuffer[inputOffset]);
					ChainBuffer[idx] = inputBuffer[inputOffset++];
					outputBuffer[outputOffset++] = value;
					inputCount--;
				}
			}
			System.Array.Copy(ChainBuffer, 0, IvBuffer, 0, this.BlockSize);
		}

		protected override void ProcessWholeBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// check if we to reallocate the buffer
			bool works = ChainBuffer != null && ChainBuffer.Length == inputCount;
			// ChainBuffer is replaced by an array of exactly inputCount bytes when its length
			// differs, and it keeps that length afterwards, so DecryptBlock runs once over the
			// whole input.
			if(!works)
			{
				ChainBuffer = new byte[inputCount];
			}

			// make a copy of the buffer
			System.Array.Copy(inputBuffer, inputOffset, ChainBuffer, 0, inputCount);
			DecryptBlock();
			System.Array.Copy(ChainBuffer, 0, outputBuffer, outputOffset, inputCount);			
		}

		protected override byte[] FinalizeCts(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			// head receives the whole blocks BufferCtsInput releases, leaving the last one to two
			// blocks pending. A total of one block or less, e.g. 16 bytes with 16-byte blocks,
			// fails the check below.
			byte[] head = new byte[inputCount + PendingLength];
			int headLength = BufferCtsInput(inputBuffer, inputOffset, inputCount, head, 0);
			byte[] ret;
			bool works = PendingLength > this.BlockSize;
			if(!works)
			{
				throw new Exception("CTS require the cipher text to be longer than one block.");
			}
			// The tail bytes past the first pending block, zero-filled to a block, stand in as the
			// IV. Decrypting the first pending block then gives first, whose leading bytes end the
			// output and whose trailing bytes complete the last block.
			byte[] savedIv = new byte[this.BlockSize];
			System.Array.Copy(IvBuffer, 0, savedIv, 0, this.BlockSize);
			System.Array.Copy(PendingBuffer, this.BlockSize, IvBuffer, 0, PendingLength - this.BlockSize);
			for(int idx = PendingLength - this.BlockSize; idx < this.BlockSize; idx++)
			{
				IvBuffer[idx] = (byte)0;
			}
			byte[] first = new byte[this.BlockSize];
			ProcessCbc(PendingBuffer, 0, this.BlockSize, first, 0);
			// The saved IV is restored so the rebuilt block chains from the ciphertext that
			// preceded the pending data.
			System.Array.Copy(savedIv, 0, IvBuffer, 0, this.BlockSize);
			byte[] lastBlock = new byte[this.BlockSize];
			// E.g. with 16-byte blocks and 24 pending bytes, lastBlock takes the 8 tail bytes
			// followed by bytes 8 to 15 of first, and its decryption becomes the second-to-last
			// output block.
			System.Array.Copy(PendingBuffer, this.BlockSize, lastBlock, 0, PendingLength - this.BlockSize);
			System.Array.Copy(first, PendingLength - this.BlockSize, lastBlock, PendingLength - this.BlockSize, 2 * this.BlockSize - PendingLength);
			byte[] second = new byte[this.BlockSize];
			ProcessCbc(lastBlock, 0, this.BlockSize, second, 0);
			// Output is head, then all of second, then the first PendingLength - BlockSize bytes
			// of first, so its length is headLength plus PendingLength.
			byte[] result = new byte[headLength + PendingLength];
			System.Array.Copy(head, 0, result, 0, headLength);
			System.Array.Copy(second, 0, result, headLength, second.Length);
			System.Array.Copy(first, 0, result, headLength + second.Length, PendingLength - this.BlockSize);
			byte[] output = result;
			ret = output;
			return ret;
		}

		public virtual void PrepareDecryption(byte[] originalData, byte[] data, byte[] key, int dataSize)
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
			    { //only do the normalized checks if we are not CTS.
				    // Modes other than CFB and OFB need whole blocks here because no leftover
				    // bytes can be carried to a later call.
				    works = CurrentMode == CipherMode.CFB || CurrentMode == CipherMode.OFB;
				    if(!works)
				    {
					    works = inputCount % this.BlockSize == 0;
					    if(!works)
					    {
						    throw new Exception("Length must be a multiple of InputBlockSize.");
					    }
				    }
				    byte[] output = new byte[inputCount];
				    ProcessBlocks(inputBuffer, inputOffset, inputCount, output, 0);
				    works = CurrentMode == CipherMode.CFB || CurrentMode == CipherMode.OFB;
				    if(!works)
				    {
					    // Padding is read from the decrypted data. Under the three length-byte
					    // modes the last byte is the count, e.g. a 32-byte result ending in 0x06
					    // is cut to 26 bytes.
					    int padLength = 0;
					    switch(Padding)
					    {
						    case PaddingMode.PKCS7:
						    case PaddingMode.ANSIX923:
						    case PaddingMode.ISO10126:
							    padLength = output.Length > 0 ? output[output.Length-1] : 0;
							    break;
						    case PaddingMode.Zeros:
							    // Zeros counts trailing zero bytes, e.g. a result ending 41 00 00
							    // gives 2. The length test stops the count at the start of the
							    // array, so an all-zero result trims to empty.
							    works = output.Length > padLength && output[output.Length - (1 + padLength)] == 0;
							    while (works)
							    { // remove all trailing zeros
								    padLength += 1;
								    works = output.Length > padLength && output[output.Length - (1 + padLength)] == 0;
							    }
							    break;
					    }
					    // A count larger than the data, such as a last byte of 40 in a 32-byte
					    // result, raises CryptographicException.
					    works = padLength > output.Length;
					    if(works)
					    {
						    throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
					    }
					    // Under PaddingMode.None padLength stays 0 and the output is returned
					    // whole.
					    works = padLength > 0;
					    if(works)
					    { // remove padding but only if necessary
						    byte[] trimmed = new byte[output.Length - padLength];
						    System.Array.Copy(output, 0, trimmed, 0, trimmed.Length);
						    output = trimmed;
					    }
				    }
				    ret = output;
			    }
            }
			return ret;
		}
	}
}
