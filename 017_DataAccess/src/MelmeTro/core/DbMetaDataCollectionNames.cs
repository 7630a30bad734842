/*
 * Holds a fixed set of metadata collection names as public static fields, each value spelled
 * exactly like its field name, so code can refer to a collection through a compile-checked member
 * rather than a repeated literal.
 */
namespace MelmeTro.core
{
	/// <summary>
	/// The class has no instance members and serves only as a holder for these shared names.
	/// </summary>
	public class DbMetaDataCollectionNames
	{
		/// <summary>
		/// The fields are static readonly rather than const, so other assemblies read the values
		/// from this class at run time instead of copying them into their own compiled code.
		/// </summary>
		public static readonly string DataSourceInformation = "DataSourceInformation";
		public static readonly string Databases = "Databases";
		public static readonly string DataTypes = "DataTypes";
		public static readonly string MetaDataCollections = "MetaDataCollections";
		public static readonly string ReservedWords = "ReservedWords";
		public static readonly string Restrictions = "Restrictions";
		public static readonly string ConnectionProperties = "ConnectionProperties";
		public static readonly string Tables = "Tables";
		public static readonly string Columns = "Columns";
		public static readonly string Views = "Views";
		public static readonly string ViewColumns = "ViewColumns";
		public static readonly string Procedures = "Procedures";
		public static readonly string ProcedureParameters = "ProcedureParameters";
		public static readonly string Indexes = "Indexes";
		public static readonly string IndexColumns = "IndexColumns";
		public static readonly string ForeignKeys = "ForeignKeys";
		public static readonly string Users = "Users";
	}
}
