/*
 * Chooses a hash algorithm for a HandshakeSession2 and passes it to HashPart. ComputeDigests takes
 * the algorithm from vals at the index where a byte of hash matches what.Process(). WriteHash
 * creates one from that value and first hashes the ServerSession2's header separator and mode.
 */
using System;
using System.ServiceProcess;

namespace DataAccess
{
	internal sealed partial class CacheWriter  : OpenpgpComponentBase, IChunkReporter, IChunkSource
	{
		// ---------------------------------------------------------------- meth
		
		private void  ComputeDigests(HandshakeSession2 what, ByteBuffer6 hash, ItemList vals)
		{
			int i;
			System.Object a = null;
			System.IDisposable b;
			bool matches;
			for (i = 0; i < hash.GetLength(); i++)
			{
				// Process() is called again on each pass, and & 0xff keeps the byte in 0–255, so a
				// signed -1 compares as 255.
				matches = what.Process() == (hash.GetByte(i) & 0xff);
				if (matches)
				{
					a = ((System.Security.Cryptography.HashAlgorithm) vals.GetValueAt(i));
					b = CryptoHelpers2.WrapHashAlgorithm((System.Security.Cryptography.HashAlgorithm) a);
					HashPart(what, (System.Security.Cryptography.HashAlgorithm) b);
					return;
				}
			}
			// Reached when hash is empty or no byte matches.
			throw new AppException(119, nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675239859));
		}
		private void  WriteHash(HandshakeSession2 what, ServerSession2 val)
		{
			System.IDisposable undigest = CryptoHelpers2.CreateHashAlgorithm(what.Process());
			try
			{
				CryptoHelpers2.ComputeHashChunk((System.Security.Cryptography.HashAlgorithm) undigest, val.GetHeaderSeparator(), val.GetMode());
			}
			catch (System.Security.Cryptography.CryptographicException x)
			{
				// Crypto failures surface as an AppException wrapping the original.
				throw new AppException((System.Exception) x);
			}
			HashPart(what, (System.Security.Cryptography.HashAlgorithm) undigest);
		}
	}
}
