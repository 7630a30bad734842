using System.Net.Sockets;

namespace DataAccess
{
	internal sealed class SocketTransportHandler : SocketChannel
	{
		public SocketTransportHandler(BufferedDataStream stream, Socket socket, object state)
			: base(stream, socket, state)
		{
			base.Options = stream;
		}

		public override void AttachSink(ProtocolException exception)
		{
			base.Options.ProcessRequest(exception);
		}

		public override void DetachSink(ProtocolException exception)
		{
			base.Options.ResetAfterError(exception);
		}

		public override void SetBytesFlag(byte[] data, bool flag)
		{
			base.Options.WriteChunk(data, flag);
		}

		public override void ReplaceSink(ProtocolException exception)
		{
			base.Options.ForwardError(exception);
		}

		public override void Clear()
		{
			base.Options.PrepareNext();
		}

		public override void OnIdle()
		{
			base.Options.ResetReady();
		}

		public override void SetIndexedBytes(int index, byte[] data)
		{
			base.Options.OnChunk(index, data);
		}
	}
}
