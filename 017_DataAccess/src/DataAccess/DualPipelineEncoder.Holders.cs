namespace DataAccess
{
	/// <summary>
	/// FeedContext2's event source, sink and item list ends, kept in a nested holder of
	/// DualPipelineEncoder (PipelineEncoders.cs, left out); DsaKeyStore names the class as a decoder type key.
	/// </summary>
	internal sealed partial class DualPipelineEncoder
	{
		internal sealed class StageContext
		{
			internal IEventSink Source;
			internal FeedContext Sink;
			internal VectorMirorelItem Head;
			internal VectorMirorelItem Tail;
		}
	}
}
