/*
 * Relative period for the Count whole quarters before the current one, where quarters begin in
 * months 1, 4, 7 and 10; both bounds fall on day 1 at midnight.
 */
using System;

namespace App.Messaging
{
    internal sealed class LastNQuartersPeriod : RelativePeriodBase
    {
        public LastNQuartersPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "LAST_N_QUARTERS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // (month - 1) % 3 counts the months past the quarter's first month. Month 8 with Count
            // 2 steps back 1 + 6 = 7 months, to month 1.
            date.AddMonths(-1 * ((date.GetMonth() - 1) % 3 + 3 * Count));
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // Without the 3 * Count term, this lands on the current quarter's first month, which
            // is 7 for month 8.
            date.AddMonths(-1 * ((date.GetMonth() - 1) % 3));
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
