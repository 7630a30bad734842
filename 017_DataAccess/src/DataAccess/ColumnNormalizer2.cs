/*
 * Rewrites every select-list column of a query statement through a concat-formula rewriter, and
 * for a union handles both sides before the union's own columns. It is one link of a
 * QryNormalizePipeLine chain, where Do_normalize calls Normalize and then hands the same statement
 * to the next link.
 */
namespace DataAccess
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    using MelmeTro.core;

    internal sealed partial class ColumnNormalizer2 : QryNormalizePipeLine
    {
        private LiteralTypes.ScopeState scope;

        public ColumnNormalizer2(QryNormalizePipeLine next, IList<Exception> exceptions) : base(next, exceptions)
        {
            scope = new LiteralTypes.ScopeState();
            // One rewriter is created per normalizer and is reused for every column and every
            // recursive call.
            scope.Value = new ConcatFormulaRewriter();
        }

        public override void Normalize(SqlStatement statement, IDataMetadata dataMetadata)
        {
            // Statements that are not SqlQueryStatement are left unchanged.
            if (statement is SqlQueryStatement)
            {
                if (statement is SqlSelectUnionStatement)
                {
                    Normalize(((SqlSelectUnionStatement) statement).GetLeft(), dataMetadata);
                    Normalize(((SqlSelectUnionStatement) statement).GetRight(), dataMetadata);
                }

                {
                    SqlCollection<SqlColumn> cols = (SqlCollection<SqlColumn>) statement.GetColumns();
                    for (int i = 0;
                        i < cols.Size();
                        i++)
                    {
                        ISqlElement col = statement.GetColumns().Get(i);
                        SqlColumn newCol =
                            (SqlColumn) QueryRewriter.RewriteExpression((SqlColumn) col, null, scope.Value);
                        // This compares references, so a slot is replaced only when the rewriter
                        // returned a different object.
                        if (col != ((object) newCol as SqlColumn))
                        {
                            cols.Set(i, (SqlColumn) newCol);
                        }
                    }

                    // The same collection, with any replaced entries, is written back to the
                    // statement.
                    statement.SetColumns(cols);
                }
            }
        }

        static ColumnNormalizer2()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
