using EvdeFen.Sql;

using System;
using System.Collections.Generic;

namespace App.Messaging {
	/// <summary>
	/// Reconciles a cache table's columns with an incoming result set, then hands the rows to a
	/// bulk writer chosen from the transfer mode. A SyncState lives across Transform calls only
	/// while options.KeepState is set.
	/// </summary>
	internal class TableSynchronizer : IRowTransformer {

		/// <summary>
		/// Transfer modes. CreateWriter maps 1 to the temp-table writer, 2 to upsert, 3 to plain
		/// insert and 4 to insert-via-temp-table. OptimizeMode may downgrade 1 or 2 to 3.
		/// </summary>
		public const int ModeInsertOnly = 1;

		public const int ModeMerge = 2;

		public const int ModeUpdate = 3;

		public const int ModeReplace = 4;

		protected internal BaseDataAccess Context;

		protected internal ILogger Logger;

		protected internal SyncState State;

		protected internal int DefaultMode;

		/// <summary>
		/// Passed to the bulk writer through SetBatchUpdates. It is true by default and changed
		/// only through SetKeepOpen.
		/// </summary>
		private bool useBatchUpdates;

		///
		 /// <summary>
		 /// Initializes a new instance of the <see cref="TableSynchronizer"/> class.
		 /// </summary>
		 /// <param name="context">The cache data access.</param>
		 /// <param name="logger">The log stream.</param>
		 ///
		public TableSynchronizer(BaseDataAccess context, ILogger logger) : this(context, logger, 1) {
		}

		/// <summary>
		/// A mode of 0 in options.WriteMode means "use DefaultMode", so DefaultMode should be one of the
		/// four mode constants, or CreateWriter throws.
		/// </summary>
		public TableSynchronizer(BaseDataAccess context, ILogger logger, int mode) {
			Context = context;
			Logger = logger;
			DefaultMode = mode;
			State = null;
			useBatchUpdates = true;
		}

		///
		 /// <summary>
		 /// Sets the flag value.
		 /// </summary>
		 /// <param name="value">Flag value that is passed to the bulk writer.</param>
		 ///
		public void SetKeepOpen(bool value) {
			useBatchUpdates = value;
		}

		///
		 /// <summary>
		 /// Processes the transferring.
		 /// </summary>
		 /// <param name="resultSet">The result set that can be read from source.</param>
		 /// <param name="table">The table which represented the target cache table.</param>
		 /// <param name="options">The transfer options.</param>
		 /// <returns>Returns the transfer result.</returns>
		 ///
		public virtual ResultTable Transform(IResultSet resultSet, SqlTable table, ResultOptions options) {
			// State is created lazily and kept between calls while options.KeepState is set, so the
			// columns synced in one call are reused by later calls.
			if (State == null) {
    			State = new SyncState();
    		}
    		ResultTable result = new ResultTable();
    		// Column sync runs only when options.HasAction(1) is set. Without it, State.CachedColumns
    		// keeps its earlier value, and TransferRows needs that value to be non-null.
    		try {
    			if (options.HasAction(1)) {
    				State.CachedColumns = this.SyncColumns(State, table, resultSet.GetMetadata(), options);
    			}
    			// Rows move only when options.Actions is above 1. Otherwise an empty ResultTable is returned
    			// after any schema work.
    			if (options.Actions > 1) {
    				result = TransferRows(resultSet, table, options);
    			}
    		} catch (System.Exception) {
    			State = null;
    			throw;
    		}
    		// When the transfer is not continued (KeepState false), the backup is dropped and the state is
    		// discarded. The backup is therefore kept only across calls that share one run.
    		if (!options.KeepState) {
    			if (State.Backup != null) {
    				State.Backup.DropBackupTable(table);
    				State.Backup = null;
    			}
    			State = null;
    		}
    		return result;
		}

		///
		 /// <summary>
		 /// Processes the transferring.
		 /// </summary>
		 /// <param name="resultSet">The result set that can be read from source.</param>
		 /// <param name="table">The table which represented the target cache table.</param>
		 /// <param name="options">The transfer options.</param>
		 /// <returns>Returns the transfer result.</returns>
		 ///
		protected internal virtual ResultTable TransferRows(IResultSet resultSet, SqlTable table, ResultOptions options) {
			// Mode 4 (replace) never truncates first. Truncation happens only for a table that
			// already existed before this run, since a freshly created table is already empty.
			int mode = DefaultMode;
			int effectiveMode = options.WriteMode == 0 ? mode : options.WriteMode;
			try {
				if (4 != effectiveMode && options.HasDataPolicy(1) && State.TableExists && !State.TableCreated) {
					PrepareTable(State, table, options);
				}
				// Mode optimization applies only to the bulk-write action and only when no
				// explicit mode was given in options.WriteMode.
				if (options.HasAction(2) && options.WriteMode == 0) {
					mode = OptimizeMode(Logger, table, State, mode);
				}
				// CreateWriter picks the writer from options.WriteMode when it is non-zero, so an explicit
				// mode overrides the optimized one.
				BulkWriter writer = this.CreateWriter(options, mode);
				writer.SetSchema(this);
				writer.SetBatchUpdates(useBatchUpdates);
				return writer.Transfer(resultSet, table, State.CachedColumns, options);
			} catch (System.Exception ex) {
				// On any failure during prepare or transfer, the backup made in SyncColumns or
				// PrepareTable is restored before rethrowing. Without it, the table would be left
				// truncated or renamed.
				if (State.Backup != null) {
					State.Backup.Restore(table);
				}
				// "throw ex" resets the stack trace to this line.
				throw ex;
			}
		}

