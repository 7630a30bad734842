/*
 * Builds a DateFormula range from midnight on day 1 of the month that AddMonths(1) reaches up to
 * midnight on day 1 of the month that AddMonths(2) reaches. The range therefore covers one month
 * and begins one month after the base month. Each bound is computed from its own parameterless
 * MIRORELDateTime and rendered as a DATETIME SQL literal by the connection's server type
 * converter. The file also holds ChunkState, a nested holder of buffer and position fields that
 * these methods do not use.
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
    internal sealed class TwoMonthsAheadRange : DateFormula
    {
        public TwoMonthsAheadRange(EvdeFenConnection connection)
            : base(connection)
        {
        }

        public override string GetName()
        {
            return StringResolver.DecodeString(2L, null, 994174456, 4) as string;
        }

        public override SqlValueExpression GetRangeStart()
        {
            SqlExpression expression;
            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddMonths(1);

            // Year and month are read after the one-month shift, and the day and time are reset to
            // day 1 at 0:00:00.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), ((MelmeTro.core.MIRORELDateTime)date).GetMonth(), 1, 0, 0, 0);

            expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            SqlExpression expression;

            object date;
            date = new MelmeTro.core.MIRORELDateTime();

            ((MelmeTro.core.MIRORELDateTime)date).AddMonths(2);

            // This bound is shifted by two months, so it sits exactly one month after the start.
            date = new MelmeTro.core.MIRORELDateTime((date as MelmeTro.core.MIRORELDateTime).GetYear(), (date as MelmeTro.core.MIRORELDateTime).GetMonth(), 1, 0, 0, 0);

            expression = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString((date as MelmeTro.core.MIRORELDateTime)));
            return (SqlValueExpression)expression;
        }

        static TwoMonthsAheadRange()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Holds a byte buffer with offset, length and position counters, head and tail ByteStream
        /// references, a completion flag and a key/value pair of strings, all as fields that
        /// callers set directly.
        /// </summary>
        internal sealed class ChunkState
        {
            internal byte[] Payload;

            internal long Offset;

            internal long Length;

            internal long Position;

            internal ByteStream Head;

            internal ByteStream Tail;

            internal bool IsComplete;

            internal string Key;

            internal string Value;

            internal ChunkState()
            {
            }
        }
    }
}
