namespace DataAccess
{
	/// <summary>
	/// Named as a decoder type key (ErrorMessages) and as the outer type of Page's holder; nothing
	/// else of it exists.
	/// </summary>
	internal partial class PageHolderOwner
	{
		/// <summary>
		/// The page a Page links to.
		/// </summary>
		internal struct PageLink
		{
			internal Page Target;
		}
	}
}
