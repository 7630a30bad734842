/*
 * Relative period for the Count whole weeks after the current one, where weeks start on the day
 * GetDayOfWeek numbers 0. Both bounds are midnights converted by the query formatter.
 */
using System;

namespace App.Messaging
{
    internal sealed class NextNWeeksPeriod : RelativePeriodBase
    {
        public NextNWeeksPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "NEXT_N_WEEKS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // 7 - GetDayOfWeek reaches the next week's day 0; if it gives 3, that is 4 days ahead.
            date.AddDays(7 - date.GetDayOfWeek());
            date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // With Count 2, the same example moves 4 + 14 = 18 days ahead.
            date.AddDays(7 - date.GetDayOfWeek() + 7 * Count);
            date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
