/*
 * Gathers what a replicate operation needs: the column collections of a statement's source tables,
 * the metadata of a table or view, the pruning of matching join steps, new replication items, and
 * a start date for a step. Every metadata lookup and query goes through the shared
 * _dataConnection. Outcomes and failures are written to logger whenever it is set. The start date
 * is resolved in a fixed fallback order: a stored minimum, then a minimum queried from the source
 * table, then the configured replication start date.
 */
using System;

namespace DataAccess
{
    internal sealed partial class ReplicateStatement : MelmeTro.core.EvdeFenStatement
    {
		/// <summary>
		/// Tables whose valid names differ only in letter case map to the same upper-cased key.
		/// </summary>
		private MelmeTro.core.j2cs.JavaHashtable<string, MelmeTro.core.ColumnCollection> GetColumnCollections(EvdeFen.Sql.SqlStatement statement)
        {
			MelmeTro.core.j2cs.JavaHashtable<string, MelmeTro.core.ColumnCollection> dictionary = new MelmeTro.core.j2cs.JavaHashtable<string, MelmeTro.core.ColumnCollection>();
			// The enumerator is disposed in the finally block, so it is released even if a column
			// lookup throws.
			EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlTable> tables = (EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlTable>) EvdeFen.Sql.SqlUtilities.GetSourceTables(statement).GetEnumerator();
			try
			{
				while (tables.MoveNext())
				{
					EvdeFen.Sql.SqlTable sqlTable = tables.Current;
					dictionary.Put(sqlTable.GetValidName().ToUpper(), _dataConnection.GetColumnCollection(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName(), true));
				}
			}
			finally
			{
				if (tables != null)
					((IDisposable) tables).Dispose();
			}
			return dictionary;
		}

		/// <summary>
		/// Tables are checked before views, and the first item of the first non-empty collection
		/// wins; the as cast yields null if that item is not a TableInfo.
		/// </summary>
		private EvdeFen.Sql.TableInfo FindTableInfo(EvdeFen.Sql.SqlTable table)
        {
			object tableCollection = _dataConnection.GetTableCollection(table.GetCatalog(), table.GetSchema(), table.GetName());
			// A null or empty table collection falls through to the view lookup instead of
			// failing.
			if ((MelmeTro.core.TableCollection) tableCollection != null && ((MelmeTro.core.TableCollection) tableCollection).GetCount() > 0)
				return ((MelmeTro.core.TableCollection) tableCollection).GetItem(0) as EvdeFen.Sql.TableInfo;
			
			object viewCollection = _dataConnection.GetViewCollection(table.GetCatalog(), table.GetSchema(), table.GetName());
			if ((MelmeTro.core.TableCollection) viewCollection != null && ((MelmeTro.core.TableCollection) viewCollection).GetCount() > 0)
				return ((MelmeTro.core.TableCollection) viewCollection).GetItem(0) as EvdeFen.Sql.TableInfo;
			
			// Reached only when neither a table nor a view matched; the table's full name is
			// passed as the message argument.
			throw MelmeTro.core.CoreProviderExceptions.Exception(MelmeTro.core.ConnectionOption.DecodeString(10, 1116025309, 7), StringResolver.DecodeString(7L, null, 994155242, 2), new object[] { table.GetFullName() });
		}
		
