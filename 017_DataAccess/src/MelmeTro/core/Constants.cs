namespace MelmeTro.core
{
	/// <summary>
	/// Attribute and column names of the metadata items the engine builds (catalog updates and
	/// index rows), and the names of the catalogs it reports them under. Each value is its name.
	/// </summary>
	public static class Constants
	{
		public const string CATALOG_NAME = "CATALOG_NAME";
		public const string SCHEMA_NAME = "SCHEMA_NAME";
		public const string TABLE_NAME = "TABLE_NAME";
		public const string COLUMN_NAME = "COLUMN_NAME";
		public const string INDEX_NAME = "INDEX_NAME";
		public const string IS_UNIQUE = "IS_UNIQUE";
		public const string IS_PRIMARY_KEY = "IS_PRIMARY_KEY";
		public const string TYPE = "TYPE";
		public const string SORT_ORDER = "SORT_ORDER";
		public const string ORDINAL = "ORDINAL";
		public const string DESCRIPTION = "DESCRIPTION";
		public const string BATCH_ID = "BATCH_ID";
		public const string NUM_OF_RECORDS_UPDATED = "NUM_OF_RECORDS_UPDATED";
		public const string QUERY_REPLACE_VALUE_PARAM_FLAG = "QUERY_REPLACE_VALUE_PARAM_FLAG";
		public const string COLUMN_VALUE_PARAM_FLAG = "COLUMN_VALUE_PARAM_FLAG";
		public const string SystemCatalog = "SystemCatalog";
		public const string TemporaryCatalog = "TemporaryCatalog";
		public const string NonRefreshableColumns = "NonRefreshableColumns";
		public const string SourceName = "SourceName";
		public const string Update = "Update";
		public const string Id = "Id";
		public const string Name = "Name";
		public const string Primary = "Primary";
		public const string Default = "Default";
	}
}
