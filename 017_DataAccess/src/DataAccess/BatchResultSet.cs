/*
 * Exposes the rows of many SQL statements as one forward-only result set by splitting the
 * statements into a linked chain of batches and running each batch only when reading reaches it.
 * The constructor builds the chain, and Absolute(-1) or EnsureMetadata must then point the set at
 * the head before Next can return any row. Next walks rows within the current batch and then
 * advances along the chain, clearing the rows of each batch it leaves. All batches share one set
 * of key hashes, so a row whose key columns hash the same as an earlier row's is dropped, even
 * when that row is in another batch.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using execmodel;

namespace DataAccess
{
	internal sealed class BatchResultSet : EvdeFen.Sql.IResultSet
	{
		/// <summary>
		/// Shared by every instance and read only while statements are added in the constructor; -1
		/// means a batch has no size limit.
		/// </summary>
		public static int BatchLimit;
		/// <summary>
		/// Shared by every instance; when set, FillRows runs statements through the extended
		/// accessor instead of ExecutePart.
		/// </summary>
		public static bool IsDraining = false;
		private BatchCursor head;
		/// <summary>
		/// Stays null until EnsureMetadata runs, so Next returns false before that call.
		/// </summary>
		private BatchCursor current;
		private DatabaseHelper.ColumnMetadata columnMetadata;

		public BatchResultSet(MelmeTro.core.j2cs.JavaArrayList<SqlQueryStatement> statements,
		  IDataAccess dataAccess, IDataAccessExt dataAccessExt, QueryParameterCollection parameters, int queryOption, ICompilationResult compilation)
		{
			this.columnMetadata.Count = 1;
			this.columnMetadata.ExcludedOrdinals = new HashSet<int>();
			this.head = new BatchCursor(dataAccess, dataAccessExt, parameters, queryOption, compilation);
			BatchCursor cursor = this.head;
			// Each batch takes statements until TryAddStatement refuses one; a new batch is then
			// linked after it. With BatchLimit 10 and 25 statements, the chain holds 10, 10 and 5.
			foreach (SqlQueryStatement statement in statements)
			{
				if (! cursor.TryAddStatement((SqlQueryStatement)statement))
				{
					cursor = cursor.SetNext(new BatchCursor(dataAccess, dataAccessExt, parameters, queryOption, compilation));
					cursor.TryAddStatement((SqlQueryStatement)statement);
				}
			}
		} ////BatchResultSet

		/// <summary>
		/// Batches are read forward only, so stepping back is never possible.
		/// </summary>
		public bool Previous()
		{
			bool result = false;
			return result;
		} ////Previous

		public bool Next()
		{
			while (this.current != null)
			{
				if (this.current.MoveNextRow())
				{
					return true;
				}
				// The current batch has no more rows; move to the next one and fill it, or stop at
				// the end of the chain.
				if (!this.AdvanceCursor())
				{
					return false;
				}
			}
			return false;
		} ////Next

		public bool Absolute(int row)
		{
			bool result;
			// Only -1 is handled, and it rewinds to the first batch and loads its rows and
			// metadata.
			if (row == -1)
			{
				result = this.EnsureMetadata();
			}
			else
			{
				result = false;
			}
			return result;
		} ////Absolute

		public void Close()
		{
			columnMetadata.ExcludedOrdinals.Clear();
			// Only the rows are cleared; a batch that returned no rows stays marked exhausted and
			// will not run its statements again.
			for (BatchCursor cursor = head; cursor != null; cursor = cursor.GetNext())
			{
				cursor.ResetBatch();
			} ////for
		} ////Close

		public ColumnInfo[] GetMetadata()
		{
			// The columns come from the head batch once it has run. While they are null nothing is
			// cached, so a later call tries again.
			if (columnMetadata.Columns == null)
			{
				columnMetadata.Columns = head.GetColumns();
			}
			return columnMetadata.Columns;
		} ////GetMetadata

		public object GetValue(int column)
		{
			return current.GetValueAtColumn(column);
		} ////GetValue

		public object GetValue(int column, int type)
		{
			return current.GetValueAt(column, type);
		} ////GetValue

		public int GetColumnCount()
		{
			// This is 0 until GetMetadata has cached the columns.
			return columnMetadata.Columns == null ? 0 : columnMetadata.Columns.Length;
		} ////GetColumnCount

		public int GetRowsAffected()
		{
			int count = 0;

			for (BatchCursor cursor = this.head; cursor != null; cursor = cursor.GetNext())
			{
				// Each batch adds its count, so the result is the total across batches.
				// Batches already advanced past have had their rows cleared.
				count += cursor.GetRowCount();
			} ////for
			return count;
		} ////GetRowsAffected

		public void AddNextPageWatcher(INextPageWatcher pageWatcher)
		{
			// The watcher is handed to every batch in the chain.
			for (BatchCursor watcher = head; watcher != null; watcher = watcher.GetNext())
			{
				watcher.AddPageWatcher(pageWatcher);
			} ////for
		} ////AddNextPageWatcher

		public bool EnsureMetadata()
		{
			bool result=false;

			current = head;
			if (current != null)
			{
				// Filling the head batch also sets its columns, which GetMetadata reads next.
				// Reset always returns true, so this succeeds whenever head is set.
				if (current.Reset(columnMetadata.ExcludedOrdinals))
				{
					this.GetMetadata();
					result = true;
				}
			}
			return result;
		} ////EnsureMetadata

		public bool AdvanceCursor()
		{
			bool result = false;

			if (current != null)
			{
				// The rows of the batch being left are dropped, so only the current batch holds
				// rows in memory.
				current.ClearRows();
				current = current.PeekNext();
			} ////if

			if (current != null)
			{
				// This runs the next batch's statements, unless it already holds rows or is
				// exhausted, and rewinds its row index.
				result = current.Reset(columnMetadata.ExcludedOrdinals);
			} ////if
			return result;
		} ////AdvanceCursor

		static BatchResultSet()
		{
			BatchLimit = 10;
			IsDraining = false;
		} ////static BatchResultSet

		internal sealed class BatchCursor
		{
			private MelmeTro.core.j2cs.JavaArrayList<SqlQueryStatement> statements;
			private MelmeTro.core.j2cs.JavaArrayList<object[]> rows;
			private bool exhausted;
			private QueryParameterCollection parameters;
			private int queryOption;
			private ColumnInfo[] columns;
			private BatchCursor next;
			/// <summary>
			/// Attempts serves as the row index into rows; -1 means no row has been read yet.
			/// </summary>
			private ResolveException.ExecutionContext context;

			public BatchCursor(IDataAccess dataAccess, IDataAccessExt dataAccessExt, QueryParameterCollection parameters, int queryOption, execmodel.ICompilationResult compilation)
			{
				this.context = new ResolveException.ExecutionContext();
				this.statements = new MelmeTro.core.j2cs.JavaArrayList<SqlQueryStatement>();
				this.rows = new MelmeTro.core.j2cs.JavaArrayList<object[]>();
				this.exhausted = false;
				this.context.Attempts = -1;
				this.context.Accessor = (IDataAccessExt)dataAccessExt;
				this.context.DataAccess = dataAccess;
				this.parameters = parameters;
				this.queryOption = queryOption;
				this.context.Compilation = compilation;
				next = null;
			} ////BatchCursor

			private void FillRows(System.Collections.Generic.HashSet<int> seenKeys)
			{
				int part = 0;

				// Statements run at most once per fill; an exhausted batch returned nothing and is
				// skipped.
				if (this.rows.Size() > 0 || this.exhausted)
				{
					return;
				}

				foreach (SqlQueryStatement statement in this.statements)
				{
					IResultSet dt;

					if (BatchResultSet.IsDraining)
					{
						dt = context.Accessor.ExecuteQueryStatement(statement, parameters, queryOption, context.Compilation.GetCorrelationMap(), null);
					}
					else
					{
						dt = this.ExecutePart(statement, part++);
					}
					try
					{
						// Column metadata comes only from the first statement's result; later
						// statements are read using the same column count.
						if (columns == null)
						{
							columns = dt.GetMetadata();
							if (execmodel.ExecModel.ToTrace)
							{
								MelmeTro.core.j2cs.ByteBuffer keyNames = new MelmeTro.core.j2cs.ByteBuffer();
								int f = 0;
								while( f < columns.Length )
								{
									if (columns[f].GetIsKey())
									{
										if (keyNames.Length > 0)
										{
											// A separator is added between key column names.
											keyNames.Append(ResponseParser.DecodeStringFromTable(8, 851951770, '0'));
										}
										keyNames.Append(columns[f].GetColumnName());
									} ////if
									++f;
								} ////while

								if (keyNames.Length > 0)
								{
									System.Console.WriteLine("------- " + keyNames + " -------");
								}
								else
								{
									System.Console.WriteLine(ReturnValueCommand.DecodeTableEntry(1079493544, 2, 2, 0L));
								}
							} ////if
						} ////if

						// The key columns are hashed with h = 31 * h + hash, starting at 1. One
						// key with hash 5 gives 36. A null key adds 0, and int overflow wraps.
						while (dt.Next())
						{
							object[] objArray = new object[columns.Length];
							int h = 1;
							for(int f2 = 0; f2 < columns.Length; f2++)
							{
								object obj = dt.GetValue(f2);

								objArray[f2] = obj;

								if (columns[f2].GetIsKey())
								{
									h = 31 * h + (obj == null ? 0 : obj.GetHashCode());
								} ////if
							} ////for

							// An h of 1 means there are no key columns, so the row is always kept
							// without a duplicate check.
							if (h == 1)
							{
								rows.Add((object[])objArray);
							}
							else if (seenKeys.Contains(h))
							{
							}
							else
							{
								rows.Add((object[])objArray);
								seenKeys.Add(h);
							} ////if
						} ////while
					} ////try
					finally
					{
						// Each result is closed even when reading it throws.
						dt.Close();
					} ////finally
				} ////foreach

				// A batch that yields no rows is marked so that later fills skip it.
				this.exhausted = rows.Size() == 0;
			} ////FillRows

			private IResultSet ExecutePart(SqlQueryStatement statement, int part)
			{
				object result;

				if (execmodel.ExecModel.ToTrace)
				{
					// The part number is used only in this trace line.
					System.Console.WriteLine("Part: " + part + "\t" + statement);
				} ////if

				result = this.context.DataAccess.ExecuteQuery(new SQLQuery(new EvdeFen.Sql.SqlParser((SqlStatement)statement), 1, null, null), this.parameters, this.queryOption);
				////새 sql 문장을 정해진 데이터베이스에 대하여 실행한후 결과셋을 반환함
				return (IResultSet)result;
			} ////ExecutePart

			public void ClearRows()
			{
				rows.Clear();
			} ////ClearRows

			public BatchCursor SetNext(BatchCursor cursor)
			{
				next = cursor;
				return next;
			} ////SetNext

			public BatchCursor GetNext()
			{
				return next;
			} ////GetNext

			public bool TryAddStatement(SqlQueryStatement statement)
			{
				bool result;
				// With BatchLimit 10, a batch accepts its 10th statement and refuses its 11th.
				if (BatchResultSet.BatchLimit == -1 || statements.Size() < BatchResultSet.BatchLimit)
				{
					statements.Add(statement);
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			} ////TryAddStatement

			public bool Reset(System.Collections.Generic.HashSet<int> seenKeys)
			{
				bool result;

				this.FillRows(seenKeys);

				this.context.Attempts = -1;
				result = true;
				return result;
			} ////Reset

			public bool MoveNextRow()
			{
				bool result;

				// With 3 rows, Attempts goes from -1 to 0, 1 and 2, and the fourth call returns
				// false.
				if (this.context.Attempts + 1 < rows.Size())
				{
					this.context.Attempts++;
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			} ////MoveNextRow

			public void ResetBatch()
			{
				this.ClearRows();
			} ////ResetBatch

			public ColumnInfo[] GetColumns()
			{
				return columns;
			} ////GetColumns

			public void AddPageWatcher(INextPageWatcher pageWatcher) { ; }

			public object GetValueAtColumn(int column)
			{
				object result = null;
				// Past the last row, null is returned instead of a value.
				if (context.Attempts >= rows.Size())
				{
					result = null;
				}
				else
				{
					result = rows.Get((int)(context.Attempts))[column];
				} ////if
				return result;
			} ////GetValueAtColumn

			public object GetValueAt(int column, int type)
			{
				// The type argument is not used; the stored object is returned as read.
				return this.GetValueAtColumn(column);
			} ////GetValueAt

			public int GetRowCount()
			{
				return rows.Size();
			} ////GetRowCount

			public BatchCursor PeekNext()
			{
				// Gives the same linked batch as GetNext.
				return next;
			} ////PeekNext
		} ////BatchCursor
	} ////BatchResultSet
} ////DataAccess
