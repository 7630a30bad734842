/*
 * Record kept per id, holding a query handler; EventHolder only holds client event callbacks.
 */
using nsoftware.IPWorksSSH;

namespace DataAccess;

internal sealed class RecordEntry
{
	internal sealed class EventHolder
	{
		internal IEPSClientEvents ClientEvents;

		internal EventHolder()
		{
		}
	}

	public TdsQueryHandler QueryHandler;

	static RecordEntry()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
