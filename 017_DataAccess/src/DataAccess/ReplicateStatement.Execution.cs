/*
 * Members of a replication statement that read a minimum date for a join step's column, decide
 * whether a run is due, bound a date window, run queries and cached statements with logging and
 * cleanup, and take a per-table lock. ReadMinDate fills a configured query with table and column
 * text, runs it through ExecuteQuery2 and reads the first value. Failures there are logged and
 * turned into null. The upgrade manager is built once and reused by ReplicateTable, and
 * ReleaseLock exits a lock that CreateReplicateLock entered.
 */
using System;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace DataAccess
{
	sealed partial class ReplicateStatement : MelmeTro.core.EvdeFenStatement
    {
		MIRORELDateTime ReadMinDate(JoinStep step, SqlColumn column)
		{
			IConvertible query = ProviderOptions.Configurations.GetConfigAsString(DbOptions.ReplicationMinDateQuery, null);

			// An unset or empty configured query gives null without touching the database.
			if(Utilities.IsNullOrEmpty((string)query))
				return null;

			MIRORELDateTime minDate = null;
			object result = null;
			IResultSet resultSet = null;
			QueryCommand5 command = null;

			try
			{
				SqlBuilder builder = SqlBuilder.CreateBuilder();
				SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
				columns.Add(column);

				JavaHashtable variables = new JavaHashtable();
				variables.Put("table", builder.BuildTable(step.GetTable3()));
				variables.Put("columns", builder.BuildColumns(columns));

				// The "table" and "columns" variables are replaced with the built SQL text of the
				// step's table and the single given column before parsing.
				query = Utilities.ReplaceVariables((string)query, variables);

				SqlParser parser = SqlParser.Parse((string)query);
				command = new QueryCommand5();
				command.SetDataConnection(_dataConnection);
				command.SetQuery(parser);
				command.SetCommandType(CommandTypes.TEXT);
				command.Initialize();

				resultSet = ExecuteQuery2(command);

				// Only the first row is read, so an empty result leaves minDate null.
				if (resultSet.Next())
					minDate = (MIRORELDateTime)resultSet.GetValue(0, 6);
			}
			catch (System.Exception ex)
			{
				// Errors are logged and swallowed, so callers get null instead of an exception.
				if (logger != null)
					logger.Log(2, "", Utilities.GetExceptionMessage(ex));
			}
			finally
			{
				// Close errors are ignored so cleanup cannot replace the outcome.
				if (resultSet != null)
				{
					try { resultSet.Close(); }
					catch (System.Exception ex) { }
				}

				if (command != null)
				{
					try { command.Close(); }
					catch (System.Exception ex) { }
				}
			}

			result = minDate;
			return (MIRORELDateTime)result;
		}

		bool IsReplicationDue(MIRORELDateTime lastRun)
		{
			bool due = false;

			// Zero MinimumAge, the drop or truncate options, or no previous run make replication
			// due at once.
			if(MinimumAge == 0)
				return true;

			if (Options.DropExisting)
				return true;

			if (Options.WithTruncate)
				return true;

			if (lastRun == null)
				return true;

			try
			{
				// A failure in this comparison also counts as due rather than skipping the run.
				if (MIRORELDateTime.Now().Between(lastRun, 3) >= MinimumAge)
					due = true;
			}
			catch (System.Exception ex)
			{
				due = true;
			}

			return due;
		}

		MIRORELDateTime ResolveStartDate(JoinStep step)
		{
			object result = null;
			SqlColumn column = step.GetColumn();
			// Only the general column takes the file mover's start time; any other column yields
			// null.
			if(column == generalColumn)
				result = fileMover.StartTime;

			return (MIRORELDateTime)result;
		}

		MIRORELDateTime OffsetDate(MIRORELDateTime start, int minutes)
		{
			// Example: start 10:00 plus 30 gives 10:30. An end time of 10:15 returns 10:15
			// instead. With no end time, a result at or past now gives null.
			if (minutes <= 0 || start == null)
				return null;

			MIRORELDateTime result = new MIRORELDateTime(start.GetDateTime());
			result.AddMinutes(minutes);

			if (fileMover.EndTime != null)
			{
				if (result.CompareTo(fileMover.EndTime) >= 0)
					return fileMover.EndTime;

				return result;
			}

			if (result.CompareTo(MIRORELDateTime.Now()) >= 0)
				return null;

			return result;
		}

		StatusTableUpgradeManager GetUpgradeManager()
		{
			// The manager is created on first use and cached in upgradeManager.
			if(upgradeManager != null)
				return upgradeManager;

			upgradeManager = new StatusTableUpgradeManager(_dataConnection, replicateWriter.OpenDataAccess(), Options);

			return upgradeManager;
		}

		IResultSet ReplicateTable(SqlReplicateStatement statement)
		{
			StatusTableUpgradeManager manager = GetUpgradeManager();

			return new UpdateResultSet(manager.Upgrade(statement, replicateWriter.GetCatalogName(), replicateWriter.GetSchemaName()));
		}

		IResultSet ExecuteQuery2(EvdeFenStatement statement)
		{
			IResultSet result = null;

			try
			{
				if (logger != null)
					logger.Log(1, "", CoreLogMessages.LocalizedMessage(Resources.ExecutingMySqlQuery, new object[] { statement.GetQuery().GetOriginal() }));

				long start = TimeHelper.GetUnixTimeMilliseconds();

				// Query statements are positioned at 1 before executing.
				if(statement is QueryStatementBase)
					((QueryStatementBase)statement).SetPosition(1);

				result = statement.Execute(new QueryParameterCollection());

				if (logger != null)
					logger.Log(1, "", CoreLogMessages.LocalizedMessage(Resources.MySqlQueryTime, new object[] { TimeHelper.GetUnixTimeMilliseconds() - start }));
			}
			catch (System.Exception ex)
			{
				// Unlike ReadMinDate, errors here are logged and rethrown.
				if (logger != null)
					logger.Log(1, "", CoreLogMessages.LocalizedMessage(Resources.ErrorMySqlQuery, new object[] { Utilities.GetExceptionMessage(ex) }));

				throw;
			}

			return result;
		}

		int RunCachedStatement(App.Messaging.CacheStatementExecutor statement, ReplicateStatement.CacheContext context)
		{
			IResultSet resultSet = null;

			try
			{
				// One row is read into the context's LastTime, Count and Name, and Count is
				// returned. Errors are logged and rethrown, while the result set is closed either
				// way.
				resultSet = (IResultSet)ExecuteStatement(statement, context.BuildParameters());
				var wrapper = new ReplicateStatement.ResultWrapper(resultSet);
				wrapper.ReadRow();

				context.LastTime = wrapper.Timestamp;
				context.Count = wrapper.Revision;
				context.Name = wrapper.Label;
			}
			catch (System.Exception ex) 
			{ 
				if(logger != null) 
					logger.Log(1, "", Utilities.GetExceptionMessage(ex));

				throw; 
			}
			finally
			{
				if (resultSet != null)
				{
					try { resultSet.Close(); }
					catch (System.Exception ex) { }
				}
			}

			return context.Count;
		}

		ReplicateLock CreateReplicateLock(SqlTable table)
		{
			string name = table.GetFullName();

			ReplicateLock replicateLock = ReplicateLock.Create(name, 0);
			// Waits up to ReplicateWaitTime for the table lock, defaulting to 1200000 ms, which is 20
			// minutes.
			int timeout = Utilities.GetValueAsInt(_dataConnection.GetConnectionProperty("ReplicateWaitTime"), 1200000);
			// EnterLock is called before the lock is returned, with the timeout read above.
			replicateLock.EnterLock(timeout);

			return replicateLock;
		}

		void ReleaseLock(ReplicateLock replicateLock)
		{
			if (replicateLock != null)
				replicateLock.ExitLock();
		}

		App.Messaging.CacheStatementExecutor CreateCacheStatement()
		{
			App.Messaging.CacheStatementExecutor statement = new App.Messaging.CacheStatementExecutor();

			// Data access is attached only when the file mover has one.
			if (fileMover.DataAccess != null)
				statement.SetDataAccess(fileMover.DataAccess);

			return statement;
		}
	}
}
