namespace App.Messaging
{
	/// <summary>
	/// Column names of the DataSourceInformation schema collection. The standard ones follow
	/// System.Data.Common.DbMetaDataColumnNames; the code names the provider's own flags nowhere,
	/// so they carry plain numbered names (Property01 …).
	/// </summary>
	internal static class DataSourceColumnNames
	{
		public static readonly string CompositeIdentifierSeparatorPattern = "CompositeIdentifierSeparatorPattern";
		public static readonly string DataSourceProductName = "DataSourceProductName";
		public static readonly string SupportsQuotedIdentifiers = "SupportsQuotedIdentifiers";
		public static readonly string IdentifierOpenQuote = "IdentifierOpenQuote";
		public static readonly string IdentifierCloseQuote = "IdentifierCloseQuote";
		public static readonly string DataSourceProductVersion = "DataSourceProductVersion";
		public static readonly string DataSourceProductVersionNormalized = "DataSourceProductVersionNormalized";
		public static readonly string GroupByBehavior = "GroupByBehavior";
		public static readonly string IdentifierPattern = "IdentifierPattern";
		public static readonly string IdentifierCase = "IdentifierCase";
		public static readonly string OrderByColumnsInSelect = "OrderByColumnsInSelect";
		public static readonly string ParameterMarkerFormat = "ParameterMarkerFormat";
		public static readonly string ParameterMarkerPattern = "ParameterMarkerPattern";
		public static readonly string ParameterNameMaxLength = "ParameterNameMaxLength";
		public static readonly string ParameterNamePattern = "ParameterNamePattern";
		public static readonly string QuotedIdentifierPattern = "QuotedIdentifierPattern";
		public static readonly string QuotedIdentifierCase = "QuotedIdentifierCase";
		public static readonly string StatementSeparatorPattern = "StatementSeparatorPattern";
		public static readonly string StringLiteralPattern = "StringLiteralPattern";
		public static readonly string SupportedJoinOperators = "SupportedJoinOperators";
		public static readonly string SupportsNamedParameters = "SupportsNamedParameters";
		public static readonly string ParameterPrefix = "ParameterPrefix";
		public static readonly string Property01 = "Property01";
		public static readonly string Property02 = "Property02";
		public static readonly string Property03 = "Property03";
		public static readonly string Property04 = "Property04";
		public static readonly string Property05 = "Property05";
		public static readonly string Property06 = "Property06";
		public static readonly string Property07 = "Property07";
		public static readonly string Property08 = "Property08";
		public static readonly string Property09 = "Property09";
		public static readonly string Property10 = "Property10";
		public static readonly string Property11 = "Property11";
		public static readonly string Property12 = "Property12";
	}
}
