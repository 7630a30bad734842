namespace MelmeTro.core
{
	/// <summary>
	/// The rules the metadata collections filter by.
	/// </summary>
	internal static class MetadataFilterTypes
	{
		/// <summary>
		/// The pattern matches the field as LIKE matches (015's ItemCollectionBase MATCHES rule).
		/// </summary>
		public const int CatalogMatching = 5;
	}
}
