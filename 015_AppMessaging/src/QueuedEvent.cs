/*
 * Carries one event's name, data, origin, metadata and options from EventBroker.Enqueue to
 * EventPump.Run.
 */
namespace App.Messaging
{
	internal sealed class QueuedEvent
	{
		public QueuedEvent(string eventName, DataRecord data, EventSource origin, DataRecord metadata, DataRecord options)
		{
			this.Data = data;
			this.EventName = eventName;
			this.Origin = origin;
			this.Metadata = metadata;
			this.Options = options;
		}

		public DataRecord Data;

		public DataRecord Metadata;

		public DataRecord Options;

		public EventSource Origin;

		public string EventName = "";
	}
}
