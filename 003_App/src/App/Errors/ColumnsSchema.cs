/*
 * Produces the catalog result for column metadata: DefineColumns declares the 18 output columns
 * and AddColumnsFromReader fills them from a schema source. For each source row that passes the
 * catalog, schema and table filters, it maps the type through SqlTypeMap and derives size, buffer
 * length, octet length, scale, nullability and ordinal. It then appends a row whose 18 values
 * follow the declared column order. Constructor settings cap lengths, promote long VarChar columns
 * to text, steer type mapping and choose between LIKE-style and exact name matching. DefineColumns
 * should run before any row is added, because the base row set is built once from the columns
 * declared at that moment.
 */
using System;

namespace App.Errors
{
    internal sealed class ColumnsSchema : TableSchemaBase
    {
        /// <summary>
        /// Source names for the computed columns; SpecialColumnsSchema uses the same column-size
        /// string.
        /// </summary>
        public static string DataTypeColumnName = "ODBC_COLUMN_TYPE_DATA_TYPE";
        public static string SqlDataTypeColumnName = "ODBC_COLUMN_TYPE_SQL_DATA_TYPE";
        public static string NullableColumnName = "ODBC_COLUMN_TYPE_NULLABLE";
        public static string IsNullableColumnName = "ODBC_COLUMN_TYPE_IS_NULLABLE";
        public static string OrdinalPositionColumnName = "ODBC_COLUMN_TYPE_ORDINAL_POSITION";
        public static string ColumnSizeColumnName = "ODBC_COLUMN_TYPE_COLUMN_SIZE";

        /// <summary>
        /// Cap on the length of key columns when positive; zero or less disables it.
        /// </summary>
        private int keyColumnMaxLength = 0;
        /// <summary>
        /// Cap on every column's length when positive.
        /// </summary>
        private int maxColumnLength = 0;
        /// <summary>
        /// VarChar columns longer than this are reported as LongVarChar 'text'; a negative value
        /// turns the promotion off.
        /// </summary>
        private int longTextThreshold = -1;
        private bool typeMapFlag1 = false;
        private bool typeMapFlag2 = false;
        /// <summary>
        /// Passed to type mapping and, when 3, lets catalog filters use pattern matching.
        /// </summary>
        private int odbcVersion = 3;
        /// <summary>
        /// Zero selects pattern matching for name filters; any other value forces exact comparison.
        /// </summary>
        private int metadataId = 0;

        public ColumnsSchema(int keyColumnMaxLength, int maxColumnLength, int longTextThreshold, bool typeMapFlag1, bool typeMapFlag2, int odbcVersion, int metadataId)
        {
            this.keyColumnMaxLength = keyColumnMaxLength;
            this.maxColumnLength = maxColumnLength;
            this.longTextThreshold = longTextThreshold;
            this.typeMapFlag1 = typeMapFlag1;
            this.typeMapFlag2 = typeMapFlag2;
            this.odbcVersion = odbcVersion;
            this.metadataId = metadataId;
        }

        public override string TableTypeName
        {
            get
            {
                return "Columns";
            }
        }

        public override void DefineColumns()
        {
            // Columns are declared 1 to 18 in result order, and AddColumnsFromReader adds its row
            // values in this same order.
            base.AddColumn(1, "TABLE_CAT", ColumnKind.String, "CatalogName");
            base.AddColumn(2, "TABLE_SCHEM", ColumnKind.String, "SchemaName");
            base.AddColumn(3, "TABLE_NAME", ColumnKind.String, "TableName");
            base.AddColumn(4, "COLUMN_NAME", ColumnKind.String, "ColumnName");
            base.AddColumn(5, "DATA_TYPE", ColumnKind.SmallInt, DataTypeColumnName);
            base.AddColumn(6, "TYPE_NAME", ColumnKind.String, "TYPE_NAME");
            base.AddColumn(7, "COLUMN_SIZE", ColumnKind.Integer, ColumnSizeColumnName);
            base.AddColumn(8, "BUFFER_LENGTH", ColumnKind.Integer, "BUFFER_LENGTH");
            base.AddColumn(9, "DECIMAL_DIGITS", ColumnKind.SmallInt, "DECIMAL_DIGITS");
            // Empty source names mark columns whose values AddColumnsFromReader fills with
            // constants.
            base.AddColumn(10, "NUM_PREC_RADIX", ColumnKind.SmallInt, "");
            base.AddColumn(11, "NULLABLE", ColumnKind.SmallInt, ColumnsSchema.NullableColumnName);
            base.AddColumn(12, "REMARKS", ColumnKind.String, "Description");
            base.AddColumn(13, "COLUMN_DEF", ColumnKind.String, "");
            base.AddColumn(14, "SQL_DATA_TYPE", ColumnKind.SmallInt, ColumnsSchema.SqlDataTypeColumnName);
            base.AddColumn(15, "SQL_DATETIME_SUB", ColumnKind.SmallInt, "");
            base.AddColumn(16, "CHAR_OCTET_LENGTH", ColumnKind.Integer, "CHAR_OCTET_LENGTH");
            base.AddColumn(17, "ORDINAL_POSITION", ColumnKind.Integer, ColumnsSchema.OrdinalPositionColumnName);
            base.AddColumn(18, "IS_NULLABLE", ColumnKind.String, ColumnsSchema.IsNullableColumnName);

            base.EnsureRows();
        }

