/*
 * Runs queries against metadata through an embedded data access instead of the DUAL row of its
 * base class. In registry mode, the default, ApplyDefaults expands wildcards itself. It then
 * either switches to plain metadata mode for a bare SELECT * or normalizes the query; outside
 * registry mode it defers to the base class. The mode chosen decides which lazily created data
 * access object answers column lookups and ExecuteCore.
 */
using EvdeFen.Sql;
using EvdeFen.Util;
using System;

namespace App.Messaging
{
    internal sealed class LiveDataTableQuery : DualTableQuery
    {
        private IDataAccess m_da; // Embedded data access.
        private IDataAccess m_registryDa; // Embedded data access for registry dual.

        private bool m_registryDual;

        public LiveDataTableQuery(bool registryDual)
        {
            this.m_registryDual = registryDual;
        }

        public LiveDataTableQuery() : this(true)
        {
        }

        protected internal override void ApplyDefaults()
        {
            // The base ApplyDefaults, with its DUAL column map and visitor, is skipped entirely in
            // this mode.
            if (m_registryDual)
            {
                this.Table2 = GetResolvedTable();
                if (IsWildcardOnlySelect(Query.GetSelect()))
                {
                    ReplaceQuery(SqlWildcardResolver.ResolveWithSchema(Query, this));
                    // From here on, GetDataAccess returns the plain MetadataDataAccess.
                    m_registryDual = false;
                    return;
                }
                ReplaceQuery(SqlWildcardResolver.ResolveWithSchema(Query, this));
                // Reached by every registry query other than a bare SELECT *, after its wildcards
                // have been expanded.
                NormalizationOption fdNormalizationOption = NormalizationOption.BuildNormalizationOption(NormalizationOption.DEFAULT_NORMALIZATIONS);
                base.Query.Normalize(fdNormalizationOption, new global::DataAccess.MetadataProvider(Connection)); // Normalize to work with registry dual

                return;
            }
            base.ApplyDefaults();
        }

        /// <summary>
        /// SELECTs from sys_sqlinfo or sys_information give 0, from sys_connection_properties or
        /// sys_connection_props give 1, and any other SELECT gives 6, with names compared without
        /// regard to case. Non-SELECT statements use the base class value.
        /// </summary>
        public override int GetExecutionMode()
        {
            if (base.Query.GetStatement() is SqlSelectStatement)
            {
                if (StringUtil.EqualsIgnoreCase("sys_sqlinfo", base.Query.GetSelect().GetTableName()) || StringUtil.EqualsIgnoreCase("sys_information", base.Query.GetSelect().GetTableName()))
                {
                    return 0;
                }
                else if (StringUtil.EqualsIgnoreCase("sys_connection_properties", base.Query.GetSelect().GetTableName()) || StringUtil.EqualsIgnoreCase("sys_connection_props", base.Query.GetSelect().GetTableName()))
                {
                    return 1;
                }
                return 6;
            }
            return base.GetExecutionMode();
        }

        /// <summary>
        /// Columns come from the current mode's data access and are fetched even for an empty table
        /// name, in which case the map stays empty.
        /// </summary>
        protected internal override KeyValueMap<string, ColumnInfoCollection> CreateColumnMap(string dropSchema, string dropCatalog, string tableName, ItemList<SqlJoin> joins)
        {

            ColumnInfo[] columns = this.GetDataAccess().GetColumns(dropSchema, dropCatalog, tableName);
            KeyValueMap<string, ColumnInfoCollection> colMaps = new KeyValueMap<string, ColumnInfoCollection>();
            if (!StringUtil.IsNullOrEmpty(tableName))
            {
                colMaps.Put(tableName.ToLower(), new ColumnInfoCollection(columns));
            }
            return colMaps;
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
        {

            SQLQuery query = new SQLQuery(Query, CommandType, null, null);
            return GetDataAccess().ExecuteQuery(query, Parameters, Behavior);
        }

        /// <summary>
        /// One object is cached per mode and created on first use in that mode.
        /// </summary>
        private IDataAccess GetDataAccess()
        {
            if (m_registryDual)
            {
                if (m_registryDa == null)
                {
                    m_registryDa = CreateDataAccess(true);
                }
                return m_registryDa;
            }
            else {
                if (m_da == null)
                {
                    m_da = CreateDataAccess(false);
                }
                return m_da;
            }
        }

        /// <summary>
        /// Registry mode wraps an ExecutionModel over MetadataDataAccess in a DelegatingDataAccess
        /// and connects it. Any exception from Connect is discarded and the object is returned
        /// anyway. Plain mode returns a MetadataDataAccess without connecting.
        /// </summary>
        private IDataAccess CreateDataAccess(bool registryDual)
        {

            IDataAccess ida;
            if (registryDual)
            {
                ida = new ExecutionModel(Connection, new MetadataDataAccess(Connection));
                ida = new DelegatingDataAccess(Connection, ida);


                try
                {
                    ida.Connect();
                }
                catch (Exception)
                {
                }
            }
            else {
                ida = new MetadataDataAccess(Connection);
            }

            return ida;
        }

        /// <summary>
        /// True only for a single wildcard column from one table that resolves to itself, with no
        /// criteria, join, ordering, grouping or limit. "SELECT * FROM t" qualifies, but "SELECT *
        /// FROM t ORDER BY a" does not.
        /// </summary>
        private static bool IsWildcardOnlySelect(SqlQueryStatement stmt)
        {
            if (stmt.GetCriteria() == null && !stmt.IsJoinQuery())
            {
                if (stmt.GetOrderBy() == null || stmt.GetOrderBy().Size() == 0)
                {
                    if (stmt.GetGroupBy() == null || stmt.GetGroupBy().Size() == 0)
                    {
                        if (stmt.GetTable() != null && stmt.GetTable().Resolve() == stmt.GetTable() && stmt.GetLimitExpr() == null && stmt.GetColumns().Size() == 1 && stmt.GetColumns().Get(0) is SqlWildcardColumn)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
