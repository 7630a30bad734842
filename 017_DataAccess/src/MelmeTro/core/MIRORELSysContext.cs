/*
 * Builds an ordered array of ColumnInfo descriptions from a list of attribute-bearing MIRORELItem
 * entries, using connection options for schema, catalog and key support. BuildColumnInfos reads
 * each item's attributes for type, size, scale, precision, nullability and flags, then resolves
 * sizes through MetadataUtil. Visible columns get consecutive ordinals as they are met, while
 * hidden ones are held back and appended afterwards with ordinals continuing from the last visible
 * one. The catalog, schema and table name start from the connection and method arguments, and any
 * item that overrides them changes them for every later item too.
 */
using System;
using EvdeFen.Sql;
using System.Security.Cryptography;
using System.Security;
using MelmeTro.core.j2cs;
using DataAccess;

namespace MelmeTro.core
{
    internal partial class MIRORELSysContext : MIRORELContextBase
    {
        public MIRORELSysContext(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
        }

        /// <summary>
        /// Returns visible columns first, then hidden ones. For items visible, hidden, visible, the
        /// visible ones get ordinals 0 and 1 and the hidden one is re-created at the end with
        /// ordinal 2. An empty cols list yields an empty array.
        /// </summary>
        internal ColumnInfo[] BuildColumnInfos(String tn, JavaArrayList<MIRORELItem> cols, bool dataTable)
        {
            JavaArrayList<ColumnInfo> lst = new JavaArrayList<ColumnInfo>();
            // Holds hidden columns until every item has been seen, so their final ordinals can
            // follow the visible ones.
            JavaArrayList<ColumnInfo> lst2 = new JavaArrayList<ColumnInfo>();
            // Next ordinal for a visible column, and afterwards for each re-created hidden column.
            int cnt = 0;

            bool supportsMultipleSchemas = _dataConnection.GetDbOptionAsBoolean(DbOptions.SupportsMultipleSchemas);
            bool supportsMultipleCatalogs = _dataConnection.GetDbOptionAsBoolean(DbOptions.SupportsMultipleCatalogs);
            bool supportsKeys = _dataConnection.GetConnectionPropertyAsBoolean(ConnectionOption.DecodeString(12, 1116034268, 7), false);
            String catalog = _dataConnection.GetCatalogName();
            String schema = _dataConnection.GetSchemaName();
            bool catsAsSchemasSpecial = _dataConnection.IsSpecialArrangementOfCatalogsAsSchemas();

            // Called before cachedTypeNames is handed to the AttributeCollector below.
            InitializeTypeNames();
            AttributeCollector collector = new AttributeCollector(cachedTypeNames);

            for (int i = 0; i < cols.Size(); i++)
            {
                MIRORELItem c = (MIRORELItem)cols.Get(i);
                String typeName = c.GetAttr(ResponseParser.DecodeStringAlternate(8, 333522188, 'J'));
                // Falls back to a second attribute when the first is null or empty.
                if (Utilities.IsNullOrEmpty(typeName))
                    typeName = c.GetAttr(MIMEPart.DecodeString(null, 7, '8', 278969480));

                String reference = c.GetAttr(ResponseParser.DecodeStringFromTable(8, 851935924, '&'));
                bool hasReference = !Utilities.IsNullOrEmpty(reference);
                bool bKeys = Utilities.GetValueAsBool(c.GetAttr(ReturnValueCommand.DecodeTableEntry(1079456128, 5, 0, 4L)), false);
                bool bReadonly = Utilities.GetValueAsBool(c.GetAttr(ReturnValueCommand.DecodeTableEntry(1079456137, 20, 1, 11L)), false);
                bool dbGenerated = Utilities.GetValueAsBool(c.GetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.EDSA), 5, 1094183596)), false);
                bool bAutoIncrement = Utilities.GetValueAsBool(c.GetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(WrapperResultSet), 7, 1094172476)), false);

                // Scale is taken from the first of four attributes that is not null; unlike
                // typeName, an empty string counts as found and stops the search.
                String scaleText = c.GetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereClause), 4, 1094172496));
                if (scaleText == null)
                    scaleText = c.GetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlInsertStatement), 6, 1094172498));
                if (scaleText == null)
                    scaleText = c.GetAttr(ResponseParser.DecodeStringFromTable(7, 851935924, '¸'));
                if (scaleText == null)
                    scaleText = c.GetAttr(StringResolver.DecodeString(11L, null, 994152171, 2));

                String precisionText = null;
                String type = GetSupportedType(typeName);
                int typeCode;
                Object sizes;
                // An unsupported type name gets its size resolved from its own type code, but
                // precision and scale are then forced to zero, and the column is relabelled with a
                // fixed decoded type name and type code 16.
                if (type == null)
                {
                    typeCode = MetadataUtil.GetTypeCode(typeName);
                    // The last argument is true for key or referencing columns.
                    sizes = MetadataUtil.ResolveColumnSize(_dataConnection, typeCode, c.GetAttr(StringResolver.DecodeString(6L, null, 994152188, 8)), null, null, bKeys || hasReference);
                    ((int[])sizes)[1] = 0;
                    ((int[])sizes)[2] = 0;
                    type = MelmeTro.Formatters.toitalic.DecodeString(991554492, 'º', 7);
                    typeCode = 16;
                }
                else
                {
                    typeCode = MetadataUtil.GetTypeCode(type);
                    // Precision is read only for numeric type codes; other types pass null
                    // precision.
                    if (MetadataUtil.IsNumericType(typeCode))
                    {
                        precisionText = c.GetAttr(MelmeTro.Formatters.toitalic.DecodeString(991551694, 'R', 5));
                        if (precisionText == null)
                            precisionText = c.GetAttr(ConnectionOption.DecodeString(1, 1116027524, 4));
                    }
                    sizes = MetadataUtil.ResolveColumnSize(_dataConnection, typeCode, c.GetAttr(StringResolver.DecodeString(0L, null, 994152180, 0)), precisionText, scaleText, bKeys || hasReference);
                }
                int chosenSize = ((int[])sizes)[0];
                int precision = ((int[])sizes)[1];
                int scale = ((int[])sizes)[2];

                String nullableText = c.GetAttr(ConnectionOption.DecodeString(11, 1116028871, 6));
                if (nullableText == null)
                    nullableText = c.GetAttr(MIMEPart.DecodeString(null, 4, '7', 278969652));
                // With no nullability attribute, key columns default to non-nullable and all
                // others to nullable.
                bool bNullable = Utilities.GetValueAsBool(nullableText, !bKeys);

                // Defaults to true only for columns that are both key and read-only.
                bool ownedByDb = Utilities.GetValueAsBool(c.GetAttr(DaemonDataSourceFactory.ResolveName('\u0007', 1, 1485132074, typeof(ColumnReader2))), bKeys && bReadonly);
                bool isHidden = Utilities.GetValueAsBool(c.GetAttr(ResponseParser.DecodeStringFromTable(7, 851964990, 'û')), false);
                // When the connection property held in supportsKeys is true, a non-empty second
                // attribute that parses as false also hides the column; a value that does not
                // parse leaves it visible.
                if (!isHidden && supportsKeys)
                {
                    String visible = c.GetAttr(DaemonDataSourceFactory.ResolveName('g', 4, 1485120487, typeof(AppException)));
                    if (!Utilities.IsNullOrEmpty(visible) && !Utilities.GetValueAsBool(visible, true))
                        isHidden = true;
                }

                String columnName = null;
                // Hidden columns keep a null name unless a data table is being built or the later
                // override supplies one.
                if (dataTable || !isHidden)
                {
                    columnName = c.GetAttr(ResponseParser.DecodeStringFromTable(5, 851965929, '®'));
                    // The name is passed through ToUpperText except on connections with the
                    // special arrangement of catalogs as schemas.
                    if (!catsAsSchemasSpecial && columnName != null)
                        columnName = InfoConsts.ToUpperText<string>(columnName, 940, 'Ε');
                }

                // These assignments are not reset per item, so a catalog or schema set by one item
                // carries over to every following item.
                if (supportsMultipleSchemas || supportsMultipleCatalogs)
                {
                    if (c.GetAttr(ResponseParser.DecodeStringFromTable(1, 851965891, 'W')) != null)
                        catalog = c.GetAttr(ResponseParser.DecodeStringFromTable(8, 851965898, '\u00A0'));
                    if (supportsMultipleSchemas && c.GetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(4, 8, 675252245)) != null)
                        schema = c.GetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(0, 8, 675252245));
                }
                // Overwrites the tn parameter itself, so later items inherit this table name.
                if (c.GetAttr(MIMEPart.DecodeString(null, 2, '\u007F', 278969629)) != null)
                    tn = c.GetAttr(MIMEPart.DecodeString(null, 2, 'O', 278969629));
                if (c.GetAttr(ResponseParser.DecodeStringFromTable(4, 851965928, 'ø')) != null)
                    columnName = c.GetAttr(ResponseParser.DecodeStringFromTable(5, 851965929, '\u008F'));

                // Hidden columns get a placeholder ordinal of 0 here; their real ordinal is
                // assigned in the loop below.
                int ordinal = isHidden ? 0 : cnt++;
                int binaryFormat = MetadataUtil.GetBinaryDataFormat(type);
                String description = c.GetAttr(MelmeTro.Formatters.toitalic.DecodeString(991553332, '¨', 6));
                JavaArrayList<string> attributes = (JavaArrayList<string>)collector.ListAttributes(c);

                ColumnInfo info = new ColumnInfo(ordinal, catalog, schema, tn, columnName, typeCode, binaryFormat, chosenSize, precision, scale, dbGenerated, ownedByDb, isHidden, bNullable, bReadonly, bKeys, bAutoIncrement, description, reference, attributes);
                if (isHidden)
                    lst2.Add(info);
                else
                    lst.Add(info);
            }
            foreach (ColumnInfo ci in lst2)
            {
                // Rebuilds each hidden column with its final ordinal, copying every other field
                // from the stored ColumnInfo.
                lst.Add(ColumnInfo.CreateFrom(ci, cnt++, ci.GetCatalogName(), ci.GetSchemaName(), ci.GetTableName(), ci.GetTableAlias(), ci.GetColumnName(), ci.GetColumnAlias(), ci.GetDataType(), ci.GetBinaryDataType(), ci.GetColumnSize(), ci.GetPrecision(), ci.GetScale(), ci.GetIsDbGenerated(), ci.GetIsOwnedByDB(), ci.GetIsHidden(), ci.GetIsNullable(), ci.GetIsReadonly(), ci.GetIsKey(), ci.GetIsAutoIncrement(), ci.GetDescription(), ci.GetReference()));
            }
            return lst.ToArray(typeof(ColumnInfo)) as ColumnInfo[];
        }
    }
}
