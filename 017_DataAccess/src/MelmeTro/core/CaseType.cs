namespace MelmeTro.core
{
	/// <summary>
	/// The case a store keeps identifiers in (BulkWriteOptions.StoreIdentifierCase).
	/// </summary>
	public static class CaseType
	{
		public const int UNCHANGED = 0;
		public const int UPPER = 1;
		public const int LOWER = 2;
	}
}
