namespace DataAccess
{
	/// <summary>
	/// Hands each row that a called script or operation pushes to the caller's callback, as a
	/// writable item (015's CacheFlushTag under 017's names). Rows are dropped when there is no
	/// callback.
	/// </summary>
	internal sealed class FeedItemPublisher : IEventSink
	{
		private MelmeTro.MIRORELCallback callback;

		public FeedItemPublisher(MelmeTro.MIRORELCallback callback)
		{
			this.callback = callback;
		}

		public void OnEvent(FeedContext context, ConfigNode node)
		{
			if (this.callback != null)
			{
				VectorMirorelItem item = new VectorMirorelItem(node, true);
				this.callback.FireItem(item);
			}
		}
	}
}