		///
		 /// <summary>
		 /// Creates a new table in the cache or alters the table schema for the result set structure if the target table already exists.
		 /// </summary>
		 /// <param name="state">The transfer state object.</param>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="sourceColumns">The source result set structure.</param>
		 /// <param name="options">The transfer options.</param>
		 /// <returns>
		 /// <para>Returns the result set structure of new or existed target table.</para>
		 ///
		 /// <para>The new table will be created with 'NULLABLE' option if it's none exist.</para>
		 ///
		 /// <para>If it's existed, this method will try to alter the table schema that matches to the source result set structure.
		 /// This means adding new table columns is must needed for caching the result set rows. This method will not fail
		 /// due to unmatched table columns.
		 /// Table columns that found in the target table but not exists in the source result set will cause decreasing
		 /// caching performance since its value will be set to NULL.</para>
		 ///
		 /// <para>Dropping the existing table columns is optional and this method will make the decision depending on the parameter option.
		 /// The drop operation will be skipped to cache the result set rows if there's no enough permission or such results
		 /// the caching performance down unless it's necessary for the transfer.</para>
		 /// </returns>
		 ///
		protected internal virtual ColumnInfo[] SyncColumns(SyncState state, SqlTable table, ColumnInfo[] sourceColumns, ResultOptions options) {
			// A failed column lookup is treated the same as a missing table: null leads to the
			// create path.
			ColumnInfo[] cacheColumns;
    		try {
    			cacheColumns = Context.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
    		} catch (System.Exception) {
    			cacheColumns = null;
    		}
    		int mode = options.WriteMode == 0 ? DefaultMode : options.WriteMode;
    		bool exists = cacheColumns != null && cacheColumns.Length != 0;
    		// Replace mode never alters the table. It only records whether the table exists and
    		// computes the column view that the writer should use.
    		if (4 == mode) {
    			state.TableExists = exists;
    			return SelectColumns(sourceColumns, cacheColumns, options);
    		}
    		// HasSchemaPolicy(1) asks for a fresh table. With BackupPolicy == 0 the table is dropped outright. Otherwise
    		// it is kept aside as a rename backup so a failed transfer can restore it.
    		if (exists && options.HasSchemaPolicy(1)) {
    			if (options.BackupPolicy == 0) {
    				if (Context.SupportsDdl(4)) {
    					DropTable(table);
    					exists = false;
    				} else {
    					this.LogMessage(BaseDataAccess.TertiaryStatus, "", "Skipped table dropping operation.", (string[])null);
    				}
    			} else {
    				// The null check reads the field State, while the assignment writes the
    				// parameter state. The two are the same object only when called from
    				// Transform.
    				if (State.Backup == null) {
    					state.Backup = new RenameBackup(Context, Logger);
    				}
    				this.LogMessage(4, "", "Backup the table '{0}'", new string[] {
    					table.GetFullName()
    				});
    				state.Backup.Backup(table);
    				exists = false;
    			}
    		}
    		// "changed" forces a second column read so that the returned columns reflect the
    		// created or altered table rather than the stale lookup.
    		bool changed = false;
    		if (exists) {
    			if (Context.SupportsDdl(2)) {
    				if (this.SyncSchema(table, sourceColumns, cacheColumns, options)) {
    					changed = true;
    				}
    			} else {
    				this.LogMessage(BaseDataAccess.TertiaryStatus, "", "Skipped table schema alteration operation.", (string[])null);
    			}
    		} else if (Context.SupportsDdl(1)) {
    			// A new table is built from the source columns with every column nullable.
    			// TableCreated then lets OptimizeMode switch to plain insert.
    			table = CreateTable(table, sourceColumns);
    			changed = true;
    			exists = true;
    			state.TableCreated = true;
    		} else {
    			this.LogMessage(BaseDataAccess.TertiaryStatus, "", "Skipped table creation operation.", (string[])null);
    		}
    		state.TableExists = exists;
    		if (changed) {
    			cacheColumns = Context.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
    		}
    		// When DDL creation is unsupported and the table still cannot be read, the source
    		// structure is used as is. Otherwise missing column info is fatal.
    		if (cacheColumns == null || cacheColumns.Length == 0) {
    			if (!Context.SupportsDdl(1) && sourceColumns != null && sourceColumns.Length != 0) {
    				return sourceColumns;
    			}
    			// Example: table "Orders" on a provider named "Sqlite" gives "Unable to retrieve
    			// the column information of 'Orders' table from 'Sqlite' cache provider."
    			throw new System.Exception(StringUtil.Format("Unable to retrieve the column information of '{0}' table from '{1}' cache provider.", new string[] {
    				table.GetName(),
    				Context.GetProviderName()
    			}));
    		}
    		return cacheColumns;
		}

