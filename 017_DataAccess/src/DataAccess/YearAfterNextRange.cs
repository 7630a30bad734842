/*
 * Gives a DateFormula range from midnight on 1 January of the year that AddYears(1) reaches to
 * midnight on 1 January of the year that AddYears(2) reaches. The range spans one year and starts
 * one year after the base year. Each bound uses a fresh parameterless MIRORELDateTime and is
 * rendered as a DATETIME SQL literal by the connection's server type converter.
 */
namespace DataAccess
{
    #region
    using EvdeFen.Sql;
    using MelmeTro.core;
    #endregion
    internal sealed class YearAfterNextRange : DateFormula
    {
        public YearAfterNextRange(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            return StringResolver.DecodeString(12L, null, 994174493, 4) as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            (date as MelmeTro.core.MIRORELDateTime).AddYears(1);

            // Only the year is kept after the one-year shift, with month 1, day 1 and 0:00:00,
            // making the start the first instant of that year.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), 1, 1, 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            (date as MelmeTro.core.MIRORELDateTime).AddYears(2);

            // The two-year shift places the end one year after the start.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), 1, 1, 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        static YearAfterNextRange()
        {
            // Runs once, before the first instance or static member access, as in every range
            // class here.
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
