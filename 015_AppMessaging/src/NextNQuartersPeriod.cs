/*
 * Relative period for the Count whole quarters after the current one, with quarters starting in
 * months 1, 4, 7 and 10; both bounds are day 1 at midnight.
 */
using System;

namespace App.Messaging
{
    internal sealed class NextNQuartersPeriod : RelativePeriodBase
    {
        public NextNQuartersPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "NEXT_N_QUARTERS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // 3 - (month - 1) % 3 is the distance to the next quarter's first month, so month 8
            // moves 2 months, to month 10.
            date.AddMonths(3 - (date.GetMonth() - 1) % 3);
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // Count 2 in month 8 adds 2 + 6 = 8 months, which lands on month 4 of the next year.
            date.AddMonths(3 - (date.GetMonth() - 1) % 3 + 3 * Count);
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