		///
		 /// <summary>
		 /// Truncates the table in the cache.
		 /// </summary>
		 /// <param name="state">The transfer state object.</param>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="options">The transfer options.</param>
		 ///
		 protected internal void PrepareTable(SyncState state, SqlTable table, ResultOptions options) {
			// A copy backup is taken only when BackupPolicy is non-zero. Unlike the rename backup, the
			// original table stays in place so its rows can be deleted.
			if (options.BackupPolicy != 0) {
    			if (state.Backup == null) {
    				state.Backup = new CopyBackup(Context, Logger);
    			}
    			this.LogMessage(4, "", "Backup the table '{0}'", new string[] {
    				table.GetFullName()
    			});
    			state.Backup.Backup(table);
    			this.LogMessage(4, "", "Truncate the table '{0}'.", new string[] {
    				table.GetFullName()
    			});
    		}
    		try {
    			// Every row is deleted in both branches. Truncated = true is set only on success,
    			// and OptimizeMode then treats the table as empty.
    			SqlStatementHelper.DeleteAllRows(Context, table);
    			state.Truncated = true;

    		} catch (System.Exception ex) {
    			this.LogMessage(4, "", "Unable to truncate the table '{0}'.", new string[] {
    				table.GetFullName()
    			});
    			throw ex;
    		}
		}

		///
		 /// <summary>
		 /// Creates the new cache table.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="columns">The result set structure.</param>
		 /// <returns>Returns the new table reference.</returns>
		 ///
		 protected internal virtual SqlTable CreateTable(SqlTable table, ColumnInfo[] columns) {
			// At least one column is required, because a table cannot be created without columns.
			if (table == null || columns == null || columns.Length < 1) {
    			throw new System.Exception("Lack of table name or the column information for creating table.");
    		}
    		SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
    		for (int index = 0; index < columns.Length; index++) {
    			ColumnInfo column = columns[index];
    			SqlColumnDefinition definition = new SqlColumnDefinition();
    			// The alias wins over the name, matching how MatchColumns looks columns up by
    			// alias first.
    			definition.ColumnName = column.GetColumnAlias() == null ? column.GetColumnName() : column.GetColumnAlias();
    			definition.DataType = EvdeFen.Sql.SqlUtilities.GetSqlType(column.GetDataType());
    			definition.ColumnSize = column.GetColumnSize() + "";
    			definition.Scale = column.GetScale() + "";
    			// Every created column is nullable, so source rows that lack a value still insert.
    			definition.IsNullable = true;
    			definition.IsKey = column.GetIsKey();
    			definition.IsUnique = false;
    			definitions.Add(definition);
    		}
    		SqlCreateTableStatement statement = new SqlCreateTableStatement((EvdeFen.Sql.Dialect) null);
    		statement.SetTable(table);
    		statement.SetColumnDefinition(definitions);
    		// The CREATE statement is always rendered with the "Sqlite" builder, whatever provider
    		// Context wraps.
    		SQLQuery query = new SQLQuery(SqlParser.Parse(EvdeFen.Sql.SqlBuilder.CreateBuilder("Sqlite").Build((SqlStatement) statement)), 1);
    		LogQuery(Logger, 4, query.GetQuery(), null);
    		IResultSet result = null;
    		try {
    			result = Context.ExecuteQuery(query, new QueryParameterCollection(), 0);
    		} finally {
    			// Close failures are swallowed so that they never hide the outcome of the DDL
    			// statement itself.
    			if (result != null) {
    				try {
    					result.Close();
    				} catch (System.Exception) {
    				}
    			}
    		}
    		return table;
		}

