/*
 * Builds result sets describing the key columns of tables held in a registry of data sources.
 * QueryResultBuilder stores the statement, the registry and the column metadata, and synthesizes
 * that metadata from the statement when none is supplied. Callers may set a table name, column
 * name, logger and log category through the setters before calling BuildResultSet.
 * SchemaResultBuilder narrows the registry to one entry if a table name is set and collects table
 * names from each data source. It then finds the first key column of each table and returns one
 * row per table that has a key.
 */
namespace DataAccess
{
    using EvdeFen.Sql;
    using execmodel;
    using Microsoft.VisualBasic;
    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Security.AccessControl;
    using System.ServiceProcess;
    using TDS;
    using TDS.Core;

    internal abstract class QueryResultBuilder
    {
        protected readonly CoreTypeConverter TypeConverter = CoreTypeConverter.Default;
        /// <summary>
        /// Static and shared by every builder; it is set once when the type initializes, so all
        /// instances see the same timestamp.
        /// </summary>
        protected static MIRORELDateTime UtcTimestamp;
        protected readonly MetaInfo[] ColumnInfos;
        protected readonly DataSourceRegistry Schema;
        protected readonly SqlQueryStatement QueryStatement;
        /// <summary>
        /// TableName, ColumnName, Logger and LogCategory stay null until their setters run;
        /// BuildResultSet treats null or empty names as "not set" and skips logging when Logger is
        /// null.
        /// </summary>
        protected string TableName;
        protected string ColumnName;
        protected IDaemonLogger Logger;
        protected string LogCategory;

        static QueryResultBuilder()
        {
            // Runs before the first builder is created, so the resolver is registered before any
            // row attributes are built.
            QueryNormalizer2.RegisterResourceResolver();
            UtcTimestamp = MIRORELDateTime.UtcNow();
        }

        protected QueryResultBuilder(SqlQueryStatement statement, DataSourceRegistry schema, MetaInfo[] columnInfos)
        {
            this.QueryStatement = statement;
            this.Schema = schema;
            // A null or zero-length array both fall back to metadata derived from the statement's
            // selected columns and table.
            if ((columnInfos == null) || (columnInfos.Length == 0))
            {
                this.ColumnInfos = this.BuildMetaInfo(statement.GetColumns(), statement.GetTable());
            }
            else
            {
                this.ColumnInfos = columnInfos;
            }
        }

        private MetaInfo[] BuildMetaInfo(SqlCollection<SqlColumn> columns, SqlTable table)
        {
            MetaInfo[] infoArray2 = new MetaInfo[columns.Size()];
            for (int num = 0; num < columns.Size(); num++)
            {
                SqlColumn item = (SqlColumn) columns.Get(num);
                // Ordinals are one-based, so three selected columns become ordinals 1, 2 and 3.
                // Catalog, schema and table name come from the statement's table, and every column
                // is typed as a string with the same fixed settings.
                MetaInfo row = new MetaInfo(num + 1, table.GetCatalog(), table.GetSchema(), table.GetName(), null, item.GetColumnName(), item.GetAlias(), (int)System.Data.DbType.String, 0, 0x7d0, 0, 0, false, false, false, true, true, false, false, null, null, null);
                infoArray2[num] = row;
            }
            return infoArray2;
        }

        public abstract IResultSet BuildResultSet();
        public void SetTableName(string value)
        {
            this.TableName = value;
        }

        public void SetColumnName(string value)
        {
            this.ColumnName = value;
        }

        public void SetLogger(IDaemonLogger logger)
        {
            this.Logger = logger;
        }

        public void SetLogCategory(string value)
        {
            this.LogCategory = value;
        }
    }

    internal sealed class SchemaResultBuilder : QueryResultBuilder
    {
        static SchemaResultBuilder()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SchemaResultBuilder(SqlQueryStatement statement, DataSourceRegistry schema, MetaInfo[] columnInfos) : base(statement, schema, columnInfos)
        {
        }

