/*
 * Static helpers for metadata. The file holds named constants for the built-in sys_ tables and
 * their result columns. Factory methods turn raw string metadata (type names, lengths, precisions,
 * nullability) into TableInfo, ColumnInfo, SpInfo and SpParameterInfo objects, and other methods
 * check table names and query columns. Type names pass through MapTypeNameToCode into integer type
 * codes, and those codes drive the sizing done by SchemaSupport.GetSizes or ComputeColumnSizes.
 * Table-name helpers add or strip the #Cache, #Deleted and #Temp suffixes, ResolveMetadataSource
 * picks a LockMode from which .rsd descriptor files exist, and the pseudo-column helpers parse a
 * connection-option string into PseudoColumnOption entries that the visibility checks read.
 */
using System;

using EvdeFen.Sql;

namespace App.Messaging
{
	/**
	 * Utility methods and constants used for driver implementation.
	 */
	internal class SqlMetadataHelper {

  	// Built-in tables
  	public const String CatalogsTable = "sys_catalogs";
  	public const String SchemasTable = "sys_schemas";
  	public const String TablesTable = "sys_tables";
  	public const String ViewsTable = "sys_views";
  	/// <summary>
  	/// sys_tablesviews begins with sys_tables, so the prefix checks in IsSystemTableName accept it
  	/// through either constant.
  	/// </summary>
  	public const String TablesViewsTable = "sys_tablesviews";
  	public const String TableColumnsTable = "sys_tablecolumns";
  	public const String ViewColumnsTable = "sys_viewcolumns";
  	public const String ProceduresTable = "sys_procedures";
  	public const String ProcedureParamsTable = "sys_procedureparameters";
  	public const String KeyColumnsTable = "sys_keycolumns";
  	public const String ConnectionPropsTable = "sys_connection_props";
  	public const String ConnectionPropertiesTable = "sys_connection_properties";
  	public const String SqlInfoTable = "sys_sqlinfo";

  	// Built-in stored procedures and functions
  	public const String QueryStatsTable = "sys_querystats";
  	public const String SyncStatusTable = "sys_syncstatus";
  	public const String IdentityTable = "sys_identity";
  	public const String OptionsTable = "sys_options";
  	public const String InformationTable = "sys_information";

  	// Built-in tables
  	public const String IndexesTable = "sys_indexes";
  	public const String ConnectTable = "sys_connect";
  	public const String DisconnectTable = "sys_disconnect";
  	public const String CallTable = "sys_call";
  	public const String StoredProcsTable = "sys_sps";
  	public const String SpParamsTable = "sys_spparams";
  	public const String DataTable = "sys_data";
  	public const String TransactionTable = "sys_transaction";

  	// Stored proc to close the result set
  	public const String ResultSetCloseTable = "sys_resultset_close";

  	// Schemas
  	public const String SystemTablePrefix = "sys_";

  	// table column names used to return query results in the sys_data table.
  	public const String ResultSetDefinitionSuffix = "rsd";
  	public const String ResultSetBinarySuffix = "mirorel";

  	// Column names used to return catalogs in the sys_catalogs table
  	public const String TableCatalogColumn = "CatalogName";

  	// Column names used to return schemas in the sys_schemas table
  	public const String CatalogCatalogColumn = "CatalogName";
  	public const String SchemaSchemaColumn = "SchemaName";

  	// Column names used to return tables in the sys_tables table
  	public const String SchemaCatalogColumn = "CatalogName";
  	public const String TableSchemaColumn = "SchemaName";
  	public const String TableNameColumn = "TableName";
  	public const String TableTypeColumn = "TableType";
  	public const String TableDescriptionColumn = "Description";
  	public const String TableIsUpdateableColumn = "IsUpdateable";

  	// Column names used to return columns in the sys_columns table
  	public const String TableIdColumn = "ID";
  	public const String ViewCatalogColumn = "CatalogName";
  	public const String ViewSchemaColumn = "SchemaName";
  	public const String ViewTableNameColumn = "TableName";
  	public const String ViewColumnNameColumn = "ColumnName";
  	public const String ColumnDataTypeColumn = "DataType";
  	public const String ColumnDataTypeNameColumn = "DataTypeName";
  	public const String ColumnLengthColumn = "Length";
  	public const String ColumnScaleColumn = "NumericScale";
  	public const String ColumnIsNullableColumn = "IsNullable";
  	public const String ColumnDescriptionColumn = "Description";
  	public const String ColumnOrdinalColumn = "Ordinal";
  	public const String ColumnIsAutoIncrementColumn = "IsAutoIncrement";
  	public const String ColumnIsGeneratedColumn = "IsGeneratedColumn";
  	public const String ColumnIsReadOnlyColumn = "IsReadOnly";
  	public const String ColumnIsKeyColumn = "IsKey";
  	public const String ColumnPrecisionColumn = "NumericPrecision";
  	public const String ColumnIsHiddenColumn = "IsHidden";
  	public const String ColumnOwnedByDbColumn = "IS_OWNED_BY_DB";
  	public const String ColumnReferencesColumn = "REFERENCES";
  	public const String ColumnInternalNameColumn = "INTERNAL_COLUMN_NAME";
  	public const String ColumnIsPseudoColumn = "IsPseudoColumn";

  	// Column names used to return keys in the sys_keys table
  	public const String ColumnCatalogColumn = "CatalogName";
  	public const String ColumnSchemaColumn = "SchemaName";
  	public const String ColumnTableColumn = "TableName";
  	public const String ColumnNameColumn = "ColumnName";
  	public const String ForeignKeyIsKeyColumn = "IsKey";
  	public const String ColumnIsForeignKeyColumn = "IsForeignKey";
  	public const String ColumnPrimaryKeyNameColumn = "PrimaryKeyName";
  	public const String ColumnForeignKeyNameColumn = "ForeignKeyName";
  	public const String ColumnReferencedCatalogColumn = "ReferencedCatalogName";
  	public const String ColumnReferencedSchemaColumn = "ReferencedSchemaName";
  	public const String ColumnReferencedTableColumn = "ReferencedTableName";
  	public const String ColumnReferencedFieldColumn = "ReferencedColumnName";

  	// Column names used to return stored procedures in the sys_procedures table
  	public const String ProcedureIdColumn = "ID";
  	public const String ProcedureCatalogColumn = "CatalogName";
  	public const String ProcedureSchemaColumn = "SchemaName";
  	public const String ProcedureNameColumn = "ProcedureName";
  	public const String ProcedureDescriptionColumn = "Description";
  	public const String ProcedureTypeColumn = "ProcedureType";

  	// Column names used to return stored procedures in the sys_procedureparameters table
  	public const String ParamIdColumn = "PARAM_ID";
  	public const String ParamCatalogColumn = "CatalogName";
  	public const String ParamSchemaColumn = "SchemaName";
  	public const String ParamProcedureNameColumn = "ProcedureName";
  	public const String ParamColumnNameColumn = "ColumnName";
  	public const String ParamDirectionColumn = "Direction";
  	public const String ParamDataTypeColumn = "DataType";
  	public const String ParamDataTypeNameColumn = "DataTypeName";
  	public const String ParamPrecisionColumn = "NumericPrecision";
  	public const String ParamLengthColumn = "Length";
  	public const String ParamScaleColumn = "NumbericScale";
  	public const String ParamIsNullableColumn = "IsNullable";
  	public const String ParamIsRequiredColumn = "IsRequired";
  	public const String ParamDescriptionColumn = "Description";
  	public const String ParamOrdinalColumn = "Ordinal";

