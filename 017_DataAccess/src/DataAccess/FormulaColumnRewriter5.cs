/*
 * Turns a formula column with one parameter and a fixed decoded name, matched ignoring case, into
 * a formula column with another decoded name and the same parameters. The source alias is kept, or
 * a decoded default alias is given when there is none. MapColumn casts without checking, so
 * callers should call IsMappable first.
 */
namespace DataAccess
{
    using EvdeFen.Sql;
    using MelmeTro.core;

    internal sealed partial class FormulaColumnRewriter5 : IColumnExpressionMapper
    {
        static FormulaColumnRewriter5()
        {
            // Runs once, before this class is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SqlExpression MapColumn(SqlColumn column)
        {
            // Any other column type throws InvalidCastException here.
            SqlFormulaColumn formula = (SqlFormulaColumn) column;
            SqlFormulaColumn result;
            if (formula.HasAlias())
            {
                result = new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079468939, 11, 4, 8L), formula.GetAlias(), formula.GetParameters());
            }
            else
            {
                result = new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079468938, 25, 5, 2L), ConnectionOption.DecodeString(9, 1116027895, 2), formula.GetParameters());
            }
            return result;
        }

        public bool IsMappable(SqlColumn column)
        {
            if (!(column is SqlFormulaColumn))
            {
                return false;
            }
            SqlFormulaColumn formula = (SqlFormulaColumn) column;
            if (!Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(10, 1116027901, 8), formula.GetColumnName()))
            {
                return false;
            }
            // A matching name with zero or several parameters is rejected.
            return 1 == formula.GetParameters().Size();
        }
    }
}
