using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Names of schema columns.
	/// </summary>
	internal class SchemaColumnNames
	{ 
		/// <summary>
		/// Id
		/// </summary>
		public const string Id = "Id";
		/// <summary>
		/// ColumnName
		/// </summary>
		public const string ColumnName = "ColumnName";
		/// <summary>
		/// IndexName
		/// </summary>
		public const string IndexName = "IndexName";
		/// <summary>
		/// IndexType
		/// </summary>
		public const string IndexType = "IndexType";
		/// <summary>
		/// ColumnOrdinal
		/// </summary>
		public const string ColumnOrdinal = "ColumnOrdinal";
		/// <summary>
		/// Ordinal
		/// </summary>
		public const string Ordinal = "Ordinal";
		/// <summary>
		/// CatalogName
		/// </summary>
		public const string CatalogName = "CatalogName";
		/// <summary>
		/// SchemaName
		/// </summary>
		public const string SchemaName = "SchemaName";
		/// <summary>
		/// TableName
		/// </summary>
		public const string TableName = "TableName";
		/// <summary>
		/// BaseServerName
		/// </summary>
		public const string BaseServerName = "BaseServerName";
		/// <summary>
		/// BaseSchemaName
		/// </summary>
		public const string BaseSchemaName = "BaseSchemaName";
		/// <summary>
		/// BaseCatalogName
		/// </summary>
		public const string BaseCatalogName = "BaseCatalogName";
		/// <summary>
		/// BaseTableName
		/// </summary>
		public const string BaseTableName = "BaseTableName";
		/// <summary>
		/// BaseColumnName
		/// </summary>
		public const string BaseColumnName = "BaseColumnName";
		/// <summary>
		/// ProcedureName
		/// </summary>
		public const string ProcedureName = "ProcedureName";
		/// <summary>
		/// ProcedureType
		/// </summary>
		public const string ProcedureType = "ProcedureType";
		/// <summary>
		/// ParameterName
		/// </summary>
		public const string ParameterName = "ParameterName";
		/// <summary>
		/// Direction
		/// </summary>
		public const string Direction = "Direction";
		/// <summary>
		/// IsDBGenerated
		/// </summary>
		public const string IsDBGenerated = "IsDBGenerated";
		/// <summary>
		/// ColumnSize
		/// </summary>
		public const string ColumnSize = "ColumnSize";
		/// <summary>
		/// IsLong
		/// </summary>
		public const string IsLong = "IsLong";
		/// <summary>
		/// IsKey
		/// </summary>
		public const string IsKey = "IsKey";
		/// <summary>
		/// IsRowVersion
		/// </summary>
		public const string IsRowVersion = "IsRowVersion";
		/// <summary>
		/// TableType
		/// </summary>
		public const string TableType = "TableType";
		/// <summary>
		/// IsNullable
		/// </summary>
		public const string IsNullable = "IsNullable";
		/// <summary>
		/// IsRequired
		/// </summary>
		public const string IsRequired = "IsRequired";
		/// <summary>
		/// IsExpression
		/// </summary>
		public const string IsExpression = "IsExpression";
		/// <summary>
		/// IsHidden
		/// </summary>
		public const string IsHidden = "IsHidden";
		/// <summary>
		/// IsReadOnly
		/// </summary>
		public const string IsReadOnly = "IsReadOnly";
		/// <summary>
		/// IsUpdateable
		/// </summary>
		public const string IsUpdateable = "IsUpdateable";
		/// <summary>
		/// Description
		/// </summary>
		public const string Description = "Description";
		/// <summary>
		/// IsAutoIncrement
		/// </summary>
		public const string IsAutoIncrement = "IsAutoIncrement";
		/// <summary>
		/// IsUnique
		/// </summary>
		public const string IsUnique = "IsUnique";
		/// <summary>
		/// NonVersionedProviderType
		/// </summary>
		public const string NonVersionedProviderType = "NonVersionedProviderType";
		/// <summary>
		/// AllowDBNull
		/// </summary>
		public const string AllowDBNull = "AllowDBNull";
		/// <summary>
		/// ProviderType
		/// </summary>
		public const string ProviderType = "ProviderType";
		/// <summary>
		/// NumericScale
		/// </summary>
		public const string NumericScale = "NumericScale";
		/// <summary>
		/// NumericPrecision
		/// </summary>
		public const string NumericPrecision = "NumericPrecision";
		/// <summary>
		/// References
		/// </summary>
		public const string References = "References";
		/// <summary>
		/// Normalized
		/// </summary>
		public const string Normalized = "Normalized";
		/// <summary>
		/// SystemDataType
		/// </summary>
		public const string SystemDataType = "SystemDataType";
		/// <summary>
		/// DataTypeName
		/// </summary>
		public const string DataTypeName = "DataTypeName";
		/// <summary>
		/// IsOwnedByDB
		/// </summary>
		public const string IsOwnedByDB = "IsOwnedByDB";
		/// <summary>
		/// @isnonquery
		/// </summary>
		public const string IsNonQuery = "@isnonquery";
		/// <summary>
		/// @iserror
		/// </summary>
		public const string IsError = "@iserror";
		/// <summary>
		/// @isschema
		/// </summary>
		public const string IsSchema = "@isschema";
		/// <summary>
		/// @affectedrows
		/// </summary>
		public const string AffectedRows = "@affectedrows";
		/// <summary>
		/// LastInsertId
		/// </summary>
		public const string LastInsertId = "LastInsertId";
		/// <summary>
		/// ErrorCode
		/// </summary>
		public const string ErrorCode = "ErrorCode";
		/// <summary>
		/// ErrorMessage
		/// </summary>
		public const string ErrorMessage = "ErrorMessage";
		/// <summary>
		/// Properties
		/// </summary>
		public const string Properties = "Properties";
		/// <summary>
		/// internalcolumnname
		/// </summary>
		public const string InternalColumnName = "internalcolumnname";
		/// <summary>
		/// InternalTableName
		/// </summary>
		public const string InternalTableName = "InternalTableName";
		/// <summary>
		/// DataSourceDataType
		/// </summary>
		public const string DataSourceDataType = "DataSourceDataType";
		/// <summary>
		/// IsPseudoTable
		/// </summary>
		public const string IsPseudoTable = "IsPseudoTable";
		/// <summary>
		/// IsPseudoColumn
		/// </summary>
		public const string IsPseudoColumn = "IsPseudoColumn";
		/// <summary>
		/// IsUnsigned
		/// </summary>
		public const string IsUnsigned = "IsUnsigned";
		/// <summary>
		/// ExcludeEmbeddedSchemas
		/// </summary>
		public const string ExcludeEmbeddedSchemas = "ExcludeEmbeddedSchemas";
		/// <summary>
		/// Value
		/// </summary>
		public const string Value = "Value";
		/// <summary>
		/// SupportGetDeleted
		/// </summary>
		public const string SupportGetDeleted = "SupportGetDeleted";
	}
}