        public override IResultSet BuildResultSet()
        {
            JavaArrayList<MIRORELItem> list = new JavaArrayList<MIRORELItem>();
            DataSourceRegistry registry;
            // With a table name set, a fresh registry holds at most that one entry. A missing
            // name, or a match that is not a DataSourceEntry, leaves it empty and the result has
            // no rows.
            if (!Utilities.IsNullOrEmpty(this.TableName))
            {
                registry = new DataSourceRegistry();
                DataSourceEntry services = this.Schema.FindByName(this.TableName) as DataSourceEntry;
                if (services != null)
                {
                    registry.Entries.Add(services);
                }
            }
            else
            {
                registry = this.Schema;
            }
            // When ColumnName is set, it is passed as the table argument to GetColumns for every
            // entry, and no tables are listed.
            bool flag = !Utilities.IsNullOrEmpty(this.ColumnName);
            JavaArrayList<string> list2 = new JavaArrayList<string>();
            foreach (DataSourceEntry entry in registry.Entries)
            {
                // The name list is reused across entries, so it must be cleared before each entry
                // fills it.
                list2.Clear();
                if (flag)
                {
                    list2.Add(this.ColumnName);
                }
                else
                {
                    TableInfo[] objArray = null;
                    try
                    {
                        // If listing fails, the error is logged at level 0 when a logger exists,
                        // objArray stays null, and this entry contributes no tables.
                        objArray = (TableInfo[]) entry.DataSource.GetTables(null, null);
                    }
                    catch (Exception exception1)
                    {
                        if (this.Logger != null)
                        {
                            this.Logger.Log(0, this.LogCategory, Utilities.GetExceptionMessage(exception1));
                        }
                    }
                    if (objArray != null)
                    {
                        foreach (TableInfo info in objArray)
                        {
                            list2.Add(info.GetTableName());
                        }
                    }
                }
                foreach (string str in list2)
                {
                    // Starting from an empty array means a failed column lookup yields no key
                    // column, and the table is skipped below.
                    ColumnInfo[] infoArray = new ColumnInfo[0];
                    try
                    {
                        infoArray = (ColumnInfo[]) entry.DataSource.GetColumns(null, null, str);
                    }
                    catch (Exception exception2)
                    {
                        if (this.Logger != null)
                        {
                            this.Logger.Log(0, this.LogCategory, Utilities.GetExceptionMessage(exception2));
                        }
                    }
                    ColumnInfo info2 = null;
                    // Only the first key column found is reported, even if the table has several.
                    for (int index = 0; index < infoArray.Length; index++)
                    {
                        if (infoArray[index].GetIsKey())
                        {
                            info2 = infoArray[index];
                            break;
                        }
                    }
                    // Tables without any key column produce no row.
                    if (info2 == null)
                    {
                        continue;
                    }
                    // Each row records the entry name under two attributes, plus the table name,
                    // the key column name and its ordinal. Two further attributes get fixed
                    // values, and four are set to null.
                    MIRORELItem item = MelmeTroUtil.GetEmptyItem();
                    item.SetAttr(ResponseParser.DecodeStringAlternate(8, 333553059, '\u0097'), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 8, 675267965));
                    item.SetAttr(ResponseParser.DecodeStringFromTable(5, 851933610, '0'), entry.Name);
                    item.SetAttr(TDS_Token.DecodeCachedString(typeof(ItemCollectionBase<>), 6, 1094168685), ResponseParser.DecodeStringFromTable(4, 851935430, '\u00a7'));
                    item.SetAttr(DaemonDataSourceFactory.ResolveName('\u00f7', 3, 1485128401, typeof(JsonBuilder)), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 2, 675267959));
                    item.SetAttr(ResponseParser.DecodeStringFromTable(2, 851964038, '\u0093'), entry.Name);
                    item.SetAttr(MIMEPart.Ⴃ(null, 6, ')', 278969633), str);
                    item.SetAttr(MIMEPart.Ⴃ(null, 4, '\u00a9', 278968998), info2.GetColumnName());
                    // The ordinal is shifted by one before conversion to text, so an ordinal of 0
                    // is stored as 1.
                    item.SetAttr(StringResolver.DecodeString(2L, null, 994151621, 6), SubExpressionWrapper.ToText<object>(info2.GetOrdinal() + 1, '\u0235', 630));
                    item.SetAttr(ResponseParser.DecodeStringAlternate(8, 333553791, '\u00a6'), (string) null);
                    item.SetAttr(DaemonDataSourceFactory.ResolveName('\u00a3', 3, 1485164497, typeof(execmodel.CriteriaExecutor.ႳႠႨ)), (string) null);
                    item.SetAttr(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 7, 675244470), (string) null);
                    item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079433074, 0, 6, 12L), (string) null);
                    list.Add(item);
                }
            }
            // Rows appear in registry entry order and then in table order, and are typed by the
            // builder's ColumnInfos and TypeConverter.
            return new DaemonSysResultSet(this.ColumnInfos, list, this.TypeConverter);
        }
    }
}
