/*
 * Rewrites a three-argument formula column into a differently named formula whose argument list is
 * a leading null slot followed by the same three arguments in order. IsMappable accepts only
 * formula columns with the decoded name and exactly three arguments, and MapColumn rebuilds the
 * column, carrying over the alias when present.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using nsoftware.IPWorksEncrypt;

namespace DataAccess{
    internal sealed class ColumnFormulaRewriterV2 : IColumnExpressionMapper
    {
        static ColumnFormulaRewriterV2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SqlExpression MapColumn(SqlColumn col)
        {
            // Any other column name is returned as is, before the cast below is reached.
            if (!Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079472109, 14, 7, 3L), col.GetColumnName()))
            {
                return col;
            }
            SqlFormulaColumn formulaColumn = (SqlFormulaColumn)col;
            SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>();
            // The null first entry shifts the original arguments to positions one to three; for a,
            // b, c the list becomes null, a, b, c.
            sqlCollection.Add((SqlExpression)null);
            sqlCollection.Add(formulaColumn.GetParameters().Get(0));
            sqlCollection.Add(formulaColumn.GetParameters().Get(1));
            sqlCollection.Add(formulaColumn.GetParameters().Get(2));
            return col.HasAlias() ? (SqlExpression)new SqlFormulaColumn(StringResolver.DecodeString(10L, null, 994154704, 5), formulaColumn.GetAlias(), sqlCollection) : (SqlExpression)new SqlFormulaColumn(StringResolver.DecodeString(13L, null, 994154711, 2), sqlCollection);
        }

        public bool IsMappable(SqlColumn col)
        {
            bool flag = col is SqlFormulaColumn && Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079472108, 27, 6, 4L), ((SqlFormulaColumn)col).GetColumnName()) && ((SqlFormulaColumn)col).GetParameters().Size() == 3;
            return flag;
        }

        internal sealed class RewriteState
        {
            internal JweEncrypter Source;
            internal IEJWEEvents Events;
        }
    }
}
