/*
 * Yields a DateFormula range from midnight on 1 January of the base year to midnight on 1 January
 * of the year that AddYears(1) reaches. Each bound comes from a fresh parameterless
 * MIRORELDateTime and is turned into a DATETIME SQL literal through the connection's server type
 * converter.
 */
namespace DataAccess
{
    #region
    using EvdeFen.Sql;
    using MelmeTro.core;
    #endregion
    internal sealed class NextYearRange : DateFormula
    {
        public NextYearRange(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            return StringResolver.DecodeString(1L, null, 994174438, 3) as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            // Keeping only the year and fixing month 1, day 1 and 0:00:00 pins the start to the
            // first instant of the year.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), 1, 1, 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((MelmeTro.core.MIRORELDateTime)date));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddYears(1);

            // The year is read after the one-year shift, so the end is exactly one year after the
            // start.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), 1, 1, 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        static NextYearRange()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
