/*
 * Rewrites column references in a parsed SQL statement by running registered column filters over
 * each column the visitor reaches. Callers add filters through AddAliasedFilter and
 * AddQualifiedFilter before the visit. For each column, Visit works out an integer clause code and
 * resolves the column's table through the statement. It then collects the filters whose Matches
 * accepts that code plus the catalog, schema, table and column name, and chains their Transform
 * calls before passing the result to the base visitor. Qualified filters act only on select-list
 * columns and add a self-named alias; aliased filters rename matching general columns in any
 * clause.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class ColumnFilterModifier2 : SqlModifier
    {
        /// <summary>
        /// Kept in registration order, which is also the order matching filters transform a column.
        /// </summary>
        private JavaArrayList<ColumnFilter> filters;

        public ColumnFilterModifier2() : base()
        {
            filters = new JavaArrayList<ColumnFilter>();
        }

        public void AddAliasedFilter(string catalog, string schema, string table, string column, string newColumnName)
        {
            ColumnFilter filter = new AliasedColumnFilter(catalog, schema, table, column, newColumnName);
            filters.Add(filter);
        }

        public void AddQualifiedFilter(string catalog, string schema, string table, string column)
        {
            ColumnFilter filter = new QualifiedColumnFilter(catalog, schema, table, column);
            filters.Add(filter);
        }

        protected override SqlColumn Visit(SqlColumn column)
        {
            // The clause code and the matching filters are both worked out from the column as
            // received, before any filter replaces it.
            int clause = GetClauseCode(column);
            ColumnFilter[] matching = GetMatchingFilters(clause, column);
            for (int i = 0; i < matching.Length; i++)
            {
                // Each filter gets the previous filter's output, but matching was decided once
                // against the original name. A filter keyed on a name that an earlier filter
                // produced is therefore not applied here.
                column = matching[i].Transform(column);
            }
            // The base visit sees the transformed column, not the original.
            return (SqlColumn)(object)base.Visit(column);
        }

        private ColumnFilter[] GetMatchingFilters(int clause, SqlColumn column)
        {
            JavaArrayList<ColumnFilter> result = new JavaArrayList<ColumnFilter>();
            int count = filters.Size();
            // A column without a table passes a null name; the result may be null, a SqlTable or
            // some other cloneable.
            ISqlCloneable resolvedTable = _statement.GetResolvedTable(column.GetTable() == null ? null : column.GetTable().GetName());
            for (int i = 0; i < count; i++)
            {
                ColumnFilter filter = filters.Get(i);
                // Unresolved columns are matched with null catalog, schema and table. A resolved
                // table that is not a SqlTable collects no filters at all.
                if (resolvedTable == null)
                {
                    if (filter.Matches(clause, null, null, null, column.GetColumnName()))
                    {
                        result.Add(filter);
                    }
                }
                else if (resolvedTable is SqlTable)
                {
                    SqlTable table = (SqlTable)(object)resolvedTable;
                    // Qualifiers come from the resolved table, not from how the column was written
                    // in the SQL.
                    if (filter.Matches(clause, table.GetCatalog(), table.GetSchema(), table.GetName(), column.GetColumnName()))
                    {
                        result.Add(filter);
                    }
                }
            }
            // With no matches this is an empty array, and Visit's loop then does nothing.
            return result.ToArray(typeof(ColumnFilter)) as ColumnFilter[];
        }

        /// <summary>
        /// Membership in the statement's column list wins over the current clause. A select-list
        /// column visited while _clause is ORDERBY still gets 1; otherwise criteria gives 3, group
        /// by 4, having 5, order by 6, and anything else 0.
        /// </summary>
        private int GetClauseCode(SqlColumn column)
        {
            if (_statement.GetColumns().IndexOf(column) > -1)
            {
                return 1;
            }
            if (_clause == CLAUSE_TYPE.CRITERIA)
            {
                return 3;
            }
            if (_clause == CLAUSE_TYPE.ORDERBY)
            {
                return 6;
            }
            if (_clause == CLAUSE_TYPE.HAVING)
            {
                return 5;
            }
            if (_clause == CLAUSE_TYPE.GROUPBY)
            {
                return 4;
            }
            return 0;
        }

        static ColumnFilterModifier2()
        {
            // Runs the resolver registration before the first use of this type; each nested filter
            // class does the same.
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class QualifiedColumnFilter : ColumnFilter
        {
            /// <summary>
            /// Where BufferedByteReader reads from: a byte buffer or a stream, and its position.
            /// </summary>
            internal sealed class ReadState
            {
                internal byte[] Buffer;

                internal MelmeTro.core.j2cs.CoreStream Stream;

                internal long Position;
            }

            private string catalog;
            private string table;

            /// <summary>
            /// Schema and column go into the inherited fields, while catalog and table stay private
            /// here.
            /// </summary>
            public QualifiedColumnFilter(string catalog, string schema, string table, string column)
            {
                this.catalog = catalog;
                Schema = schema;
                this.table = table;
                ColumnName = column;
            }

            protected internal override SqlColumn Transform(SqlColumn column)
            {
                // Wildcards and columns that already have an alias are returned unchanged.
                if (column is SqlGeneralColumn && !(column is SqlWildcardColumn || column.HasAlias()))
                {
                    // The column name is repeated as the alias, so an unaliased price becomes
                    // price aliased as price.
                    column = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), column.GetColumnName(), column.GetValueExpr());
                }
                return column;
            }

            protected internal override bool Matches(int clause, string catalogName, string schemaName, string tableName, string columnName)
            {
                // Only select-list columns, code 1, can match.
                if (clause != 1)
                {
                    return false;
                }
                // A null qualifier in the filter accepts any value, and comparisons ignore case: a
                // filter table of "Orders" matches "ORDERS".
                if (catalog != null && !MelmeTro.core.Utilities.EqualIgnoreCase(catalogName, catalog))
                {
                    return false;
                }
                if (Schema != null && !MelmeTro.core.Utilities.EqualIgnoreCase(schemaName, Schema))
                {
                    return false;
                }
                if (table != null && !MelmeTro.core.Utilities.EqualIgnoreCase(tableName, table))
                {
                    return false;
                }
                return ColumnName == null || MelmeTro.core.Utilities.EqualIgnoreCase(columnName, ColumnName);
            }

            static QualifiedColumnFilter()
            {
                QueryNormalizer2.RegisterResourceResolver();
            }
        }

        internal sealed class AliasedColumnFilter : ColumnFilter
        {
            private string catalog;
            private string schema;
            private string columnName;
            private string newColumnName;
            /// <summary>
            /// The table name is held in the holder's Text rather than a plain string field.
            /// </summary>
            private FeedSession.StringHolder table = new FeedSession.StringHolder();

            public AliasedColumnFilter(string catalog, string schema, string table, string column, string newColumnName)
            {
                this.catalog = catalog;
                this.schema = schema;
                this.table.Text = table;
                columnName = column;
                this.newColumnName = newColumnName;
            }

            /// <summary>
            /// The clause code is ignored, so a rename applies wherever the column appears. The
            /// column name is always compared, even when the other qualifiers are null.
            /// </summary>
            protected internal override bool Matches(int clause, string catalogName, string schemaName, string tableName, string column)
            {
                if (catalog != null && !MelmeTro.core.Utilities.EqualIgnoreCase(catalogName, catalog))
                {
                    return false;
                }
                if (schema != null && !MelmeTro.core.Utilities.EqualIgnoreCase(schemaName, schema))
                {
                    return false;
                }
                if (table.Text != null && !MelmeTro.core.Utilities.EqualIgnoreCase(tableName, table.Text))
                {
                    return false;
                }
                return MelmeTro.core.Utilities.EqualIgnoreCase(column, columnName);
            }

            protected internal override SqlColumn Transform(SqlColumn column)
            {
                if (!(column is SqlGeneralColumn) || column is SqlWildcardColumn)
                {
                    return column;
                }
                if (!column.HasAlias())
                {
                    // An unaliased column just takes the new name, so its output label changes
                    // too.
                    column = new SqlGeneralColumn(column.GetTable(), newColumnName, column.GetValueExpr());
                }
                else
                {
                    // An existing alias is kept, so the result label stays the same while the
                    // underlying name changes.
                    column = new SqlGeneralColumn(column.GetTable(), newColumnName, column.GetAlias(), column.GetValueExpr());
                }
                return column;
            }

            static AliasedColumnFilter()
            {
                QueryNormalizer2.RegisterResourceResolver();
            }
        }
    }

    /// <summary>
    /// Schema and ColumnName are used by QualifiedColumnFilter; AliasedColumnFilter keeps its own
    /// copies.
    /// </summary>
    internal abstract class ColumnFilter
    {
        internal string Schema;
        internal string ColumnName;

        protected internal abstract SqlColumn Transform(SqlColumn column);

        /// <summary>
        /// The clause argument is the code from GetClauseCode, from 0 to 6.
        /// </summary>
        protected internal abstract bool Matches(int clause, string catalogName, string schemaName, string tableName, string columnName);
    }
}
