/*
 * Turns a replication request into per-table steps: the shared base step maps cache options onto
 * bulk-write settings and walks time windows through its nested job class. The table step loads a
 * source table's columns on Reset and builds a select over the qualified table. It also finds a
 * time-check column lazily, falling back to the shared generalColumn. The cached variant only
 * stores a schema-named table and a given statement.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal sealed partial class ReplicateStatement : EvdeFenStatement
	{
		internal abstract partial class JoinStep
		{
			private void ApplyBulkWriteOptions(BulkWriteOptions writeOptions)
			{
				// Options is read once into a local and cast to CacheOptions at each use, so every
				// setting below comes from the same options object.
				object cacheOptions = this.Options;

				writeOptions.Actions = BulkWriteAction.CREATETABLE;
				// DROP is added only when DropExisting is set, and any set flag allows table and
				// column creation. With neither flag set, the schema is left untouched (NONE).
				if(((CacheOptions)cacheOptions).AlterSchema && ((CacheOptions)cacheOptions).DropExisting)
				{
					writeOptions.SchemaPolicy = BulkWritePolicy.CREATETABLE | BulkWritePolicy.DROP | BulkWritePolicy.CREATECOLUMN | BulkWritePolicy.ALTER;
				}
				else if(((CacheOptions)cacheOptions).AlterSchema && !((CacheOptions)cacheOptions).DropExisting)
				{
					writeOptions.SchemaPolicy = BulkWritePolicy.CREATETABLE | BulkWritePolicy.CREATECOLUMN | BulkWritePolicy.ALTER;
				}
				else if(!((CacheOptions)cacheOptions).AlterSchema && ((CacheOptions)cacheOptions).DropExisting)
				{
					writeOptions.SchemaPolicy = BulkWritePolicy.CREATETABLE | BulkWritePolicy.DROP | BulkWritePolicy.CREATECOLUMN | BulkWritePolicy.ALTER;
				}
				else
				{
					writeOptions.SchemaPolicy = BulkWritePolicy.NONE;
				}

				writeOptions.DataPolicy = BulkWritePolicy.INSERT;
				// Rows are always inserted, and TRUNCATE is added only when the table is not also
				// being dropped.
				if(((CacheOptions)cacheOptions).WithTruncate && !((CacheOptions)cacheOptions).DropExisting)
				{
					writeOptions.DataPolicy |= BulkWritePolicy.TRUNCATE;
				}

				if((cacheOptions as CacheOptions).AutoTruncateStrings)
				{
					writeOptions.DataPolicy |= BulkWritePolicy.TRUNCATE_COLDEFSIZE;
				}

				if((cacheOptions as CacheOptions).ReplaceInvalidDatesWithNull)
				{
					writeOptions.DataPolicy |= BulkWritePolicy.NULLIFONVERFLOW;
				}

				// Uppercase wins if both identifier-case flags are set; with neither, names are
				// stored as given.
				if((cacheOptions as CacheOptions).StoresUppercaseIdentifiers)
				{
					writeOptions.StoreIdentifierCase = CaseType.UPPER;
				}
				else if((cacheOptions as CacheOptions).StoresLowercaseIdentifiers)
				{
					writeOptions.StoreIdentifierCase = CaseType.LOWER;
				}
				else
				{
					writeOptions.StoreIdentifierCase = CaseType.UNCHANGED;
				}

				// Each entry matching the compared name ORs in the same DATA_PRECISION flag, so
				// duplicates or mixed case change nothing, and a null list adds no flag.
				if((cacheOptions as CacheOptions).TreatWarningAsError != null)
				{
					for(int i = 0; i < (cacheOptions as CacheOptions).TreatWarningAsError.Length; i++)
					{
						if(Utilities.EqualIgnoreCase((cacheOptions as CacheOptions).TreatWarningAsError[i], ConnectionOption.DecodeString(9, 1116034892, 8)))
						{
							writeOptions.TreatWarningAsError |= BulkWriteWarnOption.DATA_PRECISION;
						}
					}
				}

				writeOptions.BackupPolicy = ((CacheOptions)cacheOptions).DisableBackup ? BulkBackupPolicy.BACKUP_OFF : BulkBackupPolicy.BACKUP_ON;
				writeOptions.BatchSize = (cacheOptions as CacheOptions).BatchSize;
				writeOptions.CaseSensitive = false;
				writeOptions.ColumnNameMaxSize = (cacheOptions as CacheOptions).ColumnNameMaxSize;
				writeOptions.CommandTimeout = (cacheOptions as CacheOptions).CommandTimeout;
				writeOptions.EnableTransaction = true;
				writeOptions.IncrementalMode = true;
				writeOptions.LongTextSize = (cacheOptions as CacheOptions).LongTextSize;
				writeOptions.BytesPerCharacter = ((CacheOptions)cacheOptions).BytesPerCharacter;
				// The object cast makes this a reference comparison, so TimeCheckColumn is null
				// only when GetColumn returned the shared generalColumn instance, i.e. no
				// configured time-check column matched.
				writeOptions.TimeCheckColumn = (object)this.GetColumn() == global::DataAccess.ReplicateStatement.generalColumn ? null : this.GetColumn().GetColumnName();
				writeOptions.TransactionSize = (cacheOptions as CacheOptions).TransactionSize;
				writeOptions.QueryID = null;
				writeOptions.SkipVowels = !((CacheOptions)cacheOptions).ColumnNameIncludeVowels;
				writeOptions.TempTableSuffix = (cacheOptions as CacheOptions).TempTableSuffix;
				writeOptions.MergeAlways = (cacheOptions as CacheOptions).MergeAlways;
				writeOptions.CustomizedDatetimeFormat = (cacheOptions as CacheOptions).CustomizedDatetimeFormat;
				writeOptions.Culture = (cacheOptions as CacheOptions).Culture;
				writeOptions.StoreGMTDateTime = ((CacheOptions)cacheOptions).StoreGMTDateTime;
			}

			/// <summary>
			/// Null or empty input, or both flags false, returns str unchanged; replaceWithEmpty
			/// takes precedence over checkWhiteSpace.
			/// </summary>
			private string FormatName(string str, bool replaceWithEmpty, bool checkWhiteSpace)
			{
				if(!Utilities.IsNullOrEmpty(str))
				{
					if(replaceWithEmpty)
					{
						str = InfoConsts.ToUpperText<string>(str, 865, '͘');
					}
					else if(checkWhiteSpace)
					{
						str = StringConverter2.ToLowerOrFullPath<string>(str, 'ɗ', 'ɍ');
					}
				}

				return str;
			}

			/// <summary>
			/// Holds one replication time window (start, end) and the comparisons used at each
			/// bound, advancing the window as ShouldReplicate is called.
			/// </summary>
			internal sealed class ReplicateJob
			{
				private ReplicateStatement.JoinStep owner;

				public MIRORELDateTime startTime;
				public MIRORELDateTime endTime;
				public ComparisonType startComparison;
				public ComparisonType endComparison;

				/// <summary>
				/// If the owner rejects ts, both times stay null and ShouldReplicate will return
				/// false.
				/// </summary>
				public ReplicateJob(ReplicateStatement.JoinStep base_replFormatter, MIRORELDateTime ts)
				{
					this.owner = base_replFormatter;

					// Pull date range.
					startComparison = ComparisonType.BIGGER;
					// Default window is exclusive at the start and inclusive at the end, so
					// consecutive windows sharing a boundary do not select that instant twice.
					endComparison = ComparisonType.SMALLER_EQUAL;

					if(base_replFormatter.ShouldReplicate(ts))
					{
						startTime = ts;

						// With no timestamp given, the start becomes inclusive and is resolved
						// from the owner's start date, then from the column date.
						if(startTime == null)
						{
							startComparison = ComparisonType.BIGGER_EQUAL;
							startTime = base_replFormatter.Owner.ResolveStartDate(base_replFormatter);
						}

						if(startTime == null)
						{
							startTime = base_replFormatter.Owner.ResolveColumnDate(base_replFormatter);
						}

						// endTime is set only once a start exists; a null start leaves endTime
						// null, which stops the job.
						if(startTime != null)
						{
							endTime = base_replFormatter.Owner.OffsetDate(startTime, base_replFormatter.Options.GetReplicateIntervalInMinutes());
						}
					}
				}

				/// <summary>
				/// Calling this changes the window when it returns true with a file-mover end time,
				/// so it must be called exactly once per step the caller wants.
				/// </summary>
				public bool ShouldReplicate()
				{
					bool ret;

					if(endTime != null)
					{
						// With no file-mover end time there is no upper limit: the answer is true
						// and the window is not moved.
						if(this.owner.Owner.fileMover.EndTime != null)
						{
							// Only while the current end is earlier than the limit does the window
							// slide: the old end becomes an exclusive start and a new end is
							// offset by the interval.
							if(endTime.CompareTo(this.owner.Owner.fileMover.EndTime) < 0)
							{
								startTime = endTime;
								if(startTime != null)
								{
									startComparison = ComparisonType.BIGGER;
									endTime = this.owner.Owner.OffsetDate(startTime, this.owner.Options.GetReplicateIntervalInMinutes());
								}

								ret = true;
							}
							else
							{
								ret = false;
							}
						}
						else
						{
							ret = true;
						}
					}
					else
					{
						ret = false;
					}

					return ret;
				}
			}
		}

		internal sealed class TableReplicateItem : JoinStep
		{
			private SqlSelectStatement selectStatement;
			private truncate.ReplicateColumns columnHolder = new truncate.ReplicateColumns();

			/// <summary>
			/// The replicate statement has no dialect and takes its options and column definitions
			/// from the outer query's replicate clause.
			/// </summary>
			public TableReplicateItem(ReplicateStatement outer_EvdeFenStatement, SqlTable tar_dbTable) : base(outer_EvdeFenStatement, tar_dbTable)
			{
				this.ReplicateStatement = new SqlReplicateStatement((Dialect) null);
				this.ReplicateStatement.SetTable(tar_dbTable);
				this.ReplicateStatement.SetOptions(outer_EvdeFenStatement.GetQuery().GetReplicate().GetOptions());
				this.ReplicateStatement.SetColumnDefinitions(outer_EvdeFenStatement.GetQuery().GetReplicate().GetColumnDefinitions());
			}

			/// <summary>
			/// Reloads the source table's columns and rebuilds the column list, select statement
			/// and landing table; base.Reset is called only after these are in place.
			/// </summary>
			public override void Reset()
			{
				IExtraInfo columnInfo;
				this.columnHolder.Columns = (ColumnCollection) this.Owner.GetTableColumns(this.SourceTable);
				this.TargetTable = this.QualifyTable(this.SourceTable);
				this.ColumnList = new SqlCollection<SqlColumn>();

				object objarr = this.columnHolder.Columns.ToArray();
				for(int i = 0; i < (objarr as ColumnInfo[]).Length; i++)
				{
					columnInfo = (objarr as ColumnInfo[])[i];
					// Columns whose extra-info flag reads true are skipped; a missing value
					// defaults to false and keeps the column.
					bool ignoreColumn = Utilities.GetValueAsBool((columnInfo as ColumnInfo).GetExtraInfo(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675257722)), false);
					if(ignoreColumn) continue;
					this.ColumnList.Add(this.QualifyColumn(new SqlGeneralColumn(this.QualifyTable(this.SourceTable), (columnInfo as ColumnInfo).GetColumnName())));
				}

				this.selectStatement = new SqlSelectStatement((Dialect) null);
				this.selectStatement.SetTable(this.TargetTable);
				this.selectStatement.SetColumns(this.ColumnList);
				this.Table = this.NormalizeTable(new SqlTable(this.SourceTable.GetName()));
				base.Reset();
			}

			/// <summary>
			/// Removes the first column whose name matches case-insensitively; an unknown name does
			/// nothing.
			/// </summary>
			public override void ApplyName(string columnName)
			{
				SqlExpression colExpr = FindColumn(columnName);
				if(colExpr as SqlColumn != null)
					ColumnList.Remove((SqlColumn) colExpr);
			}

			public override SqlTable GetTable3()
			{
				return this.TargetTable as SqlTable;
			}

			public override SqlStatement GetStatement()
			{
				return this.selectStatement;
			}

			public override SqlTable GetTargetTable() // Target, landing table.
			{
				return this.Table as SqlTable;
			}

			/// <summary>
			/// The key column is chosen once and cached in KeyColumn; the generalColumn fallback is
			/// non-null, so the provider is never queried again after the first call.
			/// </summary>
			public override SqlColumn GetColumn()
			{
				if(KeyColumn == null)
				{
					string[] timeCheckColumns = App.Messaging.ProviderHelper.GetReplicationCheckColumns((IDataConnection) Owner._dataConnection, SourceTable, Owner.logger);

					// Use first timecheck column in table config which is equal to joined configuration.
					foreach(string colName in timeCheckColumns)
					{
						// Matching uses columnHolder.Columns, so Reset must have loaded the
						// table's columns first or no configured column can match.
						if(this.GetColumns2(null).Exists(colName))
						{
							KeyColumn = new EvdeFen.Sql.SqlGeneralColumn(colName as string);
							break;
						}
					}

					if(KeyColumn == null) KeyColumn = global::DataAccess.ReplicateStatement.generalColumn;
				}

				return this.KeyColumn;
			}

			/// <summary>
			/// tableName is ignored.
			/// </summary>
			protected override ColumnCollection GetColumns2(SqlTable tableName)
			{
				// same collection as the replication columns.
				return (ColumnCollection) columnHolder.Columns;
			}

			/// <summary>
			/// Linear scan of ColumnList; returns null when no name matches.
			/// </summary>
			private SqlColumn FindColumn(string colName)
			{
				foreach(SqlColumn col in ColumnList)
				{
					if(Utilities.EqualIgnoreCase(colName, col.GetColumnName()))
					{
						return col;
					}
				}

				return null;
			}
		}

		internal sealed partial class CachedTableReplicateItem : JoinStep
		{
			private JavaHashtable<string, ColumnCollection> columnCache;

			/// <summary>
			/// The base table is built from the schema name alone, and the given statement is kept
			/// as this step's Statement.
			/// </summary>
			public CachedTableReplicateItem(ReplicateStatement outer_EvdeFenStatement, string tar_schema, SqlStatement tar_object) : base(outer_EvdeFenStatement, new SqlTable(tar_schema))
			{
				this.Statement = tar_object;
			}
		}
	}
}
