namespace App.Messaging
{
	/// <summary>
	/// Column names of the DataSourceInformation schema collection. The standard ones follow
	/// System.Data.Common.DbMetaDataColumnNames; the code names the provider's own flags nowhere,
	/// so they carry plain numbered names (Property01 …).
	/// </summary>
	internal static class DataSourceColumnNames
	{
		public static readonly string v = "CompositeIdentifierSeparatorPattern";
		public static readonly string B = "DataSourceProductName";
		public static readonly string Y = "SupportsQuotedIdentifiers";
		public static readonly string l = "IdentifierOpenQuote";
		public static readonly string E = "IdentifierCloseQuote";
		public static readonly string k = "DataSourceProductVersion";
		public static readonly string j = "DataSourceProductVersionNormalized";
		public static readonly string g = "GroupByBehavior";
		public static readonly string Q = "IdentifierPattern";
		public static readonly string p = "IdentifierCase";
		public static readonly string d = "OrderByColumnsInSelect";
		public static readonly string N = "ParameterMarkerFormat";
		public static readonly string X = "ParameterMarkerPattern";
		public static readonly string s = "ParameterNameMaxLength";
		public static readonly string W = "ParameterNamePattern";
		public static readonly string U = "QuotedIdentifierPattern";
		public static readonly string A = "QuotedIdentifierCase";
		public static readonly string c = "StatementSeparatorPattern";
		public static readonly string t = "StringLiteralPattern";
		public static readonly string M = "SupportedJoinOperators";
		public static readonly string i = "SupportsNamedParameters";
		public static readonly string o = "ParameterPrefix";
		public static readonly string h = "Property01";
		public static readonly string r = "Property02";
		public static readonly string f = "Property03";
		public static readonly string z = "Property04";
		public static readonly string Bv = "Property05";
		public static readonly string BB = "Property06";
		public static readonly string Bk = "Property07";
		public static readonly string Bj = "Property08";
		public static readonly string Bg = "Property09";
		public static readonly string BQ = "Property10";
		public static readonly string Bp = "Property11";
		public static readonly string Bd = "Property12";
	}
}
