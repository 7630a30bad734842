namespace DataAccess
{
	/// <summary>
	/// A step a feed operation runs at one point of its run (015's RecordAction).
	/// </summary>
	internal delegate void ActionHandler(FeedContext context);

	/// <summary>
	/// A feed operation's error handler: true when it handled the error.
	/// </summary>
	internal delegate bool Callback(MelmeTro.MIRORELException error, FeedContext context);
}
