/*
 * Computes a DateFormula range of day-level bounds by shifting a fresh parameterless
 * MIRORELDateTime by a number of days derived from GetDayOfWeek(). The result is then truncated to
 * midnight and rendered as a DATETIME SQL literal by the connection's server type converter. The
 * start moves forward by 7 minus the day-of-week value, and the end moves 7 days further, so the
 * end is always 7 days after the start when both use the same day-of-week value. The nested
 * LookupState groups a vector, a label and a TreeNode.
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
    internal sealed class WeekEndRange : DateFormula
    {
        public WeekEndRange(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            return StringResolver.DecodeString(0L, null, 994174370, 4) as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddDays(7 - (date as MelmeTro.core.MIRORELDateTime).GetDayOfWeek());

            // Rebuilding from year, month and day with zero hour, minute and second drops the time
            // of day; e.g. a GetDayOfWeek() of 3 adds 4 days, and a value of 0 adds a full 7.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), (date as MelmeTro.core.MIRORELDateTime).GetMonth(), ((MelmeTro.core.MIRORELDateTime)date).GetDay(), 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddDays((7 - ((MelmeTro.core.MIRORELDateTime)date).GetDayOfWeek()) + 7);

            // The extra +7 puts the end one week after the start; with a day-of-week value of 3,
            // the shift is 4 + 7 = 11 days.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), (date as MelmeTro.core.MIRORELDateTime).GetMonth(), ((MelmeTro.core.MIRORELDateTime)date).GetDay(), 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        static WeekEndRange()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Field-only holder with an empty constructor, carrying an item vector, a label and a
        /// source tree node.
        /// </summary>
        internal sealed class LookupState
        {
            internal MelmeTro.core.j2cs.JavaVector Items;

            internal string Label;

            internal TreeNode Source;

            internal LookupState()
            {
            }
        }
    }
}
