/*
 * Relative period covering the Count whole days before today, with both bounds at midnight and
 * passed through the connection's query formatter for local-zone conversion.
 */
using System;

namespace App.Messaging
{
    internal sealed class LastNDaysPeriod : RelativePeriodBase
    {
        public LastNDaysPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "LAST_N_DAYS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // For Count 3 on day 10 at 14:30, this step gives day 7 at 14:30, and the rebuild
            // below drops the time to day 7 at 00:00.
            date.AddDays(Count * -1);
            date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // The end bound is midnight at the start of today.
            date = new DateValue(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
