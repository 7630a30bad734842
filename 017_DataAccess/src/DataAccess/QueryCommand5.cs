/*
 * Prepares, normalizes and runs a parsed SQL query through the connection's chain of data-access
 * contexts. Unless the connection is in query-passthrough mode, OnPrepare coerces column values
 * and applies pseudo-column handling, using column metadata from the first MIRORELInfoContext in
 * the executing chain. NormalizeQuery checks select semantics, can expand asterisk columns, and
 * folds constant WHERE criteria. It replaces _query when a step changes it. CreateResultSet
 * executes through the chain, and OnExecuted stores the result in the connection's LastResults.
 */
using DataAccess;
using System;
using System.Security.Cryptography;
using System.Linq;
using MelmeTro;
using MelmeTro.core;
using EvdeFen.Sql;
using System.Data.SqlClient;
using MelmeTro.core.j2cs;
using System.Data.Common;

namespace DataAccess
{
    class QueryCommand5 : QueryStatementBase
    {
        internal string Catalog;
        internal string Schema;
        internal string Alias;

		protected internal override void OnPrepare()
        {
            base.OnPrepare();

            bool isQueryPassthrough = _dataConnection.GetQueryPassthrough();
            if (!isQueryPassthrough)
            {
                // Rewriting happens only when the query holds a select, insert, update, delete,
                // upsert or get-deleted statement.
                if (_query.GetSelect() != null || _query.GetInsert() != null || _query.GetUpdate() != null || _query.GetDelete() != null || _query.GetUpsert() != null || _query.GetGetDeleted() != null)
                {
                    new App.Messaging.ColumnValueCoercer(_dataConnection).Modify(_query);

                    ColumnInfo[] columns = null;
                    // Walks the chain through GetNext; a chain without a MIRORELInfoContext leaves
                    // columns null.
                    IDataAccess dataAccess = GetExecutingDataContextChain();
                    while (dataAccess != null)
                    {
                        if (dataAccess is MIRORELInfoContext)
                        {
                            try {
                                // The column lookup uses a new MIRORELInfoContext over the same
                                // connection, not the chain element that matched.
                                EvdeFen.Sql.IRelationalDataAccess context = new MelmeTro.core.MIRORELInfoContext(_dataConnection, null);
                                EvdeFen.Sql.ISqlElement localTable = _query.GetStatement().GetTable();
                                // The cast throws for any other ISqlElement type, and the empty
                                // catch then leaves columns null.
                                EvdeFen.Sql.SqlTable sqlTable = (EvdeFen.Sql.SqlTable)localTable;
                                if (sqlTable != null)
                                {
                                    columns = (context as MelmeTro.core.MIRORELInfoContext).GetColumns(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName());
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // The loop stops at the first MIRORELInfoContext in the chain whether or
                            // not the column lookup succeeded; on failure columns stays null and
                            // PseudoColumnModifier still runs with it.
                            break;
                        }
                        dataAccess = dataAccess.GetNext();
                    }
                    // Runs in every non-passthrough case above, including when columns is null.
                    new PseudoColumnModifier(columns).Modify(_query);
                }
            } 
        }

        protected internal override EvdeFen.Sql.IResultSet OnExecuted(EvdeFen.Sql.IResultSet result)
        {
            // The base result is taken first, so what LastResults stores with the table and query
            // is the result after base processing.
            result = base.OnExecuted(result);
            LastResults results = _dataConnection.GetLastResults() as LastResults;
            results.SetQueryResult(_table, _query, result);
           
            return result as EvdeFen.Sql.IResultSet;
        }

        protected internal override EvdeFen.Sql.IResultSet CreateResultSet()
        {
            int behavior = GetBehavior();
            IDataAccess nextContext = GetExecutingDataContextChain();
            object results;
			// The prepared query is reused only when its original text matches the current query's
			// exactly. Otherwise a fresh SQLQuery is built from the current parse and the command
			// type.
			if (_preparedQuery != null && string.Equals(_preparedQuery.GetQuery().GetOriginal(), _query.GetOriginal()))
			{
				results = nextContext.ExecuteQuery(_preparedQuery, _commandParameters, behavior);
			}
			else
			{
				results = nextContext.ExecuteQuery(new SQLQuery(_query, GetCommandType(), null, null), _commandParameters, behavior);
			}
			return results as EvdeFen.Sql.IResultSet;           
        }

		public override bool NormalizeQuery()
		{
			bool modified = false;
			if(_query.GetSelect() != null)
			{
                EvdeFen.Sql.SqlUtilities.CheckQuerySemantic(_query.GetSelect());
			}

			// Captured before any rewriting, so the reference check at the end detects a statement
			// replaced by any step.
			EvdeFen.Sql.SqlStatement statement = _query.GetStatement();
			Normalize(_query);
			if(!_dataConnection.GetQueryPassthrough())
			{
				// Expansion needs this option, whose default is false, plus a named target table.
				// A change is detected only when the returned parser is a different object.
				if(_dataConnection.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.ExpandAsteriskColumn, false) && _table != null && !MelmeTro.core.Utilities.IsNullOrEmpty(_table.GetName()))
				{
					var previousQuery = ((EvdeFen.Sql.SqlParser)AsteriskResolver.ExpandAsterisk(_query, (MelmeTro.core.EvdeFenStatement)this));
					if (previousQuery != _query)
					{
						modified = true;
						UpdateQuery(previousQuery);
					}
				}
			}

			// Criteria folding is on unless the option is explicitly set to false.
			if(_dataConnection.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.AllowEvaluateCriteria, true))
			{
                if (_query.GetSelect() != null && _query.GetSelect().GetCriteria() != null && _query.GetSelect().GetCriteria().IsEvaluatable())
				{
					EvdeFen.Sql.SqlValue fiveEqualsFive = _query.GetSelect().GetCriteria().Evaluate();
					// A criteria that evaluates to boolean false, such as 1 = 0, sets _behavior to
					// 2 and leaves the query text as it is.
					if( fiveEqualsFive.GetValueType() == EvdeFen.Sql.SqlValueType.BOOLEAN && !(fiveEqualsFive.GetValueAsBool(true)))
					{
						_behavior = 2;
					}
                    else if (object.Equals(fiveEqualsFive, true)) //remove criteria when true e.g. 5 = 5 removed from where clause
                    {
                        // The select is copied into a builder with its criteria cleared, and the
                        // built text is parsed again to replace the query.
                        EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();

                        (builder as EvdeFen.Sql.SqlBuilder).SetStatement(_query.GetSelect());
                        (builder as EvdeFen.Sql.SqlBuilder).SetCriteria(null);
                        UpdateQuery(EvdeFen.Sql.SqlParser.Parse((builder as EvdeFen.Sql.SqlBuilder).Build()));
                        modified = true;
                    }
				}
			}

			// A replaced statement needs its parameter values resolved again against the new tree.
			if (!object.ReferenceEquals(statement, _query.GetStatement()))
			{
				modified = true;
				ResolveParametersValue();
			}

			// Base normalization runs last, and its change flag is ORed into the result.
			modified |= base.NormalizeQuery();
			return modified;
        }
		
	}
}
