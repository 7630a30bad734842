/*
 * Copies each progress chunk into an optional ByteBuffer6 sink; SetSink turns base text mode on
 * only while a sink is set, and GetStatusDetail calls the base status method before detaching it.
 */
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class SinkForwarder : TarArchiveWriter
	{
		internal ByteBuffer6 Sink;

		public SinkForwarder(object db, object oq) : base(db, oq)
		{
			Sink = null;
		}

		public void SetSink(ByteBuffer6 sink)
		{
			this.Sink = sink;
			base.SetTextMode(this.Sink != null);
		}

		public void GetStatusDetail()
		{
			base.GetStatusMessage();
			SetSink(null);
		}

		protected internal override void NotifyProgress(byte[] data, string name, long position, int length)
		{
			if (this.Sink != null)
			{
				// Only the data bytes are passed on; name, position and length are ignored, and
				// with no sink the chunk is dropped.
				this.Sink.AppendBytes(data);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ColumnState
		{
			internal ChunkedStream Payload;
		}

		internal static double ReadDouble<T0>(T0 reader, int ordinal, char key1, char key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetDouble(ordinal);
		}
	}
}
