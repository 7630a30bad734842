/*
 * Produces a DateFormula range from midnight on 1 January of the year that AddYears(-1) reaches up
 * to midnight on 1 January of the base year. Both bounds start from a fresh parameterless
 * MIRORELDateTime, keep only the year, and are rendered as DATETIME SQL literals by the
 * connection's server type converter.
 */
namespace DataAccess
{
    #region
    using System.ServiceProcess;
    using System.Management;
    using System.Security.Cryptography.X509Certificates;
    using EvdeFen.Sql;
    using MelmeTro.core;
    #endregion
    internal sealed class PreviousYearRange : DateFormula
    {
        public PreviousYearRange(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            object name;
            name = StringResolver.DecodeString(14L, null, 994174457, 8);
            return name as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            object expression;

            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddYears(-1);

            // Only the year survives the rebuild, with month 1, day 1 and 0:00:00, so the start is
            // the first instant of the earlier year.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), 1, 1, 0, 0, 0);

            expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((MelmeTro.core.MIRORELDateTime)date));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            // Without a shift, the end is 1 January of the base year, one year after the start.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), 1, 1, 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        static PreviousYearRange()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