  	// Column names used to return connection properties in the sys_connectionprops table
  	public const String ConnPropNameColumn = "Name";
  	public const String ConnPropShortDescriptionColumn = "ShortDescription";
  	public const String ConnPropTypeColumn = "Type";
  	public const String ConnPropValuesColumn = "Values";
  	public const String ConnPropDefaultColumn = "Default";
  	public const String ConnPropCategoryColumn = "Category";
  	public const String ConnPropRequiredColumn = "Required";
  	public const String ConnPropValueColumn = "Value";
  	public const String ConnPropIsSessionColumn = "IsSessionProperty";
  	public const String ConnPropPropertyNameColumn = "PropertyName";

  	// Column names used to return connection properties in the sys_connection_properties table
  	public const String ConnPropUpperNameColumn = "NAME";
  	public const String ConnPropUpperValueColumn = "VALUE";
  	
  	// Column names used to return sql info in the sys_sqlinfo table
  	public const String SqlInfoNameColumn = "Name";
  	public const String SqlInfoValueColumn = "Value";

  	// Column names used to return active queries in the sys_querystats table
  	public const String QueryIdColumn = "Id";
  	public const String QueryConnectionIdColumn = "ConnectionId";
  	public const String QuerySqlColumn = "Sql";
  	public const String QueryIsRunningColumn = "IsRunning";
  	public const String QueryStartTimeColumn = "StartTime";
  	public const String QueryAffectedRowsColumn = "AffectedRows";

  	// Column names used to return recent queries in the sys_querystats table
    public const String QueryTextColumn = "Query";
    public const String SyncSourceColumn = "Source";
    public const String SyncDestinationColumn = "Destination";
    public const String SyncOtherColumn = "Other";
    public const String SyncLastModTimeColumn = "LastModTime";
  	public const String SyncLastRunTimeColumn = "LastRunTime";
  	public const String SyncStatusColumn = "Status";
  	public const String SyncInfoColumn = "Info";

  	// Column names used to return syncstatus info in the sys_syncstatus table
  	public const String BatchAffectedRowsColumn = "AffectedRows";
  	public const String BatchIdColumn = "Id";
  	public const String BatchNameColumn = "Batch";
  	public const String BatchOperationColumn = "Operation";
  	public const String BatchMessageColumn = "Message";

  	// Column names used to return indexes in the sys_indexes table
  	public const String IndexCatalogColumn = "CatalogName";
  	public const String IndexSchemaColumn = "SchemaName";
  	public const String IndexTableColumn = "TableName";
  	public const String IndexNameColumn = "IndexName";
  	public const String IndexColumnNameColumn = "ColumnName";
  	public const String IndexIsUniqueColumn = "IsUnique";
  	public const String IndexIsPrimaryColumn = "IsPrimary";
  	public const String IndexTypeColumn = "Type";
  	public const String IndexSortOrderColumn = "SortOrder";
  	public const String IndexOrdinalColumn = "Ordinal_Position";

  	// Column names for sys_information table
  	public const String InfoProductKey = "Product";
  	public const String InfoVersionKey = "Version";
  	public const String InfoDatasourceKey = "Datasource";
  	public const String InfoNodeIdKey = "NodeId";
  	public const String InfoHelpUrlKey = "HelpURL";
  	public const String InfoLicenseKey = "License";
  	public const String InfoLocationKey = "Location";
  	public const String InfoEnvironmentKey = "Environment";
  	public const String InfoDataSyncVersionKey = "DataSyncVersion";
  	public const String InfoDataSyncCategoryKey = "DataSyncCategory";
  	public const String InfoAppConfigKey = "AppCfg";
  	public const String InfoDefaultLocationKey = "DefaultLocation";

  	// Marker for primary keys
  	public const String PrimaryKeyMarker = "_PRIMARYKEY";

  	// Text used for a trial license
  	public const String TrialVersionText = "N/A-Trial Version";

  	// Table name suffixes to use for temporary, cache, & deleted tables
  	public const String CacheSuffix = "#Cache";
  	/// <summary>
  	/// StripTableSuffix removes these suffixes by cutting their length from the end of the name, so
  	/// changing a suffix also changes how many characters are cut.
  	/// </summary>
  	public const String DeletedSuffix = "#Deleted";
  	public const String TempSuffix = "#Temp";

  	// Ticks of the Unix epoch
  	public static long UnixEpochTicks = 621355968000000000L;

  	// Default column length
  	public const String MaxLengthText = "2000";
  	/// <summary>
  	/// MaxLengthText is the length string that CreateColumnInfo and CreateColumnInfoWithDescription
  	/// pass to BuildColumnInfo, which takes lengths as text and converts them through
  	/// SchemaSupport.GetSizes.
  	/// </summary>
  	public const int MaxLengthValue = 2000;

  	// Default sizes for numeric columns
  	public const int DefaultPrecision = 18;
  	public const int MaxPrecision = 38;
  	public const int DefaultScale = 6;
  	public const int DefaultDigits = 3;

  	// Max length of a char before being considered 'long'
  	public const int MaxKeyColumnLength = 255;
  	public const int DefaultMaxKeyLength = 255;

  	// Delimiter character for intra-field lists
  	public static char[] ConnectionStringSeparators = { ';' };

  	// Directions of procedure parameters
  	public const String ParamDirectionIn = "IN";
  	public const String ParamDirectionOut = "OUT";
  	public const String ParamDirectionInOut = "INOUT";

  	// Create a new TableInfo.
  	public static TableInfo CreateTableInfo(String catalog, String schema, String table, SortOrder2 objectType, String tableType, String description, bool isUpdateable) 
	  {
		  // Picks the TableInfo type string from objectType: Descending gives TABLE, Unsorted
		  // gives VIEW, and every other value gives STORED_PROCEDURE. The caller's tableType is
		  // passed on separately, and the last TableInfo argument is always null.
		  String tableTypeString;

		  if (objectType == SortOrder2.Descending)
			  tableTypeString = "TABLE";
		  else if (objectType == SortOrder2.Unsorted)
			  tableTypeString = "VIEW";
		  else
			  tableTypeString = "STORED_PROCEDURE";

		  return (new TableInfo(catalog, schema, table, tableTypeString, tableType,
				  description, isUpdateable, null));
  	}

  	// Create a new ColumnInfo.
  	public static ColumnInfo CreateColumnInfo(String catalog, String schema, String table, 
		  String name, int dataType, String dataTypeName, bool isKey, bool isReadOnly) 
	  {
		  // Uses MaxLengthText as the length, empty description, ordinal and precision, and null
		  // nullability and auto-increment text, so BuildColumnInfo derives nullability as !isKey
		  // and auto-increment as isKey && isReadOnly.
		  return BuildColumnInfo(catalog, schema, table, name, MaxLengthText,
				  dataType, dataTypeName, isKey, isReadOnly, null, "", "", "", false, null, false, false, null, null);
	  }

