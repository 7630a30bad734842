/*
 * Drops cached tables, or deletes keyed rows from them, on a connection's cache data context,
 * chosen by a mode input from the operation context. Exec maps the mode to one or more table names
 * and calls DropTable or DeleteRows for each. Both helpers first check the table with TableExists,
 * then build, parse and run one query and log the outcome through the connection's logger. Their
 * own query errors are logged and swallowed, so a failure on one table does not stop the later
 * ones.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;

namespace DataAccess
{
	internal sealed class TableSyncOperation : MIRORELOperation
	{
		/// <summary>
		/// Set by Exec and read by DropTable and DeleteRows for the connection id in their log
		/// entries, so those helpers depend on Exec having run first.
		/// </summary>
		private EvdeFenConnection connection;

		/// <summary>
		/// Its Logger can stay null because Exec assigns it with an "as" cast, so every log call
		/// below is guarded by a null check.
		/// </summary>
		private MelmeTro.core.FuncUnwinder.LogContext logContext = new MelmeTro.core.FuncUnwinder.LogContext();

		/// <summary>
		/// Runs once, before the first instance or static member of this type is used, so the
		/// resolver is registered before any query is parsed.
		/// </summary>
		static TableSyncOperation()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public TableSyncOperation()
		{
		}

		public string Info()
		{
			return null;
		}

		public void Exec(MIRORELContext context)
		{
			string mode = context.GetInput(ConnectionOption.DecodeString(10, 1116032761, 7));
			// The direct cast throws if the context object is not an EvdeFenConnection, whereas
			// the logger cast on the next line just yields null.
			connection = (EvdeFenConnection)context.GetObject(ResponseParser.DecodeStringFromTable(2, 851967321, 'à'));
			logContext.Logger = connection.GetLogger() as ILogger;
			IDataAccess dataAccess;
			try
			{
				// Failing to open the cache context is the only error that escapes Exec; it is
				// rewrapped as an MIRORELException that keeps the original as its inner exception.
				dataAccess = connection.GetCacheDataContext(false) as IDataAccess;
			}
			catch (Exception ex)
			{
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(0, 333513042, 'n'), Utilities.GetExceptionMessage(ex), ex);
			}
			// Mode names are matched case-insensitively. A null or empty mode is treated like the
			// first mode and drops all five tables in turn. A mode matching none of the branches
			// does nothing.
			if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991559034, '¢', 6), mode) || Utilities.IsNullOrEmpty(mode))
			{
				DropTable(dataAccess, StringResolver.DecodeString(4L, null, 994155600, 8));
				DropTable(dataAccess, ReturnValueCommand.DecodeTableEntry(1079443793, 4, 5, 9L));
				DropTable(dataAccess, MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u0004', 278964254));
				DropTable(dataAccess, ResponseParser.DecodeStringAlternate(8, 333524315, 'k'));
				DropTable(dataAccess, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ReversedNegatedDouble), 2, 1094175615));
			}
			else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991558798, '~', 2), mode))
			{
				DropTable(dataAccess, StringResolver.DecodeString(7L, null, 994155613, 5));
			}
			else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991558824, 'À', 2), mode))
			{
				DropTable(dataAccess, ReturnValueCommand.DecodeTableEntry(1079443792, 22, 4, 5L));
			}
			else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991558873, 'Õ', 6), mode))
			{
				DropTable(dataAccess, MelmeTro.core.MIMEPart.DecodeString(null, 2, 'î', 278964254));
			}
			else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991558663, '¥', 4), mode))
			{
				// A non-empty key limits the work to deleting matching rows. An empty or missing
				// key drops the whole table instead.
				string keyValue = context.GetInput(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'R', 278969733));
				if (!Utilities.IsNullOrEmpty(keyValue))
				{
					DeleteRows(dataAccess, ResponseParser.DecodeStringAlternate(4, 333524311, 'þ'), MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u001A', 278969625), keyValue);
				}
				else
				{
					DropTable(dataAccess, ResponseParser.DecodeStringAlternate(6, 333524309, '1'));
				}
			}
			else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(2, 333524281, '\u0090'), mode))
			{
				string keyValue = context.GetInput(MelmeTro.core.MIMEPart.DecodeString(null, 4, '8', 278969730));
				if (!Utilities.IsNullOrEmpty(keyValue))
				{
					DeleteRows(dataAccess, TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock127), 6, 1094175611), ReturnValueCommand.DecodeTableEntry(1079444146, 18, 6, 14L), keyValue);
				}
				else
				{
					DropTable(dataAccess, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ConditionalExecutor), 3, 1094175614));
				}
			}
		}

		/// <summary>
		/// Treats a table as present only when a column lookup returns a ColumnInfo array with at
		/// least one entry. An exception, a null result or an empty array all count as absent, so
		/// the callers skip it silently.
		/// </summary>
		private bool TableExists(IDataAccess dataAccess, string table)
		{
			try
			{
				ColumnInfo[] columns = dataAccess.GetColumns(null, null, table) as ColumnInfo[];
				return columns != null && columns.Length > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Deletes rows from an existing table and does nothing for an absent one. The column and
		/// value are both optional.
		/// </summary>
		private void DeleteRows(IDataAccess dataAccess, string table, string column, string value)
		{
			if (!TableExists(dataAccess, table))
			{
				return;
			}
			IResultSet result = null;
			ByteBuffer query = new ByteBuffer();
			try
			{
				QueryParameterCollection parameters = new QueryParameterCollection();
				query.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.IntOperand2), 7, 1094175899)).Append(table).Append(StringResolver.DecodeString(2L, null, 994157580, 1));
				// The filter fragment is added only when both column and value are non-empty. The
				// value is bound as a query parameter rather than appended to the text.
				if (!Utilities.IsNullOrEmpty(column) && !Utilities.IsNullOrEmpty(value))
				{
					query.Append(ReturnValueCommand.DecodeTableEntry(1079455844, 3, 0, 9L)).Append(MelmeTro.Formatters.toitalic.DecodeString(991545756, 'o', 6)).Append(column).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.IPageTokens), 8, 1094175876));
					parameters.Add(new QueryParameter(DaemonDataSourceFactory.ResolveName('¤', 0, 1485134478, typeof(TdsResultSet)), 16, value));
				}
				// The assembled buffer is turned into a string and parsed into an SQLQuery before
				// it runs against the cache context.
				result = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(ObjectHelper.ConvertToString<object>(query, 633, 'Ɏ')), 1), parameters, 0);
				if (logContext.Logger != null)
				{
					logContext.Logger.Log(3, ResponseParser.DecodeStringAlternate(8, 333513050, 'ë'), StringResolver.DecodeString(3L, null, 994156023, 6), new string[]
					{
						connection.GetConnectionId(),
						table
					});
				}
			}
			catch (Exception ex)
			{
				if (logContext.Logger != null)
				{
					// The failure entry also carries the query text and the exception message,
					// which helps trace a bad statement. The exception is not rethrown.
					logContext.Logger.Log(1, ResponseParser.DecodeStringAlternate(2, 333513040, '±'), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.utcnow), 2, 1094175928), new string[]
					{
						connection.GetConnectionId(),
						table,
						ObjectHelper.ConvertToString<object>(query, 383, 'ň'),
						Utilities.GetExceptionMessage(ex)
					});
				}
			}
			finally
			{
				// The result set is closed whether or not logging or the query failed, and an
				// error during Close is ignored.
				if (result != null)
				{
					try
					{
						result.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Drops an existing table in the same way DeleteRows runs its query, with an empty
		/// parameter collection. An absent table is skipped without logging.
		/// </summary>
		private void DropTable(IDataAccess dataAccess, string table)
		{
			if (!TableExists(dataAccess, table))
			{
				return;
			}
			IResultSet result = null;
			ByteBuffer query = new ByteBuffer();
			try
			{
				QueryParameterCollection parameters = new QueryParameterCollection();
				query.Append(ResponseParser.DecodeStringAlternate(3, 333524270, 'X')).Append(table).Append(StringResolver.DecodeString(13L, null, 994157573, 8));
				result = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(ObjectHelper.ConvertToString<object>(query, 190, '\u0089')), 1), parameters, 0);
				if (logContext.Logger != null)
				{
					logContext.Logger.Log(3, ResponseParser.DecodeStringAlternate(4, 333513046, '\u0013'), StringResolver.DecodeString(9L, null, 994156095, 3), new string[]
					{
						connection.GetConnectionId(),
						table
					});
				}
			}
			catch (Exception ex)
			{
				if (logContext.Logger != null)
				{
					logContext.Logger.Log(1, ResponseParser.DecodeStringAlternate(6, 333513044, '\u001A'), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IIpdaemonEvents), 6, 1094175772), new string[]
					{
						connection.GetConnectionId(),
						table,
						ObjectHelper.ConvertToString<object>(query, 142, '¹'),
						Utilities.GetExceptionMessage(ex)
					});
				}
			}
			finally
			{
				if (result != null)
				{
					try
					{
						result.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}
	}
}
