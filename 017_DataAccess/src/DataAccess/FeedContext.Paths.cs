namespace DataAccess
{
	/// <summary>
	/// The settings and script directories of a script request (the rest of FeedContext, FeedContext.cs, is
	/// left out with the script engine): what the file services and ConfigParser's path rules read of it.
	/// </summary>
	internal sealed partial class FeedContext
	{
		public ConnectionSettings3 ResultState = new ConnectionSettings3();
		/// <summary>The script directories; the top is the one running now, the bottom the root.</summary>
		public ConnectionSettings3.PageStack Options = new ConnectionSettings3.PageStack();
	}
}
