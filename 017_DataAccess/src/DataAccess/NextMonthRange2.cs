/*
 * Builds a DateFormula whose range runs from midnight on day 1 of the base month up to midnight on
 * day 1 of the month that AddMonths(1) reaches. Each bound starts from its own parameterless
 * MIRORELDateTime, is rebuilt at the start of its month, and is rendered as a DATETIME SQL literal
 * by the connection's server type converter.
 */
namespace DataAccess
{
    #region
    using System.ServiceProcess;
    using System.Management;
    using System.Security.Cryptography.X509Certificates;
    using EvdeFen.Sql;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    #endregion
    internal sealed class NextMonthRange2 : DateFormula
    {
        public NextMonthRange2(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            // The as cast returns null if the decoded value is not a string.
            return StringResolver.DecodeString(13L, null, 994174411, 4) as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            // Rebuilding from only year and month, with day 1 and zero hour, minute and second,
            // drops the day and the time of day.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), 1, 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            SqlExpression expression;

            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddMonths(1);

            // Year and month are read after the one-month shift, so the end falls one month after
            // the start.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), 1, 0, 0, 0);

            expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return (SqlValueExpression)expression;
        }

        static NextMonthRange2()
        {
            // Runs once, before the first instance is created or any static member is used.
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Empties the list; key1 and key2 are not read.
        /// </summary>
        internal static void ClearList<T0>(T0 list, char key1, int key2) where T0 : System.Collections.ArrayList
        {
            list.Clear();
        }
    }
}
