/*
 * Relative period for the Count whole weeks before the current week, where a week starts on the
 * day GetDayOfWeek numbers 0. Both bounds are midnights converted by the query formatter.
 */
using System;

namespace App.Messaging
{
    internal sealed class LastNWeeksPeriod : RelativePeriodBase
    {
        public LastNWeeksPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "LAST_N_WEEKS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // If GetDayOfWeek gives 3 and Count is 2, this steps back 3 + 14 = 17 days, to the
            // start of the week two weeks earlier.
            date.AddDays(-1 * (date.GetDayOfWeek() + 7 * Count));
            date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // This reaches the current week's day 0, which is 3 days back in the same example.
            date.AddDays(-1 * date.GetDayOfWeek());
            date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
