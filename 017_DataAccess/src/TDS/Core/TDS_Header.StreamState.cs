namespace TDS.Core
{
	public abstract partial class TDS_Header
	{
		/// <summary>
		/// ZipStreamCodec's event sink, its buffered input, its channel and the flag set while an
		/// event fires.
		/// </summary>
		internal sealed class StreamState
		{
			internal nsoftware.core.IZipstreamEvents EventSink;

			internal DataAccess.BufferedByteStream Context;

			internal DataAccess.ChannelBase Buffer;

			internal bool IsActive;
		}
	}
}