		private void PruneReplicationItems(MelmeTro.core.j2cs.JavaArrayList<ReplicateStatement.JoinStep> steps, EvdeFen.Sql.SqlTable table)
        {
			// Only the one step returned by FindMatchingStep is removed, so any further matching
			// steps stay in the list.
			ReplicateStatement.JoinStep step = FindMatchingStep(steps, table);
			if (step != null)
            {
				steps.Remove(step);
				// A removal is logged at level 2 and a missing match at level 4; with no logger
				// both cases are silent.
				if (logger != null)
					logger.Log(2, 
					        StringResolver.DecodeString(0L, null, 994179689, 6), 
					        ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 8, 675274756), 
					                                        table.GetFullName('[', ']'), 
					                                        ReturnValueCommand.DecodeTableEntry(1079471235, 19, 5, 15L), 
					                                        'Ͼ', 916));
			}
			else if (logger != null)
			{
				logger.Log(4, 
				        ResponseParser.DecodeStringAlternate(5, 333513047, '\u0083'), 
				        ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(7, 851942603, '\u0006'), 
				                                        table.GetFullName('[', ']'), 
				                                        StringResolver.DecodeString(5L, null, 994161532, 4), 
				                                        'C', 41));
			}
		}
		
		/// <summary>
		/// Builds a SELECT * over the given table and wraps it in a cached item keyed by the bare
		/// table name.
		/// </summary>
		private ReplicateStatement.JoinStep CreateReplicationItem(EvdeFen.Sql.SqlTable table, string prefix)
		{
			EvdeFen.Sql.SqlStatement sqlSelectStatement = new EvdeFen.Sql.SqlSelectStatement(EvdeFen.Sql.Dialect.Default);
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> sqlCollection = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			sqlCollection.Add((EvdeFen.Sql.SqlColumn) new EvdeFen.Sql.SqlWildcardColumn());
			(sqlSelectStatement as EvdeFen.Sql.SqlQueryStatement).SetTable(table);
			(sqlSelectStatement as EvdeFen.Sql.SqlQueryStatement).SetColumns(sqlCollection);
			// The same select object is handed to the cached item here and later set as the
			// replicate statement's cache statement, so a change to one is seen by the other.
			ReplicateStatement.CachedTableReplicateItem item = new ReplicateStatement.CachedTableReplicateItem(this, table.GetName(), (EvdeFen.Sql.SqlQueryStatement) sqlSelectStatement);
			EvdeFen.Sql.SqlReplicateStatement sqlReplicateStatement = new EvdeFen.Sql.SqlReplicateStatement((EvdeFen.Sql.Dialect) null);
			// The replication target is a new table whose name is built from prefix and the source
			// table's name; the source table object is left untouched.
			EvdeFen.Sql.ISqlCloneable tableCopy = new EvdeFen.Sql.SqlTable(QueryPreparationStatement.ConcatenateValues<string, string>(prefix, table.GetName(), 145, 135));
			sqlReplicateStatement.SetTable(tableCopy as EvdeFen.Sql.SqlTable);
			sqlReplicateStatement.SetCacheStatement((EvdeFen.Sql.SqlQueryStatement) sqlSelectStatement);
			item.ReplicateStatement = sqlReplicateStatement;
			return item;
		}
		
		private MelmeTro.core.MIRORELDateTime ResolveColumnDate(ReplicateStatement.JoinStep step)
		{
			EvdeFen.Sql.ISqlElement sqlElement = step.GetColumn();
			// A step whose column is the very generalColumn instance, compared by reference, has
			// no date.
			if ((object) sqlElement == (object) generalColumn)
				return null;
			
			// If the stored minimum is missing or is not a MIRORELDateTime, the next source is
			// tried.
			MelmeTro.core.MIRORELDateTime date = ReadMinDate(step, sqlElement as EvdeFen.Sql.SqlColumn) as MelmeTro.core.MIRORELDateTime;
			if (date == null)
			{
				date = QueryMinimumDate(step, sqlElement as EvdeFen.Sql.SqlColumn);
				if (date == null)
				{
					date = ReadStartDateConfig();
				}
			}
			return date;
		}
		
		/// <summary>
		/// Returns null when the option is unset or empty, or when its text fails to parse; a parse
		/// error is logged, not rethrown.
		/// </summary>
		private MelmeTro.core.MIRORELDateTime ReadStartDateConfig()
		{
			string configAsString = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsString(EvdeFen.Sql.DbOptions.ReplicationStartDate, (string) null);
			if (MelmeTro.core.Utilities.IsNullOrEmpty(configAsString))
				return null;
			
			object parsed = null;
			try
			{
				parsed = MelmeTro.core.MIRORELDateTime.Parse(configAsString);
			}
			catch (System.Exception ex)
			{
				if (logger != null)
				{
					logger.Log(2, ResponseParser.DecodeStringAlternate(6, 333513044, '£'), MelmeTro.core.Utilities.GetExceptionMessage(ex));
				}
			}
			return parsed as MelmeTro.core.MIRORELDateTime;
		}
		
		/// <summary>
		/// Returns null at once when no minimum function is configured, so no query is run.
		/// </summary>
		private MelmeTro.core.MIRORELDateTime QueryMinimumDate(ReplicateStatement.JoinStep step, EvdeFen.Sql.SqlColumn column)
		{
			string minFunction = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsString(EvdeFen.Sql.DbOptions.ReplicationMinFunction, (string) null);
			if (MelmeTro.core.Utilities.IsNullOrEmpty(minFunction))
				return null;
			
			QueryCommand5 command = null;
			EvdeFen.Sql.IResultSet results = null;
			MelmeTro.core.MIRORELDateTime result = null;
			try
			{
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> arguments = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>();
				arguments.Add((EvdeFen.Sql.SqlExpression) new EvdeFen.Sql.SqlGeneralColumn(column.GetColumnName()));
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
				// Wraps the column in the configured function, giving a single computed column
				// over the step's table.
				columns.Add((EvdeFen.Sql.SqlColumn) new EvdeFen.Sql.SqlFormulaColumn(minFunction, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675274793), arguments));
				EvdeFen.Sql.SqlSelectStatement select = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect) null);
				select.SetTable(step.GetStatement().GetTable());
				select.SetColumns(columns);
				EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
				builder.SetStatement(select);
				command = new QueryCommand5();
				command.SetDataConnection(_dataConnection);
				// The built SQL text is parsed again, so the command runs the same text path as
				// any other query.
				command.SetQuery(EvdeFen.Sql.SqlParser.Parse(builder.Build()));
				command.SetCommandType(1);
				command.Initialize();
				results = ExecuteQuery2(command) as EvdeFen.Sql.IResultSet;
				if (results.Next())
				{
					// Only the first row is read; a value that is not a MIRORELDateTime throws
					// here and is caught below, leaving result null.
					result = (MelmeTro.core.MIRORELDateTime) results.GetValue(0, 6);
				}
			}
			catch (System.Exception ex)
			{
				// Any failure while building or running the query is logged and swallowed, so the
				// caller falls back to the configured start date.
				if (logger != null)
				{
					logger.Log(2, ResponseParser.DecodeStringAlternate(2, 333513040, '@'), MelmeTro.core.Utilities.GetExceptionMessage(ex));
				}
			}
			finally
			{
				// Results are closed before the command, and errors raised while closing are
				// ignored so they cannot hide the result.
				if (results != null)
				{
					try
					{
						results.Close();
					}
					catch (System.Exception)
					{
					}
				}
				
				if (command != null)
				{
					try
					{
						command.Close();
					}
					catch (System.Exception)
					{
					}
				}
			}
			return result;
		}
	}
}
