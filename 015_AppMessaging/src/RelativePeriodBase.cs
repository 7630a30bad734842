using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Base of the date literals over the last or next N days, weeks, months, quarters or years;
    /// N is the count the literal was looked up with.
    /// </summary>
    internal abstract class RelativePeriodBase : DateLiteralHandler
    {
        protected RelativePeriodBase(ConnectionBase connection) : base(connection)
        {
        }

        protected int Count
        {
            get { return DayCount; }
        }

        public abstract string PeriodKey();

        public abstract SqlValueExpression StartValue();

        public abstract SqlValueExpression EndValue();

        public override string Keyword()
        {
            return PeriodKey();
        }

        public override SqlValueExpression RangeStart()
        {
            return StartValue();
        }

        public override SqlValueExpression RangeEnd()
        {
            return EndValue();
        }
    }
}
