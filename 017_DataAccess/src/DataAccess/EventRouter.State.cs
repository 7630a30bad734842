namespace DataAccess
{
	/// <summary>
	/// The OData engine's request settings (query, table, rows, paging, filter, sort, join
	/// operands, target) with its listener, which its pieces use as state, and the constructor
	/// every engine has (owner and context to the base; the owner is the listener when it
	/// implements the events).
	/// </summary>
	internal sealed partial class EventRouter : ChunkedStreamWriter
	{
		private AttributeItem.RequestContext state;

		public EventRouter(object owner, object context) : base(owner, context)
		{
			state = new AttributeItem.RequestContext();
			state.eventSink = owner as nsoftware.core.IOdataEvents;
		}
	}
}
