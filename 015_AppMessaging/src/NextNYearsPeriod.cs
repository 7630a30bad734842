/*
 * Relative period for the Count whole years after the current one. It runs from 1 January of next
 * year to 1 January of the year after them, both at midnight and converted by the query formatter.
 */
using System;

namespace App.Messaging
{
    internal sealed class NextNYearsPeriod : RelativePeriodBase
    {
        public NextNYearsPeriod(ConnectionBase connection) : base(connection)
        {
        }

        override public String PeriodKey()
        {
            return "NEXT_N_YEARS";
        }

        override public EvdeFen.Sql.SqlValueExpression StartValue()
        {
            DateValue date;

            date = new DateValue();
            date.AddYears(1);
            date = new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }

        override public EvdeFen.Sql.SqlValueExpression EndValue()
        {
            DateValue date;

            date = new DateValue();
            // For Count 2 in year Y, the end is 1 January of Y + 3, so years Y + 1 and Y + 2 are
            // covered.
            date.AddYears(1 + Count);
            date = new DateValue(date.GetYear(), 1, 1, 0, 0, 0);
            return new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, ((ConnectionBase)this.Connection).GetQueryFormatter().convertDateTzLocalZone(date));
        }
    }
}
