/*
 * Renames a formula column taking exactly two arguments to another formula name, keeping its
 * arguments and any alias.
 */
using EvdeFen.Sql;

using MelmeTro.core;

namespace DataAccess
{
    sealed class FormulaWrapRule : IColumnExpressionMapper
    {
        static FormulaWrapRule()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Checks the name again on its own, returning the column untouched on a mismatch, but
        /// casts to a formula column once it matches.
        /// </summary>
        public SqlExpression MapColumn(SqlColumn column)
        {
            if (!Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(7, 851935258, '\u0005'), column.GetColumnName()))
                return column;

            SqlFormulaColumn formula = (SqlFormulaColumn)column;

            if (column.HasAlias())
                return new SqlFormulaColumn(DaemonDataSourceFactory.ResolveName('\u008A', 3, 1485121466, typeof(StorageBackend)), formula.GetAlias(), formula.GetParameters());

            return new SqlFormulaColumn(DaemonDataSourceFactory.ResolveName('\u0013', 5, 1485121468, typeof(nsoftware.IPWorks.EMX)), formula.GetParameters());
        }

        /// <summary>
        /// Accepts only formula columns with the expected name and exactly two parameters; a call
        /// with one or three arguments is left for later mappers.
        /// </summary>
        public bool IsMappable(SqlColumn column)
        {
            if (!(column is SqlFormulaColumn))
                return false;

            SqlFormulaColumn formula = (SqlFormulaColumn)column;
            return Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(0, 851935261, 'M'), formula.GetColumnName())
                && formula.GetParameters().Size() == 2;
        }

        internal sealed class ColumnPair
        {
            internal ObjectFormatter First;
            internal ObjectFormatter Second;

            internal ColumnPair()
            {
            }
        }
    }
}
