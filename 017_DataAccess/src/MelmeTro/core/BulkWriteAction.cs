namespace MelmeTro.core
{
	/// <summary>
	/// What a bulk write may do (BulkWriteOptions.Actions, bit flags): 1 change the target table's
	/// schema, 2 write its rows, 4 delete rows. CREATETABLE builds or alters the table and writes it.
	/// </summary>
	public static class BulkWriteAction
	{
		public const byte CREATETABLE = 3;
	}
}
