namespace App.Messaging
{
	/// <summary>
	/// Names of the collections GetSchema answers.
	/// </summary>
	internal static class SchemaCollectionNames
	{
		public static readonly string x = "DataSourceInformation";
		public static readonly string w = "Tables";
		public static readonly string f = "DataTypes";
		public static readonly string i = "ReservedWords";
		public static readonly string D = "ConnectionProperties";
		public static readonly string L = "Columns";
		public static readonly string M = "Views";
		public static readonly string Y = "ViewColumns";
		public static readonly string K = "Procedures";
		public static readonly string G = "ProcedureParameters";
		public static readonly string T = "Indexes";
		public static readonly string S = "IndexColumns";
		public static readonly string q = "ForeignKeys";
		public static readonly string p = "MetaDataCollections";
		public static readonly string o = "Restrictions";
		public static readonly string ProcedureParameters = G;
		public static readonly string MetaDataCollections = p;
	}
}
