/*
 * Runs an updategram: the XML in the query is split into sync blocks, and each block's SQL runs
 * through fresh plans from CommandFactory while the affected rows are added up. A failing block
 * doesn't stop the others. Its message is collected with the block's 1-based number, and all
 * messages are thrown together after the loop. Blocks with several statements run as batches. Each
 * batch runs one statement per parameter set and then the batch's final statement, after which its
 * temp table is dropped.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class UpdategramStatement : StatementBase
	{
        /// <summary>
        /// Overridden as empty, so no start time is recorded and no license check runs for this
        /// statement.
        /// </summary>
        protected internal override void InitTelemetry()
        {
        }

        protected internal override IResultSet ProcessResult(IResultSet resultSet)
        {
            return resultSet;
        }

        protected internal override IResultSet ExecuteCore()
		{
			SyncXmlHandler handler = new SyncXmlHandler(Query.GetXml().GetXmlString());
			TextBuilder errors = new TextBuilder();
			int num = 1;
			ChangeBlock[] array = handler.GetSyncBlocks();
			// More than one block needs enablemultiplesyncs, which is on when the property is
			// absent or empty.
			if (array.Length > 1 && !IsMultipleSyncsEnabled())
			{
				throw ErrorFactory2.Create("ExecutionException", "Multiple sync blocks were detected but EnableMultipleSyncs was set to false.");
			}
			int num2 = 0;
			ChangeBlock[] array2 = array;
			foreach (ChangeBlock block in array2)
			{
				try
				{
					// Multi-statement blocks also need the IsBulkModeSupport option; otherwise the
					// block fails with a batch error that is collected below.
					if (block.GetBlockCount() > 1 && !DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.IsBulkModeSupport))
					{
						throw ErrorFactory2.Create("ExecutionException", "Batch operations are not supported.");
					}
					if (block.GetBlockCount() > 1)
					{
						ItemList<BatchStatement> batches = BatchStatement.GroupBlocks(block);
						for (int j = 0; j < batches.Size(); j++)
						{
							BatchStatement batch = batches.Get(j);
							// The temp table name is the batch's target table plus "#Temp", for
							// example Orders#Temp; it is dropped after the batch's final
							// statement.
							string text = batch.targetTable + "#Temp";
							for (int k = 0; k < batch.parameterSets.Size(); k++)
							{
								ItemList<NameValuePair2> arguments = batch.parameterSets.Get(k);
								// The inherited Parameters collection is reused, so it is cleared
								// before each statement to hold only that statement's values.
								Parameters.Clear();
								using (ItemEnumerator2<NameValuePair2> enumerator = arguments.Iterate())
								{
									while (enumerator.MoveNext())
									{
										NameValuePair2 argument = enumerator.s;
										Parameters.Add(new QueryParameter(argument.ColumnName, argument.Value));
									}
								}
								// statements and parameterSets are paired by the index k.
								string text2 = batch.statements.Get(k);
								if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.AllowNormalizeSQL, false))
								{
									text2 = StatementBase.CreateBuilder().Build(SqlParser.Parse(text2).GetStatement());
								}
								ExecuteSql(text2, Parameters);
							}
							Parameters.Clear();
							string text3 = batch.Build();
							if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.AllowNormalizeSQL, false))
							{
								text3 = StatementBase.CreateBuilder().Build(SqlParser.Parse(text3).GetStatement());
							}
							num2 += ExecuteAndDropTemp(text3, Parameters, text);
						}
					}
					else if (block.GetBlockCount() == 1)
					{
						SqlStatementBuilder builder = block.GetBlock(0);
						string text4 = builder.BuildStatement(false);
						if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.AllowNormalizeSQL, false))
						{
							text4 = StatementBase.CreateBuilder().Build(SqlParser.Parse(text4).GetStatement());
						}
						ItemList<NameValuePair2> arguments2 = builder.parameters;
						Parameters.Clear();
						using (ItemEnumerator2<NameValuePair2> enumerator2 = arguments2.Iterate())
						{
							while (enumerator2.MoveNext())
							{
								NameValuePair2 argument2 = enumerator2.s;
								Parameters.Add(new QueryParameter(argument2.ColumnName, argument2.Value));
							}
						}
						IResultSet iResultSet = ExecuteSql(text4, Parameters);
						// Only positive counts are added, so a zero or negative count from a
						// statement changes nothing.
						if (iResultSet.GetRowsAffected() > 0)
						{
							num2 += iResultSet.GetRowsAffected();
						}
					}
				}
				catch (Exception ex)
				{
					if (errors.Length > 0)
					{
						errors.Append(Environment.NewLine);
					}
					// Example: failures in blocks 1 and 3 give "Sync[1]: ..." and "Sync[3]: ..."
					// on separate lines. num advances even after a failure, so the numbers match
					// block positions.
					errors.Append("Sync[").Append(num.ToString()).Append("]: ") .Append(StringUtil.GetExceptionMessage(ex));
				}
				num++;
			}
			if (errors.Length > 0)
			{
				throw ErrorFactory2.Create("ExecutionException", "Updategrams error: {0}", errors.ToString());
			}
			return new AffectedRowsResultSet(num2);
		}

		private IResultSet ExecuteSql(string sql, QueryParameterCollection parameters)
		{
			return new CommandFactory().BuildPlan(Connection, 1, sql).Execute(parameters);
		}

		private int ExecuteAndDropTemp(string sql, QueryParameterCollection parameters, string tempTable)
		{
			// The drop runs in finally even when the statement throws; drop errors are swallowed,
			// and the statement's own exception still propagates.
			try
			{
				IResultSet iResultSet = ExecuteSql(sql, parameters);
				if (iResultSet.GetRowsAffected() > 0)
				{
					return iResultSet.GetRowsAffected();
				}
			}
			finally
			{
				try
				{
					if (!StringUtil.IsNullOrEmpty(tempTable))
					{
						ExecuteSql("DROP TABLE " + tempTable, parameters);
					}
				}
				catch (Exception)
				{
				}
			}
			return 0;
		}

		private bool IsMultipleSyncsEnabled()
		{
			string configValueFromName = Connection.GetConnectionProperty("enablemultiplesyncs");
			bool flag = true;
			// Absent or empty means enabled; any other value is parsed with false as the fallback.
			if (configValueFromName != null && configValueFromName.Length > 0)
			{
				flag = StringUtil.ParseBool(configValueFromName, false);
			}
			return flag;
		}
	}
}
