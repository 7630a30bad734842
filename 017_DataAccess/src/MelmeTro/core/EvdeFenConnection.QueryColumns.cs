/*
 * Walks a parsed SQL statement and fills one shared hashtable, keyed by table name, with the
 * column collection of each table it references. Unions recurse into both sides. WITH-clause and
 * derived-table subqueries are stored under their names with their computed columns. Named base
 * tables get columns from a catalog lookup on this connection. An existing key stops a second
 * lookup, so the entry written first for a name is kept.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using DataAccess;

namespace MelmeTro.core {
#pragma warning disable 0108

    internal abstract partial class EvdeFenConnection : ICoreConnection {

        /// <summary>
        /// The optable is passed down the whole recursion and is written to, never returned.
        /// </summary>
        void CollectColumns(SqlStatement stmnt, JavaHashtable<string, ColumnCollection> optable){
            if (stmnt is SqlSelectUnionStatement) {
                SqlSelectUnionStatement union = (SqlSelectUnionStatement) stmnt;
                CollectColumns(((SqlSelectUnionStatement) stmnt).GetLeft(), optable);
                CollectColumns(((SqlSelectUnionStatement) stmnt).GetRight(), optable);
            }

            // WITH tables are stored before the body's tables are visited, so a body table with a
            // CTE's name hits the existing key in CollectTableColumns and skips the catalog
            // lookup.
            if (stmnt.GetWithClause() != null) {
                foreach (SqlTable tb in stmnt.GetWithClause()) {
                    if (tb.GetQuery() != null) {
                        CollectColumns(tb.GetQuery(), optable);
                        optable.Put(tb.GetValidName().ToString(), GetStatementColumns(tb.GetQuery(), optable));
                    }
                }
            }

            bool onlyselectors = false;
            object jo;
            object tob;

            if (stmnt is SqlQueryStatement) {
                jo = ((SqlQueryStatement) stmnt).GetJoins();
                if (stmnt is SqlSelectStatement) {
                    tob = ((SqlSelectStatement) stmnt).GetTables();
                } else {
                    tob = null;
                }
                // Columns are reduced to selectable ones only when a select has more than one FROM
                // table and at least one join: two tables and one join give true, while one table
                // with joins gives false.
                if (tob is SqlCollection<SqlTable> &&((SqlCollection<SqlTable>) tob).Size() > 1 && jo is SqlCollection<SqlJoin> &&((SqlCollection<SqlJoin>) jo).Size() > 0) {
                    onlyselectors = true;
                }
            } else {
                jo = null;
                tob = null;
            }

            // Join tables are visited first, then the FROM tables, then the statement's own table,
            // all with the same flag.
            if (jo is SqlCollection<SqlJoin>) {
                foreach (SqlJoin join in (SqlCollection<SqlJoin>) jo) {
                    if (join.GetTable()!= null) {
                        CollectTableColumns(join.GetTable(), optable, onlyselectors);
                    }
                }
            }

            if (tob is SqlCollection<SqlTable>) {
                foreach (SqlTable tb in (SqlCollection<SqlTable>) tob) {
                    CollectTableColumns(tb, optable, onlyselectors);
                }
            }

            if (stmnt.GetTable() != null) {
                CollectTableColumns(stmnt.GetTable(), optable, onlyselectors);
            }
        }

        /// <summary>
        /// Subqueries and nested or joined tables are recursed into first, then a catalog lookup is
        /// done for this table when it qualifies.
        /// </summary>
        void CollectTableColumns(SqlTable table, JavaHashtable<string, ColumnCollection> optable, bool onlyselectors){
            if (table.GetQuery() != null) {
                CollectColumns(table.GetQuery(), optable);
                optable.Put(table.GetValidName().ToString(), GetStatementColumns(table.GetQuery(), optable));
            }

            // A nested join takes precedence, so the table's ordinary join is followed only when
            // no nested join exists, and only a nested join that is a SqlTable is recursed into.
            if (table.GetNestedJoin()!= null) {
                ISqlCloneable obj = table.GetNestedJoin();
                if ((obj) is SqlTable) {
                    CollectTableColumns((SqlTable) obj, optable, onlyselectors);
                }
            } else {
                if (table.GetJoin() != null) {
                    ISqlCloneable obj = table.GetJoin().GetTable();
                    if (((SqlTable)(object)obj) != null) {
                        CollectTableColumns((SqlTable) obj, optable, onlyselectors);
                    }
                }
            }

            // Table-valued functions and unnamed tables get no entry, but their subqueries and
            // joins were already handled above.
            if (table.GetTableValueFunction() != null) {
                return;
            }

            if (string.IsNullOrEmpty(table.GetName())) {
                return;
            }

            String key = table.GetValidName().ToString();
            if (optable.ContainsKey(key)) {
                return;
            }

            String qualify = (string) GetConnectionProperty(ConnectionProps.QUALIFY);
            ProviderOptions2 settings = new ProviderOptions2();
            settings.UseDefaults = true;
            settings.EnableLogging = false;
            settings.EnableTracing = true;
            // This boolean connection option defaults to false when unset, and when true it sets
            // DisableFallback on the lookup settings.
            if (GetConnectionPropertyAsBoolean(ConnectionOption.DecodeString(3, 1116032108, 5), false)) {
                settings.DisableFallback = true;
            }

            String catalog=table.GetCatalog();
            String schema =table.GetSchema();
            String name = table.GetName();

            // The fetched columns are filtered by the table name and the qualify property before
            // any selectable-only filtering.
            ColumnCollection cols=new ColumnCollection(CollectColumns(catalog, schema,name,settings)).Filter(name,false,qualify);
            if (onlyselectors) {
                cols=FilterSelectable(cols);
            }

            optable.Put(key,cols);
        }

        /// <summary>
        /// Objects that do not implement ISupportConnection are left unchanged.
        /// </summary>
        void AssignConnection(Object obj){
            if (obj is ISupportConnection) {
                ISupportConnection source=(ISupportConnection) obj;
                source.SetConnection(this);
            }
        }

        /// <summary>
        /// The result of ListFilteredTables is cast directly, so a result of any other type throws
        /// InvalidCastException.
        /// </summary>
        internal TableInfo[] GetTableInfos(string catalog, string schema, string table, ConnectionFlags flags) {
            return (TableInfo[]) ListFilteredTables(catalog, schema, table, flags, null);
        }
    }
}