  	// Create a new ColumnInfo with a description.
  	public static ColumnInfo CreateColumnInfoWithDescription(String catalog, String schema, String table, 
		  String name, int dataType, String dataTypeName, bool isKey, bool isReadOnly, String descr) 
	  {
		  // Same defaults as CreateColumnInfo except that descr is kept; for example a key,
		  // read-only column built here comes out non-nullable and auto-incrementing.
		  return BuildColumnInfo(catalog, schema, table, name, MaxLengthText,
				  dataType, dataTypeName, isKey, isReadOnly, null, descr, "", "", false, null, false,
				  false, null, null);
  	}

  	// Create a new ColumnInfo.
  	public static ColumnInfo CreateColumnInfoFull(String catalog, String schema, 
		  String table, string name, string length, int dataType, string dataTypeName, bool isKey,
		  bool isReadOnly, string nullable, string description, string ordinal, string precision, 
		  bool isAutoIncrement, string autoIncrement, bool isGeneratedColumn)
	  {
		  // Forwards every caller value and fixes only isHidden to false and aliasedName and
		  // columnOverride to null, so BuildColumnInfo never treats the column as a pseudo column.
		  return BuildColumnInfo(catalog, schema, table, name, length, dataType, dataTypeName, isKey,
				  isReadOnly, nullable, description, ordinal, precision, isAutoIncrement, autoIncrement, isGeneratedColumn, false, null, null);
  	}

  	// Create a new ColumnInfo.
  	public static ColumnInfo BuildColumnInfo(String catalog, String schema, 
		  String table, String name, String length, int dataType, String dataTypeName, bool isKey,
		  bool isReadOnly, String nullable, String description, String ordinal,String precision,
		  bool isAutoIncrement, String autoIncrement, bool isGeneratedColumn, bool isHidden, string aliasedName, PropertyMap columnOverride ) 
	  {
		  // dataTypeName feeds two codes: the general type code from MapTypeNameToCode and a
		  // binary encoding code from GetBinaryTypeCode. GetBinaryTypeCode reads
		  // dataTypeName.Length, so dataTypeName must not be null here even though
		  // MapTypeNameToCode accepts null.
		  int rsDataType = MapTypeNameToCode(dataTypeName);
		  int propDataType = GetBinaryTypeCode(dataTypeName); // byte type - base64 or hex?

		  // Make sure length and precision are sane.  Convert from strings.
		  int[] lp = SchemaSupport.GetSizes(rsDataType, length, precision);
		  // GetSizes returns length, precision and scale at indexes 0, 1 and 2; the key cap below
		  // adjusts only the first two.
		  int plen = lp[0];
		  int pPrecision = lp[1];
		  int pScale = lp[2];
		  // A non-empty aliasedName marks a pseudo column, which then gets the same length cap as
		  // a key column and is passed on to ColumnInfo.
		  bool pseudoColumn = !StringUtil.IsNullOrEmpty(aliasedName);

		  // Check on column length if key (since we need to fit within max index key size)
		  if (!isKey && !pseudoColumn){
		  } else if (16 == rsDataType) {
			  // Only columns with code 16, the code MapTypeNameToCode gives for "string", that are
			  // keys or pseudo columns reach this point. A positive MaxKeyColumnSize setting caps
			  // the length; otherwise MaxKeyColumnLength does. For example, length 2000 with no
			  // setting becomes 255.
			  int madKeySize = DataAccessRegistry.AppConfig.GetConfigAsInteger(DbOptions.MaxKeyColumnSize);
			  if (madKeySize > 0) {
				  plen = Math.Min(madKeySize, plen);
			  } else {
				  plen = Math.Min(MaxKeyColumnLength, plen);
				  // Keeps precision no larger than the capped length, so a precision of 2000 also
				  // becomes 255.
				  if (pPrecision > plen) pPrecision = plen;
			  }
		  }

		  // set nullable
		  bool isNullable = (nullable != null ? ValueConverter3.ParseBool(nullable) : !isKey);

		  // Check on auto-increment column
		  bool autoIncrementValue;
		  // An explicit auto-increment string wins and is parsed with false as the fallback; with
		  // no string, a column that is both a key and read-only is taken as auto-incrementing.
		  if (autoIncrement != null) {
			  autoIncrementValue = StringUtil.ParseBoolean(autoIncrement, false);
		  } else {
			  autoIncrementValue = isKey && isReadOnly;
		  }

		  // Create new output ResultSetColumn
		  return (new ColumnInfo(dataType, catalog, schema,
				  table, table, name, name, rsDataType, propDataType, plen, pPrecision,
				  pScale, isAutoIncrement, autoIncrementValue, isGeneratedColumn, isNullable,
				  isReadOnly, isKey, isHidden, description, aliasedName, columnOverride));
  	}

  	/// <summary>
  	/// Builds the bracketed reference from the column's table and column names, each replaced by
  	/// its alias when that alias is non-empty.
  	/// </summary>
  	public static string FormatColumnReference(ColumnInfo containingColumn) {
		return FormatQualifiedName(containingColumn.GetTableName(), containingColumn.GetTableAlias(), containingColumn.GetColumnName(), containingColumn.GetColumnAlias());
	  }

  	public static string FormatQualifiedName(string containingTable, string containingTableAlias, string aliasedContainingColumn, string columnAlias) {
  		string tableNameOrAlias = StringUtil.IsNullOrEmpty(containingTableAlias) ? containingTable : containingTableAlias;
  		string columnNameOrAlias = StringUtil.IsNullOrEmpty(columnAlias) ? aliasedContainingColumn : columnAlias;
		// Example: table Orders with alias o and column Id with no alias gives [o][Id]; both parts
		// are inserted as they are.
		return String.Format("[{0}][{1}]", tableNameOrAlias, columnNameOrAlias);
  	}

  	// Create a new SpInfo.
  	public static SpInfo CreateSpInfo(String catalog, String schema, String name, String type, String descr) {
  		DataRow2 row = RecordFactory.CreateEmptyRecord();
  		row.SetAttributeValue(ParamCatalogColumn, catalog);
  		row.SetAttributeValue(ParamSchemaColumn, schema);
  		row.SetAttributeValue(ParamProcedureNameColumn, name);
  		row.SetAttributeValue(ProcedureDescriptionColumn, descr);
		return (new SpInfo(catalog, schema, name, type, descr, null));
	  }

  	// Create a new SpParameterInfo.
  	public static SpParameterInfo CreateSpParameterInfo (String catalog, String schema, String procedureName,
		  String parameterName, string direction, bool isNullable, string type, string length, string precision, string description,
		  int ordinal, ItemList<string> extendedProperties) {
		  // Maps the direction text, compared without case, to an integer: IN or INPUT gives 1,
		  // INOUT gives 2, and OUT or OUTPUT gives 4. Null or any other text leaves 0.
		  int directionEnum = 0;
		  if (direction != null) {
			  if (StringHelper.EqualsIgnoreCase(direction, ParamDirectionIn) || StringHelper.EqualsIgnoreCase(direction, "INPUT")) {
				  directionEnum = 1;
			  } else if (StringHelper.EqualsIgnoreCase(direction, ParamDirectionOut) || StringHelper.EqualsIgnoreCase(direction, "OUTPUT")) {
				  directionEnum = 4;
			  } else if (StringHelper.EqualsIgnoreCase(direction, ParamDirectionInOut)) {
				  directionEnum = 2;
			  } else {
				  directionEnum = 0;
			  }
		  }
		  // A missing or empty type is treated as string, so the parameter gets code 16 and string
		  // sizing.
		  if (StringUtil.IsNullOrEmpty(type)) {
			  type = "string";
		  }
		  int dataType = MapTypeNameToCode(type);

		  // Make sure length and precision are sane.  Convert from strings
		  int[] lp = SchemaSupport.GetSizes(dataType, length, precision);
		  // As in BuildColumnInfo, sizes come back as length, precision and scale; no key-length
		  // cap applies to parameters.
		  int plen = lp[0];
		  int pPrecision = lp[1];
		  int pScale = lp[2];

		  // The parameter id is the bracketed path of catalog, schema, procedure and the
		  // @-prefixed parameter name, e.g. [cat][sch][GetOrders][@id]. The stored type name is
		  // rebuilt from the code by SchemaSupport.GetTypeName, so an input of "integer" is
		  // reported by the name given for code 11.
		  return new SpParameterInfo(ordinal, "[" + catalog + "][" + schema + "][" + procedureName + "][@" + parameterName + "]", catalog, schema, 
			  procedureName, parameterName, directionEnum, dataType, plen, pPrecision, pScale,
			  true, isNullable, SchemaSupport.GetTypeName(dataType), description, extendedProperties);
	  }

