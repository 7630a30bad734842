namespace DataAccess
{
	internal sealed class CryptoState : BytesItem
	{
		
		public CryptoState()
		{
		}
		
		static CryptoState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		
		/// <summary>
		/// Holds the working state of one symmetric cipher run: key, IV and salt, the transform,
		/// buffers and byte counters.
		/// </summary>
		internal sealed class CipherContext
		{
			
			internal ByteBuffer6 keyBytes;
			
			internal ByteBuffer6 ivBytes;
			
			internal ByteStream keyHolder;
			
			internal System.Security.Cryptography.ICryptoTransform transform;
			
			internal ByteWriter inputBuffer;
			
			internal ByteWriter outputBuffer;
			
			/// <summary>
			/// Separate input and output counts, since padding can make them differ.
			/// </summary>
			internal long bytesIn;
			
			internal long bytesOut;
			
			internal bool isEncrypting;
			
			internal ByteBuffer6 blockBuffer;
			
			internal ByteBuffer6 workBuffer;
			
			internal ByteBuffer6 saltBytes;
			
			internal int blockSize;
			
			internal nsoftware.core.ISymmetricBaseEvents cipherEvents;
			
			internal bool isClosed;
			
			internal bool isInitialized;
			
			internal int position;
			
			internal ByteBuffer6 paddingBytes;
			
			internal bool isFinal;
			
			internal bool isDisposed;
			
			internal int totalLength;
			
			internal CipherContext()
			{
			}
		}
	}
}
