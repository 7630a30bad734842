/*
 * Relative period for the Count whole months after the current one. It runs from the first of next
 * month to the first of the month after them, at midnight and converted by the query formatter.
 */
using System;

namespace App.Messaging
{
    internal sealed class NextNMonthsPeriod : RelativePeriodBase
    {
        public NextNMonthsPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "NEXT_N_MONTHS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            date.AddMonths(1);
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // For Count 3 in month 5, the start is month 6 and this end is month 9, covering
            // months 6, 7 and 8.
            date.AddMonths(1 + Count);
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
