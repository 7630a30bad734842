namespace MelmeTro.core
{
	/// <summary>
	/// Bit flags of BulkWriteOptions.SchemaPolicy (DROP, CREATETABLE, CREATECOLUMN, ALTER) and
	/// DataPolicy (TRUNCATE the table first, TRUNCATE_COLDEFSIZE cut strings to the column size,
	/// NULLIFONVERFLOW store invalid dates as null); INSERT and NONE add nothing.
	/// </summary>
	public static class BulkWritePolicy
	{
		public const int NONE = 0;
		public const int INSERT = 0;
		public const int DROP = 1;
		public const int CREATETABLE = 2;
		public const int CREATECOLUMN = 4;
		public const int ALTER = 8;
		public const int TRUNCATE = 1;
		public const int TRUNCATE_COLDEFSIZE = 2;
		public const int NULLIFONVERFLOW = 4;
	}
}
