/*
 * Holds the shared state and entry points of an ICryptoTransform that runs a block cipher in ECB,
 * CBC, OFB, CFB or CTS mode. TransformBlock checks buffer bounds and trims non-stream modes to
 * whole blocks. It then hands the data to ProcessBlocks, which picks the per-mode routine a
 * derived class supplies; TransformFinalBlock is also left to derived classes. The routines work
 * through ChainBuffer as the block the cipher transforms and through IvBuffer as the chaining
 * value carried from one call to the next, so calls on one instance must come in stream order. CTS
 * mode holds back up to two blocks in PendingBuffer until the final call.
 */
using System;
using System.Security.Cryptography;

namespace App.Errors
{
	/// <summary>
	/// Base class for block cipher transforms. Derived classes supply the
	/// per-mode processing of the data.
	/// </summary>
	internal abstract class CipherTransformBase : ICryptoTransform
	{
		/// <summary>
		/// ReuseEnabled and MultiBlockEnabled start false and are what CanReuseTransform and
		/// CanTransformMultipleBlocks report.
		/// </summary>
		protected bool ReuseEnabled = false;
		protected bool MultiBlockEnabled = false;
		/// <summary>
		/// BlockSize is in bytes and sizes ChainBuffer, PendingBuffer and every per-block copy in
		/// the mode routines.
		/// </summary>
		protected int BlockSize = 0;
		/// <summary>
		/// OutputBlockSize2 is what OutputBlockSize reports; the mode routines size their copies by
		/// BlockSize instead.
		/// </summary>
		protected int OutputBlockSize2 = 0;

		// feedback size in bits
		protected int FeedbackSize = 0;
		// working block buffer
		protected byte[] ChainBuffer = null;
		// chaining vector
		protected byte[] IvBuffer = null;

		/// <summary>
		/// CurrentMode picks the routine in ProcessBlocks and decides whether TransformBlock trims
		/// the input to whole blocks.
		/// </summary>
		protected CipherMode CurrentMode = CipherMode.ECB;
		
		// type of padding to use
		protected PaddingMode Padding = PaddingMode.None;
		/// <summary>
		/// When WholeBlockEnabled is true, both transform calls pass the whole input to
		/// ProcessWholeBlocks, bypassing mode, chaining and padding.
		/// </summary>
		protected bool WholeBlockEnabled = false;
		// two block buffer holding data not yet processed in CTS mode
		protected byte[] PendingBuffer = null;
		// number of bytes held in PendingBuffer
		protected int PendingLength = 0;

		private bool disposed = false;
	
		/// <summary>
		/// The iv is cloned so chaining updates to IvBuffer leave the caller's array unchanged. ECB
		/// and the whole-block path never read IvBuffer, so they work with a null iv; the other
		/// modes copy from or XOR with it and need at least BlockSize bytes there.
		/// </summary>
		protected CipherTransformBase(byte[] iv, int blockSize, int outputBlockSize, CipherMode mode, PaddingMode padding, int feedbackSize)
		{
			this.BlockSize = blockSize;
			OutputBlockSize2 = outputBlockSize;
			FeedbackSize = feedbackSize;
			CurrentMode = mode;
			this.Padding = padding;
			if(iv != null)
			{
				IvBuffer = (byte[])iv.Clone();
			}
			else
			{
				IvBuffer = null;
			}
			// ChainBuffer holds one block; PendingBuffer holds two because CTS keeps up to two
			// blocks back for the final call.
			ChainBuffer = new byte[this.BlockSize];
			PendingBuffer = new byte[this.BlockSize * 2];
			PendingLength = 0;
		}
        
		public virtual bool IsReusable()
		{
			bool ret = ReuseEnabled;
			return ret;
		}

		public virtual bool IsMultiBlock()
		{
			bool ret = this.MultiBlockEnabled;
			return ret;
		}

		public virtual int GetBlockSize()
		{
			int ret = this.BlockSize;
			return ret;
		}

		public virtual int GetOutputBlockSize()
		{
			int ret = OutputBlockSize2;
			return ret;
		}

		/// <summary>
		/// The four ICryptoTransform properties forward to the virtual Get and Is methods, so a
		/// derived class can override either layer.
		/// </summary>
		public virtual bool CanReuseTransform
		{
			get
			{
				bool ret = IsReusable();
				return ret;
			}
		}

		public virtual bool CanTransformMultipleBlocks
		{
			get
			{
				bool ret = IsMultiBlock();
				return ret;
			}
		}

		public virtual int InputBlockSize
		{
			get
			{
				int ret = GetBlockSize();
				return ret;
			}
		}

