namespace nsoftware.IPWorks
{
	/// <summary>
	/// The outer type of two holders; the HTTP component EHTTP itself exists nowhere (the decoders name it as a
	/// type key).
	/// </summary>
	internal partial class EHTTP
	{
		/// <summary>
		/// A request's target and method, as RequestTokenReader reads them (method GET by default) and
		/// CriteriaVisitor matches its criteria against.
		/// </summary>
		internal sealed class RequestParts
		{
			internal string Value;
			internal string Name;
		}

		/// <summary>
		/// The header and target an AliasStatement names.
		/// </summary>
		internal sealed class AliasParts
		{
			internal string Header;
			internal string Target;
		}
	}
}
