/*
 * Supplies the column layouts of the schema collections as shared static FormulaColumnInfo arrays,
 * each entry pairing an output column name with a source expression, a type code and sometimes a
 * formula object. Static fields initialize in textual order, so the formula instances sit above
 * the arrays that use them, and ColumnsSchemaFields sits above ViewColumnsSchemaFields, which
 * copies it. The methods copy result sets into DataTables, build a schema table from column
 * metadata, and translate type codes into CLR types, sizes and names. GetNamedValue is what the
 * formula objects call to read a value from a result set.
 */
namespace App.Messaging
{
    using EvdeFen.Sql;
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Helper class containing common Schema for both SchemaTable and Schema.
    /// </summary>
    internal class SchemaSupport
    {
        // FORMULAS

        private static IFormula directionFormula = new DirectionFormula();

        /// <summary>
        /// One shared formula instance serves each derived column. These fields must stay above
        /// every array initializer, because static initializers run top to bottom and an array
        /// built earlier would capture null.
        /// </summary>
        private static IFormula tableTypeFormula = new TableTypeFormula();

        private static IFormula numericPrecisionFormula = new NumericPrecisionFormula();

        private static IFormula numericScaleFormula = new NumericScaleFormula();

        private static IFormula temporalPrecisionFormula = new TemporalPrecisionFormula();

        private static IFormula exactNumericPrecisionFormula = new ExactNumericPrecisionFormula();

        private static IFormula numericScaleLenientFormula = new NumericScaleLenientFormula();

        private static IFormula dateTimePrecisionFormula = new DateTimePrecisionFormula();

        private static IFormula characterLengthFormula = new CharacterLengthFormula();

        private static IFormula characterSetFormula = new CharacterSetFormula();

        // PUBLIC CONSTANTS

        internal const string TrueText = "TRUE";

        /// <summary>
        /// FalseText doubles as a source expression in ColumnsSchemaFields, giving IsLong,
        /// IsRowVersion and IsExpression a fixed FALSE for every column.
        /// </summary>
        internal const string FalseText = "FALSE";

        /// <summary>
        /// The names from here down to MinimumScaleProperty form the columns of
        /// DataTypesSchemaFields. CollectionName and the three Restriction names below them form
        /// RestrictionsSchemaFields.
        /// </summary>
        internal static readonly string TypeNameProperty = "TypeName";

        internal static readonly string ProviderDbTypeProperty = "ProviderDbType";

        /// <summary>
        /// Copying a Field constant that is declared further down is fine here, since const values
        /// are fixed at compile time and are not subject to static initialization order.
        /// </summary>
        internal static readonly string ColumnSizeProperty = SchemaSupport.ColumnSizeField;

        internal static readonly string CreateFormatProperty = "CreateFormat";

        internal static readonly string CreateParametersProperty = "CreateParameters";

        internal static readonly string DataTypeProperty = SchemaSupport.DataTypeField;

        internal static readonly string IsAutoIncrementableProperty = "IsAutoIncrementable";

        internal static readonly string IsBestMatchProperty = "IsBestMatch";

        internal static readonly string IsCaseSensitiveProperty = "IsCaseSensitive";

        internal static readonly string IsConcurrencyTypeProperty = "IsConcurrencyType";

        internal static readonly string IsFixedLengthProperty = "IsFixedLength";

        internal static readonly string IsFixedPrecisionScaleProperty = "IsFixedPrecisionScale";

        internal static readonly string IsLiteralSupportedProperty = "IsLiteralSupported";

        internal static readonly string IsLongProperty = SchemaSupport.IsLongField;

        internal static readonly string IsNullableProperty = SchemaSupport.IsNullableField;

        internal static readonly string IsSearchableProperty = "IsSearchable";

        internal static readonly string IsSearchableWithLikeProperty = "IsSearchableWithLike";

        internal static readonly string IsUnsignedProperty = "IsUnsigned";

        internal static readonly string LiteralPrefixProperty = "LiteralPrefix";

        internal static readonly string LiteralSuffixProperty = "LiteralSuffix";

        internal static readonly string MaximumScaleProperty = "MaximumScale";

        internal static readonly string MinimumScaleProperty = "MinimumScale";

        internal static readonly string CollectionNameProperty = SchemaSupport.CollectionNameField;

        internal static readonly string RestrictionNameProperty = "RestrictionName";

        internal static readonly string RestrictionDefaultProperty = "RestrictionDefault";

        internal static readonly string RestrictionNumberProperty = "RestrictionNumber";

        internal const string UnicodeText = "UNICODE";

        /// <summary>
        /// These three texts are the same strings that DirectionFormula returns for PARAMETER_MODE.
        /// </summary>
        internal const string InDirectionText = "IN";

        internal const string OutDirectionText = "OUT";

        internal const string InOutDirectionText = "INOUT";

        internal const string TableCatKey = "TABLE_CAT";

        internal const string TableSchemKey = "TABLE_SCHEM";

        internal const string TableCatalogKey = "TABLE_CATALOG";

        internal const string TableSchemaKey = "TABLE_SCHEMA";

        internal const string TableNameKey = "TABLE_NAME";

        internal const string TableTypeKey = "TABLE_TYPE";

        /// <summary>
        /// Four-argument entries pair the output name with the source expression it is read from,
        /// and TABLE_TYPE also passes through tableTypeFormula. All four share the value 255 and
        /// code 16, which GetClrType maps to string.
        /// </summary>
        internal static FormulaColumnInfo[] TablesSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.TableCatalogKey, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableSchemaKey, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableNameKey, "TableName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableTypeKey, "TableType", 255, 16, SchemaSupport.tableTypeFormula)
            };

        internal const string TableCatalogColumn = "TABLE_CATALOG";

        internal const string TableSchemaColumn = "TABLE_SCHEMA";

        internal const string TableNameColumn = "TABLE_NAME";

        internal const string CheckOptionKey = "CHECK_OPTION";

        internal const string IsUpdateableKey = "IS_UPDATEABLE";

