namespace MelmeTro
{
	/// <summary>
	/// A formatter that writes a whole feed: its start (from the feed's header item), each item,
	/// and its end.
	/// </summary>
	public interface MIRORELFeedFormatter
	{
		string FeedStart(MIRORELItem item, string[] parameters);

		string FormatItem(MIRORELItem item);

		string FeedEnd();
	}
}
