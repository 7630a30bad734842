/*
 * Relative period for the Count whole calendar years before the current one. It runs from 1
 * January of the earliest year to 1 January of this year, both at midnight and converted by the
 * query formatter.
 */
using System;

namespace App.Messaging
{
    internal sealed class LastNYearsPeriod : RelativePeriodBase
    {
        public LastNYearsPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "LAST_N_YEARS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            // For Count 2 in year Y, the start becomes 1 January of Y - 2, so years Y - 2 and Y -
            // 1 are covered.
            date.AddYears(-1 * Count);
            date = new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            date = new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
