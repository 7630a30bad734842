/*
 * Provides shared ICryptoTransform handling for block-cipher transforms, with the per-mode block
 * work supplied by derived classes through abstract methods. TransformBlock checks the buffer
 * ranges, trims the input to whole blocks except in CFB and OFB mode, and hands off to
 * ProcessInputBlocks, which picks a worker by Mode and FeedbackBits. In CTS mode the bytes go
 * through BufferAndTransform, which keeps trailing input in OutputBuffer, so BufferedCount carries
 * state from one TransformBlock call to the next. The interface properties read their values
 * through overridable Read methods.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
namespace DataAccess
{
	internal abstract class SymmetricTransformBase : System.Security.Cryptography.ICryptoTransform, System.IDisposable
	{
		protected SymmetricTransformBase(byte[] iv, int inputBlockBytes, int outputBlockBytes, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackBits)
		{
			InputBlockBytes = inputBlockBytes;
			OutputBlockBytes = outputBlockBytes;
			FeedbackBits = feedbackBits;
			Mode = mode;
			Padding = padding;
			// The IV is passed through BlockEncoder.Combine before it is stored; a null IV stays
			// null.
			IV = iv != null ? (byte[])BlockEncoder.Combine<System.Array>(iv, 703, 765) : null;
			InputBuffer = new byte[InputBlockBytes];
			// OutputBuffer is two input blocks long because BufferAndTransform keeps up to that
			// many pending input bytes in it between calls.
			OutputBuffer = new byte[InputBlockBytes*2];
			BufferedCount = 0;
		}
		public virtual bool ReadReuseEnabled()
		{
			bool value = ReuseEnabled;
			return value;
		}
		public virtual bool ReadMultiBlockEnabled()
		{
			bool value;
			value = MultiBlockEnabled;
			return value;
		}
		public virtual int ReadInputBlockBytes()
		{
			int value = InputBlockBytes;
			return value;
		}
		public virtual int ReadOutputBlockBytes()
		{
			int value;
			value = OutputBlockBytes;
			return value;
		}
		/// <summary>
		/// The four interface properties read through the virtual Read methods, so a derived class
		/// can override either layer; the constructor never sets ReuseEnabled or MultiBlockEnabled,
		/// so both report false unless a derived class assigns them.
		/// </summary>
		public virtual bool CanReuseTransform
		{
			get
			{
				bool value = this.ReadReuseEnabled();
				return value;
			}
		}
		public virtual bool CanTransformMultipleBlocks
		{
			get
			{
				bool value = ReadMultiBlockEnabled();
				return value;
			}
		}
		public virtual int InputBlockSize
		{
			get
			{
				int value = ReadInputBlockBytes();
				return value;
			}
		}
		public virtual int OutputBlockSize
		{
			get
			{
				int value;
				value = ReadOutputBlockBytes();
				return value;
			}
		}
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			int result;
			bool check;
			// Both range checks use the untrimmed inputCount, and each failed check throws a plain
			// Exception.
			check = inputOffset + inputCount <= inputBuffer.Length;
			if (check)
			{
				check = outputOffset + inputCount <= outputBuffer.Length;
				if (check)
				{
					// When FinalBlockPending is set, the bytes skip trimming and mode dispatch and
					// go straight to DecryptBlockCore, and the full inputCount is returned.
					check = !FinalBlockPending;
					if (check)
					{
						if (Mode != System.Security.Cryptography.CipherMode.CFB)
						{
							bool isStreamMode = Mode == System.Security.Cryptography.CipherMode.OFB;
							check = isStreamMode;
						}
						else
						{
							check = true;
						}
						if (!check)
						{
							// Integer division cuts the count down to whole blocks, evaluated left
							// to right: with 16-byte blocks, 40 / 16 * 16 = 32, so the 8 trailing
							// bytes are neither processed nor counted.
							inputCount = inputCount / InputBlockBytes*InputBlockBytes;
						}
						result = this.ProcessInputBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					}
					else
					{
						this.DecryptBlockCore(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
						result = inputCount;
					}
					return result;
				}
				throw new System.Exception(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '¹', 278929303));
			}
			throw new System.Exception(ReturnValueCommand.DecodeTableEntry(1079441725, 20, 0, 10L));
		}
		public int ProcessInputBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			int result;
			bool check;
			// ECB and CBC go to their namesakes. OFB goes to ProcessOfbBlock with 8 feedback bits
			// and to ProcessCfbBlock otherwise. CFB goes to EncryptBlockCore with 8 feedback bits
			// and to ProcessCtsBlock otherwise. CTS goes to BufferAndTransform.
			check = !(Mode == System.Security.Cryptography.CipherMode.ECB);
			if (check)
			{
				check = !(Mode == System.Security.Cryptography.CipherMode.CBC);
				if (check)
				{
					check = !(Mode == System.Security.Cryptography.CipherMode.OFB);
					if (check)
					{
						check = !(Mode == System.Security.Cryptography.CipherMode.CFB);
						if (check)
						{
							check = !(Mode == System.Security.Cryptography.CipherMode.CTS);
							if (!check)
							{
								// CTS returns the count BufferAndTransform wrote, which may be
								// zero; every other branch returns inputCount, and so does a Mode
								// value outside the five checked.
								result = this.BufferAndTransform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
								return result;
							}
						}
						else
						{
							check = !(FeedbackBits == 8);
							if (check)
							{
								this.ProcessCtsBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
							}
							else
							{
								this.EncryptBlockCore(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
							}
						}
					}
					else
					{
						check = !(FeedbackBits == 8);
						if (check)
						{
							ProcessCfbBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
						}
						else
						{
							ProcessOfbBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
						}
					}
				}
				else
				{
					ProcessCbcBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else
			{
				ProcessEcbBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			result = inputCount;
			return result;
		}
		protected int BufferAndTransform(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			int processed;
			byte[] combined;
			processed = 0;
			// Whole blocks are taken off the front while more than two blocks would remain, so at
			// most two stay pending: with 16-byte blocks, 10 buffered bytes plus 30 new bytes make
			// 40, one pass leaves 24, and processed is 16.
			while (BufferedCount + inputCount - processed > 2*InputBlockBytes)
			{
				processed += InputBlockBytes;
			}
			// With nothing to process, the new bytes are appended after the pending ones. The loop
			// ensures the total fits in the two-block OutputBuffer, and the method returns 0.
			if (processed <= 0)
			{
				ByteArrayBridge.CopyArray<System.Array, System.Array>(inputBuffer, inputOffset, OutputBuffer, BufferedCount, inputCount, 184, 255);
				BufferedCount += inputCount;
			}
			else
			{
				// The pending and new bytes are joined so the leading processed bytes reach
				// ProcessCbcBlock as one contiguous run.
				combined = new byte[BufferedCount + inputCount];
				ByteArrayBridge.CopyArray<System.Array, System.Array>(OutputBuffer, 0, combined, 0, BufferedCount, 982, 913);
				ByteArrayBridge.CopyArray<System.Array, System.Array>(inputBuffer, inputOffset, combined, BufferedCount, inputCount, 206, 137);
				ProcessCbcBlock(combined, 0, processed, outputBuffer, outputOffset);
				// In the example, BufferedCount becomes 40 - 16 = 24, and those 24 tail bytes move
				// to the start of OutputBuffer for the next call.
				BufferedCount = combined.Length-processed;
				ByteArrayBridge.CopyArray<System.Array, System.Array>(combined, processed, OutputBuffer, 0, BufferedCount, 561, 630);
			}
			return processed;
		}
		~SymmetricTransformBase()
		{
			Release(false);
		}
		/// <summary>
		/// Release only records the first call in disposed; the finalizer passes false and Dispose
		/// passes true, so overrides can tell the two cases apart.
		/// </summary>
		protected virtual void Release(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}
		private bool disposed = false;
		protected bool ReuseEnabled = false;
		protected bool MultiBlockEnabled = false;
		protected int InputBlockBytes = 0;
		protected int OutputBlockBytes = 0;
		protected int FeedbackBits = 0;
		protected byte[] InputBuffer = null;
		protected byte[] IV = null;
		protected System.Security.Cryptography.CipherMode Mode = System.Security.Cryptography.CipherMode.ECB;
		protected System.Security.Cryptography.PaddingMode Padding = System.Security.Cryptography.PaddingMode.None;
		/// <summary>
		/// While this is true, TransformBlock sends all input to DecryptBlockCore instead of the
		/// mode dispatch.
		/// </summary>
		protected bool FinalBlockPending = false;
		protected byte[] OutputBuffer = null;
		/// <summary>
		/// The count of pending bytes at the start of OutputBuffer, from zero to two input blocks.
		/// </summary>
		protected int BufferedCount = 0;
		public void Dispose()
		{
			Release(true);
		}
		protected abstract void ProcessEcbBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCbcBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCfbBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessOfbBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCtsBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void EncryptBlockCore(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void DecryptBlockCore(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract byte[] PadFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
		public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
		internal static void SetTraceOptions<T0>(T0 listener, System.Diagnostics.TraceOptions options, int key, char salt)
			where T0: System.Diagnostics.TraceListener
		{
			// TraceOutputOptions changes only when key XOR salt equals 55; otherwise the call does
			// nothing.
			if ((key^salt)-55 == 0)
			{
				listener.TraceOutputOptions = options;
			}
		}
	}
}
