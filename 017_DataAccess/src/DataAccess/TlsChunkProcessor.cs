/*
 * Passes each processed byte range to a TLS handler as plain data, but only while the session is
 * open.
 */
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class TlsChunkProcessor : ChunkProcessor
	{
		private readonly MySqlSession session;

		private MelmeTro.core.ExprEvalException.TlsState tlsState = new MelmeTro.core.ExprEvalException.TlsState();

		static TlsChunkProcessor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public TlsChunkProcessor(MySqlSession writer, ISrvTlsHandler tlsHandler)
		{
			session = writer;
			tlsState.Handler = tlsHandler;
		}

		public override void Process(byte[] b, int i, int i2)
		{
			// Data that arrives after the session has closed is dropped without error.
			if (session.IsOpen())
			{
				tlsState.Handler.SetPlainData(b, i, i2);
			}
		}
	}
}
