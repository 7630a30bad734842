/*
 * Builds a compressing stream over the target and layers a CipherStream over it, with a
 * DecoderStream whose sink is this object, so sink writes arrive at WriteIgnoringErrors.
 */
using System.IO;

namespace DataAccess
{
	internal sealed class ChecksumWriter : ChecksumWriterBase, App.Messaging.IArchiveSink
	{
		public ChecksumWriter(ByteStream a, int b, App.Messaging.IArchiveSink c)
		{
			digest = new ZlibCompressStream(a, c);
			DecoderStream decoder = new DecoderStream(b);
			decoder.ChainSink(this);
			writer = new CipherStream(digest, decoder);
			IsInitialized = true;
		}

		protected internal override void OnBeforeFinish()
		{
		}

		public override void Write(byte[] a, int b, int c)
		{
			// Goes straight to the chunked writer and skips the base class's closed, bounds and
			// first-write checks.
			writer.WriteChunked(a, b, c);
		}

		protected internal override void OnAfterFinish()
		{
		}

		public void WriteIgnoringErrors(byte[] a, int b, int c)
		{
			try
			{
				// The range is copied only for a nonzero offset, so DecryptBuffer always receives
				// data that starts at index zero; any IOException is discarded.
				writer.DecryptBuffer(b == 0 ? a : App.Messaging.StringUtilities.CopyRange(a, b, c), c);
			}
			catch (IOException)
			{
			}
		}

		void App.Messaging.IArchiveSink.Write(byte[] a, int b, int c)
		{
			WriteIgnoringErrors(a, b, c);
		}
	}
}
