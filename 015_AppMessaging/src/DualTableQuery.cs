/*
 * Answers queries against the one-row DUAL table without reading a real table. ApplyDefaults runs
 * first: it resolves the table and builds a column map that holds one DUMMY column when the table
 * is named DUAL. It also expands wildcards and runs a metadata visitor over the SELECT.
 * ExecuteCore then returns a single row with DUMMY set to "X".
 */
using EvdeFen.Sql;
using EvdeFen.Util;
using System;

namespace App.Messaging
{
    internal partial class DualTableQuery : StatementBase
    {
        /// <summary>
        /// The Dual table's one dummy column, built once (under SyncRoot) and shared.
        /// </summary>
        private static ItemList<ColumnInfo> dualColumns;

        protected internal SqlTable Table2;
        private FormulaFactory formulaFactory;

        public DualTableQuery()
        {
        }

        /// <summary>
        /// ColumnInfoMap is set before the formula factory, which is built from it; the visitor
        /// later receives the same map.
        /// </summary>
        protected internal override void ApplyDefaults()
        {
            base.ApplyDefaults();
            Table2 = GetResolvedTable();
            ColumnInfoMap = CreateColumnMap("", "", Table2.GetName(), null);
            formulaFactory = new FormulaFactory(Connection);
            formulaFactory.Build(Query, ColumnInfoMap);

            // Wildcard expansion runs only when the resolved table has a name and the statement
            // has a SELECT.
            if (!StringUtil.IsNullOrEmpty(Table2.GetName()) && Query.GetSelect() != null)
            {
                ReplaceQuery(SqlWildcardResolver.ResolveWithSchema(Query, this));
            }

            SqlMetadataVisitor uvVisitor = new SqlMetadataVisitor(Connection, formulaFactory, Table2.GetCatalog(), Table2.GetSchema(), Table2.GetName(), ColumnInfoMap);
            Query.GetSelect().Accept(uvVisitor);
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
        {
            SqlQueryStatement query = Query.GetSelect();
            Connection.TestConnection();
            ItemList<DataRow2> cg = new ItemList<DataRow2>();
            DataRow2 cgVar = RecordFactory.CreateEmptyRecord();
            cgVar.SetAttributeValue("DUMMY", "X");
            cg.Add(cgVar);
            return new PagedResultSet(cg, (SqlStatement)query, Connection, this);
        }

        /// <summary>
        /// Only a table named DUAL, in any case, gets an entry, keyed by its lower-case name. For
        /// any other name the map is empty. Subclasses override this to supply real columns.
        /// </summary>
        protected internal virtual KeyValueMap<string, ColumnInfoCollection> CreateColumnMap(string dropSchema, string dropCatalog, string tableName, ItemList<SqlJoin> joins)
        {

            KeyValueMap<string, ColumnInfoCollection> colMaps = new KeyValueMap<string, ColumnInfoCollection>();
            if (StringHelper.EqualsIgnoreCase(tableName, "DUAL"))
            {
                colMaps.Put(tableName.ToLower(), CreateDualColumns(dropSchema, dropCatalog, tableName.ToLower()));
            }
            return colMaps;
        }


        /// <summary>
        /// Creates a schema for the Dual table and stores it in a synchronized static list.
        /// </summary>
        private ColumnInfoCollection CreateDualColumns(string dropSchema, string dropCatalog, string tableName)
        {
            // The shared list is filled only on the first call, so the schema, catalog and table
            // name passed then appear in every later result. Each call wraps a new collection
            // around a copy of that list.
            lock (SyncRoot)
            {
                if (dualColumns == null)
                {
                    dualColumns = new ItemList<ColumnInfo>();
                    int dummyCol = 0;
                    dualColumns.Add(SqlMetadataHelper.CreateColumnInfoFull(dropSchema, dropCatalog, tableName, "DUMMY", "255", dummyCol++, "string", false, true, null, "", "", "", false, null, false));
                }
            }
            return new ColumnInfoCollection(dualColumns.ToArray(typeof(ColumnInfo)));
        }

        /// <summary>
        /// Static, so a single lock is shared by every instance and subclass instance.
        /// </summary>
        protected internal static object SyncRoot = new object();
    }
}
