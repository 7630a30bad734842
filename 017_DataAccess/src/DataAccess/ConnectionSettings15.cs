namespace DataAccess
{
	/// <summary>
	/// An encrypted key entry of a PKCS #12 store (015's KeyEntry) as ResultSetReader lists it:
	/// the shrouded key bag, still encrypted, and two bag attributes: the one a key is looked up
	/// by (LabelText) and the one given back as its name (CaptionText).
	/// </summary>
	internal sealed class ConnectionSettings15
	{
		internal GuidFactory Store;
		internal string LabelText = "";
		internal string CaptionText = "";
	}
}
