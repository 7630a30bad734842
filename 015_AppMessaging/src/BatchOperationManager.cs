/*
 * Collects INSERT, UPDATE, DELETE and UPSERT statements into batches that run as one command per
 * group. AddBatch checks key filters, rewrites each statement as an INSERT of its values into a
 * staging table named after the target and operation, runs that insert at once and files the item
 * under a BatchGroup, reusing a group with the same key. ExecuteBatch then runs the groups in
 * insert, upsert, update, delete order, reads per-item outcomes from the LastResultInfo bulk table
 * and returns affected counts in the order items were added. ClearBatch drops the staging tables
 * and empties the state, and the next AddBatch after a finished batch calls it.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal partial class BatchOperationManager : IBatchOperationMgr
	{
		/// <summary>
		/// Every item in add order; positions here are the indices taken by GetBatchAffectedRows,
		/// GetBatchError and GetBatchParameters and the slots of the array ExecuteBatch returns.
		/// </summary>
		protected internal ItemList<BatchItem> items;
		/// <summary>
		/// Starts with batchId 1 and an empty batch not yet executed.
		/// </summary>
		public BatchOperationManager(ConnectionBase connection)
		{
			this.batchId = 1;
			this.connection = connection;
			this.groups = new KeyValueMap<string, BatchGroup>();
			this.items = new ItemList<BatchItem>();
			this.isBatched = false;
		}

		public void AddBatch(SqlParser parser)
		{
			this.AddBatch(parser, null);
		}

		/// <summary>
		/// Validation runs first, so a rejected UPDATE or DELETE leaves the batch untouched. Adding
		/// after a completed ExecuteBatch first clears the old batch and its staging tables.
		/// </summary>
		public virtual void AddBatch(SqlParser parser, QueryParameterCollection parameters)
		{
			BatchOperationManager.CheckBatchKeys(parser, this.connection);
			if (this.isBatched)
			{
				this.ClearBatch();
			}
			// Type numbers 1 to 4 are the values ExecuteBatch passes to ExecuteGroup; any other
			// statement kind throws.
			int operationType;
			string operationTag;
			if (parser.GetStatement() is SqlInsertStatement)
			{
				operationType = 1;
				operationTag = "@INSERT";
			}
			else if (parser.GetStatement() is SqlUpdateStatement)
			{
				operationType = 2;
				operationTag = "@UPDATE";
			}
			else if (parser.GetStatement() is SqlDeleteStatement)
			{
				operationType = 3;
				operationTag = "@DELETE";
			}
			else
			{
				if (!(parser.GetStatement() is SqlUpsertStatement))
				{
					throw new Exception(ErrorFactory2.Format("The query cannot be executed: {0} is not supported.", new object[] { parser.GetOriginal() }));
				}
				operationType = 4;
				operationTag = "@UPSERT";
			}
			// For an UPDATE on dbo.Orders with no catalog, target becomes "[dbo].[Orders]" and
			// source "[dbo].[Orders@UPDATE#Temp]", so each operation on a table has its own
			// staging table.
			string targetName = "";
			string sourceName = "";
			SqlTable table = parser.GetStatement().GetTable();
			if (table != null && !StringUtil.IsNullOrEmpty(table.GetCatalog()))
			{
				targetName = targetName + "[" + table.GetCatalog() + "].";
				sourceName = sourceName + "[" + table.GetCatalog() + "].";
			}
			if (table != null && !StringUtil.IsNullOrEmpty(table.GetSchema()))
			{
				targetName = targetName + "[" + table.GetSchema() + "].";
				sourceName = sourceName + "[" + table.GetSchema() + "].";
			}
			if (table != null && !StringUtil.IsNullOrEmpty(table.GetName()))
			{
				targetName = targetName + "[" + table.GetName() + "]";
				sourceName = string.Concat(new string[]
				{
					sourceName,
					"[",
					table.GetName(),
					operationTag,
					"#Temp]"
				});
			}
			SqlParser insertParser;
			try
			{
				// The column and value lists grow in step, statement columns first and then WHERE
				// columns: UPDATE Orders SET Qty = 2 WHERE Id = 7 gives ([Qty], [Id]) VALUES ('2',
				// '7').
				TextBuilder columnList = new TextBuilder();
				TextBuilder valueList = new TextBuilder();
				BatchOperationManager.AppendStatementValues(parser, columnList, valueList);
				TextBuilder insertSql = new TextBuilder();
				insertSql.Append("INSERT INTO ").Append(sourceName).Append(" (")
					.Append(columnList.ToString())
					.Append(") VALUES (")
					.Append(valueList.ToString())
					.Append(")");
				insertParser = SqlParser.Parse(insertSql.ToString());
			}
			catch (Exception ex)
			{
				// Build and parse errors are rethrown as a plain Exception carrying only the
				// message.
				throw new Exception(MailException.GetMessage(ex));
			}
			BatchGroup group = new BatchGroup(targetName, sourceName, operationType);
			string key = group.GetKey();
			// A group with the same key is reused, so its staging table collects rows from every
			// matching statement.
			if (this.groups.ContainsKey(key))
			{
				group = this.groups.Get(key);
			}
			else
			{
				this.groups.Put(key, group);
			}
			BatchItem item = new BatchItem(insertParser, parameters);
			// The staging insert runs now with the caller's parameters, so parameter values are
			// taken at add time, not at ExecuteBatch.
			StatementBase statement = new TableStatementHandler();
			statement.SetConnection(this.connection);
			statement.SetQuery(insertParser);
			statement.SetCommandType(1);
			statement.LoadTable();
			statement.CommandType = 1;
			IResultSet resultSet = null;
			try
			{
				resultSet = statement.Execute(parameters);
			}
			catch (Exception executeError)
			{
				throw new Exception(MailException.GetMessage(executeError));
			}
			finally
			{
				if (resultSet != null)
				{
					resultSet.Close();
				}
				// Reset runs whether or not the staging insert failed. On failure the error is
				// rethrown before the item is added to its group or to the list.
				statement.Reset();
			}
			// The item is recorded only after its staging insert succeeded; every column of that
			// insert, WHERE columns included, is passed to the group.
			group.AddItem(item);
			this.items.Add(item);
			group.IncrementExecutionCount();
			foreach (SqlColumn sqlColumn in insertParser.GetInsert().GetColumns())
			{
				group.AddColumn(sqlColumn.GetColumnName());
			}
		}

		/// <summary>
		/// A drop error on one staging table does not stop the others and every failure is
		/// swallowed; the finally block resets groups, items and isBatched regardless.
		/// </summary>
		public void ClearBatch()
		{
			try
			{
				if (this.groups != null)
				{
					IReadable keys = this.groups.GetKeys();
					BulkRowsTable bulkTable = this.connection.GetBulkRowsTable();
					while (keys.HasValue())
					{
						string key = (string)keys.GetValueObject();
						BatchGroup group = this.groups.Get(key);
						if (group != null && group.GetSourceName() != null)
						{
							try
							{
								bulkTable.DropTable(group.GetSourceName());
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				this.groups.Clear();
				this.items.Clear();
				this.isBatched = false;
			}
		}

		/// <summary>
		/// A batch already executed returns an empty array until AddBatch or ClearBatch resets
		/// isBatched. Auto-commit is turned off only when DisableAutoCommitInBatch, default true,
		/// is set and auto-commit is on; a failure there is only logged.
		/// </summary>
		public int[] ExecuteBatch()
		{
			if (this.isBatched)
			{
				return new int[0];
			}
			bool autoCommitChanged = false;
			try
			{
				if (this.connection.GetBoolProperty("DisableAutoCommitInBatch", true) && this.IsAutoCommitEnabled())
				{
					autoCommitChanged = this.ApplyAutoCommit(false);
				}
			}
			catch (Exception ex)
			{
				this.connection.WriteLog(ex.Message, 2);
			}
			try
			{
				// Insert groups run before upserts, updates and deletes; execution failures are
				// recorded on the items by ExecuteGroup instead of thrown, so one failing group
				// does not stop the rest.
				this.ExecuteGroup(1);
				this.ExecuteGroup(4);
				this.ExecuteGroup(2);
				this.ExecuteGroup(3);
				if (autoCommitChanged)
				{
					this.connection.CommitTransaction();
				}
				int count = 0;
				if (this.items != null)
				{
					count = this.items.GetCount();
				}
				// Slot i holds the affected rows of the i-th added item, 0 or 1 as ExecuteGroup
				// set them.
				int[] array = new int[count];
				for (int i = 0; i < count; i++)
				{
					array[i] = this.items.GetAt(i).GetAffectedRows();
				}
				this.isBatched = true;
				return array;
			}
			catch (Exception batchError)
			{
				// A failure rolls back only when this call turned auto-commit off, and leaves the
				// batch marked as not run, so ExecuteBatch can be called again.
				if (autoCommitChanged)
				{
					try
					{
						this.connection.RollbackTransaction();
					}
					catch (Exception rollbackError)
					{
						this.connection.WriteLog(rollbackError.Message, 2);
					}
				}
				throw new MirorelException("Batch", MailException.GetMessage(batchError));
			}
			finally
			{
				// batchId advances on every run past the isBatched check, success or failure, and
				// auto-commit is switched back on only if this call switched it off.
				this.batchId++;
				if (autoCommitChanged)
				{
					this.ApplyAutoCommit(true);
				}
			}
		}

		/// <summary>
		/// Out-of-range indices return 0 instead of throwing; the two methods below return null the
		/// same way.
		/// </summary>
		public int GetBatchAffectedRows(int sOperationIndex)
		{
			if (sOperationIndex > -1 && sOperationIndex < this.items.GetCount())
			{
				return this.items.GetAt(sOperationIndex).GetAffectedRows();
			}
			return 0;
		}

		public Exception GetBatchError(int sOperationIndex)
		{
			if (sOperationIndex > -1 && sOperationIndex < this.items.GetCount())
			{
				return this.items.GetAt(sOperationIndex).GetError();
			}
			return null;
		}

		public QueryParameterCollection GetBatchParameters(int sOperationIndex)
		{
			if (sOperationIndex > -1 && sOperationIndex < this.items.GetCount())
			{
				return this.items.GetAt(sOperationIndex).GetParameters();
			}
			return null;
		}

		public int GetBatchCount()
		{
			return this.items.GetCount();
		}

		/// <summary>
		/// Runs each group of one operation type as one command from BuildSql, labeled with the
		/// batch id, then reads the LastResultInfo rows and matches them to the group's items by
		/// position, the i-th row being the outcome of the i-th item.
		/// </summary>
		protected internal virtual void ExecuteGroup(int sQueryType)
		{
			int verbosity = this.connection.GetVerbosity();
			foreach (BatchGroup group in this.GetGroupsByOperation(sQueryType))
			{
				string sql = null;
				StatementBase statement = null;
				Exception groupError = null;
				try
				{
					sql = group.BuildSql();
					statement = new CommandFactory().BuildPlan(this.connection, 1, sql);
					statement.SetLabel("" + this.batchId);
					statement.Execute(null);
				}
				catch (Exception ex)
				{
					groupError = ex;
					if (verbosity > 0)
					{
						this.connection.WriteLog(MailException.GetMessage(ex), 0);
					}
				}
				finally
				{
					if (statement != null)
					{
						statement.Reset();
					}
				}
				// Results are read even when the command failed; with no result table every item
				// is left at 0 affected.
				BulkRowsTable bulkTable = this.connection.GetBulkRowsTable();
				DataRow2[] results;
				if (bulkTable.TableExists("LastResultInfo"))
				{
					results = bulkTable.SelectRows("LastResultInfo");
				}
				else
				{
					results = new DataRow2[0];
				}
				BatchItem[] groupItems = group.GetItems();
				for (int i = 0; i < groupItems.Length; i++)
				{
					Exception rowError = null;
					BatchItem item = groupItems[i];
					int affectedRows = 0;
					// Items beyond the number of result rows keep 0 affected and no row error.
					if (i < results.Length)
					{
						DataRow2 result = results[i];
						if (result != null)
						{
							// Only a true Success counts the item as one affected row; a non-empty
							// ErrorMessage builds an exception whose code falls back to
							// BatchException when ErrorStatusCode is empty.
							if (StringUtil.ToBoolean(result.GetValue("Success"), false))
							{
								affectedRows = 1;
							}
							string errorMessage = result.GetValue("ErrorMessage");
							string errorCode = result.GetValue("ErrorStatusCode");
							errorCode = (StringUtil.IsNullOrEmpty(errorCode) ? "BatchException" : errorCode);
							if (!StringUtil.IsNullOrEmpty(errorMessage))
							{
								rowError = ErrorFactory2.Create(errorCode, errorMessage, new object[0]);
							}
						}
					}
					// A group-level failure overrides any row error, so every item of a failed
					// group reports the same exception.
					Exception itemError = ((groupError != null) ? groupError : rowError);
					item.SetAffectedRows(affectedRows);
					item.SetError(itemError);
					if (verbosity > 0 && itemError != null)
					{
						this.connection.WriteLog(MailException.GetMessage(itemError), 0);
					}
				}
			}
		}

		/// <summary>
		/// Returns the matching groups in the order the map's keys enumerate.
		/// </summary>
		protected internal BatchGroup[] GetGroupsByOperation(int operationType)
		{
			ItemList<BatchGroup> result = new ItemList<BatchGroup>();
			if (this.groups != null)
			{
				IReadable keys = this.groups.GetKeys();
				while (keys.HasValue())
				{
					string key = (string)keys.GetValueObject();
					BatchGroup group = this.groups.Get(key);
					if (group.GetOperationType() == operationType)
					{
						result.Add(group);
					}
				}
			}
			return result.ToArray(typeof(BatchGroup));
		}

		private static void AppendStatementValues(SqlParser parser, TextBuilder sb, TextBuilder sbV)
		{
			SqlStatement statement = parser.GetStatement();
			BatchOperationManager.AppendColumnValues(statement.GetColumns(), sb, sbV);
			BatchOperationManager.AppendCriteriaValues(statement.GetCriteria(), sb, sbV);
		}

		/// <summary>
		/// A parameter is copied by name, so it binds when the staging insert runs; a literal is
		/// quoted with its quotes doubled, so O'Brien becomes 'O''Brien', and SQL NULL becomes bare
		/// NULL. Separators are keyed off the column builder, keeping both lists aligned.
		/// </summary>
		private static void AppendColumnValues(SqlCollection<SqlColumn> columns, TextBuilder sb, TextBuilder values)
		{
			foreach (SqlColumn sqlColumn in columns)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
					values.Append(", ");
				}
				sb.Append("[").Append(sqlColumn.GetColumnName()).Append("]");
				if (sqlColumn.IsValueParameter())
				{
					values.Append(((SqlGeneralColumn)sqlColumn).GetValueParameterName());
				}
				else
				{
					SqlValue sqlValue = sqlColumn.EvaluateValue();
					if (sqlValue.GetValueType() == SqlValueType.NULL)
					{
						values.Append("NULL");
					}
					else
					{
						values.Append("'").Append(BatchOperationManager.EscapeLiteral(sqlValue.GetValueAsString(""))).Append("'");
					}
				}
			}
		}

		/// <summary>
		/// Only criteria with a column on one side contribute, and the column may sit on either
		/// side, as in 7 = Id. AND and OR nodes recurse left then right, so columns follow WHERE
		/// order.
		/// </summary>
		private static void AppendCriteriaValues(SqlConditionNode node, TextBuilder sb, TextBuilder values)
		{
			if (node is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)node;
				string columnName = null;
				string parameterName = null;
				SqlValue sqlValue = null;
				if (sqlCriteria.IsLeftParameter())
				{
					parameterName = ((SqlValueExpression)sqlCriteria.GetLeft()).GetParameterName();
				}
				else if (sqlCriteria.GetLeft() is SqlGeneralColumn)
				{
					columnName = ((SqlGeneralColumn)sqlCriteria.GetLeft()).GetColumnName();
				}
				else if (sqlCriteria.GetLeft() is SqlValueExpression)
				{
					sqlValue = ((SqlValueExpression)sqlCriteria.GetLeft()).Evaluate();
				}
				else if (sqlCriteria.GetLeft() is SqlFormulaColumn)
				{
					sqlValue = ((SqlFormulaColumn)sqlCriteria.GetLeft()).Evaluate();
				}
				if (sqlCriteria.IsRightParameter())
				{
					parameterName = ((SqlValueExpression)sqlCriteria.GetRight()).GetParameterName();
				}
				else if (sqlCriteria.GetRight() is SqlGeneralColumn)
				{
					columnName = ((SqlGeneralColumn)sqlCriteria.GetRight()).GetColumnName();
				}
				else if (sqlCriteria.GetRight() is SqlValueExpression)
				{
					sqlValue = ((SqlValueExpression)sqlCriteria.GetRight()).Evaluate();
				}
				else if (sqlCriteria.GetRight() is SqlFormulaColumn)
				{
					sqlValue = ((SqlFormulaColumn)sqlCriteria.GetRight()).Evaluate();
				}
				if (!StringUtil.IsNullOrEmpty(columnName))
				{
					if (sb.Length > 0)
					{
						sb.Append(", ");
						values.Append(", ");
					}
					sb.Append("[").Append(columnName).Append("]");
					// A parameter on either side takes precedence over a literal value.
					if (parameterName != null)
					{
						values.Append(parameterName);
						return;
					}
					if (sqlValue.GetValueType() == SqlValueType.NULL)
					{
						values.Append("NULL");
						return;
					}
					values.Append("'").Append(BatchOperationManager.EscapeLiteral(sqlValue.GetValueAsString(""))).Append("'");
					return;
				}
			}
			else if (node is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)node;
				if (sqlCondition.GetLeft() is SqlConditionNode)
				{
					BatchOperationManager.AppendCriteriaValues((SqlConditionNode)sqlCondition.GetLeft(), sb, values);
				}
				if (sqlCondition.GetRight() is SqlConditionNode)
				{
					BatchOperationManager.AppendCriteriaValues((SqlConditionNode)sqlCondition.GetRight(), sb, values);
				}
			}
		}

		/// <summary>
		/// Doubles each single quote, so "it's" becomes "it''s"; null stays null.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// False when the connection has no data access layer.
		/// </summary>
		private bool IsAutoCommitEnabled()
		{
			IDataAccess da = this.connection.GetDataAccess();
			return da != null && da.GetAutoCommit();
		}

		/// <summary>
		/// Returns whether the setting was applied; ExecuteBatch uses that to decide on commit,
		/// rollback and restoring auto-commit.
		/// </summary>
		private bool ApplyAutoCommit(bool autoCommit)
		{
			IDataAccess da = this.connection.GetDataAccess();
			if (da != null)
			{
				da.SetAutoCommit(autoCommit);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Skipped when the transport flag is set or AllowNonKeyColumnInWhereClause is true, its
		/// default coming from the AllowUpdatesWithoutKey setting; otherwise each UPDATE and DELETE
		/// must pass ValidateKeyCriteria against the table's columns, and other statement types are
		/// not checked.
		/// </summary>
		public static void CheckBatchKeys(SqlParser parser, ConnectionBase connection)
		{
			bool transportFlag = connection.GetTransportFlag();
			bool allowNonKey = connection.GetBoolProperty("AllowNonKeyColumnInWhereClause", DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.AllowUpdatesWithoutKey, false));
			if (!transportFlag && !allowNonKey && parser != null && parser.GetStatement() != null && (StatementType.UPDATE == parser.GetStatementType() || StatementType.DELETE == parser.GetStatementType()))
			{
				SqlStatement statement = parser.GetStatement();
				SqlTable table = statement.GetTable();
				ColumnInfoCollection columns = connection.FindColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), true);
				BatchOperationManager.ValidateKeyCriteria(statement.GetCriteria(), columns);
			}
		}

		/// <summary>
		/// Each leaf must compare a key column, or one marked valid in WHERE, using '=' against a
		/// value expression, and only AND may join leaves; a missing WHERE also throws through the
		/// last branch. WHERE Id = 5 AND Name = 'x' with non-key Name throws naming Name, and WHERE
		/// Id = 5 OR Id = 6 throws with an empty name.
		/// </summary>
		private static void ValidateKeyCriteria(SqlConditionNode node, ColumnInfoCollection columns)
		{
			if (node is SqlCriteria)
			{
				bool isKeyColumn = false;
				bool hasKey = false;
				bool isLiteral = false;
				string text = "";
				SqlCriteria sqlCriteria = (SqlCriteria)node;
				if (sqlCriteria.GetOperator() == ComparisonType.EQUAL)
				{
					hasKey = true;
				}
				if (sqlCriteria.GetLeft() is SqlGeneralColumn)
				{
					text = ((SqlGeneralColumn)sqlCriteria.GetLeft()).GetColumnName();
					if (sqlCriteria.GetRight() is SqlValueExpression)
					{
						isLiteral = true;
					}
				}
				else if (sqlCriteria.GetRight() is SqlGeneralColumn)
				{
					text = ((SqlGeneralColumn)sqlCriteria.GetRight()).GetColumnName();
					if (sqlCriteria.GetLeft() is SqlValueExpression)
					{
						isLiteral = true;
					}
				}
				if (columns != null && columns.ContainsColumn(text))
				{
					if (columns.IsKeyByName(text))
					{
						isKeyColumn = true;
					}
					else if (StringUtil.ToBoolean(columns.GetExtraInfo2(text, UpdateStatementHandler.IsValidInWhere), false))
					{
						isKeyColumn = true;
					}
				}
				// All three flags must hold; a column not found in the table's columns leaves
				// isKeyColumn false.
				if (!(isKeyColumn & hasKey & isLiteral))
				{
					throw ErrorFactory2.Create("", ErrorFactory2.Format("Unable to execute the batch query. The filter must only compare primary keys with an '='. The column [{0}] is either not a primary key or not compared with an '='.", new object[] { text }), new object[0]);
				}
			}
			else if (node is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)node;
				if (sqlCondition.GetLogicOp() != SqlLogicalOperator.And)
				{
					throw ErrorFactory2.Create("", ErrorFactory2.Format("Unable to execute the batch query. The filter must only compare primary keys with an '='. The column [{0}] is either not a primary key or not compared with an '='.", new object[] { "" }), new object[0]);
				}
				if (sqlCondition.GetLeft() is SqlConditionNode)
				{
					BatchOperationManager.ValidateKeyCriteria((SqlConditionNode)sqlCondition.GetLeft(), columns);
				}
				if (sqlCondition.GetRight() is SqlConditionNode)
				{
					BatchOperationManager.ValidateKeyCriteria((SqlConditionNode)sqlCondition.GetRight(), columns);
					return;
				}
			}
			else
			{
				throw ErrorFactory2.Create("", ErrorFactory2.Format("Unable to execute the batch query. The filter must only compare primary keys with an '='. The column [{0}] is either not a primary key or not compared with an '='.", new object[] { "" }), new object[0]);
			}
		}

		protected internal ConnectionBase connection;

		/// <summary>
		/// Groups under their BatchGroup key; emptied by ClearBatch.
		/// </summary>
		protected internal KeyValueMap<string, BatchGroup> groups;

		/// <summary>
		/// True after a successful ExecuteBatch; blocks re-execution and makes the next AddBatch
		/// clear first.
		/// </summary>
		protected internal bool isBatched;

		/// <summary>
		/// Label given to the group statements of one ExecuteBatch run.
		/// </summary>
		protected internal int batchId;
	}
}