        public void AddColumnsFromReader(ISchemaSource source, string catalogPattern, string schemaPattern, string tablePattern, bool hasCatalog, bool hasSchema)
        {
            // Maps source column names to value ordinals, built from the source's column
            // definitions.
            ColumnIndexMap indexMap = new ColumnIndexMap(source.GetRows());

            while (source.Read())
            {
                // When the catalog or schema is unavailable its value is null, which MatchesFilter
                // compares as an empty string; a null pattern lets every row through.
                if (MatchesFilter(catalogPattern, hasCatalog ?
                    (string)source.GetValue(indexMap.IndexOf("CatalogName", null)) : null, true) &&
                    MatchesFilter(schemaPattern, hasSchema ?
                    (string)source.GetValue(indexMap.IndexOf("SchemaName", null)) : null, false) &&
                    MatchesFilter(tablePattern, (string)source.GetValue(indexMap.IndexOf("TableName", null)), false))
                {
                    DataRow2 row = new DataRow2();

                    string catalogName = hasCatalog ?
                        (string)source.GetValue(indexMap.IndexOf("CatalogName", null)) : null;
                    string schemaName = hasSchema ?
                        (string)source.GetValue(indexMap.IndexOf("SchemaName", null)) : null;
                    string tableName = (string)source.GetValue(indexMap.IndexOf("TableName", null));

                    uint precision = 0u;
                    uint size = 0u;
                    uint length = 0u;
                    int scale = 0;
                    int odbcDataType = 0;
                    string sithydaType = "";

                    // The type code and name are passed by reference so the mapping can replace
                    // both before later steps use them; a mapping failure propagates to the
                    // caller.
                    int ityld = (int)source.GetValue(indexMap.IndexOf("DataType", null));
                    string wrcDataTypeStr = System.Convert.ToString(
                        source.GetValue(indexMap.IndexOf("DataTypeName", null)));
                    try
                    {
                        SqlTypeMap.MapType(ref ityld, ref wrcDataTypeStr, this.odbcVersion, this.typeMapFlag1, this.typeMapFlag2);
                    }
                    catch
                    {
                        throw;
                    }

                    // A missing or unconvertible IsNullable value leaves the column reported as
                    // nullable.
                    bool nullable = true;
                    try
                    {
                        nullable = System.Convert.ToBoolean(
                            source.GetValue(indexMap.IndexOf("IsNullable", null)));
                    }
                    catch
                    {
                    }

                    if (nullable)
                    {
                        sithydaType = "YES";
                        odbcDataType = 1;
                    }
                    else
                    {
                        sithydaType = "NO";
                        odbcDataType = 0;
                    }

                    // The length starts as the type's default length; types with no entry or no
                    // positive default fall back to the source Length value.
                    uint wrcDataLen = 0u;
                    int wrcNumPrec = 0;
                    TypeEntry<CType> dtInfo = SqlTypeMap.GetEntry((CType)ityld);
                    if (dtInfo != null)
                    { 
                        wrcNumPrec = SqlTypeMap.GetDefaultLength(dtInfo.GetKind());
                    }
                    wrcDataLen = (uint)wrcNumPrec;
 
                    if (wrcNumPrec <= 0)
                    {
                        try
                        {
                            // Convert.ToUInt32 turns a null into 0, so only a value that cannot be
                            // converted yields the 2000 default.
                            wrcDataLen = System.Convert.ToUInt32(
                                source.GetValue(indexMap.IndexOf("Length", null)));
                        }
                        catch
                        {
                            wrcDataLen = 2000;
                        }
                    }

                    // Example: with a cap of 255, a length of 4000 becomes 255.
                    if (this.maxColumnLength > 0)
                    {
                        if (wrcDataLen > this.maxColumnLength)
                        {
                            wrcDataLen = (uint)this.maxColumnLength;
                        }
                    }

                    // An unreadable IsKey value counts as a key, so the key cap still applies
                    // then.
                    bool isKey = true;
                    try
                    {
                        isKey = System.Convert.ToBoolean(
                            source.GetValue(indexMap.IndexOf("IsKey", null)));
                    }
                    catch
                    {
                    }

                    if (isKey && this.keyColumnMaxLength > 0 && wrcDataLen > this.keyColumnMaxLength)
                    {
                        wrcDataLen = (uint)this.keyColumnMaxLength;
                    }

                    // Example: with a threshold of 4000, a VarChar of length 8000 becomes
                    // LongVarChar named 'text'; other types keep their type even above the
                    // threshold.
                    if (this.longTextThreshold >= 0)
                    {
                        if (wrcDataLen > this.longTextThreshold)
                        {
                            if (ityld == (int)CType.VarChar)
                            {
                                ityld = (int)CType.LongVarChar;
                                wrcDataTypeStr = "text";
                            }
                        }
                    }

                    // Precision comes from the final type code and capped length, so the caps and
                    // the promotion above affect it.
                    precision = SqlTypeMap.GetPrecision(ityld, wrcDataLen);

                    // Wide character precision is scaled by the global character size mode: -1
                    // doubles it, -2 quadruples it, -4 triples it and other modes leave it; for
                    // example 100 under -1 becomes 200.
                    if (ityld == (int)CType.WChar ||
                        ityld == (int)CType.WVarChar ||
                        ityld == (int)CType.WLongVarChar)
                    {
                        if (DefaultTypeSizes.CharSizeMode == -1)
                        {
                            precision = precision * 2u;
                        }
                        else if (DefaultTypeSizes.CharSizeMode == -2)
                        {
                            precision = precision * 4u;
                        }
                        else if (DefaultTypeSizes.CharSizeMode == -4)
                        {
                            precision = precision * 3u;
                        }
                    }

                    // Only character and binary types get an octet length; all others keep size 0.
                    if (ityld == (int)CType.Char ||
                        ityld == (int)CType.VarChar ||
                        ityld == (int)CType.LongVarChar ||
                        ityld == (int)CType.WChar ||
                        ityld == (int)CType.WVarChar ||
                        ityld == (int)CType.WLongVarChar ||
                        ityld == (int)CType.Binary ||
                        ityld == (int)CType.VarBinary ||
                        ityld == (int)CType.LongVarBinary)
                    {
                        size = precision;
                    }

                    // For decimal and time types the source precision can raise the length but
                    // never lower it, and scale comes from NumericScale; unreadable values leave
                    // the earlier ones in place.
                    if (ityld == (int)CType.Decimal ||
                        ityld == (int)CType.TypeTime ||
                        ityld == (int)CType.Time ||
                        ityld == (int)CType.TypeTimestamp ||
                        ityld == (int)CType.Timestamp)
                    {
                        try
                        {
                            length = System.Convert.ToUInt32(
                                source.GetValue(indexMap.IndexOf("NumericPrecision", null)));
                        }
                        catch
                        {
                        }

                        if (length > wrcDataLen)
                        {
                            wrcDataLen = length;
                        }

                        try
                        {
                            scale = System.Convert.ToInt32(
                                source.GetValue(indexMap.IndexOf("NumericScale", null)));
                        }
                        catch
                        {
                        }
                    }

                    // Source ordinals are zero-based and are reported one-based; without a
                    // readable ordinal the column is reported at position 1.
                    int colOrdinal = 1;
                    try
                    {
                        colOrdinal = System.Convert.ToInt32(
                            source.GetValue(indexMap.IndexOf("Ordinal", null))) + 1;
                    }
                    catch
                    {
                    }

                    // Values are added in declared column order, so any change to DefineColumns
                    // needs the matching change here.
                    row.Add(catalogName);
                    row.Add(schemaName);
                    row.Add(tableName);
                    row.Add(source.GetValue(indexMap.IndexOf("ColumnName", null)));
                    row.Add(ityld);
                    row.Add(wrcDataTypeStr);
                    // Masking with int.MaxValue clears the sign bit after the unsigned-to-int
                    // cast, so a length of 0xFFFFFFFF is reported as 2147483647 instead of -1.
                    row.Add(int.MaxValue & (int)wrcDataLen);
                    row.Add(int.MaxValue & (int)precision);
                    // Scale is masked to 15 bits before narrowing to short, so the result is never
                    // negative.
                    row.Add((short)(scale & 0x7FFF));
                    // NUM_PREC_RADIX is always reported as 0 here.
                    row.Add((int)0);
                    row.Add(odbcDataType);
                    row.Add(source.GetValue(indexMap.IndexOf("Description", null)));
                    row.Add(null);
                    // SQL_DATA_TYPE repeats the mapped type code.
                    row.Add(ityld);
                    row.Add(null);
                    row.Add(int.MaxValue & (int)size);
                    row.Add(colOrdinal);
                    row.Add(sithydaType);

                    AddRow(row);
                }
            }
        }

        /// <summary>
        /// A null pattern matches anything, and single quotes at either end are stripped from both
        /// the pattern and the value before comparing.
        /// </summary>
        private bool MatchesFilter(string pattern, string value, bool isCatalog)
        {
            if (null == pattern)
            {
                return true;
            }

            pattern = pattern.Trim('\'');
            value = null == value ? string.Empty : value.Trim('\'');
            bool nsPatternOn = false;
            // With metadataId 0, schema and table filters use LIKE-style patterns while catalog
            // filters do so only under ODBC version 3; otherwise StringHelper.AreEqual compares
            // the two exactly.
            if (this.metadataId == 0)
            {
                if (isCatalog)
                {
                    nsPatternOn = this.odbcVersion == 3;
                }
                else
                {
                    nsPatternOn = true;
                }
            }

            return nsPatternOn ? SchemaQueryHelper.MatchesLikePattern(pattern, value) : StringHelper.AreEqual(pattern, value);
        }
    }
}
