/*
 * Rewrites a formula column that has no parameters, and whose name matches either of two decoded
 * names ignoring case, into a different formula built from two fixed arguments. IsMappable tests
 * the name and the parameter count. MapColumn casts to SqlFormulaColumn without checking, so call
 * it only after IsMappable returns true. Both arguments are built once in the static constructor
 * and handed to every column MapColumn returns, and any alias on the source column is kept.
 */
using TDS.Core;
using MelmeTro.core;
using EvdeFen.Sql;


namespace DataAccess
{
internal sealed class EmptyFormulaRewriter : IColumnExpressionMapper
    {
    /// <summary>
    /// Holds a nested parameterless formula followed by a string literal, in that order, and is
    /// filled only in the static constructor.
    /// </summary>
    private static SqlCollection<SqlExpression> Arguments;

    static EmptyFormulaRewriter()
        {
        QueryNormalizer2.RegisterResourceResolver();

        Arguments = new SqlCollection<SqlExpression>();
        Arguments.Add(((SqlExpression)(new SqlFormulaColumn(
            TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.urldecode), 1, 1094184431)
            , new SqlCollection<SqlExpression>()))));
        Arguments.Add(((SqlExpression)(new SqlValueExpression(new SqlValue(SqlValueType.STRING,
            DaemonDataSourceFactory.ResolveName((char)13, 7, 1485164536, typeof(PipelineBase)))))));
        }
    public SqlExpression MapColumn(SqlColumn a)
        {
        object result = default;

        SqlColumn column;
        column = (SqlFormulaColumn)a;
        // The alias test picks the constructor overload, so the rewritten column keeps the
        // caller's alias when there is one.
        bool noAlias = (!((SqlFormulaColumn)column).HasAlias());

        if (noAlias)
            {
            result = new SqlFormulaColumn(
                ReturnValueCommand.DecodeTableEntry(1079468509, 10, 7, 10L),
                Arguments);
            }
        else
            {
            result = new SqlFormulaColumn(
                ReturnValueCommand.DecodeTableEntry(1079468504, 29, 2, 13L),
                ((SqlFormulaColumn)column).GetAlias(), Arguments);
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

            if (Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 2, 675244323), ((SqlFormulaColumn)column).GetColumnName())
                || Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991533931, 'J', 1), ((SqlFormulaColumn)column).GetColumnName()))
                {
                // A name match alone is not enough: a matching call with one argument yields false
                // here.
                result = (0 == ((SqlFormulaColumn)column).GetParameters().Size());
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
    }
}
