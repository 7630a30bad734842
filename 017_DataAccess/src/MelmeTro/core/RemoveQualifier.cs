/*
 * Strips the catalog and, when requested, the schema qualifier from the tables a statement refers
 * to. Normalize splits unions into their two sides and rewrites the single table of non-query
 * statements directly. For query statements it first runs a NormalizingQueryVisitor and then walks
 * every entry of the select's table list. Each table is stripped, any nested join is recursed into
 * through a throwaway SqlSelectStatement, and the join chain is followed, with each rewritten
 * target rebound through QueryRewriter.RebindJoinTable.
 */
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
    /// <summary>
    /// The RemoveQualifier pipeline component removes the catalog and, optionally, the schema qualification
    /// from the tables of a query, including joined tables and nested joins.
    /// </summary>
    public sealed partial class RemoveQualifier : QryNormalizePipeLine
    {
        /// <summary>
        /// Both constructors set this to true, so catalog stripping is always requested.
        /// </summary>
        bool removeCatalog;
        /// <summary>
        /// The one-argument constructor passes false, so schemas are kept by default.
        /// </summary>
        bool removeSchema;

        public RemoveQualifier(QryNormalizePipeLine next) : this(next, false) { }

        public RemoveQualifier(QryNormalizePipeLine next, bool removeSchema) : base(next, null)
        {

            this.removeCatalog = true;
            this.removeSchema = removeSchema;
        }

        public override void Normalize(EvdeFen.Sql.SqlStatement qry, IDataMetadata dataMetadata)
        {
            // Each side is normalized recursively, so nested unions are covered too.
            if (qry is SqlSelectUnionStatement)
            {
                Normalize(((SqlSelectUnionStatement)qry).GetLeft(), dataMetadata);
                Normalize(((SqlSelectUnionStatement)qry).GetRight(), dataMetadata);
                return;
            }

            if (!(qry is SqlQueryStatement) && qry.GetTable() != null)
            {
                qry.SetTable(RemoveQualifiers(qry.GetTable()));
                return;
            }

            // The visitor pass runs over the whole statement before the table list is rewritten
            // below.
            NormalizingQueryVisitor visitor = new NormalizingQueryVisitor(this, exceptions, dataMetadata);
            qry.Accept(visitor);
            if (qry.GetTable() != null) 
            {
                // A query statement with a non-null main table is treated as a select here.
                SqlSelectStatement select = (SqlSelectStatement)qry;
                for (int i = 0; i < select.GetTables().Size(); i ++)
                {
                    EvdeFen.Sql.SqlTable original = (EvdeFen.Sql.SqlTable)select.GetTables().Get(i);
                    // RemoveQualifiers returns original itself when nothing needs stripping, which
                    // the reference checks below rely on.
                    EvdeFen.Sql.SqlTable table = RemoveQualifiers(original);

                    if ((removeCatalog || removeSchema) && original.GetNestedJoin() != null)
                    {
                        // There's a query nested in 'table':
                        SqlSelectStatement nested = new SqlSelectStatement(null);
                        nested.SetTable(original.GetNestedJoin());
                        nested.SetColumns(new SqlCollection<SqlColumn>());
                        // The recursion stores its result in the wrapper's table, which is read
                        // back through nested.GetTable(); metadata is passed as null.
                        Normalize(nested, null);

                        // Reference comparison: a new table is built only when the recursion
                        // actually replaced the nested join or the table itself was stripped.
                        if ((object)original.GetNestedJoin() != (object)nested.GetTable() || (object)table != (object)original)
                        {
                            // The rebuilt table keeps the stripped qualifiers, name, alias, join
                            // and cross apply, and takes the recursed nested join.
                            table = new EvdeFen.Sql.SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), table.GetJoin(),
                                nested.GetTable(), null, null, table.GetCrossApply());
                        }
                    }

                    // Remove qualifiers from its joins:
                    EvdeFen.Sql.SqlJoin join = table.GetJoin();
                    // Each step reads the next join from the pre-rewrite targetTable, so for A
                    // join B join C the loop visits B, then C.
                    while (join != null)
                    {
                        EvdeFen.Sql.SqlTable targetTable = join.GetTable();

                        if ((removeCatalog && targetTable.GetCatalog() != null) || (removeSchema && targetTable.GetSchema() != null))
                        {
                            // Re-write the targetTable and the join that points to it (less the qualifiers):
                            EvdeFen.Sql.SqlTable rewritten = new EvdeFen.Sql.SqlTable(removeCatalog ? null : targetTable.GetCatalog(),
                                removeSchema ? null : targetTable.GetSchema(), targetTable.GetName(), targetTable.GetAlias(),
                                targetTable.GetJoin(), null, null, null, targetTable.GetCrossApply());
                            // Join type, condition and the each and outer flags are copied, so
                            // only the target table changes.
                            EvdeFen.Sql.SqlJoin newJoin = new EvdeFen.Sql.SqlJoin(join.GetJoinType(), rewritten,
                                join.GetCondition(), join.IsEach(), join.HasOuter());
                            // Reassigning table lets later rebinds in the loop build on the chain
                            // returned by earlier ones.
                            table = QueryRewriter.RebindJoinTable(table, join, newJoin);
                        }

                        if ((removeCatalog || removeSchema) && targetTable.GetNestedJoin() != null)
                        {
                            // There's a query nested in join's target table:
                            SqlSelectStatement nested = new SqlSelectStatement(null);
                            nested.SetColumns(new SqlCollection<SqlColumn>());
                            nested.SetTable(targetTable.GetNestedJoin());
                            Normalize(nested, null);

                            // Only a replaced nested join triggers this rebuild, which again
                            // strips qualifiers from targetTable.
                            if ((object)targetTable.GetNestedJoin() != (object)nested.GetTable())
                            {
                                EvdeFen.Sql.SqlTable rewritten = new EvdeFen.Sql.SqlTable(removeCatalog ? null : targetTable.GetCatalog(),
                                    removeSchema ? null : targetTable.GetSchema(), targetTable.GetName(),
                                    targetTable.GetAlias(), targetTable.GetJoin(),
                                    nested.GetTable(), null, null, targetTable.GetCrossApply());
                                EvdeFen.Sql.SqlJoin newJoin = new EvdeFen.Sql.SqlJoin(join.GetJoinType(), rewritten,
                                    join.GetCondition(), join.IsEach(), join.HasOuter());
                                table = QueryRewriter.RebindJoinTable(table, join, newJoin);
                            }
                        }

                        join = targetTable.GetJoin();
                    }

                    // The entry is written back even when unchanged; the first one also becomes
                    // the statement's main table, keeping GetTable in step with the list.
                    select.GetTables().Set(i, table);
                    if (i == 0)
                    {
                        select.SetTable(table);
                    }
                }
            }

        }

        /// <summary>
        /// Removes the catalog and, if requested, the schema qualification from the table itself.
        /// </summary>
        private EvdeFen.Sql.SqlTable RemoveQualifiers(EvdeFen.Sql.SqlTable t)
        {
            // Example: with removeSchema false, db.dbo.T becomes dbo.T; with it true, T; a table
            // with no qualifier set is returned as is.
            if ((removeCatalog && t.GetCatalog() != null) || (removeSchema && t.GetSchema() != null))
            {
                // The copy passes null for the nested join and the two arguments after it; the
                // select path rebuilds the table with its nested join when one exists.
                return new EvdeFen.Sql.SqlTable(removeCatalog ? null : t.GetCatalog(), removeSchema ? null : t.GetSchema(),
                    t.GetName(), t.GetAlias(), t.GetJoin(), null, null, null, t.GetCrossApply());
            }
            return t;
        }

    }
}
