/*
 * Relative period spanning the Count whole calendar months before the current one. It runs from
 * the first of the earliest month to the first of the current month, both at midnight and
 * converted by the query formatter.
 */
using System;

namespace App.Messaging
{
    internal sealed class LastNMonthsPeriod : RelativePeriodBase
    {
        public LastNMonthsPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "LAST_N_MONTHS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // For Count 2 in month 5, this moves to month 3; the rebuild then pins day 1 and
            // midnight.
            date.AddMonths(-1 * Count);
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            date = new DateValue(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
