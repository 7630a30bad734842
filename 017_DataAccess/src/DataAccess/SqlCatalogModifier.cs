/*
 * Rewrites table references in a SQL tree during a visit: inside TABLE clauses it fills a missing
 * catalog or schema from configured defaults when the matching flag bit is set, can shorten long
 * table names, and rebuilds the table node only when a part differs. Subquery columns are cloned
 * and passed through Modify, and the column is replaced when Modify returns true. The setters
 * change shared state that the Visit overrides read, so they take effect only for visits made
 * after they are called.
 */
using System;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class SqlCatalogModifier : SqlModifier
    {
        private EvdeFen.Functions.SYSUTCDATETIME.TableState _state;

        public SqlCatalogModifier()
        {
            // A limit of zero or below turns off name shortening in Visit(SqlTable).
            _state.NameLimit = -1;
            // Visit(SqlTable) tests only bit 4 (catalog) and bit 2 (schema) of these flags.
            _state.Flags = 7;
            _state.Catalog = null;
            _state.Schema = null;
        }

        public void SetFlags(int flags)
        {
            _state.Flags = flags;
        }

        public void SetCatalog(string catalog)
        {
            _state.Catalog = catalog;
        }

        public void SetSchema(string schema)
        {
            _state.Schema = schema;
        }

        override protected SqlTable Visit(SqlTable expr)
        {
            String catalog = null;
            String schema = null;
            String table = null;

            if (_clause == CLAUSE_TYPE.TABLE)
            {
                // With bit 4 clear, catalog stays null and is compared against the table's own
                // catalog, so a rebuilt node carries no catalog.
                if ((_state.Flags & 4) > 0)
                {
                    catalog = expr.GetCatalog() as string;
                    if (catalog == null)
                    {
                        catalog = _state.Catalog;
                    }
                }

                if ((_state.Flags & 2) > 0)
                {
                    schema = expr.GetSchema() as string;
                    if (schema == null)
                    {
                        schema = _state.Schema;
                    }
                }

                {
                    object name = expr.GetName();
                    table = name as String;
                }

                // Example: a limit of 8 turns the 14-character name CUSTOMERS_2024 into CUSTOMER.
                if (_state.NameLimit > 0 && table != null && table.Length > _state.NameLimit)
                {
                    table = MelmeTro.core.j2cs.Converter.GetSubstring(table, 0, _state.NameLimit);
                }

                bool changed = false;
                // The comparison ignores case, so a part that differs only in letter case does not
                // force a rebuild.
                if (!MelmeTro.core.Utilities.EqualIgnoreCase(expr.GetCatalog(), catalog) || !MelmeTro.core.Utilities.EqualIgnoreCase(expr.GetSchema(), schema) || !MelmeTro.core.Utilities.EqualIgnoreCase(expr.GetName(), table))
                {
                    changed = true;
                }

                if (changed)
                {
                    // When the table has no alias, its original name becomes the alias, so the old
                    // name stays available after qualification or shortening.
                    expr = new SqlTable(catalog, schema, table, expr.HasAlias() ? expr.GetAlias() : expr.GetName() as string, expr.GetJoin(), expr.GetNestedJoin(), expr.GetQuery(), expr.GetTableValueFunction(), expr.GetCrossApply());
                }
            }
            // The base visit runs for every table, whether or not it was rebuilt or lies in a
            // TABLE clause.
            return base.Visit(expr) as SqlTable;
        }

        override protected SqlColumn Visit(SqlColumn expr)
        {
            SqlStatement sqlStatement = null;
            if (expr is SqlSubQueryColumn)
            {
                // The subquery is cloned so that Modify works on a copy, and the column is swapped
                // only when Modify reports a change.
                sqlStatement = (SqlQueryStatement)((SqlSubQueryExpression)((SqlSubQueryColumn)expr).GetExpr()).GetQuery().Clone();
                if (Modify(new SqlParser((SqlQueryStatement)sqlStatement)))
                {
                    expr = new SqlSubQueryColumn((String)expr.GetAlias(), new SqlSubQueryExpression((SqlQueryStatement)sqlStatement));
                }
            }

            return (SqlColumn)base.Visit(expr);
        }

        /// <summary>
        /// Auto layout lets the runtime choose the order of these fields in memory.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct TableDefinition
        {
            internal String Alias;
            internal String Owner;
            internal String Prefix;
            internal String Suffix;
            internal Boolean IsDistinct;
            internal String Label;
            internal Int32 Width;
            internal ColumnReader3 Kind;
            internal Int32 Position;
            internal Int32 Length;
            internal Boolean IsOptional;
            internal ItemList Join;
            internal Boolean IsHidden;
            internal String Text;
            internal String Comment;
            internal String Source;
            internal String Target;
            internal String Pattern;
            internal String Hint;
        }

        internal sealed class RowCounter
        {
            internal UInt32 Ticks;
        }
    }
}