		public virtual int OutputBlockSize
		{
			get
			{
				int ret = GetOutputBlockSize();
				return ret;
			}
		}

		// IDisposable Implementation

		protected virtual void Dispose(bool disposing)
		{
			// Only the first call sets the flag and nothing is released here; the finalizer and
			// Dispose() both end up in this method.
			if(!disposed)
			{
				disposed = true;
			}
		}
 
		// closing the object in case client forget.
		~CipherTransformBase()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		// ICryptoTransform Implementation

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Returns the number of bytes written to outputBuffer: inputCount on the whole-block
			// path, otherwise what ProcessBlocks reports, which in CTS mode is only the blocks
			// released from the pending buffer.
			int ret;
			bool works = inputOffset + inputCount <= inputBuffer.Length;
			if(!works)
			{
				throw new Exception("Input offset and length combination goes beyond bounds of array.");
			}
			// The output check uses the count before any trimming to whole blocks.
			works = outputOffset + inputCount <= outputBuffer.Length;
			if(!works)
			{
				throw new Exception("Output offset and length combination goes beyond bounds of array.");
			}
			works = WholeBlockEnabled;
			if (works)
			{
				ProcessWholeBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				ret = inputCount;
			}
			else
			{
				works = CurrentMode == CipherMode.CFB || CurrentMode == CipherMode.OFB;
				if(!works)
				{
					// E.g. 37 bytes with a 16-byte block become 32, and the return value tells the
					// caller that the last 5 were not consumed; CFB and OFB handle any byte count
					// and skip this.
					inputCount = inputCount / this.BlockSize * this.BlockSize; // Make sure no extra bytes are transformed.
				}
				ret = ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			return ret;
		}

		// dispatches the data to the processing of the current mode
		public int ProcessBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Returns inputCount for ECB, CBC, OFB and CFB, but in CTS mode returns how many bytes
			// BufferCtsInput actually wrote.
			if (CurrentMode == CipherMode.ECB)
			{
				ProcessEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (CurrentMode == CipherMode.CBC)
			{
				ProcessCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (CurrentMode == CipherMode.OFB)
			{
				// A FeedbackSize of 8 selects the one-byte shift-register variant; any other value
				// uses the full-block routine.
				if (FeedbackSize == 8)
				{
					ProcessOfb8(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
				else
				{
					ProcessOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else if (CurrentMode == CipherMode.CFB)
			{
				if (FeedbackSize == 8)
				{
					ProcessCfb8(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
				else
				{
					ProcessCfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else if (CurrentMode == CipherMode.CTS)
			{
				return BufferCtsInput(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			return inputCount;
		}

		// processes all but the last two blocks in CTS mode and keeps the rest pending
		protected int BufferCtsInput(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// The loop leaves more than one and at most two blocks pending once the total exceeds
			// two blocks: e.g. with 16-byte blocks, 0 pending and 40 new bytes, 40 > 32 gives
			// processed 16, then 24 is not over 32, so 16 bytes are CBC-processed and 24 stay
			// pending.
			int processed = 0; // multiple of blocks to process now
			while(PendingLength + inputCount - processed > 2 * this.BlockSize)
			{
				processed += this.BlockSize;
			}
			int ret;
			if(processed > 0)
			{
				// Pending bytes come first in combined, so the processed blocks continue the
				// stream in order and the leftover tail moves to the start of PendingBuffer.
				byte[] combined = new byte[PendingLength + inputCount];
				System.Array.Copy(PendingBuffer, 0, combined, 0, PendingLength);
				System.Array.Copy(inputBuffer, inputOffset, combined, PendingLength, inputCount);
				ProcessCbc(combined, 0, processed, outputBuffer, outputOffset);
				PendingLength = combined.Length - processed;
				System.Array.Copy(combined, processed, PendingBuffer, 0, PendingLength);
			}
			else
			{
				// With a total of at most two blocks nothing is written and all input is appended,
				// which fits because PendingBuffer is 2 * BlockSize long.
				System.Array.Copy(inputBuffer, inputOffset, PendingBuffer, PendingLength, inputCount);
				PendingLength += inputCount;
			}
			ret = processed;
			return ret;
		}

		public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
		
		/// <summary>
		/// Each routine reads inputCount bytes from inputBuffer and writes the same number to
		/// outputBuffer; ECB and CBC expect whole blocks, while OFB and CFB accept any count.
		/// </summary>
		protected abstract void ProcessEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessOfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessWholeBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		/// <summary>
		/// FinalizeCts returns the complete last output of a CTS stream, including the blocks still
		/// pending.
		/// </summary>
		protected abstract byte[] FinalizeCts(byte[] inputBuffer, int inputOffset, int inputCount);
	}
}
