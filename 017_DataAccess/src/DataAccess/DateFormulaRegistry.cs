/*
 * Maps named relative-date formula columns to objects that give the start and end of a date range
 * as DATETIME value expressions in server format. RegisterFormulas fills a shared static list
 * once, under a lock and only when a provider option matches. FindFormula calls RegisterFormulas
 * on every lookup, then scans that list for a case-insensitive name match and checks the column's
 * parameters. Each formula keeps the connection it was built with and uses its server type
 * converter to turn a midnight-truncated date into the expression's text.
 */
using System;
using System.Net.Sockets;
using EvdeFen.Sql;
using nsoftware.IPWorksSSH;

namespace DataAccess
{
    internal sealed class DateFormulaRegistry
    {
        /// <summary>
        /// Stays null until registration succeeds; once assigned, the shown code never replaces or
        /// clears it, so each formula instance is shared by all callers.
        /// </summary>
        protected internal static MelmeTro.core.j2cs.JavaArrayList<DateFormula> Formulas;
        /// <summary>
        /// Guards the one-time build so two threads that both see a null list build it only once.
        /// </summary>
        private static object syncRoot = new object();

        protected internal static void RegisterFormulas(MelmeTro.core.EvdeFenConnection connection)
        {
            // The first null test skips the config read and the lock once the list exists.
            if (Formulas == null)
            {
                // Reads the date-literal option as a string, passing the second argument as the
                // value used when the option is not set.
                string allowDateLiterals = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsString(EvdeFen.Sql.DbOptions.AllowDateLiterals, MelmeTro.Formatters.toitalic.Ⴃ(991527363, 'Ç', 5));
                // An empty or null option leaves Formulas null, so FindFormula returns null and
                // the next call checks the option again.
                if (!MelmeTro.core.Utilities.IsNullOrEmpty(allowDateLiterals))
                {
                    lock (syncRoot)
                    {
                        // The null test is repeated inside the lock because another thread may
                        // have built the list while this one waited. Registration happens only
                        // when the option equals, ignoring case, the value from the same helper
                        // call with a different character argument.
                        if (Formulas == null && MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991527363, '\u008C', 5), allowDateLiterals))
                        {
                            // The list is filled before it is assigned, so a thread passing the
                            // outer null test sees it only when complete.
                            MelmeTro.core.j2cs.JavaArrayList<DateFormula> list = new MelmeTro.core.j2cs.JavaArrayList<DateFormula>();
                            // Order matters: FindFormula returns the first entry whose name
                            // matches, so if two formulas shared a name, the earlier one here
                            // would win.
                            list.Add(new YesterdayFormula(connection));
                            list.Add(new TodayFormula(connection));
                            list.Add(new TomorrowFormula(connection));
                            list.Add(new WeekStartFormula(connection));
                            list.Add(new WeekStartRange2(connection));
                            list.Add(new WeekEndRange(connection));
                            list.Add(new PreviousMonthRange2(connection));
                            list.Add(new NextMonthRange2(connection));
                            list.Add(new TwoMonthsAheadRange(connection));
                            list.Add(new QuarterStartRange(connection));
                            list.Add(new QuarterBoundsRange(connection));
                            list.Add(new NextQuarterRange(connection));
                            list.Add(new PreviousYearRange(connection));
                            list.Add(new NextYearRange(connection));
                            list.Add(new YearAfterNextRange(connection));
                            list.Add(new Last90DaysRange(connection));
                            list.Add(new Next90DaysRange(connection));
                            list.Add(new DaysAgoRange(connection));
                            list.Add(new DaysOffsetRange(connection));
                            list.Add(new WeekStartRange(connection));
                            list.Add(new WeekEndRange2(connection));
                            list.Add(new PreviousMonthRange(connection));
                            list.Add(new NextMonthRange(connection));
                            list.Add(new PreviousQuarterRange(connection));
                            list.Add(new QuarterRange(connection));
                            list.Add(new PreviousYearRange2(connection));
                            list.Add(new YearRange(connection));
                            // The volatile write publishes the finished list so other threads
                            // reading Formulas see a fully built list.
                            System.Threading.Volatile.Write(ref Formulas, list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the registered formula named like the column, or null when the column or its
        /// name is null, when registration is off, or when no name matches. It throws when a name
        /// matches but the parameters are not accepted.
        /// </summary>
        protected internal static DateFormula FindFormula(SqlFormulaColumn column, MelmeTro.core.EvdeFenConnection connection)
        {
            if (column == null || column.GetColumnName() == null)
            {
                return null;
            }

            // Registering here lets callers look up formulas without an earlier setup call. The
            // connection given on the first successful call is the one every formula keeps.
            RegisterFormulas(connection);

            if (Formulas == null)
            {
                return null;
            }

            for (int index = 0; index < Formulas.Size(); index++)
            {
                object formula = Formulas.Get(index);

                // The name test ignores case, so a column name in any mixed case still matches.
                if (!MelmeTro.core.Utilities.EqualIgnoreCase(column.GetColumnName(), ((DateFormula)formula).GetName()))
                {
                    continue;
                }

                object parameters = column.GetParameters();

                // A column with no parameters gets the formula as is, and its ColumnIndex keeps
                // whatever value it had before.
                if ((parameters as SqlCollection<SqlExpression>).Size() <= 0)
                {
                    return (DateFormula)formula;
                }

                // The first parameter is evaluated before the count is checked, so it runs even
                // when the column has more parameters and is then rejected.
                object value = ((SqlCollection<SqlExpression>)parameters).Get(0).Evaluate();

                if (((SqlCollection<SqlExpression>)parameters).Size() == 1)
                {
                    // Only a single parameter whose value has data type 11 and whose first integer
                    // is positive is accepted. Its second integer becomes the formula's column
                    // index. Because that index is set on the shared instance, it stays set for
                    // later lookups.
                    if (((SqlValue)value).GetDataType() == 11)
                    {
                        if ((value as SqlValue).GetValueAsInt(0) > 0)
                        {
                            ((DateFormula)formula).SetColumnIndex((value as SqlValue).GetValueAsInt(1));

                            return (DateFormula)formula;
                        }
                    }
                }

                // Reached when a name matches but there are two or more parameters, or a single
                // parameter fails the checks above. The message is a formatted error text with the
                // column name appended.
                throw new Exception(ErrorMessages.FormatMessage(ReturnValueCommand.DecodeTableEntry(1079470369, 16, 3, 5L), new object[0]) + column.GetColumnName());
            }

            return null;
        }
    }

    /// <summary>
    /// Base for one named relative-date range. Subclasses return the range bounds as DATETIME value
    /// expressions and get the server formatting through Connection.
    /// </summary>
    internal abstract class DateFormula
    {
        /// <summary>
        /// Held as the core interface. Subclass constructors take the concrete connection type and
        /// pass it down here.
        /// </summary>
        protected internal MelmeTro.core.ICoreConnection Connection;
        /// <summary>
        /// Set only through SetColumnIndex, which FindFormula calls with the second integer of an
        /// accepted parameter.
        /// </summary>
        protected internal int ColumnIndex;

        public abstract string GetName();
        public abstract SqlValueExpression GetRangeStart();
        public abstract SqlValueExpression GetRangeEnd();

        protected internal DateFormula(MelmeTro.core.ICoreConnection connection)
        {
            Connection = connection;
        }

        protected internal void SetColumnIndex(int columnIndex)
        {
            ColumnIndex = columnIndex;
        }
    }

    /// <summary>
    /// Covers the current calendar day: from midnight today up to midnight tomorrow.
    /// </summary>
    internal sealed class TodayFormula : DateFormula
    {
        public TodayFormula(MelmeTro.core.EvdeFenConnection connection)
            : base(connection)
        {
        }
        public override string GetName()
        {
            return StringResolver.DecodeString(12L, null, 994174363, 4) as string;
        }
        public override SqlValueExpression GetRangeStart()
        {

            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            // Rebuilding the date from year, month and day with zero hour, minute and second drops
            // the time of day, so the bound is midnight.
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {

            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            // The day is shifted before truncation, so the end bound is the next midnight. For
            // example, at 15:20 on the 4th, the start is the 4th at 00:00 and the end is the 5th
            // at 00:00.
            date.AddDays(1);
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return expression as SqlValueExpression;
        }
    }

    /// <summary>
    /// Covers the previous calendar day. Its end bound is built the same way as TodayFormula's
    /// start, so the two ranges meet at midnight today.
    /// </summary>
    internal sealed class YesterdayFormula : DateFormula
    {
        public YesterdayFormula(MelmeTro.core.EvdeFenConnection connection)
            : base(connection)
        {
        }
        public override string GetName()
        {
            string name = StringResolver.DecodeString(1L, null, 994174352, 7) as string;

            return name;
        }
        public override SqlValueExpression GetRangeStart()
        {
            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            // Shifting back one day before truncation puts the start at midnight of the day before
            // the current one.
            date.AddDays(-1);
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return expression as SqlValueExpression;
        }

        public override SqlValueExpression GetRangeEnd()
        {
            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            SqlValueExpression result = expression as SqlValueExpression;
            return result;
        }
    }

    /// <summary>
    /// Covers the next calendar day: from midnight one day ahead up to midnight two days ahead.
    /// </summary>
    internal sealed class TomorrowFormula : DateFormula
    {
        public TomorrowFormula(MelmeTro.core.EvdeFenConnection connection)
            : base(connection)
        {
        }
        public override string GetName()
        {
            return StringResolver.DecodeString(9L, null, 994174349, 6) as string;
        }
        public override SqlValueExpression GetRangeStart()
        {
            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            date.AddDays(1);
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return (SqlValueExpression)expression;
        }
        public override SqlValueExpression GetRangeEnd()
        {
            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            date.AddDays(2);
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return expression as SqlValueExpression;
        }
    }

    /// <summary>
    /// Covers a seven-day span that ends the number of days back given by GetDayOfWeek.
    /// </summary>
    internal sealed class WeekStartFormula : DateFormula
    {
        public WeekStartFormula(MelmeTro.core.EvdeFenConnection connection)
            : base(connection)
        {
        }
        public override string GetName()
        {
            return StringResolver.DecodeString(1L, null, 994174396, 2) as string;
        }
        public override SqlValueExpression GetRangeStart()
        {
            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            // The start goes back the day-of-week value plus seven days. For example, if
            // GetDayOfWeek returns 3, the start is 10 days before today at midnight.
            date.AddDays(-1 * (date.GetDayOfWeek() + 7));
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(),
            date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return expression as SqlValueExpression;
        }
        public override SqlValueExpression GetRangeEnd()
        {
            MelmeTro.core.MIRORELDateTime date = new MelmeTro.core.MIRORELDateTime();
            // The end goes back only the day-of-week value, so with 3 it is 3 days before today at
            // midnight, exactly seven days after the start.
            date.AddDays(-1 * date.GetDayOfWeek());
            date = new MelmeTro.core.MIRORELDateTime(date.GetYear(),
            date.GetMonth(), date.GetDay(), 0, 0, 0);
            SqlExpression expression
            = new SqlValueExpression(SqlValueType.DATETIME, Connection.GetServerTypeConverter().ConvertToString(date));
            return expression as SqlValueExpression;
        }
    }
}