  	/// <summary>
  	/// Returns an encoding code for names longer than six characters that start with "binary" in
  	/// any case. The text after the seventh character, upper-cased, selects RAW 2, STREAM 3 or
  	/// BASE64 1, and any other text still gives 1. Names that do not qualify, including plain
  	/// "binary" of exactly six characters, give 0. Example: "binary:raw" skips the separator at
  	/// index 6, reads "RAW" and gives 2.
  	/// </summary>
  	public static int GetBinaryTypeCode(String dataTypeName) {
		int length = dataTypeName.Length;

		if (length > 6 && "binary".Equals(dataTypeName.Substring(0,6), StringComparison.InvariantCultureIgnoreCase) ) {
			if (length > 7) {
				String binaryType = dataTypeName.Substring(7).ToUpper();
				if ("RAW".Equals(binaryType)) {
					return 2;
				} else if ("STREAM".Equals(binaryType)) {
					return 3;
				} else if ("BASE64".Equals(binaryType)) {
					return 1;
				}
			}
			// default type for binary columns
			return 1;
		}
		// not a binary column
		return 0;
	}

  	/// <summary>
  	/// Resolves a type name to the integer code used throughout this class. An "xs:" prefix is
  	/// dropped, and a "System." prefix is dropped with the rest lower-cased, so "System.Int32"
  	/// becomes "int32" and gives 11. Comparisons ignore case. Null gives 13, the marker
  	/// DATA_TYPE_NOT_SPECIFIED gives -99, and any name not recognised falls back to 16, the same
  	/// code as "string".
  	/// </summary>
  	public static int MapTypeNameToCode(String dataTypeName) {
		if(dataTypeName == null) {
			return 13;
		} else if (dataTypeName.StartsWith("xs:")) { // xsd
			dataTypeName = dataTypeName.Substring(3);
		} else if (dataTypeName.StartsWith("System.")) {
			dataTypeName = dataTypeName.Substring(7).ToLower();
		}
		if (StringHelper.EqualsIgnoreCase( dataTypeName, "string" ) ) {
			return 16;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "int") || StringHelper.EqualsIgnoreCase( dataTypeName, "integer") || StringHelper.EqualsIgnoreCase( dataTypeName, "int32" ) ) {
			return 11;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "long") || StringHelper.EqualsIgnoreCase( dataTypeName, "int64" ) || StringHelper.EqualsIgnoreCase( dataTypeName, "bigint" ) ) {
			return 12;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "short") || StringHelper.EqualsIgnoreCase( dataTypeName, "int16" ) ) {
			return 10;
  	}  else if (StringHelper.EqualsIgnoreCase( dataTypeName, "tinyint" ) ) {
			return 2;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "bool") || StringHelper.EqualsIgnoreCase( dataTypeName, "boolean" ) ) {
			return 3;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "float" ) || StringHelper.EqualsIgnoreCase( dataTypeName, "real" ) ) {
			return 15;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "double" ) ) {
			return 8;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "decimal") ) {
			return 7;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "datetime" ) || StringHelper.EqualsIgnoreCase( dataTypeName, "timestamp" ) ) {
			return 6;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "date" ) ) {
			return 5;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "time" ) || StringHelper.EqualsIgnoreCase( dataTypeName, "timespan" ) ) {
			return 17;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "binary" ) ) {
			return 1;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "varbinary" ) ) {
			return 1;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "longvarbinary" ) ) {
			return 1;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "uuid" ) ) {
			return 9;
		} else if (StringHelper.EqualsIgnoreCase( dataTypeName, "DATA_TYPE_NOT_SPECIFIED" ) ) {
			return -99;
		} else if (GetBinaryTypeCode(dataTypeName) > 0) {
			return 1;
  	}  else {
			return 16;
		}
	  }

  	/// <summary>
  	/// Reverses MapTypeNameToCode, but not as a round trip: aliases collapse to one name ("integer"
  	/// gives 11, which gives "int"), and codes without a case, such as 9, 13 or -99, come back as
  	/// "string".
  	/// </summary>
  	public static string MapCodeToTypeName(int dataType) {
		switch (dataType) {
		case 16:
			return ("string");
		case 11:
			return ("int");
		case 12:
			return ("long");
		case 10:
			return ("short");
		case 2:
			return ("tinyint");
		case 3:
			return ("bool");
		case 15:
			return ("float");
		case 8:
			return ("double");
		case 7:
			return ("decimal");
		case 6:
			return ("datetime");
		case 5:
			return ("date");
		case 17:
			return ("time");
		case 1:
			return ("binary");
		default:
			return ("string");
		}
	  }

	/// <summary>
	/// Built once on first use by initStringTypesIgnoreCase and only read after that.
	/// </summary>
	private static string[] m_stringTypesIgnoreCase;
	/// <summary>
	/// Returns true when the name equals a list entry, ignoring case; null or empty names return
	/// false before the list is built. Unlike MapTypeNameToCode, this strips no xs: or System.
	/// prefix, so "System.Int32" is not found here.
	/// </summary>
	public static bool IsKnownTypeName(string typeNameIgnoreCase) {
		if (StringUtil.IsNullOrEmpty(typeNameIgnoreCase)) return false;
		initStringTypesIgnoreCase();
		foreach (string s in m_stringTypesIgnoreCase) {
			if (StringUtil.EqualsIgnoreCase(s, typeNameIgnoreCase)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fills the list only while the field is still null, so later calls keep the first array.
	/// </summary>
	private static void initStringTypesIgnoreCase() {
		if (m_stringTypesIgnoreCase == null) {
			m_stringTypesIgnoreCase = (new string[] {
					"string",
					"int", "integer", "int32",
					"long", "int64", "bigint",
					"short", "int16",
					"bool", "boolean",
					"float", "real",
					"double", "decimal",
					"datetime", "timestamp", "date", "time", "timespan",
					"binary", "varbinary", "longvarbinary",
					"uuid"
			});
		}
	}

	/// <summary>
	/// Returns 6 for codes 7 and 8 and 0 for every other code; MapTypeNameToCode never produces 0
	/// as a type code.
	/// </summary>
	public static int GetNumericFallbackType(int sqlDataType) {
		if (sqlDataType == 7 ||
			sqlDataType == 8) {
			return 6;
		}
		return 0;
	  }
  	/// <summary>
  	/// The same code MapTypeNameToCode gives for "string" and for names it does not recognise.
  	/// </summary>
  	public static int GetDefaultTypeCode() {
		return 16;
	}
  	public static bool IsStringTypeCode(int sqlDataType) {
		return (sqlDataType == 16);
	  }

  	// Gets the name of the cache table corresponding to this source table.
  	public static string AsCacheTableName( string sourceTableName )
	  {
		  // Idempotent: a name SqlUtilities already sees as a cache table is returned unchanged,
		  // so a second call never gives Orders#Cache#Cache.
		  if (SqlUtilities.IsCacheTable(sourceTableName))
			  return sourceTableName;

		  return sourceTableName + CacheSuffix;
  	}

  	// Gets the name of the deleted table corresponding to this source table.
  	public static string AsDeletedTableName( string sourceTableName ) {
		// Same rule as AsCacheTableName, applied to the #Deleted suffix.
		if (SqlUtilities.IsDeletedTable(sourceTableName))
			return sourceTableName;

		return sourceTableName + DeletedSuffix;
  	}

  	// Gets the source table name from a possible cache table name.
  	public static string StripTableSuffix(string tableName) {
		// Removes at most one suffix, the one for the first SqlUtilities check that matches, by
		// cutting that suffix's length from the end; Orders#Cache gives Orders.
		if (SqlUtilities.IsCacheTable(tableName)) {
			return tableName.Substring(0, tableName.Length - CacheSuffix.Length);
		} else if (SqlUtilities.IsDeletedTable(tableName)) {
			return tableName.Substring(0, tableName.Length - DeletedSuffix.Length);
		} else if (SqlUtilities.IsTempTable(tableName)) {
			return tableName.Substring(0, tableName.Length - TempSuffix.Length);
		}

		// Runs only when no suffix matched. A non-empty TableNameDelimiter setting cuts the name
		// at its first occurrence, so with delimiter "_" the name Sales_EU gives Sales. If the
		// delimiter is not found, the name is returned unchanged.
		string catalogAndTableDelimiter = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.TableNameDelimiter, "");
		if (!catalogAndTableDelimiter.Equals("")) {
			int index = tableName.IndexOf(catalogAndTableDelimiter);
			if (index > -1) {
				return tableName.Substring(0, index);
			}
	    }
		return tableName;
	}

  	// Gets the set of pseudo columns for a table from the pseudo columns setting.
  	public static ItemList<PseudoColumnOption> FilterPseudoColumns(string valueForPseudoColsForAllTables, string tableName)
	  {
		  // Parses the whole option string on every call and keeps each entry whose table equals
		  // tableName ignoring case, or is "*", in parse order. Both kinds are added and none
		  // replaces another. Errors from ParsePseudoColumnOptions propagate to the caller.
		  ItemList<PseudoColumnOption> allPseudoCols = ParsePseudoColumnOptions(valueForPseudoColsForAllTables);
		  ItemList<PseudoColumnOption> pseudoColsForTable = new ItemList<PseudoColumnOption>();
		  foreach (PseudoColumnOption pseudoCol in allPseudoCols) {

			  // give precedence to a table-specific mapping, else to '*'
			  if (StringUtil.EqualsIgnoreCase(tableName, pseudoCol.PseudoColumnTable) || pseudoCol.PseudoColumnTable.Equals("*")) {
				  pseudoColsForTable.Add(pseudoCol); //explicit or default
			  }
		  }return pseudoColsForTable;
	  }

  	// Cols string is of the form "Tablename=col1,col2,col3-;OtherTablename=col1,col2,col3-" where '-' indicates whether to prefix
  	// Tablename could also be '*', meaning 'all tables'
  	public static ItemList<PseudoColumnOption> ParsePseudoColumnOptions(string cols)
	  {
		  // Null or empty input gives an empty list. Example: "Orders=Id,Name-" gives Id with kind
		  // Inner and Name with kind Outer, both for table Orders.
		  ItemList<PseudoColumnOption> pseudoColumns = new ItemList<PseudoColumnOption>();
		  if (StringUtil.IsNullOrEmpty(cols)) {
			  return pseudoColumns;
		  }
		  foreach (string s in StringUtil.Split(cols, true, new string(ConnectionStringSeparators)))
			  {
			  // Each ';'-separated part must split on '=' into exactly a name and a value. Any
			  // other shape rejects the whole option with a ConnectionStringException that quotes
			  // the full value.
			  string[] nameAndCols = StringHelper.Split(s, "=");
			  if (nameAndCols.Length != 2) {
				  throw ErrorFactory2.CreateException("ConnectionStringException", "Invalid value for Pseudo Columns connection option [{0}]. Expected 'name=value' pairs.", new object[]{cols});
			  }
			  // A table name of "*" ends parsing at once with a single all-columns Cross entry:
			  // entries parsed before it are kept, and later parts are never read.
			  if (nameAndCols[0].Equals("*")) {
				  PseudoColumnOption pseudoCol = new PseudoColumnOption();
				  pseudoCol.PseudoColumnName = "*";
				  pseudoCol.PseudoColumnKindValue = JoinKind.Cross;
				  pseudoCol.PseudoColumnTable = "*";
				  pseudoColumns.Add(pseudoCol);
				  return pseudoColumns;
			  }
			  foreach (string column in StringUtil.Split(nameAndCols[1], ','))
				  {
				  JoinKind prefix;
				  // The kind comes from the raw text: "*" gives Cross, a '-' anywhere gives Outer,
				  // and anything else gives Inner. The stored name then has every '-' removed, so
				  // "Na-me" is stored as Name with kind Outer.
				  if (column.Equals("*")) {
					  prefix = JoinKind.Cross;
				  } else if (column.Contains("-")) {
					  prefix= JoinKind.Outer;
				  } else {
					  prefix = JoinKind.Inner;
				  }
				  PseudoColumnOption pseudoCol = new PseudoColumnOption();
				  pseudoCol.PseudoColumnName = column.IndexOf('-') > -1 ? column.Replace("-", "") : column;
				  pseudoCol.PseudoColumnKindValue = prefix;
				  pseudoCol.PseudoColumnTable = nameAndCols[0];
				  pseudoColumns.Add(pseudoCol);
			  }
		  }return pseudoColumns;
	  }

  	// Checks the resolved metadata versus the SQL Query Select clause of a query.  If same, no need to alter the result set as the resolved metadata
  	// ordering is already proper.  Same implies also that we do not have a '*'
  	public static bool ColumnsMatchTable(ColumnInfo[] columns, ConnectionBase connection, SqlQueryStatement sqlQuery)
	  {
		  // Returns true only when every name in columns exists in the table's current metadata
		  // and the two counts are equal; three query columns against a four-column table give
		  // false. With no table or an unnamed one, tableColumns stays 0, so only an empty columns
		  // array gives true. Any exception from FindColumns or the lookups is rethrown as a
		  // MirorelException carrying the original message.
		  int numberOfColumns = columns.Length;
		  int tableColumns = 0;
		  SqlTable sqlTable = sqlQuery.GetTable();
		  if (sqlTable != null && !StringUtil.IsNullOrEmpty(sqlTable.GetName())) {
			  // get resolved columns for table
			  try {
				  ColumnInfoCollection tableResultSetMetaData = connection.FindColumns(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName());
				  for (int j = 0; j < numberOfColumns; j++) {
					  // Lookup uses ContainsKey on the column name, so whether case matters
					  // depends on ColumnInfoCollection.
					  if (!tableResultSetMetaData.ContainsKey(columns[j].GetColumnName())) {
						  // a column of the metadata is no longer available for the table
						  return false;
					  }
				  }
				  tableColumns = tableResultSetMetaData.Count();
			  } catch (Exception e) {
				  throw new MirorelException("CBaserResultSetMetadata", MailException.GetMessage(e));
			  }
		  }
		  return (numberOfColumns == tableColumns);
	  }

		/// <summary>
		/// Returns true when the query has a wildcard column. At the first wildcard found, it
		/// throws an error with code 400 if the query has any other column as well.
		/// </summary>
		public static bool HasWildcardColumn(SqlQueryStatement sqlQuery) {
			foreach (SqlColumn sqlColumn in sqlQuery.GetColumns()) {
				if (sqlColumn is SqlWildcardColumn) {
					if (sqlQuery.GetColumns().Size() > 1) { throw ErrorMessages3.CreateExceptionWithDetail(400, ErrorFactory2.Format("'*' must be the only column in the query when used.")); }
					return true;
				}
			}
			return false;
  	}

	private static bool containsColumn(string columnName, ItemList<SqlColumn> sqlColumnsList) {
		foreach (SqlColumn sqlColumn in sqlColumnsList) {
			if (StringUtil.EqualsIgnoreCase(sqlColumn.GetColumnName(), columnName)) {
				return true;
			}
		}
		return false;

  	}

  	/// <summary>
  	/// Chooses a LockMode from which descriptor files exist, checked in this order. A suffix naming
  	/// a deleted table gives None. A suffix descriptor (suffix plus .rsd) under tableName or in
  	/// dataStore gives Exclusive. A sys_tablecolumns.rsd descriptor gives Shared, a sys_data.rsd
  	/// descriptor gives None, and anything else gives Exclusive.
  	/// </summary>
  	public static LockMode ResolveMetadataSource(string tableName, ScriptRegistry dataStore, string suffix)
	  {
		  if ((suffix != null) && (suffix.Length > 0) && SqlUtilities.IsDeletedTable(suffix)) {
			  return LockMode.None;
		  }

		  string tableComponent;
		  // The file name is set before the branches because both the named and unnamed paths
		  // below test it against dataStore.
		  string tableComponentFileName = "sys_tablecolumns.rsd";
		  tableComponent = StringUtil.CombinePath(tableName, tableComponentFileName );

		  // check for an appropriate suffix first
		  if (suffix != null && suffix.Length > 0) {
			  string bar = suffix + ".rsd";
			  string cache = "";
			  // If building the path fails, cache stays empty, so only the dataStore lookup can
			  // match.
			  try {
				  cache = StringUtil.CombinePath(tableName, bar);
			  } catch (Exception e) {
				  // no file or error opening so let it fall through
			  }
			  if ((cache.Length > 0 && StringUtil.FileExists(cache) ) || dataStore.HasFile(bar)) {
				  return LockMode.Exclusive;
			  }
  		}

		// With a table name, the file under that name is tried before dataStore; without one, only
		// dataStore is checked for sys_tablecolumns.rsd.
		if (!StringUtil.IsNullOrEmpty(tableName)) {
			if (StringUtil.FileExists(tableComponent)|| dataStore.HasFile(tableComponentFileName)) {
				return LockMode.Shared;
			} else if (HasDataDescriptor(tableName, dataStore)) {
				return LockMode.None;
			}

			return LockMode.Exclusive;
		} else if (dataStore.HasFile(tableComponentFileName)) {
			return LockMode.Shared;
		} else if (HasDataDescriptor(tableName, dataStore)) {
			return LockMode.None;
		}

		return LockMode.Exclusive;
	}

  	/// <summary>
  	/// True when sys_data.rsd exists under a non-empty tableName, or when dataStore has a file of
  	/// that name.
  	/// </summary>
  	public static bool HasDataDescriptor(String tableName, ScriptRegistry dataStore) {
		String tableComponentFilePath = "sys_data.rsd";
		string tableComponent = StringUtil.CombinePath(tableName, tableComponentFilePath);
		if (!StringUtil.IsNullOrEmpty(tableName) && StringUtil.FileExists(tableComponent)) {
			return true;
		}
		return dataStore.HasFile(tableComponentFilePath);
	}

  	// Check for presence of other pseudo-columns (which can't be supported just by name)
  	public static bool IsPseudoColumnVisible(ItemList<PseudoColumnOption> pseudoCols, string columnName) {
		// An empty list gives false for every name, and names are compared ignoring case.
		foreach (PseudoColumnOption col in pseudoCols) {
			// A "*" entry (kind Cross) makes every column visible. Other entries make visible
			// only the column they name.
			if (StringUtil.EqualsIgnoreCase(col.PseudoColumnName, columnName) || col.PseudoColumnKindValue == JoinKind.Cross) {
				return true;
			}
		}
		return false;
  	}

  	/// <summary>
  	/// Requires the sys_ prefix first, then matches listed names as prefixes, ignoring case.
  	/// sys_tables_extra and sys_tables#Cache count as system tables because they start with a
  	/// listed name, while sys_other does not. Use IsSystemTableNameExact when the whole name must
  	/// match.
  	/// </summary>
  	public static bool IsSystemTableName(String tableName) {
		return StringUtil.StartsWith(tableName, SystemTablePrefix, true) &&
			(StringUtil.StartsWith(tableName, CatalogsTable, true) ||
			StringUtil.StartsWith(tableName, SchemasTable, true) ||
			StringUtil.StartsWith(tableName, TablesTable, true) ||
			StringUtil.StartsWith(tableName, ViewsTable, true) ||
			StringUtil.StartsWith(tableName, TablesViewsTable, true) ||
			StringUtil.StartsWith(tableName, TableColumnsTable, true) ||
			StringUtil.StartsWith(tableName, ViewColumnsTable, true) ||
			StringUtil.StartsWith(tableName, ProceduresTable, true) ||
			StringUtil.StartsWith(tableName, ProcedureParamsTable, true) ||
			StringUtil.StartsWith(tableName, KeyColumnsTable, true) ||
			StringUtil.StartsWith(tableName, ConnectionPropsTable, true) ||
			StringUtil.StartsWith(tableName, ConnectionPropertiesTable, true) ||
			StringUtil.StartsWith(tableName, SqlInfoTable, true) ||
			StringUtil.StartsWith(tableName, QueryStatsTable, true) ||
			StringUtil.StartsWith(tableName, SyncStatusTable, true) ||
			StringUtil.StartsWith(tableName, OptionsTable, true) ||
			StringUtil.StartsWith(tableName, IdentityTable, true) ||
			StringUtil.StartsWith(tableName, IndexesTable, true) ||
			StringUtil.StartsWith(tableName, CallTable, true) ||
			StringUtil.StartsWith(tableName, StoredProcsTable, true) ||
			StringUtil.StartsWith(tableName, SpParamsTable, true) ||
			StringUtil.StartsWith(tableName, DataTable, true) ||
			StringUtil.StartsWith(tableName, TransactionTable, true) ||
			StringUtil.StartsWith(tableName, ConnectTable, true) ||
			StringUtil.StartsWith(tableName, DisconnectTable, true) ||
			StringUtil.StartsWith(tableName, InformationTable, true) ||
			StringUtil.StartsWith(tableName, ResultSetCloseTable, true)
			);
	  }

  	// tests a single string for an sys table, ignoring case
  	public static bool IsSystemTableNameExact(String tableName) {
		// Whole-name form of IsSystemTableName over the same 27 built-in names, ignoring case;
		// sys_tables#Cache is not matched here.
		return  StringUtil.EqualsIgnoreCase(CatalogsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(SchemasTable, tableName) ||
				StringUtil.EqualsIgnoreCase(TablesTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ViewsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(TablesViewsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(TableColumnsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ViewColumnsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ProceduresTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ProcedureParamsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(KeyColumnsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ConnectionPropsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ConnectionPropertiesTable, tableName) ||
				StringUtil.EqualsIgnoreCase(SqlInfoTable, tableName) ||

				StringUtil.EqualsIgnoreCase(QueryStatsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(SyncStatusTable, tableName) ||
				StringUtil.EqualsIgnoreCase(OptionsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(IdentityTable, tableName) ||

				StringUtil.EqualsIgnoreCase(IndexesTable, tableName) ||
				StringUtil.EqualsIgnoreCase(CallTable, tableName) ||
				StringUtil.EqualsIgnoreCase(StoredProcsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(SpParamsTable, tableName) ||
				StringUtil.EqualsIgnoreCase(DataTable, tableName) ||
				StringUtil.EqualsIgnoreCase(TransactionTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ConnectTable, tableName) ||
				StringUtil.EqualsIgnoreCase(DisconnectTable, tableName) ||
				StringUtil.EqualsIgnoreCase(InformationTable, tableName) ||
				StringUtil.EqualsIgnoreCase(ResultSetCloseTable, tableName);
	  }

  	// Computes length, precision and scale for a column of the given type.
  	public static int[] ComputeColumnSizes(IDataConnection connection, int type, string length,
	  string scale, bool isKey) {
	  // Settings come from the connection's settings object when it is a ConnectionBase, and from
	  // named connection properties otherwise. Each value may be null, meaning no override. The
	  // result is returned as length, precision, scale.
	  System.Nullable<int> defaultColumnSize; 
	  System.Nullable<int> defaultDecimalPrecision;
	  System.Nullable<int> defaultDecimalScale;
	  System.Nullable<int> maxPrecision;
	  System.Nullable<int> maxKeyColumnSize;
	  if (connection is ConnectionBase) {
		  defaultColumnSize = (connection as ConnectionBase).GetSettings().DefaultColumnSize;
		  defaultDecimalPrecision = (connection as ConnectionBase).GetSettings().DefaultDecimalPrecision;
		  defaultDecimalScale = (connection as ConnectionBase).GetSettings().DefaultDecimalScale;
		  maxPrecision = (connection as ConnectionBase).GetSettings().MaxPrecision;
		  maxKeyColumnSize = (connection as ConnectionBase).GetSettings().MaxKeyColumnSize;
	  } else {
		  defaultColumnSize = connnectionPropertyAsIntegerOrNull(connection, "defaultcolumnsize");
		  defaultDecimalPrecision = connnectionPropertyAsIntegerOrNull(connection, "defaultdecimalprecision");
		  defaultDecimalScale = connnectionPropertyAsIntegerOrNull(connection, "defaultdecimalscale");
		  maxPrecision = connnectionPropertyAsIntegerOrNull(connection, "maxprecision");
		  maxKeyColumnSize = connnectionPropertyAsIntegerOrNull(connection, "MaxKeyColumnSize");
	  }

	  // -1 marks a missing length: an absent or unparsable length string leaves it, and each case
	  // below replaces it with a default.
	  int tempLength = -1;
	  int tempPrecision;
	  int tempScale = -1;
	  if (!StringUtil.IsNullOrEmpty(length)) {
		  try {
			  tempLength = Int32.Parse(length);
		  } catch (Exception e) {
			  // already set -1
		  }
	  }

	  switch (type) {
	  case 16:
		  // String code 16: the length falls back to DefaultColumnSize, then to the SchemaSupport
		  // default.
		  if (tempLength < 0) {
			  if (defaultColumnSize != null) tempLength = (int)defaultColumnSize;
			  else tempLength = SchemaSupport.GetDefaultSize(type);
		  }

		  // if isKey must pick a field size that will fit
		  if (isKey) {
			  int madKeySize;
			  // A key's length is capped by the connection's MaxKeyColumnSize, or else by the app
			  // config value with 255 as its default. For example, with no length, a default size
			  // of 2000 and a key column, the result is 255, and precision follows the length.
			  if (maxKeyColumnSize != null) madKeySize = (int)maxKeyColumnSize;
			  else madKeySize = DataAccessRegistry.AppConfig.GetConfigAsInteger(DbOptions.MaxKeyColumnSize, 255);
			  tempLength = Math.Min(madKeySize, tempLength);
		  }

		  tempPrecision = tempLength;
		  tempScale = 0;
		  break;

	  // Code 3, which MapTypeNameToCode gives for "bool": a given length also becomes the
	  // precision, and otherwise both come from SchemaSupport.
	  case 3:
		  if (tempLength < 0) {
			  tempLength = SchemaSupport.GetDefaultSize(type);

			  // always 1 char in length so set precision same as length
			  tempPrecision = SchemaSupport.GetMaxPrecision(type, tempLength);
		  } else {
			  tempPrecision = tempLength;
		  }

		  // scale has no meaning for booleans
		  tempScale = 0;
		  break;

	  case 2:
	  case 10:
	  case 11:
	  case 12:
		  // Codes 2, 10, 11 and 12, the codes for tinyint, short, int and long: a given length
		  // yields a precision one smaller, so length 10 gives precision 9.
		  if (tempLength < 0) {
			  tempLength = SchemaSupport.GetDefaultSize(type);
			  tempPrecision = SchemaSupport.GetMaxPrecision(type, tempLength);
		  } else {
			  tempPrecision = tempLength - 1;
		  }

		  // scale has no meaning for integers
		  tempScale = 0;
		  break;

	  case 7:
	  case 8:
	  case 15:

		  // Only decimal (7) uses DefaultDecimalPrecision, and only when no length was given;
		  // double and float go straight to the SchemaSupport defaults.
		  if (7 == type && tempLength < 0 && defaultDecimalPrecision != null) {
			  tempLength = (int)defaultDecimalPrecision;
		  }

		  if (tempLength < 0) {
			  tempLength = SchemaSupport.GetDefaultSize(type);
			  tempPrecision = SchemaSupport.GetMaxPrecision(type, tempLength);
		  } else {
			  tempPrecision = tempLength;
		  }

		  // MaxPrecision clamps length and precision together; a decimal length of "30" with
		  // MaxPrecision 18 gives 18 for both.
		  if (maxPrecision != null && tempPrecision > maxPrecision) {
			  tempLength = tempPrecision = (int)maxPrecision;
		  }

		  // A scale larger than the length is cut to length - 1, so scale "25" with length 18
		  // gives 17. An unparsable scale stays -1 and gets a default below.
		  if (!StringUtil.IsNullOrEmpty(scale)) {
			  try {
				  tempScale = Int32.Parse(scale);
				  if (tempScale > tempLength) {
					  tempScale = tempLength - 1;
				  }
			  } catch (Exception e) {
				  // already set -1
			  }
		  }

		  // Only decimal tries DefaultDecimalScale before the per-type SchemaSupport default.
		  if (7 == type && tempScale < 0 && (defaultDecimalScale != null)) {
			  tempScale = (int)defaultDecimalScale;
		  }

		  if (tempScale < 0) tempScale = SchemaSupport.GetDefaultScale(type);
		  break;

	  case 5:
	  case 6:
	  case 17:
		  // Date, datetime and time codes (5, 6, 17) are sized from SchemaSupport and parse scale
		  // with the same limit as the numeric case, but use no connection overrides.
		  if (tempLength < 0) {
			  tempLength = SchemaSupport.GetDefaultSize(type);
			  tempPrecision = SchemaSupport.GetMaxPrecision(type, tempLength);
		  } else {
			  tempPrecision = tempLength;
		  }

		  if (!StringUtil.IsNullOrEmpty(scale)) {
			  try {
				  tempScale = Int32.Parse(scale);
				  if (tempScale > tempLength) {
					  tempScale = tempLength - 1;
				  }
			  } catch (Exception e) {
				  // already set -1
			  }
		  }

		  if (tempScale < 0) tempScale = SchemaSupport.GetDefaultScale(type);
		  break;

	  case 1:
		  // Binary code 1: only length and precision are set, and scale is always 0.
		  if (tempLength < 0) {
			  tempLength = SchemaSupport.GetDefaultSize(type);
			  tempPrecision = SchemaSupport.GetMaxPrecision(type, tempLength);
		  } else {
			  tempPrecision = tempLength;
		  }
		  tempScale = 0;
		  break;

	  default:
		  // Nondescript type; default to STRING treatment
		  if (tempLength < 0) {
			  // Codes without a case, such as 9 or 13, are sized from SchemaSupport with scale 0,
			  // without the DefaultColumnSize fallback or key cap that code 16 gets.
			  tempLength = SchemaSupport.GetDefaultSize(type);
			  tempPrecision = SchemaSupport.GetMaxPrecision(type, tempLength);
		  } else {
			  tempPrecision = tempLength;
		  }
		  tempScale = 0;
	  break;
	  }

	  // Final sanity checks
	  if (tempPrecision > tempLength) tempPrecision = tempLength;
	  // Together with the line above, this ensures that for every type, scale is no larger than
	  // precision and precision is no larger than length.
	  if (tempScale > tempPrecision) tempScale = tempPrecision;

  	  return new int[]{tempLength, tempPrecision, tempScale};
	  }

  	//deep copying methods
  	internal static SpParameterInfo[] CloneSpParameters(SpParameterInfo[] extSpParamArray) {
		// Copies element by element through each item's Clone, so the new array holds whatever
		// Clone returns. A null array or null entry throws NullReferenceException.
		SpParameterInfo[] spParamDefArrayCopy = new SpParameterInfo[extSpParamArray.Length];
		for (int i = 0; i < extSpParamArray.Length; i++) {
			spParamDefArrayCopy[i] = extSpParamArray[i].Clone();
		}
		return spParamDefArrayCopy;
	}

  	/// <summary>
  	/// Same element-wise Clone copy as CloneSpParameters, for column definitions.
  	/// </summary>
  	internal static ColumnInfo[] CloneColumns(ColumnInfo[] inputRSDArray) {
		ColumnInfo[] rsdArrayCopy = new ColumnInfo[inputRSDArray.Length];
		for (int i = 0; i < inputRSDArray.Length; i++) {
			rsdArrayCopy[i] = inputRSDArray[i].Clone();
		}
		return rsdArrayCopy;
	}
  	/// <summary>
  	/// Same element-wise Clone copy, for index definitions.
  	/// </summary>
  	internal static IndexInfo[] CloneIndexes(IndexInfo[] inputRSIArray) {
		IndexInfo[] rsiArrayCopy = new IndexInfo[inputRSIArray.Length];
		for (int i = 0; i < inputRSIArray.Length; i++) {
			rsiArrayCopy[i] = inputRSIArray[i].Clone();
		}
		return rsiArrayCopy;
	}
  	/// <summary>
  	/// Same element-wise Clone copy, for schema definitions.
  	/// </summary>
  	internal static SchemaInfo[] CloneSchemas(SchemaInfo[] inputSchArray) {
		SchemaInfo[] schArrayCopy = new SchemaInfo[inputSchArray.Length];
		for (int i = 0; i < inputSchArray.Length; i++) {
			schArrayCopy[i] = inputSchArray[i].Clone();
		}
		return schArrayCopy;
	}

  	/// <summary>
  	/// Accepts a selected column name if it is null or empty, if after stripAlias it is a
  	/// server-defined column, or if it matches a schema-defined name. A schema name of "*" accepts
  	/// everything, a trailing '*' accepts any name starting with the rest ignoring case (Address
  	/// matches Addr*), and otherwise the names must be equal ignoring case. Any other name throws a
  	/// QueryException that names the column and the table.
  	/// </summary>
  	public static void ValidateQueryColumn(string name, ColumnInfoCollection ServerDefinedColumns, ColumnInfoCollection SchemaDefinedColumns, string tableName) {
		if(name == null || name.Length <= 0) {return;}
		// Stripping happens before both lookups, so Orders.Id is checked as Id, and Id#Cache as
		// Id.
		name = stripAlias(name);

		//return if the server could return this pseudocolumn
		if(ServerDefinedColumns.ContainsKey(name)) {return;}

		//return if the user-defined source pseudocolumns match the selectedColumn
		for(int n = 0; n < SchemaDefinedColumns.Count(); n++) {
			string user_col = SchemaDefinedColumns.ColumnNameAt(n);
			// Null entries in the schema collection are skipped.
			if(user_col != null)
			{
				if ("*".Equals(user_col)) {
					return;
				} else if (user_col.EndsWith("*")) {
					string rootname = user_col.ToLower().Substring(0, user_col.Length - 1);
					if (name.ToLower().StartsWith(rootname)) {
						return;
					}
				}

				if (StringUtil.EqualsIgnoreCase(name, user_col))
				{
					return;
				}
			}
		}

		//we reach here only if we cannot validate the requested metadata
		throw ErrorFactory2.CreateException("QueryException", "Unrecognized column [{0}] in query for table [{1}].", new object[]{name, tableName});
	}

	/// <summary>
	/// '#' is checked first, and everything from the last '#' is dropped while any table prefix
	/// stays: T.Col#x gives T.Col. Only names without '#' lose the part up to the last '.', so
	/// T.Col gives Col.
	/// </summary>
	private static string stripAlias(string name) {
		// strip #Cache + alias
		int pos = name.LastIndexOf('#');
		if (pos > -1) return name.Substring(0, pos);

		// strip table prefix
		pos = name.LastIndexOf('.');
		if (pos > -1) return name.Substring(pos + 1);

		// just use the name
		return name;
	}

	/// <summary>
	/// Reads a connection property as an integer. A missing or empty value, or any exception while
	/// parsing, gives null, which ComputeColumnSizes treats as no override.
	/// </summary>
	private static int? connnectionPropertyAsIntegerOrNull(IDataConnection connection, string propertyName) {
		string val = connection.GetConnectionProperty(propertyName);
		if (!StringUtil.IsNullOrEmpty(val)) {
			try {
				return StringUtil.ParseInteger(val, 0); //best-effort
			} catch (Exception e) {
				// no biggie
			}
		}
		return null;
	}
}
}
