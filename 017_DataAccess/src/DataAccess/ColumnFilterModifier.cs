/*
 * Rewrites SQL columns during a tree walk: each visited column goes to the first mapper that
 * accepts it, then on to the base visitor.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class ColumnFilterModifier : SqlModifier
    {
        private JavaArrayList<IColumnExpressionMapper> mappers;

        static ColumnFilterModifier()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ColumnFilterModifier()
            : base()
        {
            mappers = new JavaArrayList<IColumnExpressionMapper>();
            // List order is priority: the first mapper whose IsMappable accepts a column wins, so
            // later mappers never see it.
            mappers.Add(new ColumnFormulaRewriter());
            mappers.Add(new ColumnNullCheckRewriter());
            mappers.Add(new ColumnUtilities());
            mappers.Add(new ColumnFormulaRewriterV2());
        }

        protected override SqlColumn Visit(SqlColumn column)
        {
            foreach (IColumnExpressionMapper mapper in mappers)
            {
                if (mapper.IsMappable(column))
                {
                    column = (SqlColumn)mapper.MapColumn(column);
                    break;
                }
            }
            // Runs on the mapped column, or on the unchanged one if no mapper matched.
            return (SqlColumn)base.Visit(column);
        }
    }
}
