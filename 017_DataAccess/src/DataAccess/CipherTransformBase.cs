/*
 * An abstract ICryptoTransform base checks buffer bounds, trims input to whole blocks for block
 * modes, and passes the bytes to mode-specific abstract processors that subclasses implement. The
 * constructor sizes a one-block chain buffer and a two-block pending buffer, and it must run
 * before any transform call. Once IsPrimed is set, all input goes straight to ProcessWholeBlocks.
 * CTS input is buffered so that up to two trailing blocks are held back between calls.
 * TransformFinalBlock and FinishBlock are left to subclasses.
 */
namespace DataAccess
{
	internal abstract class CipherTransformBase : System.Security.Cryptography.ICryptoTransform, System.IDisposable
	{
		protected bool IsReusable;
		protected bool AllowsMultipleBlocks;
		protected int BlockSize;
		protected int BlockLength;
		/// <summary>
		/// Allocated at exactly BlockSize bytes by the constructor.
		/// </summary>
		protected byte[] ChainBlock;
		protected byte[] Iv;
		protected System.Security.Cryptography.CipherMode Mode;
		protected System.Security.Cryptography.PaddingMode Padding;
		protected bool IsPrimed;
		/// <summary>
		/// Holds CTS bytes not yet emitted, and BufferedCount says how many of them are valid. Its
		/// length of two blocks is always enough, because TransformBuffered never leaves more than
		/// 2 * BlockSize bytes pending.
		/// </summary>
		protected byte[] PendingBuffer;
		protected int BufferedCount;
		/// <summary>
		/// The constructor sets this to true and nothing here clears it, so the OFB and CFB
		/// branches take their first path unless a subclass changes it.
		/// </summary>
		protected bool IsInitialized;
		private bool disposed;
		public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
		protected abstract void ProcessEcbBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCfbBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCbcBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessOfbBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCtsBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessCtrBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract void ProcessWholeBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
		protected abstract byte[] FinishBlock(byte[] inputBuffer, int inputOffset, int inputCount);
		/// <summary>
		/// Every field is first reset to a default and then assigned from the arguments. A non-null
		/// IV is passed through BlockEncoder.Combine, and a null IV stays null.
		/// </summary>
		protected CipherTransformBase(byte[] iv, int blockSize, int blockLength, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
		{
			IsReusable = false;
			AllowsMultipleBlocks = false;
			BlockSize = 0;
			BlockLength = 0;
			ChainBlock = null;
			Iv = null;
			Mode = System.Security.Cryptography.CipherMode.ECB;
			Padding = System.Security.Cryptography.PaddingMode.None;
			IsPrimed = false;
			PendingBuffer = null;
			BufferedCount = 0;
			IsInitialized = true;
			disposed = false;
			BlockSize = blockSize;
			BlockLength = blockLength;
			Mode = mode;
			Padding = padding;
			Iv = iv != null ? (byte[])BlockEncoder.Combine<System.Array>(iv, 936, 1002) : null;
			ChainBlock = new byte[BlockSize];
			PendingBuffer = new byte[BlockSize * 2];
			BufferedCount = 0;
			IsInitialized = true;
		}
		/// <summary>
		/// The four Query methods back the ICryptoTransform properties below, so a subclass can
		/// override either layer. The reuse and multi-block flags stay false unless a subclass sets
		/// them.
		/// </summary>
		public virtual bool QueryCanReuse()
		{
			return IsReusable;
		}
		public virtual bool QueryMultipleBlocks()
		{
			return AllowsMultipleBlocks;
		}
		public virtual int QueryInputBlockSize()
		{
			return BlockSize;
		}
		public virtual int QueryOutputBlockSize()
		{
			return BlockLength;
		}
		public virtual bool CanReuseTransform
		{
			get
			{
				return this.QueryCanReuse();
			}
		}
		public virtual bool CanTransformMultipleBlocks
		{
			get
			{
				return this.QueryMultipleBlocks();
			}
		}
		public virtual int InputBlockSize
		{
			get
			{
				return this.QueryInputBlockSize();
			}
		}
		public virtual int OutputBlockSize
		{
			get
			{
				return this.QueryOutputBlockSize();
			}
		}
		/// <summary>
		/// Only records disposal; nothing is released at this level.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}
		~CipherTransformBase()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
		}
		/// <summary>
		/// The output bound is checked against inputCount, so output must be at least as long as
		/// input. For block modes the count is rounded down to whole blocks: with BlockSize 16 and
		/// inputCount 40, ECB processes 32 bytes, while CFB or OFB keep all 40.
		/// </summary>
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (!(inputOffset + inputCount <= inputBuffer.Length))
			{
				throw new System.Exception(ReturnValueCommand.DecodeTableEntry(1079441726, 29, 3, 1L));
			}
			if (!(outputOffset + inputCount <= outputBuffer.Length))
			{
				throw new System.Exception(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\\', 278929298));
			}
			// A primed transform skips trimming and mode dispatch and reports all input as
			// consumed.
			if (IsPrimed)
			{
				ProcessWholeBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}
			bool isStreamMode = Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB;
			if (!isStreamMode)
			{
				inputCount = inputCount / BlockSize * BlockSize;
			}
			return this.TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		}
		/// <summary>
		/// Returns inputCount for every mode except CTS, which returns the number of bytes actually
		/// emitted. A mode with no matching branch writes nothing but still returns inputCount.
		/// </summary>
		public int TransformByMode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (Mode == System.Security.Cryptography.CipherMode.ECB)
			{
				ProcessEcbBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (Mode == System.Security.Cryptography.CipherMode.CBC)
			{
				ProcessCfbBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (Mode == System.Security.Cryptography.CipherMode.OFB)
			{
				if (IsInitialized)
				{
					this.ProcessCbcBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
				else
				{
					ProcessOfbBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else if (Mode == System.Security.Cryptography.CipherMode.CFB)
			{
				if (IsInitialized)
				{
					ProcessCtsBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
				else
				{
					ProcessCtrBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else if (Mode == System.Security.Cryptography.CipherMode.CTS)
			{
				return this.TransformBuffered(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			return inputCount;
		}
		/// <summary>
		/// The loop releases whole blocks while more than two blocks would remain pending. With
		/// BlockSize 16, BufferedCount 10 and inputCount 40, the total is 50, so processed goes 16,
		/// then 32, and 18 bytes stay pending. A total of 32 or less is only appended to
		/// PendingBuffer, and 0 is returned.
		/// </summary>
		protected int TransformBuffered(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			int processed = 0;
			while (BufferedCount + inputCount - processed > 2 * BlockSize)
			{
				processed += BlockSize;
			}
			if (processed <= 0)
			{
				TimeHelper.CopyBlock(inputBuffer, inputOffset, PendingBuffer, BufferedCount, inputCount);
				BufferedCount += inputCount;
				return processed;
			}
			// The pending bytes and the new input are joined so that the released blocks can span
			// both. The tail after processed is then moved to the front of PendingBuffer.
			byte[] combined = new byte[BufferedCount + inputCount];
			TimeHelper.CopyBlock(PendingBuffer, 0, combined, 0, BufferedCount);
			TimeHelper.CopyBlock(inputBuffer, inputOffset, combined, BufferedCount, inputCount);
			ProcessCfbBlocks(combined, 0, processed, outputBuffer, outputOffset);
			BufferedCount = combined.Length - processed;
			TimeHelper.CopyBlock(combined, processed, PendingBuffer, 0, BufferedCount);
			return processed;
		}
		/// <summary>
		/// Copies chars to native memory only when key XOR check minus 104 is zero; otherwise it
		/// returns without copying or signalling anything.
		/// </summary>
		internal static void CopyToNative(char[] source, int startIndex, nint destination, int length, short key, char check)
		{
			if ((key ^ check) - 104 == 0)
			{
				System.Runtime.InteropServices.Marshal.Copy(source, startIndex, destination, length);
			}
		}
	}
}
