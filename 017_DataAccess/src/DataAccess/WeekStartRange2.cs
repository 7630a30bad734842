/*
 * Builds a week-long SQL date range for queries over the connection. Each bound takes a
 * default-constructed date-time, offsets it by days based on GetDayOfWeek, rebuilds it at
 * midnight, and formats it with the connection's server type converter as a DATETIME value. With a
 * day-of-week of 3, the start offset is -3 days and the end offset is +4, so the bounds lie seven
 * days apart.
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
    internal sealed class WeekStartRange2 : DateFormula
    {
        public WeekStartRange2(EvdeFenConnection connection)
            : base(connection)
        {

        }

        public override string GetName()
        {
            // The name comes from a resource lookup and is not a literal.
            return StringResolver.DecodeString(4L, null, 994174391, 5) as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddDays(-1 * ((MelmeTro.core.MIRORELDateTime)date).GetDayOfWeek());

            // Rebuilding from year, month and day with a zero time drops the time of day, so the
            // bound falls at midnight.
            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), ((MelmeTro.core.MIRORELDateTime)date).GetDay(), 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((MelmeTro.core.MIRORELDateTime)date));

            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddDays(7 - ((MelmeTro.core.MIRORELDateTime)date).GetDayOfWeek());

            date = new MelmeTro.core.MIRORELDateTime(((MelmeTro.core.MIRORELDateTime)date).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), ((MelmeTro.core.MIRORELDateTime)date).GetDay(), 0, 0, 0);

            SqlValueExpression expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));

            return expression as SqlValueExpression;
        }

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any
        /// lookup.
        /// </summary>
        static WeekStartRange2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Returns SkipSize when key1 XOR key2 equals 70, and MinSize otherwise. The sizes argument
        /// must be a KeySizes instance, or the cast throws InvalidCastException.
        /// </summary>
        internal static int GetSkipOrMinSize<T0>(T0 sizes, int key1, int key2) where T0 : class
        {
            if ((key1 ^ key2) == 70)
            {
                return ((System.Security.Cryptography.KeySizes)(object)sizes).SkipSize;
            }
            return ((System.Security.Cryptography.KeySizes)(object)sizes).MinSize;
        }
    }
}
