/*
 * Takes encoded message bytes, passes them through a boundary filter and optional Base64 decoding,
 * and hands them, joined to the bytes left over from the previous call, to an EncapsulatedContent
 * parser that was given this instance. Write gathers bytes in a 64 KB pending buffer and inflates
 * them in large batches, and Inflate sends each output chunk to either the content layer or the
 * decompression layer of the destination. Finish must come last: it feeds the filter's remaining
 * block, inflates the pending bytes as final, and throws a 447 error when the parser's U flag is
 * false.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class DecompressingStream : IDecryptSink
	{
		private ICmsProcessor destination;

		private byte[] leftover = new byte[0];

		private byte[] pending = new byte[65536];

		private int pendingLength;

		private Inflater2 inflater = new Inflater2();

		private PemBoundaryFilter boundaryFilter = new PemBoundaryFilter();

		private EncapsulatedContent contentParser;

		private Base64Decoder base64Decoder;

		private bool isCompressed;

		internal DecompressingStream(ICmsProcessor pDest, string pContentInfoStr, bool pIsCompressed)
		{
			destination = pDest;
			isCompressed = pIsCompressed;
			contentParser = new EncapsulatedContent(this);
			// Lowercased so the transfer-encoding check below ignores case.
			pContentInfoStr = pContentInfoStr.ToLower();
			if (pContentInfoStr.Contains("content-transfer-encoding: base64"))
			{
				base64Decoder = new Base64Decoder();
			}
		}

		public int ProcessInput(byte[] pSrc, int pPosition, int pSize)
		{
			try
			{
				if (boundaryFilter.FeedBlock(pSrc, pPosition, pSize))
				{
					pSrc = boundaryFilter.GetBlockData();
					pPosition = boundaryFilter.GetBlockOffset();
					pSize = boundaryFilter.GetBlockLength();
					if (pSize == 0)
					{
						return 0;
					}
					// A complete block from the filter turns Base64 decoding on for this and all
					// later input, even when the headers did not ask for it.
					if (base64Decoder == null && boundaryFilter.IsBlockComplete())
					{
						base64Decoder = new Base64Decoder();
					}
				}
				if (base64Decoder != null)
				{
					pSrc = base64Decoder.Decode(pSrc, pPosition, pSize);
					pPosition = 0;
					pSize = pSrc.Length;
				}
				byte[] destinationArray = new byte[leftover.Length + pSize];
				ArrayUtil.Copy(leftover, 0, destinationArray, 0, leftover.Length);
				ArrayUtil.Copy(pSrc, pPosition, destinationArray, leftover.Length, pSize);
				// Bytes past the returned count are kept and prepended on the next call; e.g. 3
				// leftover plus 10 new with a return of 8 leaves 5.
				int num = contentParser.JG(destinationArray, 0);
				leftover = new byte[destinationArray.Length - num];
				ArrayUtil.Copy(destinationArray, num, leftover, 0, destinationArray.Length - num);
				return num;
			}
			catch (System.Exception ex)
			{
				// Every failure becomes a DecompressionException; code 447 is kept, and all other
				// failures are reported as 501.
				if (ex is CodedException && ((CodedException)ex).GetCode() == 447)
				{
					throw new DecompressionException(ex, 447, "Missing data.");
				}
				throw new DecompressionException(ex, 501, "Decompression failed.");
			}
		}

		public void Write(byte[] pNewdata, int pPosition, int pLength)
		{
			// Example: 65000 pending plus 600 new reaches the 65536 capacity, so all 65600 bytes
			// are merged, inflated as non-final, and pending is emptied.
			if (pendingLength + pLength >= pending.Length)
			{
				byte[] array = new byte[pendingLength + pLength];
				ArrayUtil.Copy(pending, 0, array, 0, pendingLength);
				ArrayUtil.Copy(pNewdata, pPosition, array, pendingLength, pLength);
				Inflate(array, 0, array.Length, pIsFinal: false);
				pendingLength = 0;
			}
			else
			{
				ArrayUtil.Copy(pNewdata, pPosition, pending, pendingLength, pLength);
				pendingLength += pLength;
			}
		}

		private void Inflate(byte[] pSource, int pOffset, int pLength, bool pIsFinal)
		{
			inflater.Q(pSource, pOffset, pLength);
			int num = 0;
			byte[] pBuffer = new byte[65536];
			while ((num = inflater.H(pBuffer, 0, pBuffer.Length)) > 0)
			{
				if (isCompressed)
				{
					destination.WriteContentLayer(pBuffer, 0, num, pIsFinal);
				}
				else
				{
					destination.WriteDecompressionLayer(pBuffer, 0, num, pIsFinal);
				}
			}
		}

		public void Finish()
		{
			byte[] array = boundaryFilter.ExtractBlock();
			if (array != null)
			{
				ProcessInput(array, 0, array.Length);
			}
			if (pendingLength > 0)
			{
				Inflate(pending, 0, pendingLength, pIsFinal: true);
			}
			if (!contentParser.U)
			{
				throw new DecompressionException(447, "No more data.");
			}
			inflater.k();
		}
	}
}
