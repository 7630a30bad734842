/*
 * Wraps each handled record in a writable MirorelItemView and adds it as a row to the event
 * source, when one was supplied.
 */
using App.Messaging;

namespace App.Messaging {
	internal sealed class CacheFlushTag: IEventTarget {
		EventSource eventSource;
		public CacheFlushTag(EventSource source) {
			eventSource = source;
		}

		public void Handle(RequestContext context, DataRecord record) {
			if (eventSource != null) {
				MirorelItemView item = new MirorelItemView(record);
				item . SetWritable(true);
				eventSource . AddRow(item);
			}
		}
	}
}
