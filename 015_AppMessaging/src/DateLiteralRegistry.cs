using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Date Literal Helper Class.
	/// </summary>
	internal sealed partial class DateLiteralRegistry
	{
		/// <summary>
		/// Create static lock.
		/// </summary>
		private static object syncLock = new object();

		/// <summary>
		/// The date literal handlers, built once by Initialize.
		/// </summary>
		private static ItemList<DateLiteralHandler> hfa;

		/// <summary>
		/// Initialize the date literals.
		/// </summary>
		/// <param name="connection">Data connection object.</param>
		protected internal static void Initialize(ConnectionBase connection)
		{
			// Fast path without locking once the handler list exists. The list is built once per
			// process, using the first connection passed in.
			if (hfa != null)
			{
				return;
			}

			string allowDateLiterals = DataAccessRegistry.AppConfig.GetConfigAsString(EvdeFen.Sql.DbOptions.AllowDateLiterals, "All");

			// An empty option value turns date literals off, and any value other than "All" leaves
			// the list null as well; in both cases FindHandler returns null, and the check is
			// repeated on every later call.
			if (StringUtil.IsNullOrEmpty(allowDateLiterals))
			{
				return;
			}

			// lock for thread safety
			lock (syncLock)
			{
				// Checked again inside the lock so two threads racing past the first check do not
				// both build the list.
				if (hfa == null)
				{
					// LAST_N_* and NEXT_N_* handlers read a count that FindHandler sets per
					// lookup. The handler instances are shared, so concurrent queries can
					// overwrite each other's count.
					if (StringUtil.EqualsIgnoreCase("All", allowDateLiterals))
					{
						hfa = new ItemList<DateLiteralHandler>();
						hfa.Add(new YesterdayLiteral(connection));
						hfa.Add(new TodayLiteral(connection));
						hfa.Add(new TomorrowLiteral(connection));
						hfa.Add(new LastWeekLiteral(connection));
						hfa.Add(new ThisWeekLiteral(connection));
						hfa.Add(new NextWeekLiteral(connection));
						hfa.Add(new LastMonthLiteral(connection));
						hfa.Add(new ThisMonthLiteral(connection));
						hfa.Add(new NextMonthLiteral(connection));
						hfa.Add(new LastQuarterLiteral(connection));
						hfa.Add(new ThisQuarterLiteral(connection));
						hfa.Add(new NextQuarterLiteral(connection));
						hfa.Add(new LastYearLiteral(connection));
						hfa.Add(new ThisYearLiteral(connection));
						hfa.Add(new NextYearLiteral(connection));
						hfa.Add(new Last90DaysLiteral(connection));
						hfa.Add(new Next90DaysLiteral(connection));
						hfa.Add(new LastNDaysPeriod(connection));
						hfa.Add(new NextNDaysLiteral(connection));
						hfa.Add(new LastNWeeksPeriod(connection));
						hfa.Add(new NextNWeeksPeriod(connection));
						hfa.Add(new LastNMonthsPeriod(connection));
						hfa.Add(new NextNMonthsPeriod(connection));
						hfa.Add(new LastNQuartersPeriod(connection));
						hfa.Add(new NextNQuartersPeriod(connection));
						hfa.Add(new LastNYearsPeriod(connection));
						hfa.Add(new NextNYearsPeriod(connection));
					}
				}
			}
		}

		/// <summary>
		/// Find the appropriate date literal object matching the given expression.
		/// </summary>
		/// <param name="expression">The expression to compare against in order to find date literal.</param>
		/// <param name="connection">The connection object.</param>
		/// <returns>A date literal object or null.</returns>
		protected internal static DateLiteralHandler FindHandler(SqlFormulaColumn expression, ConnectionBase connection)
		{
			if (expression != null && expression.GetColumnName() != null)
			{
				Initialize(connection);

				if (hfa != null)
				{
					for (int i = 0; i < hfa.Size(); i++)
					{
						DateLiteralHandler exp = hfa.Get(i);
						// Matching is against the formula's function name; the first handler whose
						// keyword matches wins, so list order matters if keywords ever overlap.
						if (StringUtil.EqualsIgnoreCase(expression.GetColumnName(), exp.Keyword()))
						{
							SqlCollection<SqlExpression> parameters = expression.GetParameters();
							// Without parameters the handler is returned with whatever DayCount it
							// last held. With parameters there must be exactly one positive
							// integer, otherwise an exception is thrown.
							if (parameters.Size() > 0)
							{
								SqlValue sqlValue = ((SqlExpression)parameters.Get(0)).Evaluate();
								if (parameters.Size() == 1 && sqlValue.GetDataType() == 11 && sqlValue.GetValueAsInt(0) > 0)
								{
									// The count is stored on the shared handler and read later by
									// RangeStart or RangeEnd.
									exp.SetDayCount(sqlValue.GetValueAsInt(1));
								}
								else
								{
									throw new Exception(string.Format(ErrorFactory2.j("Invalid parameter in literal '{0}'", System.Array.Empty<object>()), expression.GetColumnName()));
								}
							}
							return exp;
						}
					}
				}
			}
			return null;
		}
	}
}
