/*
 * Turns connection metadata into lists of MIRORELItem rows for foreign keys, stored procedures,
 * procedure parameters, cache statistics and query status. Each method gets a collection or cursor
 * from _db, CacheLoader or QueryStatisticsMgr and may narrow it with Filter calls. It then copies
 * each entry into a fresh item from MelmeTroUtil.GetEmptyItem through SetAttr and appends that
 * item to a new JavaArrayList. The procedure and parameter methods also read the shared fields
 * catalogFilter, schemaFilter and procedureNameFilter, so those fields must be set before the
 * calls.
 */
using System;
using System.Windows.Forms;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using DataAccess;
namespace MelmeTro.core {
    internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation {
        /// <summary>
        /// The mode passed to GetForeignKeys depends only on scope: scope 6 asks with 2, and any
        /// other value, such as 0, asks with 1. Each branch gives BuildForeignKeyItems its own
        /// second argument.
        /// </summary>
        private JavaArrayList<MIRORELItem> GetForeignKeyItems(string catalog, string schema, string table, string filter, int scope, bool emptyScopeIsWildcard, JavaArrayList<CatalogEntry> columnsCollatedToDB) {
            Object result = null;
            // Starting from an empty array means BuildForeignKeyItems still gets a non-null array
            // when GetForeignKeys throws.
            ForeignKeyInfo[] foreignKeys = new ForeignKeyInfo[] { };
            if (scope == 6)
            {
                try
                {
                    foreignKeys = this._db.GetForeignKeys(catalog, schema, table, 2);
                }
                catch (Exception e)
                {
                    // The exception is logged at level 1 and not rethrown, so a failed lookup
                    // reaches the caller as whatever BuildForeignKeyItems builds from zero keys.
                    this._db.Log(ProtocolException.GetErrorText(e), 1);
                }
                result = BuildForeignKeyItems(foreignKeys, ConnectionOption.DecodeString(11, 1116036425, 1));
            }
            else
            {
                try
                {
                    foreignKeys = this._db.GetForeignKeys(catalog, schema, table, 1);
                }
                catch (Exception e)
                {
                    this._db.Log(ProtocolException.GetErrorText(e), 1);
                }
                result = BuildForeignKeyItems(foreignKeys, nsoftware.IPWorks.ECertMgr.DecodeString(1, 0, 675277483));
            }
            // The "as" cast yields null rather than throwing if BuildForeignKeyItems returns
            // something other than a JavaArrayList<MIRORELItem>.
            return result as JavaArrayList<MIRORELItem>;
        }
        private JavaArrayList<MIRORELItem> GetProcedureItems(string catalog, string schema, string procedureName, string procedureType) {
            Object result = null;
            // The collection is held as Object and cast to SpCollection at each use, so any other
            // runtime type throws InvalidCastException at the first cast.
            Object spc = _db.GetProcedures(catalog, schema, procedureName, false);
            // The catalog and schema filters come from class fields, not from the catalog and
            // schema arguments. They apply only when DecodeWildcard returns true for the field and
            // the field is non-null.
            if (Utilities.DecodeWildcard(catalogFilter, null) && catalogFilter != null)
                ((SpCollection)spc).Filter(5, catalogFilter, ReturnValueCommand.DecodeTableEntry(1079457062, 10, 0, 11L));
            if (Utilities.DecodeWildcard(schemaFilter, null) && schemaFilter != null)
                ((SpCollection)spc).Filter(5, schemaFilter, ReturnValueCommand.DecodeTableEntry(1079444156, 23, 8, 13L));
            // The procedureType filter skips the wildcard check and applies whenever the argument
            // is non-empty.
            if (!Utilities.IsNullOrEmpty(procedureType))
                ((SpCollection)spc).Filter(5, procedureType, StringResolver.DecodeString(15L, null, 994153855, 7));
            JavaArrayList<MIRORELItem> collection = new JavaArrayList<MIRORELItem>();
            int count = 0;
            // Every Filter call runs before this loop, so GetCount and GetSpInfo see the
            // collection after all of them. Indices run from 0 to GetCount() minus one.
            while (count < ((SpCollection)spc).GetCount())
            {
                // Each entry starts from a new empty item, so attributes from one procedure never
                // carry into the next row.
                MIRORELItem item = MelmeTroUtil.GetEmptyItem();
                var spInfo = ((SpCollection)spc).GetSpInfo(count);
                item.SetAttr("CATALOG_NAME", ((SpInfo)spInfo).GetCatalogName());
                item.SetAttr("SCHEMA_NAME", ((SpInfo)spInfo).GetSchemaName());
                item.SetAttr("PROCEDURE_NAME", ((SpInfo)spInfo).GetProcedureName());
                item.SetAttr("DESCRIPTION", ((SpInfo)spInfo).GetDescription());
                item.SetAttr("PROCEDURE_TYPE", ((SpInfo)spInfo).GetProcedureType());

                collection.Add(item);
                ++count;
            }
            // result is assigned but not read; the method returns collection directly.
            result = collection;
            return collection;
        }
        private JavaArrayList<MIRORELItem> GetProcedureParameterItems(string catalog, string schema, string procedureName, string parameterName) {
            Object result = null;
            // This follows the GetProcedureItems pattern with one more field-based filter,
            // procedureNameFilter. It also adds a parameterName filter that applies whenever that
            // argument is non-empty.
            Object spc = _db.GetProcedureParameterCollection(catalog, schema, procedureName);
            if (Utilities.DecodeWildcard(catalogFilter, null) && catalogFilter != null)
                ((SpParameterCollection)spc).Filter(5, catalogFilter, ReturnValueCommand.DecodeTableEntry(1079457058, 14, 4, 1L));
            if (Utilities.DecodeWildcard(schemaFilter, null) && schemaFilter != null)
                ((SpParameterCollection)spc).Filter(5, schemaFilter, ReturnValueCommand.DecodeTableEntry(1079444146, 21, 6, 13L));
            if (Utilities.DecodeWildcard(procedureNameFilter, null) && procedureNameFilter != null)
                ((SpParameterCollection)spc).Filter(5, procedureNameFilter, ResponseParser.DecodeStringFromTable(4, 851965928, 'Ò'));
            if (!Utilities.IsNullOrEmpty(parameterName))
                ((SpParameterCollection)spc).Filter(5, parameterName, ResponseParser.DecodeStringFromTable(8, 851965924, 'ï'));
            JavaArrayList<MIRORELItem> collection = new JavaArrayList<MIRORELItem>();
            int count = 0;
            while (count < ((SpParameterCollection)spc).GetCount())
            {
                MIRORELItem item = MelmeTroUtil.GetEmptyItem();
                var spParameterInfo = ((SpParameterCollection)spc).GetSpParameterInfo(count);
                item.SetAttr("CATALOG_NAME", ((SpParameterInfo)spParameterInfo).GetCatalogName());
                item.SetAttr("SCHEMA_NAME", ((SpParameterInfo)spParameterInfo).GetSchemaName());
                item.SetAttr("PROCEDURE_NAME", ((SpParameterInfo)spParameterInfo).GetProcedureName());
                item.SetAttr("PARAMETER_NAME", ((SpParameterInfo)spParameterInfo).GetParameterName());
                // Numeric and flag values are turned into text by SubExpressionWrapper.ToText, and
                // each field passes its own pair of extra arguments. Changing those arguments
                // changes how that field is rendered.
                item.SetAttr("PARAM_TYPE", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetParamType(), '\u028D', 718));
                item.SetAttr("DATA_TYPE", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetDataType(), '\u0123', 352));
                item.SetAttr("DATA_TYPE_NAME", ((SpParameterInfo)spParameterInfo).GetDataTypeName());
                item.SetAttr("PRECISION", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetPrecision(), '\u0321', 866));
                item.SetAttr("COLUMN_SIZE", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetColumnSize(), 'P', 19));
                item.SetAttr("SCALE", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetScale(), '\u02E5', 678));
                item.SetAttr("IS_NULLABLE", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetIsNullable(), '\u000E', 77));
                item.SetAttr("IS_REQUIRED", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetIsRequired(), '\u031A', 857));
                // IS_INPUT is read from the parameter's extra info with false as the default for
                // GetValueAsBool. The attribute then becomes one of exactly two strings, YES or
                // NO.
                bool isInput = (Utilities.GetValueAsBool(((SpParameterInfo)spParameterInfo).GetExtraInfo("IS_INPUT"), false));
                item.SetAttr("IS_INPUT", isInput ? "YES" : "NO");
                item.SetAttr("DESCRIPTION", (((SpParameterInfo)spParameterInfo).GetDescription()));
                // ORDINAL is stored as text like the other numbers, so callers that sort on it get
                // string order unless they convert it back.
                item.SetAttr("ORDINAL", SubExpressionWrapper.ToText<object>((object)((SpParameterInfo)spParameterInfo).GetOrdinal(), '\u0235', 630));
                collection.Add(item);
                ++count;
            }
            result = collection;
            return collection;
        }
        /// <summary>
        /// A null or empty stmt leaves stmt1 null. If the parsed replicate is not a
        /// SqlReplicateStatement, the as-cast on the next call also yields null. In both cases
        /// ExecuteReplicate receives null.
        /// </summary>
        private JavaArrayList<MIRORELItem> GetCacheStatisticItems(string stmt) {
            Object result = null;
            JavaArrayList<MIRORELItem> collection = new JavaArrayList<MIRORELItem>();
            SqlCacheStatement stmt1 = null;
            if (!Utilities.IsNullOrEmpty(stmt))
                stmt1 = EvdeFen.Sql.SqlParser.Parse(stmt).GetReplicate();
            // The loader is built from the connection and its own cache options, and it must run
            // ExecuteReplicate before AdvanceRow is called.
            Object sqlCache = CacheLoader.Create2(_db, _db.GetCacheOptions());
            ((CacheLoader)sqlCache).ExecuteReplicate(stmt1 as SqlReplicateStatement);
            // Each true result from AdvanceRow moves to the next cache row, and the getters inside
            // the loop read that current row.
            while (((CacheLoader)sqlCache).AdvanceRow())
            {
                MIRORELItem item = MelmeTroUtil.GetEmptyItem();
                item.SetAttr(ResponseParser.DecodeStringFromTable(0, 851942324, 'É'), ((CacheLoader)sqlCache).GetOwnerName());
                item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079446860, 30, 8, 12L), ((CacheLoader)sqlCache).GetConnectionString2());
                item.SetAttr(StringResolver.DecodeString(11L, null, 994173678, 3), ((CacheLoader)sqlCache).GetColumnName());
                item.SetAttr(ConnectionOption.DecodeString(12, 1116035812, 0), ((CacheLoader)sqlCache).GetTableName());
                item.SetAttr(MIMEPart.DecodeString(null, 7, 'u', 278972577), ((CacheLoader)sqlCache).GetDataTypeName());
                // The UpdatedAt, ExpiresAt, Key and Checksum attributes are set only when their
                // value is non-null, so rows can differ in which attributes they carry. Size and
                // the first five attributes are set on every row.
                if (((CacheLoader)sqlCache).GetUpdatedAt() != null)
                    item.SetAttr(MIMEPart.DecodeString(null, 0, '»', 278972606), ((CacheLoader)sqlCache).GetUpdatedAt().ToString(MelmeTro.Formatters.toitalic.DecodeString(991548518, '\u001E', 7)));
                if (((CacheLoader)sqlCache).GetExpiresAt() != null)
                    item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079449470, 16, 5, 8L), ((CacheLoader)sqlCache).GetExpiresAt().ToString(MelmeTro.Formatters.toitalic.DecodeString(991548519, '\u001A', 6)));
                item.SetAttr(MIMEPart.DecodeString(null, 2, '\u0008', 278965449), SubExpressionWrapper.ToText<object>((object)((CacheLoader)sqlCache).GetSize(), '@', 3));
                if (((CacheLoader)sqlCache).GetKey() != null)
                    item.SetAttr(ConnectionOption.DecodeString(3, 1116035859, 5), ((CacheLoader)sqlCache).GetKey());
                if (((CacheLoader)sqlCache).GetChecksum() != null)
                    item.SetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(4, 0, 675276146), ((CacheLoader)sqlCache).GetChecksum());
                collection.Add(item);
            }
            result = collection;
            return (JavaArrayList<MIRORELItem>)result;
        }
        private JavaArrayList<MIRORELItem> GetQueryStatusItems(string connectionName, string queryId) {
            Object result = null;
            JavaArrayList<MIRORELItem> collection = new JavaArrayList<MIRORELItem>();
            // Each QueryStatus in the returned array becomes one item through __createMIRORELItem,
            // in array order. An empty array gives an empty list.
            Object queryStatus = QueryStatisticsMgr.GetQueryStatus(connectionName, queryId);
            for (int i = 0; i < ((QueryStatus[])queryStatus).Length; ++i)
                collection.Add(__createMIRORELItem(((QueryStatus[])queryStatus)[i]));
            result = collection;
            return (JavaArrayList<MIRORELItem>)result;
        }
    }
}