		///
		 /// <summary>
		 /// Drops the existed cache table.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 ///
		protected internal virtual void DropTable(SqlTable table) {
			SqlDropStatement statement = new SqlDropStatement((EvdeFen.Sql.Dialect) null);
    		statement.SetTable(table);
    		// Unlike create and add-column, drop, alter-type and rename use the default builder
    		// rather than the "Sqlite" one.
    		SqlBuilder builder = SqlBuilder.CreateBuilder();
    		builder.SetStatement(statement);
    		SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), 1);
    		LogQuery(Logger, 4, query.GetQuery(), null);
    		IResultSet result = null;
    		try {
    			result = Context.ExecuteQuery(query, new QueryParameterCollection(), 0);
    		} finally {
    			if (result != null) {
    				try {
    					result.Close();
    				} catch (System.Exception) {
    				}
    			}
    		}
		}

		///
		 /// <summary>
		 /// Matches and alters the columns of the table for the result set structure.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="sourceColumns">The result set structure.</param>
		 /// <param name="cacheColumns">The table column structure of the target table.</param>
		 /// <param name="options">The transfer options.</param>
		 /// <returns>Returns the <c>true</c> if there's any changes, <c>false</c> otherwise.</returns>
		 ///
		protected internal virtual bool SyncSchema(SqlTable table, ColumnInfo[] sourceColumns, ColumnInfo[] cacheColumns, ResultOptions options) {
			// A missing structure on either side means nothing can be compared, so the method
			// reports no change.
			if (sourceColumns == null || cacheColumns == null) {
    			return false;
    		}
    		// The changes are applied in order: adds, then renames and type or size changes, then
    		// drops. Any failed DDL aborts the remaining changes by rethrowing.
    		MatchResult match = MatchColumns(sourceColumns, cacheColumns, options.CaseSensitive);
    		bool changed = false;
    		foreach (ColumnInfo column in match.NewColumns) {
    			if (Logger != null) {
    				Logger.Log(BaseDataAccess.LogLevel, "", "Column [{0}] can't be found in the cache.", new string[] {
    					column.GetColumnAlias()
    				});
    			}
    			// Without HasSchemaPolicy(2), new source columns are treated as a schema error instead of being
    			// added.
    			if (!options.HasSchemaPolicy(2)) {
    				throw ErrorFactory2.Create("", "Unable to cache data. The table schema has been modified.", System.Array.Empty<object>());
    			}
    			try {
    				AddColumn(table, column);
    				if (Logger != null) {
    					Logger.Log(BaseDataAccess.LogLevel, "", "The column [{0}] has been added to the schema.", new string[] {
    						column.GetColumnAlias()
    					});
    				}
    				changed = true;
    			} catch (System.Exception ex) {
    				if (Logger != null) {
    					Logger.Log(BaseDataAccess.PrimaryStatus, "", "Unable to add the column [{0}] to the schema. {1}", new string[] {
    						column.GetColumnAlias(),
    						StringUtil.GetExceptionMessage(ex)
    					});
    				}
    				throw ex;
    			}
    		}
    		foreach (ColumnDiff diff in match.ChangedColumns) {
    			// A rename (flag 4) is applied together with any type or size change in the same
    			// diff. Type and size are exclusive here, and type wins.
    			if (diff.HasFlag(4)) {
    				if (Logger != null) {
    					Logger.Log(BaseDataAccess.LogLevel, "", "Column name [{0}] does not match the name [{1}] found in the cache.", new string[] {
    						diff.Source.GetColumnAlias(),
    						diff.Target.GetColumnName()
    					});
    				}
    				// When the rename is not allowed, the loop skips to the next diff, so any type
    				// or size change in the same diff is also left unapplied.
    				if (!options.HasSchemaPolicy(8)) {
    					if (Logger == null) {
    						continue;
    					}
    					Logger.Log(BaseDataAccess.TertiaryStatus, "", "Skip the rename operation for column [{0}].", new string[] {
    						diff.Target.GetColumnName()
    					});
    					continue;
    				}
    				try {
    					RenameColumn(table, diff.Target, diff.Source);
    					if (Logger != null) {
    						Logger.Log(BaseDataAccess.LogLevel, "", "The column [{0}] has been modify from the schema.", new string[] {
    							diff.Source.GetColumnAlias()
    						});
    					}
    					changed = true;
    				} catch (System.Exception ex) {
    					if (Logger != null) {
    						Logger.Log(BaseDataAccess.PrimaryStatus, "", "Unable to modify the column [{0}] from the schema. {1}", new string[] {
    							diff.Source.GetColumnAlias(),
    							StringUtil.GetExceptionMessage(ex)
    						});
    					}
    					throw ex;
    				}
    			}
    			// The size branch runs only when the type matches. Both branches go through
    			// AlterColumnType, which carries the new size and scale.
    			if (diff.HasFlag(2)) {
    				if (Logger != null) {
    					Logger.Log(BaseDataAccess.LogLevel, "", "Column [{0}] data type ({1}) mismatches to the data type found in the cache ({2}).", new string[] {
    						diff.Source.GetColumnAlias(),
    						diff.Source.GetDataType() + "",
    						diff.Target.GetDataType() + ""
    					});
    				}
    				if (!options.HasSchemaPolicy(32)) {
    					if (Logger != null) {
    						Logger.Log(BaseDataAccess.TertiaryStatus, "", "Skip the data type alteration for column [{0}].", new string[] {
    							diff.Target.GetColumnName()
    						});
    					}
    				} else {
    					try {
    						this.AlterColumnType(table, diff.Target, diff.Source);
    						if (Logger != null) {
    							Logger.Log(BaseDataAccess.LogLevel, "", "The column [{0}] data type has been modified from the schema.", new string[] {
    								diff.Source.GetColumnAlias()
    							});
    						}
    						changed = true;
    					} catch (System.Exception ex) {
    						if (Logger != null) {
    							Logger.Log(BaseDataAccess.PrimaryStatus, "", "Unable to modify the column [{0}] data type from the schema. {1}", new string[] {
    								diff.Source.GetColumnAlias(),
    								StringUtil.GetExceptionMessage(ex)
    							});
    						}
    						throw ex;
    					}
    				}
    			} else if (diff.HasFlag(1)) {
    				if (Logger != null) {
    					Logger.Log(BaseDataAccess.TertiaryStatus, "", "Column [{0}] size ({1}) mismatches the column size found in the cache ({2}).", new string[] {
    						diff.Source.GetColumnAlias(),
    						diff.Source.GetColumnSize() + "",
    						diff.Target.GetColumnSize() + ""
    					});
    				}
    				if (!options.HasSchemaPolicy(16)) {
    					if (Logger != null) {
    						Logger.Log(BaseDataAccess.TertiaryStatus, "", "Skip the column size alteration for column [{0}].", new string[] {
    							diff.Target.GetColumnName()
    						});
    					}
    				} else {
    					try {
    						this.AlterColumnType(table, diff.Target, diff.Source);
    						if (Logger != null) {
    							Logger.Log(BaseDataAccess.LogLevel, "", "The column [{0}] size has been modify from the schema.", new string[] {
    								diff.Source.GetColumnAlias()
    							});
    						}
    						changed = true;
    					} catch (System.Exception ex) {
    						if (Logger != null) {
    							Logger.Log(BaseDataAccess.PrimaryStatus, "", "Unable to modify the column [{0}] size from the schema. {1}", new string[] {
    								diff.Source.GetColumnAlias(),
    								StringUtil.GetExceptionMessage(ex)
    							});
    						}
    						throw ex;
    					}
    				}
    			}
    		}
    		// Only columns with HasSchemaPolicy(4) set are dropped. Dropping sets "changed", so a re-read of
    		// the columns follows it.
    		foreach (ColumnInfo column in match.DroppedColumns) {
    			if (Logger != null) {
    				Logger.Log(BaseDataAccess.LogLevel, "", "Column [{0}] in the cache can't be found from the schema.", new string[] {
    					column.GetColumnName()
    				});
    			}
    			if (!options.HasSchemaPolicy(4)) {
    				if (Logger != null) {
    					Logger.Log(BaseDataAccess.TertiaryStatus, "", "Skip the drop column operation for column [{0}].", new string[] {
    						column.GetColumnName()
    					});
    				}
    			} else {
    				try {
    					this.DropColumn(table, column);
    					changed = true;
    					if (Logger != null) {
    						Logger.Log(BaseDataAccess.LogLevel, "", "The column [{0}] has been drop from the schema.", new string[] {
    							column.GetColumnAlias()
    						});
    					}
    				} catch (System.Exception ex) {
    					if (Logger != null) {
    						Logger.Log(BaseDataAccess.PrimaryStatus, "", "Unable to drop the column [{0}] from the schema. {1}", new string[] {
    							column.GetColumnAlias(),
    							StringUtil.GetExceptionMessage(ex)
    						});
    					}
    					throw ex;
    				}
    			}
    		}
    		return changed;
		}

		///
		 /// <summary>
		 /// Adds the new table column to the target table.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="column">The column information.</param>
		 ///
		protected internal virtual void AddColumn(SqlTable table, ColumnInfo column) {
			if (table == null || column == null) {
				throw new System.Exception("Lack of table name or the column information for adding column.");
			}
			SqlColumnDefinition definition = new SqlColumnDefinition();
			definition.ColumnName = column.GetColumnAlias() == null ? column.GetColumnName() : column.GetColumnAlias();
			definition.DataType = EvdeFen.Sql.SqlUtilities.GetSqlType(column.GetDataType());
			definition.ColumnSize = column.GetColumnSize() + "";
    		definition.Scale = column.GetScale() + "";
    		definition.IsNullable = true;
    		definition.IsKey = column.GetIsKey();
    		definition.IsUnique = false;
    		AddColumnAction action = new AddColumnAction(new SqlCollection<SqlColumnDefinition>() {
    			definition
    		}
    		, false, false);
    		SqlAlterTableStatement statement = new SqlAlterTableStatement(false, (AlterTableAction) action);
    		statement.SetTable(table);
    		SQLQuery query = new SQLQuery(SqlParser.Parse(EvdeFen.Sql.SqlBuilder.CreateBuilder("Sqlite").Build((SqlStatement) statement)), 1);
    		LogQuery(Logger, 4, query.GetQuery(), null);
    		IResultSet result = null;
    		try {
    			result = Context.ExecuteQuery(query, new QueryParameterCollection(), 0);
    		} finally {
    			if (result != null) {
    				try {
    					result.Close();
    				} catch (System.Exception) {
    				}
    			}
    		}
		}

		///
		 /// <summary>
		 /// Changes the data type of the table column.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="column">The column information to modify.</param>
		 /// <param name="newColumn">The new column information.</param>
		 ///
		 protected internal virtual void AlterColumnType(SqlTable table, ColumnInfo column, ColumnInfo newColumn) {
			if (table == null || column == null || newColumn == null) {
				throw new System.Exception("Lack of the table name or the column information for changing column data type or column size or scale.");
			}
			SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
			SqlColumnDefinition definition = new SqlColumnDefinition();
			// The existing cache column name is kept. Only the type, size and scale come from the
			// source column.
			definition.ColumnName = column.GetColumnName();
			definition.DataType = EvdeFen.Sql.SqlUtilities.GetSqlType(newColumn.GetDataType());
			definition.ColumnSize = newColumn.GetColumnSize() + "";
    		definition.Scale = newColumn.GetScale() + "";
    		definitions.Add(definition);
    		AlterColumnAction action = new AlterColumnAction(definitions);
    		SqlAlterTableStatement statement = new SqlAlterTableStatement((EvdeFen.Sql.Dialect) null);
    		statement.SetTable(table);
    		statement.SetAlterTableAction(action);
    		SqlBuilder builder = SqlBuilder.CreateBuilder();
    		builder.SetStatement(statement);
    		SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), 1);
    		LogQuery(Logger, 4, query.GetQuery(), null);
    		IResultSet result = null;
    		try {
    			result = Context.ExecuteQuery(query, new QueryParameterCollection(), 0);
    		} finally {
    			if (result != null) {
    				try {
    					result.Close();
    				} catch (System.Exception) {
    				}
    			}
    		}
		}

		///
		 /// <summary>
		 /// Changes the name of the table column.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="column">The column information to modify.</param>
		 /// <param name="newColumn">The new column information.</param>
		 ///
		 protected internal virtual void RenameColumn(SqlTable table, ColumnInfo column, ColumnInfo newColumn) {
			if (table == null || column == null || newColumn == null) {
				throw new System.Exception("Lack of the table name or the column information for changing column name.");
			}
			SqlGeneralColumn oldName = new SqlGeneralColumn(column.GetColumnName());
			// The new name is the source alias, which MatchColumns matched by name.
			SqlColumn newName = new SqlGeneralColumn(newColumn.GetColumnAlias());
			ReNameColumnAction action = new ReNameColumnAction(oldName, newName);
			SqlAlterTableStatement statement = new SqlAlterTableStatement((EvdeFen.Sql.Dialect) null);
			statement.SetTable(table);
			statement.SetAlterTableAction(action);
			SqlBuilder builder = SqlBuilder.CreateBuilder();
			builder.SetStatement(statement);
			SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), 1);
			// This is the only DDL path that does not log its query.
			IResultSet result = null;
			try {
				result = Context.ExecuteQuery(query, new QueryParameterCollection(), 0);
			} finally {
				if (result != null) {
					try {
						result.Close();
					} catch (System.Exception) {
					}
				}
			}
		}

		///
		 /// <summary>
		 /// Drops the the table column.
		 /// </summary>
		 /// <param name="table">The table reference which represented the target cache table.</param>
		 /// <param name="column">The column information to drop.</param>
		 ///
		 protected internal virtual void DropColumn(SqlTable table, ColumnInfo column) {
			// column is dereferenced before the null checks, so a null column throws a
			// NullReferenceException instead of the message below.
			string columnName = column.GetColumnName();
			if (table == null || StringUtil.IsNullOrEmpty(columnName)) {
				throw new System.Exception("Lack of the table name or the column name for dropping column.");
			}
			SqlColumnDefinition definition = new SqlColumnDefinition();
			SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
			definitions.Add(definition);
			definition.ColumnName = columnName;
			DropColumnAction action = new DropColumnAction(definitions, false);
			SqlAlterTableStatement statement = new SqlAlterTableStatement(false, (AlterTableAction) action);
			statement.SetTable(table);
			SQLQuery query = new SQLQuery(SqlParser.Parse(EvdeFen.Sql.SqlBuilder.CreateBuilder("Sqlite").Build((SqlStatement) statement)), 1);
			LogQuery(Logger, 4, query.GetQuery(), null);
			IResultSet result = null;
			try {
				result = Context.ExecuteQuery(query, new QueryParameterCollection(), 0);
			} finally {
				if (result != null) {
					try {
						result.Close();
					} catch (System.Exception) {
					}
				}
			}
		}

		///
		 /// <summary>
		 /// Determine if the current column is mismatched.
		 /// </summary>
		 /// <param name="current">Current column information.</param>
		 /// <param name="other">New column information.</param>
		 /// <returns>The data type flag if the data types differ, 0 otherwise.</returns>
		 ///
		protected internal virtual int CompareDataType(ColumnInfo current, ColumnInfo other) {
			if (current.GetDataType() != other.GetDataType()) {
				return 2;
			}
			return 0;
		}

		///
		 /// <summary>
		 /// Determine if the length of the current column is larger than the other one.
		 /// </summary>
		 /// <param name="current">Current column information.</param>
		 /// <param name="other">New column information.</param>
		 /// <returns>The size flag if the length of the column is larger, 0 otherwise.</returns>
		 ///
		protected internal virtual int CompareColumnSize(ColumnInfo current, ColumnInfo other) {
			// Size is compared only for data type 16, and only when the source is wider than the
			// cache column. A narrower source never triggers an alter.
			if (current.GetDataType() == 16 && current.GetColumnSize() > other.GetColumnSize()) {
				return 1;
			}
			return 0;
		}

		///
		 /// <summary>
		 /// Determine if the current is mismatched.
		 /// </summary>
		 /// <param name="current">Current column information.</param>
		 /// <param name="other">New column information.</param>
		 /// <param name="ignoreCase">Neglecting case compare flag.</param>
		 /// <returns>The column change information.</returns>
		 ///
		protected internal virtual ColumnDiff CompareColumns(ColumnInfo current, ColumnInfo other, bool ignoreCase) {
			int flags = 0;
			string name = current.GetColumnName();
			string alias = current.GetColumnAlias();
			string otherName = other.GetColumnName();
			// The rename flag is set only when the source's real name matches the cache column but
			// its alias does not. For example, source name "id" with alias "order_id" against
			// cache column "id" gives flag 4.
			if (alias != null && !SqlStatementHelper.StringEquals(alias, otherName, ignoreCase) && SqlStatementHelper.StringEquals(name, otherName, ignoreCase)) {
				flags |= 4;
			}
			flags |= this.CompareDataType(current, other);
			flags |= CompareColumnSize(current, other);
			return new ColumnDiff(current, other, flags);
		}

		///
		 /// <summary>
		 /// Logs the transfer process.
		 /// </summary>
		 /// <param name="level">The log level.</param>
		 /// <param name="category">The log category.</param>
		 /// <param name="message">The message.</param>
		 /// <param name="args">The message arguments.</param>
		 ///
		 protected internal void LogMessage(int level, string category, string message, string[] args) {
			if (Logger != null) {
				Logger.Log(level, category, message, args);
			}
		}

		///
		 /// <summary>
		 /// Build the command parameters with the command.
		 /// </summary>
		 /// <param name="parameters">Query parameter collection.</param>
		 /// <returns>Returns the query parameter string.</returns>
		 ///
		protected internal static string FormatParameters(QueryParameterCollection parameters) {
			TextBuilder builder = new TextBuilder();
    		if (parameters != null) {
    			int index = 1;
    			foreach (EvdeFen.Sql.QueryParameter parameter in parameters) {
    				// Example: a parameter without a name and one named "x" with a null value
    				// gives "p1='5',x='NULL'". The index counts every parameter, named or not.
    				if (builder.Length > 0) {
    					builder.Append(",");
    				}
    				string name = parameter.GetName() == null ? "p" + index : parameter.GetName();
    				string value = parameter.GetValueAsString();
    				if (value == null) {
    					value = "NULL";
    				}
    				builder.Append(name).Append("=").Append("'").Append(value).Append("'");
    				index++;
    			}
    		}
    		return builder.ToString();
		}

		///
		 /// <summary>
		 /// Logs the query.
		 /// </summary>
		 /// <param name="logger">The log stream.</param>
		 /// <param name="level">The log level.</param>
		 /// <param name="query">The parsed query.</param>
		 /// <param name="parameters">The query parameters.</param>
		 ///
		 protected internal static void LogQuery(ILogger logger, int level, SqlParser query, QueryParameterCollection parameters) {
			if (logger != null && query != null) {
				TextBuilder builder = new TextBuilder();
				builder.Append(ResourceMessages.Format("Executing cache query: [{0}]", new object[] {
					query.GetOriginal()
				}));
				string args = FormatParameters(parameters);
				if (!StringUtil.IsNullOrEmpty(args)) {
    				builder.Append(" ").Append(ResourceMessages.Format("Args: [{0}].", new object[] {
    					args
    				}));
    			}
    			logger.Log(level, "", builder.ToString());
			}
		}

		///
		 /// <summary>
		 /// Optimizes the transfer action by comparing the table schema.
		 /// </summary>
		 /// <param name="logger">The log stream.</param>
		 /// <param name="table">The target table reference in the cache.</param>
		 /// <param name="state">The state show if the table has been created or truncated.</param>
		 /// <param name="mode">The import action.</param>
		 /// <returns>The optimized action.</returns>
		 ///
		private static int OptimizeMode(ILogger logger, SqlTable table, SyncState state, int mode) {
			// Insert-or-merge becomes plain insert when the table is known to be empty (just
			// created or truncated) or has no key column to match rows on.
			if (mode == 1 || mode == 2) {
    			if (state.TableCreated || state.Truncated) {
    				return 3;
    			}
    			bool hasKey = false;
    			// CachedColumns must be non-null here, which holds only when SyncColumns ran, in
    			// this call or an earlier call sharing the state.
    			foreach (ColumnInfo column in state.CachedColumns) {
    				if (column.GetIsKey()) {
    					hasKey = true;
    					break;
    				}
    			}
    			if (!hasKey) {
    				if (logger != null) {
    					logger.Log(BaseDataAccess.LogLevel, "Info", "Optimize the action to Insert Only since there's no primary key found in the table '" + table.GetFullName('[', ']'
    					) + "'");

    				}
    				return 3;
    			}
    		}
    		return mode;
		}

		///
		 /// <summary>
		 /// Matches the new and current table columns by column alias or column name.
		 /// </summary>
		 /// <param name="sourceColumns">The result set columns.</param>
		 /// <param name="cacheColumns">The table columns.</param>
		 /// <param name="ignoreCase">Neglecting case compare flag.</param>
		 /// <returns>The matched column information.</returns>
		 ///
		 private MatchResult MatchColumns(ColumnInfo[] sourceColumns, ColumnInfo[] cacheColumns, bool ignoreCase) {
			ItemList<ColumnInfo> newColumns = new ItemList<ColumnInfo>();
			ItemList<ColumnDiff> changedColumns = new ItemList<ColumnDiff>();
			// Each matched cache column is removed, so whatever remains exists only in the cache
			// and is reported as dropped.
			ColumnInfoCollection remaining = new ColumnInfoCollection(cacheColumns);
			foreach (ColumnInfo column in sourceColumns) {
				// The alias is tried first, then the real name. A source column can therefore
				// match a cache column named after either one.
				int index = SqlStatementHelper.FindColumnIndex(cacheColumns, column.GetColumnAlias(), ignoreCase);
				if (index == -1) {
					index = SqlStatementHelper.FindColumnIndex(cacheColumns, column.GetColumnName(), ignoreCase);
				}
				if (index > -1) {
					ColumnInfo match = cacheColumns[index];
					ColumnDiff diff = this.CompareColumns(column, match, ignoreCase);
					remaining.Remove(match);
					if (diff.Flags > 0) {
						changedColumns.Add(diff);
					}
				} else {
					newColumns.Add(column);
				}
			}
			return new MatchResult() {
				NewColumns = newColumns.ToArray(),
				ChangedColumns = changedColumns.ToArray(),
				DroppedColumns = remaining.ToArray()
			};
		}

		///
		 /// <summary>
		 /// Gets the suitable result set writer for the specific bulk transfer action.
		 /// </summary>
		 /// <param name="options">The transfer options.</param>
		 /// <param name="mode">The transfer action.</param>
		 /// <returns><see cref="BulkWriter"/></returns>
		private BulkWriter CreateWriter(ResultOptions options, int mode) {
			if (options.HasAction(2)) {
				switch (options.WriteMode == 0 ? mode : options.WriteMode) {
					case 1:
						return new TempTableBulkWriter(Context, Logger);
					case 2:
						return new UpsertBulkWriter(Context, Logger);
					case 3:
						return new InsertBulkWriter(Context, Logger);
					case 4:
						return new InsertTempTableBulkWriter(Context, Logger);
					default:
						throw new System.Exception("Unable the transfer rows because the 'Bulk Write Mode' is not supported.");
				}
			} else if (options.HasAction(4)) {
				return new DeleteBulkWriter(Context, Logger);
			} else {
				throw new System.Exception("Unable the transfer rows because the 'Bulk Transfer Action' is not supported.");
			}
		}

		///
		 /// <summary>
		 /// Selects the column information.
		 /// </summary>
		 /// <param name="sourceColumns">The result set columns.</param>
		 /// <param name="cacheColumns">The table columns.</param>
		 /// <param name="options">The transfer options.</param>
		 /// <returns>The column information to use for the cache reader.</returns>
		 ///
		 private ColumnInfo[] SelectColumns(ColumnInfo[] sourceColumns, ColumnInfo[] cacheColumns, ResultOptions options) {
			// With no existing table, the writer uses the source structure as is.
			if (cacheColumns == null || cacheColumns.Length == 0) {
				return sourceColumns;
			}
			MatchResult match = MatchColumns(sourceColumns, cacheColumns, options.CaseSensitive);
			// This builds the column view that the writer would see after SyncSchema, without
			// running any DDL. It is used in replace mode, where the table is not altered.
			ColumnInfoCollection columns = new ColumnInfoCollection(cacheColumns);
			foreach (ColumnInfo column in match.NewColumns) {
				if (!options.HasSchemaPolicy(2)) {
					throw ErrorFactory2.Create("", "Unable to cache data. The table schema has been modified.", System.Array.Empty<object>());
				}
				// New columns are appended to the end of the view, so they come after all existing
				// cache columns.
				columns.Add(column);
			}
			foreach (ColumnDiff diff in match.ChangedColumns) {
				if (diff.HasFlag(4)) {
					if (!options.HasSchemaPolicy(8)) {
						continue;
					}
					ColumnInfo target = diff.Target;
					int index = columns.IndexOf(target);
					if (index > -1) {
						// A renamed column's entry takes the cache column's alias as both name and
						// alias.
						columns.SetItem(index, ColumnInfo.CreateFrom(target, target.GetOrdinal(), target.GetCatalogName(), target.GetSchemaName(), target.GetTableName(), target.GetTableAlias(),
							diff.Target.GetColumnAlias(), diff.Target.GetColumnAlias(), target.GetDataType(), target.GetBinaryDataType(), target.GetColumnSize(), target.GetPrecision(),
							target.GetScale(), target.GetIsDbGenerated(), target.GetIsOwnedByDB(), target.GetIsHidden(), target.GetIsNullable(), target.GetIsReadonly(), target.GetIsKey(),
							target.GetIsAutoIncrement(), target.GetDescription(), target.GetReference()));
    				}
    			}
    			if (diff.HasFlag(2)) {
    				if (options.HasSchemaPolicy(32)) {
    					ColumnInfo target = diff.Target;
    					int index = columns.IndexOf(target);
    					if (index > -1) {
    						columns.SetItem(index, ColumnInfo.CreateFrom(target, target.GetOrdinal(), target.GetCatalogName(), target.GetSchemaName(), target.GetTableName(), target.GetTableAlias(),
    							target.GetColumnName(), target.GetColumnAlias(), diff.Source.GetDataType(), diff.Source.GetBinaryDataType(), diff.Source.GetColumnSize(),
    							diff.Source.GetPrecision(), diff.Source.GetScale(), target.GetIsDbGenerated(), target.GetIsOwnedByDB(), target.GetIsHidden(), target.GetIsNullable(),
    							target.GetIsReadonly(), target.GetIsKey(), target.GetIsAutoIncrement(), target.GetDescription(), target.GetReference()));
    					}
    				}
    			} else if (diff.HasFlag(1) && options.HasSchemaPolicy(16)) {
    				ColumnInfo target = diff.Target;
    				int index = columns.IndexOf(target);
    				if (index > -1) {
    					columns.SetItem(index, ColumnInfo.CreateFrom(target, target.GetOrdinal(), target.GetCatalogName(), target.GetSchemaName(), target.GetTableName(), target.GetTableAlias(),
    						target.GetColumnName(), target.GetColumnAlias(), target.GetDataType(), target.GetBinaryDataType(), diff.Source.GetColumnSize(), target.GetPrecision(),
    						target.GetScale(), target.GetIsDbGenerated(), target.GetIsOwnedByDB(), target.GetIsHidden(), target.GetIsNullable(), target.GetIsReadonly(), target.GetIsKey(),
    						target.GetIsAutoIncrement(), target.GetDescription(), target.GetReference()));
    				}
    			}
    		}
    		// Dropped columns leave the view only when dropping is allowed. Otherwise they stay
    		// and receive NULL.
    		foreach (ColumnInfo column in match.DroppedColumns) {
    			if (options.HasSchemaPolicy(4)) {
    				columns.Remove(column);
    			}
    		}
    		return columns.ToArray();
		}

		///
		 /// <summary>
		 /// Result set structure change information class.
		 /// </summary>
		 ///
		internal sealed class MatchResult {
			public ColumnInfo[] NewColumns;
			public ColumnInfo[] DroppedColumns;
			public ColumnDiff[] ChangedColumns;

			public MatchResult() {
			}

		}

		///
		 /// <summary>
		 /// Condition information class.
		 /// </summary>
		 ///
		internal sealed class SyncState {
			/// <summary>
			/// Backup is either a RenameBackup, taken when the table is recreated, or a CopyBackup,
			/// taken before a truncate. Only one is created per state.
			/// </summary>
			public TableBackupBase Backup;
			public ColumnInfo[] CachedColumns;
			public bool TableExists;
			public bool TableCreated;
			public bool Truncated;
			public SyncState() {
    			this.Backup = null;
    			CachedColumns = null;
    			TableExists = false;
    			TableCreated = false;
    			Truncated = false;
    		}
		}
	}
}
