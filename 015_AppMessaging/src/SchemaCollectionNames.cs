namespace App.Messaging
{
	/// <summary>
	/// Names of the collections GetSchema answers.
	/// </summary>
	internal static class SchemaCollectionNames
	{
		public static readonly string DataSourceInformation = "DataSourceInformation";
		public static readonly string Tables = "Tables";
		public static readonly string DataTypes = "DataTypes";
		public static readonly string ReservedWords = "ReservedWords";
		public static readonly string ConnectionProperties = "ConnectionProperties";
		public static readonly string Columns = "Columns";
		public static readonly string Views = "Views";
		public static readonly string ViewColumns = "ViewColumns";
		public static readonly string Procedures = "Procedures";
		public static readonly string ProcedureParameters = "ProcedureParameters";
		public static readonly string Indexes = "Indexes";
		public static readonly string IndexColumns = "IndexColumns";
		public static readonly string ForeignKeys = "ForeignKeys";
		public static readonly string MetaDataCollections = "MetaDataCollections";
		public static readonly string Restrictions = "Restrictions";
	}
}