        /// <summary>
        /// Source expressions may be quoted literals or CASE expressions, so CHECK_OPTION is the
        /// text NONE on every row and IS_UPDATEABLE is YES only when IsUpdateable is true.
        /// </summary>
        internal static FormulaColumnInfo[] ViewsSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.TableCatalogKey, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableSchemaKey, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableNameKey, "TableName", 255, 16), new FormulaColumnInfo(SchemaSupport.CheckOptionKey, "'NONE'", 255, 16), new FormulaColumnInfo(SchemaSupport.IsUpdateableKey, "CASE WHEN IsUpdateable = true THEN 'YES' ELSE 'NO' END", 10, 16)
            };

        internal const string SpecificCatalogKey = "SPECIFIC_CATALOG";

        internal const string SpecificSchemaKey = "SPECIFIC_SCHEMA";

        internal const string SpecificNameKey = "SPECIFIC_NAME";

        internal const string RoutineCatalogKey = "ROUTINE_CATALOG";

        internal const string RoutineSchemaKey = "ROUTINE_SCHEMA";

        internal const string RoutineNameKey = "ROUTINE_NAME";

        internal const string RoutineTypeKey = "ROUTINE_TYPE";

        internal const string SpecificCatalogColumn = "SPECIFIC_CATALOG";

        internal const string SpecificSchemaColumn = "SPECIFIC_SCHEMA";

        internal const string SpecificNameColumn = "SPECIFIC_NAME";

        internal const string OrdinalPositionKey = "ORDINAL_POSITION";

        internal const string ParameterModeKey = "PARAMETER_MODE";

        internal const string ParameterNameKey = "PARAMETER_NAME";

        internal const string DataTypeKey = "DATA_TYPE";

        internal const string CharMaxLengthKey = "CHARACTER_MAXIMUM_LENGTH";

        internal const string CharSetNameKey = "CHARACTER_SET_NAME";

        internal const string NumericPrecisionKey = "NUMERIC_PRECISION";

        internal const string NumericScaleKey = "NUMERIC_SCALE";

        internal const string DateTimePrecisionKey = "DATETIME_PRECISION";

        internal const string ProcedureDescriptionKey = "PROCEDURE_DESCRIPTION";

        internal const string ProviderTypeKey = "PROVIDER_TYPE";

        internal const string ProcedureCatalogKey = "PROCEDURE_CATALOG";

        internal const string ProcedureSchemaKey = "PROCEDURE_SCHEMA";

        internal const string ProcedureNameKey = "PROCEDURE_NAME";

        internal const string IndexCatalogKey = "INDEX_CATALOG";

        internal const string IndexSchemaKey = "INDEX_SCHEMA";

        internal const string IndexTableNameKey = "TABLE_NAME";

        internal const string IndexNameKey = "INDEX_NAME";

        internal const string UniqueKey = "UNIQUE";

        internal const string PrimaryKeyText = "PRIMARY";

        internal const string TypeKey = "TYPE";

        internal const string CommentKey = "COMMENT";

        internal const string IndexCatalogColumn = "INDEX_CATALOG";

        internal const string IndexSchemaColumn = "INDEX_SCHEMA";

        /// <summary>
        /// Three-argument entries carry no source expression; BuildColumnsSchema turns each one
        /// into a column of its schema table and fills it by name. The last three entries,
        /// ORDINAL_POSITION, TABLE_NAME and COLUMN_NAME, exist so the rows it builds can set those
        /// keys. SystemDataType and DataType carry code 1001, which GetClrType maps to System.Type.
        /// </summary>
        internal static FormulaColumnInfo[] ColumnMetadataFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.IdField, 255, 16), new FormulaColumnInfo(SchemaSupport.ColumnNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.ColumnOrdinalField, 255, 11), new FormulaColumnInfo(SchemaSupport.OrdinalField, 255, 11), new FormulaColumnInfo(SchemaSupport.TableNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseServerNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseSchemaNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseCatalogNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseTableNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseColumnNameField, 255, 16),
                new FormulaColumnInfo(SchemaSupport.IsDbGeneratedField, 255, 3), new FormulaColumnInfo(SchemaSupport.ColumnSizeField, 255, 11), new FormulaColumnInfo(SchemaSupport.IsLongField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsKeyField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsRowVersionField, 255, 3), new FormulaColumnInfo(SchemaSupport.SystemDataTypeField, 255, 1001), new FormulaColumnInfo(SchemaSupport.DataTypeField, 255, 1001), new FormulaColumnInfo(IsNullableField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsExpressionField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsHiddenField, 255, 3),
                new FormulaColumnInfo(SchemaSupport.IsReadOnlyField, 255, 3), new FormulaColumnInfo(SchemaSupport.DescriptionField, 255, 16), new FormulaColumnInfo(SchemaSupport.IsAutoIncrementField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsUniqueField, 255, 3), new FormulaColumnInfo(SchemaSupport.NonVersionedProviderTypeField, 255, 11), new FormulaColumnInfo(SchemaSupport.AllowDbNullField, 255, 3), new FormulaColumnInfo(SchemaSupport.ProviderTypeField, 255, 11), new FormulaColumnInfo(SchemaSupport.NumericScaleField, 255, 11), new FormulaColumnInfo(SchemaSupport.NumericPrecisionField, 255, 11), new FormulaColumnInfo(SchemaSupport.CompactDataTypeField, 255, 16),
                new FormulaColumnInfo(SchemaSupport.OrdinalPositionKey, 255, 11),
                new FormulaColumnInfo(SchemaSupport.TableNameKey, 255, 16), new FormulaColumnInfo(SchemaSupport.ColumnNameKey, 255, 16)
            };

        internal const string IndexNameColumn = "INDEX_NAME";

        internal const string IndexTableNameColumn = "TABLE_NAME";

        internal const string ColumnNameKey = "COLUMN_NAME";

        internal const string IndexOrdinalKey = "ORDINAL_POSITION";

        internal const string SortOrderKey = "SORT_ORDER";

        internal const string ConstraintCatalogKey = "CONSTRAINT_CATALOG";

        internal const string ConstraintSchemaKey = "CONSTRAINT_SCHEMA";

        internal const string ConstraintNameKey = "CONSTRAINT_NAME";

        /// <summary>
        /// The foreign-key table keys repeat the text of TableCatalogKey, TableSchemaKey and
        /// TableNameKey. A DataTable can therefore hold only one column for each such pair, since
        /// column names must be unique.
        /// </summary>
        internal const string FkTableCatalogKey = "TABLE_CATALOG";

        internal const string FkTableSchemaKey = "TABLE_SCHEMA";

        internal const string FkTableNameKey = "TABLE_NAME";

        internal const string ConstraintTypeKey = "CONSTRAINT_TYPE";

        internal const string IsDeferrableKey = "IS_DEFERRABLE";

        internal const string InitiallyDeferredKey = "INITIALLY_DEFERRED";

        /// <summary>
        /// ORDINAL_POSITION is computed as Ordinal + 1, so the first column's ordinal 0 is reported
        /// as 1, and IS_NULLABLE and AllowDBNull turn IsNullable = 1 into YES. Five entries pass
        /// through a formula object: character length, numeric precision, numeric scale, datetime
        /// precision and character set. IsUnique reads IsKey, and several flags take FalseText as a
        /// fixed FALSE.
        /// </summary>
        internal static FormulaColumnInfo[] ColumnsSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.TableCatalogKey, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableSchemaKey, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.TableNameKey, "TableName", 255, 16), new FormulaColumnInfo(SchemaSupport.ColumnsColumnNameKey, SchemaSupport.ColumnNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.OrdinalPositionKey, "CAST(EXPR(Ordinal + 1) AS INT)", 255, 11), new FormulaColumnInfo(SchemaSupport.ColumnDefaultKey, "''", 255, 16), new FormulaColumnInfo(SchemaSupport.IsNullableKey, "CASE WHEN IsNullable = 1 THEN 'YES' ELSE 'NO' END", 255, 16), new FormulaColumnInfo(SchemaSupport.DataTypeKey, "DataTypeName", 255, 16), new FormulaColumnInfo(SchemaSupport.CharMaxLengthKey, "Length", 255, 11, SchemaSupport.characterLengthFormula), new FormulaColumnInfo(SchemaSupport.NumericPrecisionKey, SchemaSupport.NumericPrecisionField, 255, 11, SchemaSupport.numericPrecisionFormula),
                new FormulaColumnInfo(SchemaSupport.NumericScaleKey, SchemaSupport.NumericScaleField, 255, 11, SchemaSupport.numericScaleFormula), new FormulaColumnInfo(SchemaSupport.DateTimePrecisionKey, "0", 255, 11, SchemaSupport.temporalPrecisionFormula), new FormulaColumnInfo(SchemaSupport.CharSetNameKey, "''", 255, 16, SchemaSupport.characterSetFormula), new FormulaColumnInfo(SchemaSupport.ColumnCommentKey, SchemaSupport.DescriptionField, 255, 16), new FormulaColumnInfo(SchemaSupport.IsKeyKey, SchemaSupport.IsKeyField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsReadOnlyKey, SchemaSupport.IsReadOnlyField, 255, 3), new FormulaColumnInfo(SchemaSupport.ProviderTypeKey, SchemaSupport.DataTypeField, 255, 1001), new FormulaColumnInfo(SchemaSupport.TableNameField, SchemaSupport.TableNameField, 255, 16),
                new FormulaColumnInfo(SchemaSupport.ColumnNameField, SchemaSupport.ColumnNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.ColumnOrdinalField, SchemaSupport.OrdinalField, 255, 11), new FormulaColumnInfo(SchemaSupport.BaseServerNameField, SchemaSupport.BaseServerNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseSchemaNameField, SchemaSupport.BaseSchemaNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseCatalogNameField, SchemaSupport.BaseCatalogNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseTableNameField, SchemaSupport.BaseTableNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.BaseColumnNameField, SchemaSupport.BaseColumnNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.IsAutoIncrementField, "CAST(IsAutoIncrement AS BOOL)", 255, 3), new FormulaColumnInfo(SchemaSupport.ColumnSizeField, "Length", 255, 11), new FormulaColumnInfo(SchemaSupport.IsUniqueField, SchemaSupport.IsKeyField, 255, 3),
                new FormulaColumnInfo(SchemaSupport.IsLongField, SchemaSupport.FalseText, 255, 3), new FormulaColumnInfo(SchemaSupport.IsKeyField, SchemaSupport.IsKeyField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsRowVersionField, SchemaSupport.FalseText, 255, 3), new FormulaColumnInfo(SchemaSupport.DataTypeField, SchemaSupport.DataTypeField, 255, 1001), new FormulaColumnInfo(SchemaSupport.NonVersionedProviderTypeField, SchemaSupport.DataTypeField, 255, 1001), new FormulaColumnInfo(SchemaSupport.AllowDbNullField, "CASE WHEN IsNullable = 1 THEN 'YES' ELSE 'NO' END", 255, 3), new FormulaColumnInfo(SchemaSupport.ProviderTypeField, SchemaSupport.DataTypeField, 255, 1001), new FormulaColumnInfo(SchemaSupport.IsExpressionField, SchemaSupport.FalseText, 255, 3), new FormulaColumnInfo(SchemaSupport.IsHiddenField, SchemaSupport.IsHiddenField, 255, 3), new FormulaColumnInfo(SchemaSupport.IsReadOnlyField, SchemaSupport.IsReadOnlyField, 255, 3),
                new FormulaColumnInfo(SchemaSupport.DescriptionField, SchemaSupport.DescriptionField, 255, 16), new FormulaColumnInfo(SchemaSupport.CompactDataTypeField, SchemaSupport.DataTypeField, 255, 11), new FormulaColumnInfo(SchemaSupport.NumericScaleField, SchemaSupport.NumericScaleField, 255, 11), new FormulaColumnInfo(SchemaSupport.NumericPrecisionField, SchemaSupport.NumericPrecisionField, 255, 11)
            };

        /// <summary>
        /// The SPECIFIC and ROUTINE columns read the same three sources, so each pair holds equal
        /// values on every row.
        /// </summary>
        internal static FormulaColumnInfo[] ProceduresSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.SpecificCatalogColumn, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.SpecificSchemaColumn, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.SpecificNameColumn, "ProcedureName", 255, 16), new FormulaColumnInfo(SchemaSupport.RoutineCatalogKey, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.RoutineSchemaKey, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.RoutineNameKey, "ProcedureName", 255, 16), new FormulaColumnInfo(SchemaSupport.RoutineTypeKey, "ProcedureType", 255, 16)
            };

        /// <summary>
        /// PARAMETER_MODE reads Direction through directionFormula, which turns the numeric code
        /// into IN, OUT or INOUT. Numeric precision, numeric scale and datetime precision pass
        /// through their own formula objects, which differ from the ones ColumnsSchemaFields uses.
        /// </summary>
        internal static FormulaColumnInfo[] ProcedureParametersSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.SpecificCatalogColumn, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.SpecificSchemaColumn, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.SpecificNameColumn, "ProcedureName", 255, 16), new FormulaColumnInfo(SchemaSupport.OrdinalPositionKey, SchemaSupport.OrdinalField, 255, 16), new FormulaColumnInfo(SchemaSupport.ParameterModeKey, "Direction", 255, 16, SchemaSupport.directionFormula), new FormulaColumnInfo(SchemaSupport.ParameterNameKey, SchemaSupport.ColumnNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.DataTypeKey, "DataTypeName", 255, 16), new FormulaColumnInfo(SchemaSupport.CharMaxLengthKey, "Length", 255, 11), new FormulaColumnInfo(SchemaSupport.CharSetNameKey, "''", 255, 16, SchemaSupport.characterSetFormula), new FormulaColumnInfo(SchemaSupport.NumericPrecisionKey, SchemaSupport.NumericPrecisionField, 255, 11, SchemaSupport.exactNumericPrecisionFormula),
                new FormulaColumnInfo(SchemaSupport.NumericScaleKey, "NumbericScale", 255, 11, SchemaSupport.numericScaleLenientFormula), new FormulaColumnInfo(SchemaSupport.DateTimePrecisionKey, "''", 255, 11, SchemaSupport.dateTimePrecisionFormula), new FormulaColumnInfo(SchemaSupport.ProcedureDescriptionKey, SchemaSupport.DescriptionField, 255, 16), new FormulaColumnInfo(SchemaSupport.ProviderTypeKey, SchemaSupport.DataTypeField, 255, 1001)
            };

        /// <summary>
        /// UNIQUE reads IsUnique and PRIMARY reads IsPrimary, both with code 3, which GetClrType
        /// maps to bool. COMMENT is always empty text.
        /// </summary>
        internal static FormulaColumnInfo[] IndexesSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.IndexCatalogKey, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.IndexSchemaKey, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.IndexNameKey, "IndexName", 255, 16), new FormulaColumnInfo(SchemaSupport.IndexTableNameColumn, SchemaSupport.TableNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.UniqueKey, SchemaSupport.IsUniqueField, 255, 3), new FormulaColumnInfo(SchemaSupport.PrimaryKeyText, "IsPrimary", 255, 3), new FormulaColumnInfo(SchemaSupport.TypeKey, SchemaSupport.TypeField, 255, 10), new FormulaColumnInfo(SchemaSupport.CommentKey, "''", 255, 16)
            };

        /// <summary>
        /// ORDINAL_POSITION adds one to Ordinal_Position, so a stored 0 is reported as 1.
        /// </summary>
        internal static FormulaColumnInfo[] IndexColumnsSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.IndexCatalogColumn, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.IndexSchemaColumn, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.IndexNameColumn, "IndexName", 255, 16), new FormulaColumnInfo(SchemaSupport.IndexTableNameColumn, SchemaSupport.TableNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.ColumnNameKey, SchemaSupport.ColumnNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.IndexOrdinalKey, "CAST(EXPR(Ordinal_Position + 1) AS INT)", 255, 11), new FormulaColumnInfo(SchemaSupport.SortOrderKey, "SortOrder", 255, 16)
            };

        /// <summary>
        /// Only the constraint name and the table columns come from the source. The constraint
        /// catalog and schema are empty, CONSTRAINT_TYPE is always FOREIGN KEY, and both deferral
        /// flags are always NO.
        /// </summary>
        internal static FormulaColumnInfo[] ForeignKeysSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.ConstraintCatalogKey, "''", 255, 16), new FormulaColumnInfo(SchemaSupport.ConstraintSchemaKey, "''", 255, 16), new FormulaColumnInfo(SchemaSupport.ConstraintNameKey, "ForeignKeyName", 255, 16), new FormulaColumnInfo(SchemaSupport.FkTableCatalogKey, "CatalogName", 255, 16), new FormulaColumnInfo(SchemaSupport.FkTableSchemaKey, "SchemaName", 255, 16), new FormulaColumnInfo(SchemaSupport.FkTableNameKey, SchemaSupport.TableNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.ConstraintTypeKey, "'FOREIGN KEY'", 255, 16), new FormulaColumnInfo(SchemaSupport.IsDeferrableKey, "'NO'", 255, 16), new FormulaColumnInfo(SchemaSupport.InitiallyDeferredKey, "'NO'", 255, 16)
            };

        /// <summary>
        /// CollectionNameField also supplies CollectionNameProperty, so the Collections and
        /// Restrictions layouts share the CollectionName column name.
        /// </summary>
        internal const string CollectionNameField = "CollectionName";

        internal const string NumberOfRestrictionsField = "NumberOfRestrictions";

        internal const string NumberOfIdentifierPartsField = "NumberOfIdentifierParts";

        internal const string ColumnsTableCatalogKey = "TABLE_CATALOG";

        internal const string ColumnsTableSchemaKey = "TABLE_SCHEMA";

        internal const string ColumnsTableNameKey = "TABLE_NAME";

        internal const string ColumnsColumnNameKey = "COLUMN_NAME";

        internal const string ColumnsOrdinalKey = "ORDINAL_POSITION";

        internal const string ColumnDefaultKey = "COLUMN_DEFAULT";

        internal const string IsNullableKey = "IS_NULLABLE";

        internal const string ColumnsDataTypeKey = "DATA_TYPE";

        internal const string ColumnsCharMaxLengthKey = "CHARACTER_MAXIMUM_LENGTH";

        internal const string ColumnsNumericPrecisionKey = "NUMERIC_PRECISION";

        internal const string ColumnsNumericScaleKey = "NUMERIC_SCALE";

        internal const string ColumnsDateTimePrecisionKey = "DATETIME_PRECISION";

        internal const string ColumnsCharSetNameKey = "CHARACTER_SET_NAME";

        internal const string ColumnCommentKey = "COLUMN_COMMENT";

        internal const string IsKeyKey = "IS_KEY";

        internal const string IsReadOnlyKey = "IS_READONLY";

        internal const string ColumnsProviderTypeKey = "PROVIDER_TYPE";

        /// <summary>
        /// The Field names from here on name the columns of the schema table built by
        /// BuildColumnsSchema. They also appear as source expressions in ColumnsSchemaFields.
        /// </summary>
        internal const string ColumnNameField = "ColumnName";

        internal const string ColumnOrdinalField = "ColumnOrdinal";

        internal const string TableNameField = "TableName";

        internal const string ColumnSizeField = "ColumnSize";

        internal const string IsLongField = "IsLong";

        internal const string IsKeyField = "IsKey";

        internal const string IsRowVersionField = "IsRowVersion";

        internal const string DataTypeField = "DataType";

        internal const string IsExpressionField = "IsExpression";

        internal const string IsHiddenField = "IsHidden";

        internal const string IsReadOnlyField = "IsReadOnly";

        internal const string DescriptionField = "Description";

        internal const string IsAutoIncrementField = "IsAutoIncrement";

        internal const string IsUniqueField = "IsUnique";

        internal const string NonVersionedProviderTypeField = "NonVersionedProviderType";

        internal const string AllowDbNullField = "AllowDBNull";

        internal const string ProviderTypeField = "ProviderType";

        internal const string CompactDataTypeField = "CompactDataType";

        internal const string BaseServerNameField = "BaseServerName";

        internal const string BaseSchemaNameField = "BaseSchemaName";

        internal const string BaseCatalogNameField = "BaseCatalogName";

        internal const string BaseTableNameField = "BaseTableName";

        internal const string BaseColumnNameField = "BaseColumnName";

        internal const string NumericScaleField = "NumericScale";

        internal const string NumericPrecisionField = "NumericPrecision";

        internal const string IdField = "Id";

        internal const string OrdinalField = "Ordinal";

        internal const string IsDbGeneratedField = "IsDBGenerated";

        internal const string SystemDataTypeField = "SystemDataType";

        internal const string IsNullableField = "IsNullable";

        internal const string ReferencedColumnNameField = "ReferencedColumnName";

        internal const string IsOwnedByDbField = "IsOwnedByDB";

        internal const string PropertiesField = "Properties";

        internal const string ReferencesField = "References";

        internal const string IsForeignKeyField = "IsForeignKey";

        internal const string ReferencedTableNameField = "ReferencedTableName";

        internal const string ViewNameKey = "VIEW_NAME";

        internal const string ReservedWordField = "ReservedWord";

        internal const string NameField = "Name";

        internal const string ShortDescriptionField = "ShortDescription";

        internal const string TypeField = "Type";

        internal const string ValuesField = "Values";

        internal const string DefaultField = "Default";

        internal const string CategoryField = "Category";

        internal const string RequiredField = "Required";

        internal const string ValueField = "Value";

        internal const string VisibleField = "Visible";

        internal static string SchemaTableName = "SchemaTable";

        internal static ColumnOrdinalComparer SchemaCollectionProvider = new ColumnOrdinalComparer();

        /// <summary>
        /// The Collections and Restrictions layouts name only columns and codes, with no source
        /// expressions.
        /// </summary>
        internal static FormulaColumnInfo[] CollectionsSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.CollectionNameField, 255, 16), new FormulaColumnInfo(SchemaSupport.NumberOfRestrictionsField, 255, 11), new FormulaColumnInfo(SchemaSupport.NumberOfIdentifierPartsField, 255, 11)
            };

        internal static FormulaColumnInfo[] RestrictionsSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(CollectionNameProperty, 255, 16), new FormulaColumnInfo(RestrictionNameProperty, 255, 16), new FormulaColumnInfo(RestrictionDefaultProperty, 255, 16), new FormulaColumnInfo(RestrictionNumberProperty, 255, 11)
            };

        /// <summary>
        /// Each configuration column is read from a source with the same name as its output.
        /// </summary>
        internal static FormulaColumnInfo[] ConfigurationSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.NameField, SchemaSupport.NameField, 255, 16), new FormulaColumnInfo(SchemaSupport.ShortDescriptionField, SchemaSupport.ShortDescriptionField, 255, 16), new FormulaColumnInfo(SchemaSupport.TypeField, SchemaSupport.TypeField, 255, 16), new FormulaColumnInfo(SchemaSupport.ValuesField, SchemaSupport.ValuesField, 255, 16), new FormulaColumnInfo(SchemaSupport.DefaultField, SchemaSupport.DefaultField, 255, 16), new FormulaColumnInfo(SchemaSupport.CategoryField, SchemaSupport.CategoryField, 255, 16), new FormulaColumnInfo(SchemaSupport.RequiredField, SchemaSupport.RequiredField, 255, 16), new FormulaColumnInfo(SchemaSupport.ValueField, SchemaSupport.ValueField, 255, 16), new FormulaColumnInfo(SchemaSupport.VisibleField, SchemaSupport.VisibleField, 255, 16)
            };

        internal static FormulaColumnInfo[] ReservedWordsSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(SchemaSupport.ReservedWordField, 255, 16)
            };

        internal static FormulaColumnInfo[] DataTypesSchemaFields = new FormulaColumnInfo[] {
                new FormulaColumnInfo(TypeNameProperty, 255, 16), new FormulaColumnInfo(ProviderDbTypeProperty, 255, 11), new FormulaColumnInfo(ColumnSizeProperty, 255, 11), new FormulaColumnInfo(CreateFormatProperty, 255, 16), new FormulaColumnInfo(CreateParametersProperty, 255, 16), new FormulaColumnInfo(DataTypeProperty, 255, 16), new FormulaColumnInfo(IsAutoIncrementableProperty, 255, 3), new FormulaColumnInfo(IsBestMatchProperty, 255, 3), new FormulaColumnInfo(IsCaseSensitiveProperty, 255, 3), new FormulaColumnInfo(IsConcurrencyTypeProperty, 255, 3), new FormulaColumnInfo(IsFixedLengthProperty, 255, 3), new FormulaColumnInfo(IsFixedPrecisionScaleProperty, 255, 3),
                new FormulaColumnInfo(IsLiteralSupportedProperty, 255, 3), new FormulaColumnInfo(IsLongProperty, 255, 3), new FormulaColumnInfo(IsNullableProperty, 255, 3), new FormulaColumnInfo(IsSearchableProperty, 255, 3), new FormulaColumnInfo(IsSearchableWithLikeProperty, 255, 3), new FormulaColumnInfo(IsUnsignedProperty, 255, 3), new FormulaColumnInfo(LiteralPrefixProperty, 255, 16), new FormulaColumnInfo(LiteralSuffixProperty, 255, 16), new FormulaColumnInfo(MaximumScaleProperty, 255, 11), new FormulaColumnInfo(MinimumScaleProperty, 255, 11)
            };

        /// <summary>
        /// Copies the ColumnsSchemaFields entries into a new list and adds VIEW_NAME, taken from
        /// TableName, so the result has one more entry. This depends on ColumnsSchemaFields being
        /// initialized above, since a null source would make the List constructor throw.
        /// </summary>
        internal static FormulaColumnInfo[] ViewColumnsSchemaFields = (new List<FormulaColumnInfo>(SchemaSupport.ColumnsSchemaFields) {
            new FormulaColumnInfo(SchemaSupport.ViewNameKey, SchemaSupport.TableNameField, 255, 16)
        }).ToArray();

        /// <summary>
        /// Gets the object value via the given column name.
        /// </summary>
        /// <param name="o">The result set</param>
        /// <param name="columnName">The column name</param>
        /// <param name="columnType">The column type</param>
        /// <returns>Retrieved value, or null</returns>
        internal static object GetNamedValue(object o, string columnName, int columnType) {
            // Any object that is not an IResultSet yields null. The name lookup is rebuilt from
            // the metadata on every call.
            if (o is IResultSet rs) {
                ColumnInfoCollection columns = new ColumnInfoCollection(rs.GetMetadata());
                int columnOrdinal = columns.FindColumnIndex(columnName, null);
                // Only an ordinal above -1 is read, and GetValue reads it as the requested type
                // code; a missing name falls through to null. The formulas ask for code 16 and
                // cast the result to string.
                if (columnOrdinal > -1) {
                    return rs.GetValue(columnOrdinal, columnType);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a DataTable holding the given query results.
        /// </summary>
        /// <param name="rs">Query results</param>
        /// <param name="tableName">Desired name of the table</param>
        /// <returns>Built table</returns>
        internal static DataTable ToDataTable(IResultSet rs, string tableName) {
            // Column names come from each column's alias and types from GetClrType, so an unknown
            // type code throws before any row is read.
            DataTable dt = new DataTable();
            dt.TableName = tableName;
            EvdeFen.Sql.ColumnInfo[] columns = rs.GetMetadata();

            // start with filling the DataTable with the columns.
            int[] types = new int[columns.Length];
            int i;
            // types keeps each column's code so the row loop can choose date and time conversions
            // without asking the metadata again. A repeated alias makes Columns.Add throw
            // DuplicateNameException.
            for (i = 0; i < columns.Length; i++) {
                string colName = columns[i].GetColumnAlias();
                int type = columns[i].GetDataType();
                types[i] = type;
                dt.Columns.Add(new DataColumn(colName, SchemaSupport.GetClrType(type)));
            }

            // fill the DataTable rows.
            int colLength = dt.Columns.Count - 1;
            // Values are read by position, which lines up with the DataTable because its columns
            // were added in metadata order. Reading stops when Next returns false.
            while (rs.Next()) {
                // A new array is built for each row, sized to the column count; for example, three
                // metadata columns give colLength 2 and a three-slot array.
                object[] values = new object[colLength + 1];
                for (i = 0; i <= colLength; i++) {
                    object val = rs.GetValue(i);
                    // A null value is stored as null in the array and skips conversion.
                    if (val == null) {
                        values[i] = null;
                    } else { 
                        switch (types[i])
                        {
                            // Codes 5 and 6 are the ones GetClrType maps to DateTime, so their
                            // values go through ToDateTime. ToDateTime also turns anything it does
                            // not recognise into a zero-tick DateTime.
                            case 5:
                            case 6:
                                values[i] = SchemaSupport.ToDateTime(val);
                                // continue acts on the for loop and moves to the next column,
                                // which has the same effect as break since nothing follows the
                                // switch.
                                continue;
                            // Code 17 columns are typed TimeSpan, so their values go through
                            // ToTimeSpan.
                            case 17:
                                values[i] = SchemaSupport.ToTimeSpan(val);
                                continue;
                            default:
                                // Every other value is stored as the result set returns it, so it
                                // must fit the column's CLR type or Rows.Add throws.
                                values[i] = val;
                                break;
                        }
                    }
                }
                dt.Rows.Add(values);
            }

            return dt;
        }

        /// <summary>
        /// Builds the SchemaTable for the given columns.
        /// </summary>
        /// <returns>Built schema table</returns>
        internal static DataTable BuildColumnsSchema(EvdeFen.Sql.ColumnInfo[] columns, string tableName, bool addIsKey) {
            DataTable dt = new DataTable();
            dt.TableName = tableName;
            // A null column array gives back a named table with no columns and no primary key. An
            // empty array gives the full layout with no rows.
            if (columns == null) {
                return dt;
            }

            // the basic columns of the DataTable
            for (int i = 0; i < ColumnMetadataFields.Length; i++) {
                // Every entry of ColumnMetadataFields becomes one DataTable column, in array
                // order.
                FormulaColumnInfo col = ColumnMetadataFields[i];
                string colname = col.Name;
                // SystemDataType and DataType hold System.Type values. They are matched by name,
                // ignoring case, and get typeof(Type) directly.
                if (colname.Equals(SchemaSupport.SystemDataTypeField, StringComparison.InvariantCultureIgnoreCase) ||
                    colname.Equals(SchemaSupport.DataTypeField, StringComparison.InvariantCultureIgnoreCase)) {
                    dt.Columns.Add(colname, typeof(System.Type));
                } else {
                    // Other columns take their CLR type from GetClrType(col.Length), so Length
                    // must be a code GetClrType knows or this throws SystemException.
                    dt.Columns.Add(col.Name, SchemaSupport.GetClrType(col.Length));
                }
            }
            // Id is made the primary key, so two columns whose FormatColumnReference text is equal
            // make Rows.Add throw ConstraintException, and a null Id is rejected.
            DataColumn[] col2 = new DataColumn[1];
            col2[0] = dt.Columns[SchemaSupport.IdField];
            dt.PrimaryKey = col2;

            // fill the DataTable rows.
            for (int i = 0; i < columns.Length; i++) {
                // Each row is filled by column name. Every name used below must be among the
                // ColumnMetadataFields names, or the DataRow indexer throws ArgumentException.
                DataRow row = dt.NewRow();
                EvdeFen.Sql.ColumnInfo column = columns[i];

                row[SchemaSupport.IdField] = SqlMetadataHelper.FormatColumnReference(column);
                row[SchemaSupport.ColumnNameField] = column.GetColumnAlias();
                // ColumnOrdinal and Ordinal carry the same ordinal value.
                row[SchemaSupport.ColumnOrdinalField] = column.GetOrdinal();
                row[SchemaSupport.OrdinalField] = column.GetOrdinal();
                row[SchemaSupport.TableNameField] = column.GetTableAlias();
                // BaseServerName is always the empty string.
                row[SchemaSupport.BaseServerNameField] = "";
                row[SchemaSupport.BaseSchemaNameField] = column.GetSchemaName();
                row[SchemaSupport.BaseCatalogNameField] = column.GetCatalogName();
                row[SchemaSupport.BaseTableNameField] = column.GetTableName();
                row[SchemaSupport.BaseColumnNameField] = column.GetColumnName();
                row[SchemaSupport.IsDbGeneratedField] = column.GetIsDbGenerated();
                row[SchemaSupport.ColumnSizeField] = column.GetColumnSize();
                // IsLong, IsRowVersion and IsExpression are the fixed text FALSE for every column.
                row[SchemaSupport.IsLongField] = "FALSE";
                // With addIsKey false, IsKey is DBNull and IsUnique is false; with it true, both
                // come from GetIsKey.
                if (addIsKey) {
                    row[SchemaSupport.IsKeyField] = column.GetIsKey();
                } else {
                    row[SchemaSupport.IsKeyField] = System.DBNull.Value;
                }
                row[SchemaSupport.IsRowVersionField] = "FALSE";
                // Both type columns hold GetClrType of the metadata code, so a column with an
                // unknown code throws while the table is only half built.
                row[SchemaSupport.SystemDataTypeField] = SchemaSupport.GetClrType(column.GetDataType());
                row[SchemaSupport.DataTypeField] = SchemaSupport.GetClrType(column.GetDataType());
                row[SchemaSupport.IsNullableField] = column.GetIsNullable();
                row[SchemaSupport.IsExpressionField] = "FALSE";
                row[SchemaSupport.IsHiddenField] = column.GetIsHidden();
                row[SchemaSupport.IsReadOnlyField] = column.GetIsReadonly();
                row[SchemaSupport.DescriptionField] = column.GetDescription();
                row[SchemaSupport.IsAutoIncrementField] = column.GetIsAutoIncrement();
                if (addIsKey) {
                    row[SchemaSupport.IsUniqueField] = column.GetIsKey();
                } else {
                    row[SchemaSupport.IsUniqueField] = false;
                }
                // NonVersionedProviderType and CompactDataType keep the raw numeric code rather
                // than a CLR type.
                row[SchemaSupport.NonVersionedProviderTypeField] = column.GetDataType();
                row[SchemaSupport.AllowDbNullField] = column.GetIsNullable();
                // ProviderType is the column's ProviderType extra info parsed as an integer, with
                // the data type code passed to ParseInt as the fallback.
                int provtype = StringUtil.ParseInt(column.GetExtraInfo(ProviderTypeField), column.GetDataType());
                row[SchemaSupport.ProviderTypeField] = provtype;
                row[SchemaSupport.NumericScaleField] = column.GetScale();
                row[SchemaSupport.NumericPrecisionField] = column.GetPrecision();
                row[SchemaSupport.CompactDataTypeField] = column.GetDataType();
                row[SchemaSupport.CompactDataTypeField] = column.GetDataType();
                // ORDINAL_POSITION adds one to the ordinal, so ordinal 0 appears as 1.
                row[SchemaSupport.OrdinalPositionKey] = column.GetOrdinal() + 1;
                // These literal keys equal TableNameKey and ColumnNameKey, the last two
                // ColumnMetadataFields entries. They repeat the alias values already stored under
                // TableName and ColumnName.
                row["TABLE_NAME"] = column.GetTableAlias();
                row["COLUMN_NAME"] = column.GetColumnAlias();
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Converts the given type code to a .NET type.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <returns>.NET type</returns>
        /// <exception cref="System.SystemException">Error thrown when type is not recognized</exception>
        public static System.Type GetClrType(int type)
        {
            // Each recognised code maps to one CLR type; for example, 11 gives int and 16 gives
            // string. Codes 5 and 6 both give DateTime, and 1001 gives System.Type for columns
            // that hold types.
            if (type == -99) {
                return typeof(object);
            } else if (type == 16) {
                return typeof(string);
            } else if (type == 12) {
                return typeof(long);
            } else if (type == 11) {
                return typeof(int);
            } else if (type == 10) {
                return typeof(short);
            } else if (type == 8) {
                return typeof(double);
            } else if (type == 15) {
                return typeof(float);
            } else if (type == 6) {
                return typeof(System.DateTime);
            } else if (type == 17) {
                return typeof(System.TimeSpan);
            } else if (type == 5) {
                return typeof(System.DateTime);
            } else if (type == 2) {
                return typeof(byte);
            } else if (type == 1) {
                return typeof(byte[]);
            } else if (type == 3) {
                return typeof(bool);
            } else if (type == 9) {
                return typeof(System.Guid);
            } else if (type == 7) {
                return typeof(decimal);
            }
            else if (type == 1001)
            {
                return typeof(System.Type);
            }
            // Any other code, such as 0, 4 or 13, ends here with a SystemException.
            throw new System.SystemException(ErrorFactory2.Format("Invalid data type", System.Array.Empty<object>()));
        }

        /// <summary>
        /// Returns a three-element array with the default size, the maximum
        /// acceptable size and the defined size for the given type code.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <param name="typeName">defined size text</param>
        /// <param name="definedSize">defined column size</param>
        /// <returns>Sizes based on type</returns>
        public static int[] GetSizes(int type, string typeName, string definedSize) {
            int _defaultPrecision;
            int _maxAllowedDigits;
            // An empty or null typeName takes the per-type defaults; for example, code 11 gives
            // default 11 and maximum 10. Otherwise typeName is parsed as the size and integer
            // codes lose one digit, so typeName 8 with code 11 gives 8 and 7.
            if (typeName == null || typeName.Length <= 0)
            {
                _defaultPrecision = GetDefaultSize(type);
                _maxAllowedDigits = GetMaxPrecision(type, _defaultPrecision);
            }
            else
            {
                _defaultPrecision = ProviderHelper.ParseIntOrThrow(typeName);
                _maxAllowedDigits = GetAdjustedLength(type, _defaultPrecision);
            }

            int _minAllowedDigits;
            // A missing definedSize falls back to GetDefaultScale, for example 0 for code 11 or 6
            // for code 7.
            if (definedSize == null || definedSize.Length <= 0)
                _minAllowedDigits = GetDefaultScale(type);
            else
                _minAllowedDigits = ProviderHelper.ParseIntOrThrow(definedSize);

            // The third value never exceeds the second. Code 11 with typeName 8 and definedSize 9
            // returns {8, 7, 7}, and code 7 with neither text returns {38, 38, 6}.
            _minAllowedDigits = System.Math.Min(_maxAllowedDigits, _minAllowedDigits);
            return new int[] { _defaultPrecision, _maxAllowedDigits, _minAllowedDigits };
        }

        /// <summary>
        /// Determines the default length, in characters, required to display the given type.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <returns>Default length</returns>
        public static int GetDefaultSize(int type) {
            // Integer codes 12, 11 and 10 give 20, 11 and 6. Each is one more than the
            // GetMaxPrecision digits for the same code (19, 10 and 5), the same one-digit gap that
            // GetAdjustedLength removes.
            switch (type) {
                // integer
                case 12:
                    return 20;
                case 11:
                    return 11;
                case 10:
                    return 6;

                // floating point
                case 8:
                    return 22;

                // other
                case 7:
                    return 38;
                case 3:
                    return 1;
                case 5:
                    return 10;

                // Codes 17 and 6 share a default size of 16.
                case 17:
                case 6:
                    return 16;

                // string
                case 16:
                    return 2000;

                // Any code without a case, such as 15, 1, 2 or 9, gets the same 2000 as code 16,
                // so GetSizes(15, null, null) returns {2000, 7, 0}.
                default:
                    return 2000;
            }
        }

        /// <summary>
        /// Determines the PRECISION, the maximum number of digits, for this type.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <param name="_defaultDigits">default length of the argument type</param>
        /// <returns>Precision</returns>
        public static int GetMaxPrecision(int type, int _defaultDigits) {
            // Only code 7 uses _defaultDigits, returning it unchanged. Every other code has a
            // fixed answer; for example, 8 gives 15 and 15 gives 7.
            switch (type) {
                // integer
                case 12:
                    return 19;
                case 11:
                    return 10;
                case 10:
                    return 5;

                // floating point
                case 8:
                    return 15;
                case 15:
                    return 7;

                // other
                case 7:
                    return _defaultDigits;
                case 3:
                    return 1;
                case 5:
                    return 10;

                // time-based
                case 17:
                    return 16;
                case 6:
                    return 8;
                // string
                case 16:
                    return 255;

                // Unlisted codes get 255, the same value as code 16.
                default:
                    return 255;
            }
        }

        /// <summary>
        /// Determines the maximum number of digits for a defined length of this type.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <param name="_defaultDigits">Defined length</param>
        /// <returns>Precision</returns>
        public static int GetAdjustedLength(int type, int _defaultDigits)
        {
            // Only integer codes 10, 11 and 12 drop one digit, so 20 becomes 19 for code 12. Every
            // other code, including 7, keeps the defined length.
            return (type == 10 || type == 11 || type == 12) ? _defaultDigits - 1 : _defaultDigits;
        }

        /// <summary>
        /// Determines the PRECISION, the minumum number of digits, for this type.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <returns>Precision</returns>
        public static int GetDefaultScale(int type) {
            // Scale is 0 for every code except 7, which gives 6, and 17, which gives 7.
            switch (type) {
                // integer
                case 12:
                case 11:
                case 10:
                    return 0;

                // floating point
                case 8:
                    return 0;

                // other
                case 7:
                    return 6;
                case 3:
                case 5:
                case 6:
                    return 0;

                case 17:
                    return 7;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Maps the CreateFormat/CreateParameters type name to a .NET type.
        /// </summary>
        /// <param name="typeName">CreateFormat/CreateParameters type name</param>
        /// <returns>.NET type</returns>
        /// <exception cref="System.SystemException">Error thrown when type is not recognized</exception>
        public static System.Type GetTypeFromName(string typeName) {
            // Names are compared with string.Equals, so matching is exact and case-sensitive: INT
            // or Int throws, and a null name matches no branch and throws as well.
            System.Type clazz = null;

            if ("bigint".Equals(typeName)) {
                // special types
                clazz = typeof(long);
            } else if ("binary".Equals(typeName)) {
                clazz = typeof(byte[]);
            } else if ("bool".Equals(typeName)) {
                clazz = typeof(bool);
            } else if ("tinyint".Equals(typeName)) {
                // tinyint maps to sbyte here while GetClrType(2) gives byte, so a code taken
                // through GetTypeName and back through this method can change type.
                clazz = typeof(sbyte);
            } else if ("date".Equals(typeName)) {
                clazz = typeof(System.DateTime);
            } else if ("decimal".Equals(typeName)) {
                clazz = typeof(decimal);
            } else if ("real".Equals(typeName)) {
                // real gives double and float gives float, matching GetClrType for codes 8 and 15.
                clazz = typeof(double);
            } else if ("int".Equals(typeName)) {
                // numbers
                clazz = typeof(int);
            } else if ("float".Equals(typeName)) {
                clazz = typeof(float);
            } else if ("smallint".Equals(typeName)) {
                clazz = typeof(short);
            } else if ("time".Equals(typeName)) {
                // time
                clazz = typeof(System.TimeSpan);
            } else if ("datetime".Equals(typeName)) {
                clazz = typeof(System.DateTime);
            } else if ("varchar".Equals(typeName)) {
                // strings
                clazz = typeof(string);
            } else if ("uuid".Equals(typeName)) {
                clazz = typeof(System.Guid);
            } else {
                // Any other name throws a SystemException, including the unknown that GetTypeName
                // returns for unlisted codes.
                throw new System.SystemException(ErrorFactory2.Format("Invalid data type", System.Array.Empty<object>()));
            }

            return clazz;
        }

        /// <summary>
        /// Retrieve a pretty formatted listing of all available data types
        /// </summary>
        /// <returns>Data type names</returns>
        public static string[] GetTypeNames() {
            // The 14 names appear in the same order as the branches of GetTypeFromName, and each
            // of them is accepted there.
            return new string[] { "bigint", "binary", "bool", "tinyint", "date", "decimal", "real", "int", "float", "smallint", "time", "datetime", "varchar", "uuid" };
        }

        /// <summary>
        /// The type name of the given type code.
        /// </summary>
        /// <param name="type">Type code</param>
        /// <returns>Pretty formatted type name</returns>
        public static string GetTypeName(int type) {
            // Covers the same codes as GetClrType except -99 and 1001, and the names agree with
            // GetTypeFromName; for example, 11 gives int and 16 gives varchar.
            switch (type) {
                case 12:
                    return "bigint";
                case 1:
                    return "binary";
                case 3:
                    return "bool";
                case 2:
                    return "tinyint";
                case 5:
                    return "date";
                case 7:
                    return "decimal";
                case 8:
                    return "real";
                case 11:
                    return "int";
                case 15:
                    return "float";
                case 10:
                    return "smallint";
                case 17:
                    return "time";
                case 6:
                    return "datetime";
                case 16:
                    return "varchar";
                case 9:
                    return "uuid";
                // Every other code, including -99 and 1001, gives unknown.
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Converts the object to a DateTime value.
        /// </summary>
        /// <param name="o">DateTime object</param>
        /// <returns>.NET DateTime value</returns>
        public static System.DateTime ToDateTime(object o) {
            // A DateValue with Unspecified kind is relabelled Local by SpecifyKind, which keeps
            // the ticks and changes only the Kind. Utc and Local values pass through unchanged.
            if (o is DateValue dateValue) {
                System.DateTime dt = dateValue.GetDateTime();
                if (dt.Kind == DateTimeKind.Unspecified) {
                    dt = System.DateTime.SpecifyKind(dt, DateTimeKind.Local);
                }
                return dt;
            } else if (o is System.DateTime) {
                return (System.DateTime)o;
            } else {
                // Anything else, null included, becomes a DateTime of zero ticks, the same as
                // DateTime.MinValue.
                return new System.DateTime(0L);
            }
        }

        /// <summary>
        /// Converts the object to a TimeSpan value.
        /// </summary>
        /// <param name="o">Timespan object</param>
        /// <returns>TimeSpan</returns>
        public static System.TimeSpan ToTimeSpan(object o) {
            // A DateValue becomes the distance in ticks from a fixed instant to its DateTime, so a
            // value before that instant gives a negative TimeSpan. The Kind of the DateTime plays
            // no part.
            if (o is DateValue dateValue) {
                return new TimeSpan(dateValue.GetDateTime().Ticks - 621355968000000000L);
            } else if (o is System.TimeSpan) {
                return (System.TimeSpan)o;
            } else {
                // Null and any other type give TimeSpan.Zero.
                return System.TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Converts the object to a GUID value.
        /// </summary>
        /// <param name="o">GUID object</param>
        /// <returns>.NET GUID value</returns>
        public static System.Guid ToGuid(object o) {
            // Only a byte array of exactly 16 bytes is decoded. Shorter or longer arrays fall
            // through to the last branch.
            if (o is byte[] bytes && bytes.Length == 16)
            {
                // The first four bytes are joined most significant first into the int field, and
                // the next two pairs into the two short fields; the last eight bytes are copied in
                // order. So bytes 00 11 22 33 give a first field of 0x00112233, unlike
                // Guid(byte[]), which reads the first three fields least significant first. The
                // long mask and the casts keep only the bit patterns, so a leading byte of 0x80 or
                // more gives a negative field.
                return new System.Guid(
                        (int)(((long)(0xFF000000) & (bytes[0] << 24))
                                | (0x00FF0000 & (bytes[1] << 16))
                                | (0x0000FF00 & (bytes[2] << 8))
                                | (0x000000FF & bytes[3])),
                        (short)((0x0000FF00 & (bytes[4] << 8))
                                | (0x000000FF & bytes[5])),
                        (short)((0x0000FF00 & (bytes[6] << 8))
                                | (0x000000FF & bytes[7])),
                        new byte[] {
                            bytes[8], bytes[9], bytes[10],
                            bytes[11], bytes[12], bytes[13],
                            bytes[14], bytes[15]
                        });
            } else if (o is string str) {
                // Text goes to Guid(string), which throws FormatException when it is not in a GUID
                // format.
                return new System.Guid(str);
            } else {
                // A null, any other object, or an array of the wrong length gives Guid.Empty.
                return new System.Guid();
            }
        }
    }
}
