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
		private static ItemList<DateLiteralHandler> handlers;

		/// <summary>
		/// Initialize the date literals.
		/// </summary>
		/// <param name="connection">Data connection object.</param>
		protected internal static void Initialize(ConnectionBase connection)
		{
			// Fast path without locking once the handler list exists. The list is built once per
			// process, using the first connection passed in.
			if (handlers != null)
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
				if (handlers == null)
				{
					// LAST_N_* and NEXT_N_* handlers read a count that FindHandler sets per
					// lookup, on a copy of the shared handler.
					if (StringUtil.EqualsIgnoreCase("All", allowDateLiterals))
					{
						handlers = new ItemList<DateLiteralHandler>();
						handlers.Add(new YesterdayLiteral(connection));
						handlers.Add(new TodayLiteral(connection));
						handlers.Add(new TomorrowLiteral(connection));
						handlers.Add(new LastWeekLiteral(connection));
						handlers.Add(new ThisWeekLiteral(connection));
						handlers.Add(new NextWeekLiteral(connection));
						handlers.Add(new LastMonthLiteral(connection));
						handlers.Add(new ThisMonthLiteral(connection));
						handlers.Add(new NextMonthLiteral(connection));
						handlers.Add(new LastQuarterLiteral(connection));
						handlers.Add(new ThisQuarterLiteral(connection));
						handlers.Add(new NextQuarterLiteral(connection));
						handlers.Add(new LastYearLiteral(connection));
						handlers.Add(new ThisYearLiteral(connection));
						handlers.Add(new NextYearLiteral(connection));
						handlers.Add(new Last90DaysLiteral(connection));
						handlers.Add(new Next90DaysLiteral(connection));
						handlers.Add(new LastNDaysPeriod(connection));
						handlers.Add(new NextNDaysLiteral(connection));
						handlers.Add(new LastNWeeksPeriod(connection));
						handlers.Add(new NextNWeeksPeriod(connection));
						handlers.Add(new LastNMonthsPeriod(connection));
						handlers.Add(new NextNMonthsPeriod(connection));
						handlers.Add(new LastNQuartersPeriod(connection));
						handlers.Add(new NextNQuartersPeriod(connection));
						handlers.Add(new LastNYearsPeriod(connection));
						handlers.Add(new NextNYearsPeriod(connection));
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

				if (handlers != null)
				{
					for (int i = 0; i < handlers.Size(); i++)
					{
						DateLiteralHandler exp = handlers.Get(i);
						// Matching is against the formula's function name; the first handler whose
						// keyword matches wins, so list order matters if keywords ever overlap.
						if (StringUtil.EqualsIgnoreCase(expression.GetColumnName(), exp.Keyword()))
						{
							exp = exp.Copy();
							SqlCollection<SqlExpression> parameters = expression.GetParameters();
							// Without parameters the copy keeps a DayCount of 0. With parameters
							// there must be exactly one positive integer, otherwise an exception
							// is thrown.
							if (parameters.Size() > 0)
							{
								SqlValue sqlValue = ((SqlExpression)parameters.Get(0)).Evaluate();
								if (parameters.Size() == 1 && sqlValue.GetDataType() == 11 && sqlValue.GetValueAsInt(0) > 0)
								{
									// The count is stored on this lookup's copy and read later by
									// RangeStart or RangeEnd.
									exp.SetDayCount(sqlValue.GetValueAsInt(1));
								}
								else
								{
									throw new Exception(string.Format(ErrorFactory2.Format("Invalid parameter in literal '{0}'", System.Array.Empty<object>()), expression.GetColumnName()));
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
