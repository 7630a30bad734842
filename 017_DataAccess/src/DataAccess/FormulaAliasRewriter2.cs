/*
 * Renames a two-parameter formula column whose name matches a decoded name, ignoring case, to
 * another decoded name. The parameters are kept unchanged and in their original order. IsMappable
 * checks the name and the count. MapColumn casts without checking, so call it only after
 * IsMappable has returned true.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
internal sealed class FormulaAliasRewriter2 : IColumnExpressionMapper
    {
    public SqlExpression MapColumn(EvdeFen.Sql.SqlColumn a)
        {
        object result = default;

        EvdeFen.Sql.SqlColumn column;
        bool noAlias;

        column = (SqlFormulaColumn)a;
        noAlias = (!((SqlFormulaColumn)column).HasAlias());

        if (noAlias)
            {
            // The parameter collection from the source column is passed straight through rather
            // than rebuilt.
            result = new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079468511, 7, 5, 9L), ((SqlFormulaColumn)column).GetParameters());
            }
        else
            {
            result = new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079468507, 30, 1, 5L), ((SqlFormulaColumn)column).GetAlias(), ((SqlFormulaColumn)column).GetParameters());
            }

        SqlExpression expression = ((SqlExpression)result);

		return expression;
        }
    public bool IsMappable(SqlColumn a)
        {
        SqlColumn column = default;
        bool result = default;

        if (a is SqlFormulaColumn)
            {
            column = (SqlFormulaColumn)a;

            if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(11, 1116065568, 1), ((SqlFormulaColumn)column).GetColumnName()))
                {
                // Any count other than two, including zero, rejects the column.
                result = (2 == ((SqlFormulaColumn)column).GetParameters().Size());
                }
            else
                {
                result = false;
                }
            }
        else
            {
            result = false;
            }

        return result;
        }

    static FormulaAliasRewriter2()
        {
        QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
