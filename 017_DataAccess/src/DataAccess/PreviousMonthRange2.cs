/*
 * Produces a DateFormula range from midnight on day 1 of the month that AddMonths(-1) reaches up
 * to midnight on day 1 of the base month. Each call builds its own MIRORELDateTime and renders the
 * bound as a DATETIME SQL literal through the connection's server type converter. The end is
 * computed in the same way as NextMonthRange2's start.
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
    internal sealed class PreviousMonthRange2 : DateFormula
    {
        public PreviousMonthRange2(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            // The value is typed as object, so the as cast returns null if DecodeString yields
            // anything other than a string.
            object name;
            name = StringResolver.DecodeString(9L, null, 994174428, 6);
            return name as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            SqlExpression expression;

            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            (date as MelmeTro.core.MIRORELDateTime).AddMonths(-1);

            // Year and month are taken after the backward shift, so the start is one month before
            // the end.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), 1, 0, 0, 0);

            expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((MelmeTro.core.MIRORELDateTime)date));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            object expression;

            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            // No shift is applied here, so the end is the start of the base month itself.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), 1, 0, 0, 0);

            expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((MelmeTro.core.MIRORELDateTime)date));
            return (SqlValueExpression)expression;
        }

        static PreviousMonthRange2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
