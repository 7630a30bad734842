/*
 * Passes an acknowledgement on to every wrapped IAckReader and keeps a running sum of their ack
 * ids.
 */
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class NodeTreeWalker : IAckReader
	{
		private long ackTotal;

		private MelmeTro.core.MetadataSchemaMgr.SchemaHolder readers = new MelmeTro.core.MetadataSchemaMgr.SchemaHolder();

		static NodeTreeWalker()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public NodeTreeWalker(IAckReader[] _writers)
		{
			readers.Writers = _writers;
			ackTotal = 0;
		}

		public void Acknowledge()
		{
			foreach (IAckReader writer in readers.Writers)
			{
				writer.Acknowledge();
				// The total is never reset, so each Acknowledge call adds every reader's current
				// id again.
				ackTotal += writer.GetAckId();
			}
		}

		public long GetAckId()
		{
			return ackTotal;
		}
	}
}
