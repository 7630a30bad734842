/*
 * Builds table-level SQL for a RealDbDataAccess connection: create, drop, rename, empty, copy rows
 * between tables, and merge source rows into a target. Most of these methods fill a dialect-less
 * statement object, turn it into text with SqlBuilder, parse that text into an SQLQuery, run it
 * through ExecuteQuery, and close any returned result set in a finally block. MergeTableColumns
 * assembles its statement text by hand from per-column fragments instead. NamesMatch and
 * FindColumnIndex look up a column by name.
 */
using DataAccess;
using EvdeFen.Sql;
using prirolor;
using nsoftware.IPWorksSSH;
using MelmeTro.Formatters;
using System;

namespace DataAccess
{
	/// <summary>
	/// All members are static, so the class keeps no state beyond what its static constructor sets
	/// up.
	/// </summary>
	internal sealed class TableOperations
	{
		/// <summary>
		/// Returns whether two names are equal, delegating to Utilities.EqualIgnoreCase when
		/// caseSensitive is false.
		/// </summary>
		public static bool NamesMatch(string first, string second, bool caseSensitive)
		{
			bool result;
			if (!caseSensitive)
			{
				result = MelmeTro.core.Utilities.EqualIgnoreCase(first, second);
			}
			else if (first == null)
			{
				// In case-sensitive mode two nulls match, and a null first name never matches a
				// non-null second name.
				result = (second == null);
			}
			else
			{
				// string.Equals returns false when second is null, so a non-null first name never
				// matches a null.
				result = first.Equals(second);
			}
			return result;
		}

		/// <summary>
		/// Returns the zero-based position of the first column whose alias, or whose name when it
		/// has no alias, matches the given name, or -1 when nothing matches, including when the
		/// array is empty.
		/// </summary>
		public static int FindColumnIndex(EvdeFen.Sql.ColumnInfo[] columns, string name, bool caseSensitive)
		{
			int result = 0;
			foreach (EvdeFen.Sql.ColumnInfo columnInfo in columns)
			{
				// A non-null alias fully replaces the column name in the lookup. For example, with
				// columns [a aliased x, b], searching "a" gives -1, because position 0 is checked
				// only against x.
				if (columnInfo.GetColumnAlias() != null)
				{
					if (NamesMatch(name, (columnInfo as EvdeFen.Sql.ColumnInfo).GetColumnAlias(), caseSensitive))
					{
						return result;
					}
				}
				else if (NamesMatch(name, columnInfo.GetColumnName(), caseSensitive))
				{
					return result;
				}
				// The counter advances only after a miss, so it equals the position of the column
				// being tested.
				int previous = result;
				result = previous + 1;
			}
			return -1;
		}

		/// <summary>
		/// Issues a create-table statement for the given table with one definition per column, in
		/// array order.
		/// </summary>
		public static void CreateTable(RealDbDataAccess access, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.ColumnInfo[] columns)
		{
			SqlCollection<SqlColumnDefinition> sqlCollection = new SqlCollection<SqlColumnDefinition>();
			for (int i = 0; i < columns.Length; i++)
			{
				SqlColumnDefinition sqlColumndefinition = MelmeTro.core.DataAccessHelper.CreateColumnDefinition(columns[i]);
				// Every column is made nullable whatever the source ColumnInfo says.
				sqlColumndefinition.IsNullable = true;
				sqlCollection.Add(sqlColumndefinition);
			}
			SqlCreateTableStatement statement = new SqlCreateTableStatement((Dialect)null);
			(statement as SqlCreateTableStatement).SetTable(table);
			(statement as SqlCreateTableStatement).SetColumnDefinition(sqlCollection as SqlCollection<SqlColumnDefinition>);
			// This builder comes from an overload with resolved arguments, unlike the other
			// methods, which use the parameterless CreateBuilder.
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder(DaemonDataSourceFactory.ResolveName('w', 5, 1485131748, typeof(MelmeTro.core.IBinaryDataOperation)));
			// Here the statement is passed to Build directly instead of through SetStatement.
			SQLQuery query = new SQLQuery(SqlParser.Parse((sqlBuilder as SqlBuilder).Build(statement as SqlCreateTableStatement)), 1);
			IResultSet resultSet = null;
			try
			{
				resultSet = access.ExecuteQuery(query, new QueryParameterCollection(), 0);
			}
			finally
			{
				// A failure while closing the result set is ignored, so only an exception from
				// ExecuteQuery reaches the caller.
				if (resultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Issues a drop statement for the given table, using the same build, parse, execute and
		/// close sequence as CreateTable.
		/// </summary>
		public static void DropTable(RealDbDataAccess access, EvdeFen.Sql.SqlTable table)
		{
			object statement = new SqlDropStatement((Dialect)null);
			(statement as SqlDropStatement).SetTable(table);
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			(sqlBuilder as SqlBuilder).SetStatement((SqlDropStatement)statement);
			SQLQuery query = new SQLQuery(SqlParser.Parse((sqlBuilder as SqlBuilder).Build()), 1);
			IResultSet resultSet = null;
			try
			{
				resultSet = access.ExecuteQuery(query, new QueryParameterCollection(), 0);
			}
			finally
			{
				if (resultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Renames table to newTable through an alter-table statement that carries a rename action.
		/// </summary>
		public static void RenameTable(RealDbDataAccess access, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlTable newTable)
		{
			object statement = new SqlAlterTableStatement((Dialect)null);
			// Only newTable's name goes into the action, so any catalog or schema set on newTable
			// is not carried over.
			ReNameTableAction action = new ReNameTableAction(new EvdeFen.Sql.SqlTable(newTable.GetName()));
			(statement as SqlAlterTableStatement).SetAlterTableAction(action as ReNameTableAction);
			(statement as SqlAlterTableStatement).SetTable(table);
			object builder = SqlBuilder.CreateBuilder();
			(builder as SqlBuilder).SetStatement((SqlAlterTableStatement)statement);
			SQLQuery query = new SQLQuery(SqlParser.Parse((builder as SqlBuilder).Build()), 1);
			IResultSet resultSet = null;
			try
			{
				resultSet = access.ExecuteQuery(query as SQLQuery, new QueryParameterCollection(), 0);
			}
			finally
			{
				if (resultSet as IResultSet != null)
				{
					try
					{
						((IResultSet)resultSet).Close();
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Issues a delete statement that sets only the table and no condition.
		/// </summary>
		public static void DeleteAllRows(RealDbDataAccess access, EvdeFen.Sql.SqlTable table)
		{
			object statement = new SqlDeleteStatement((Dialect)null);
			(statement as SqlDeleteStatement).SetTable(table);
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			((SqlBuilder)sqlBuilder).SetStatement(statement as SqlDeleteStatement);
			SQLQuery query = new SQLQuery(SqlParser.Parse(((SqlBuilder)sqlBuilder).Build()), 1);
			IResultSet resultSet = null;
			try
			{
				resultSet = access.ExecuteQuery(query, new QueryParameterCollection(), 0);
			}
			finally
			{
				if (resultSet as IResultSet != null)
				{
					try
					{
						((IResultSet)resultSet).Close();
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Copies rows with one insert-select statement, reading the column list from the source
		/// table's catalog, schema and name.
		/// </summary>
		public static void CopyTableData(RealDbDataAccess access, EvdeFen.Sql.SqlTable sourceTable, EvdeFen.Sql.SqlTable targetTable)
		{
			ColumnInfo[] columns = access.GetColumns(sourceTable.GetCatalog(), sourceTable.GetSchema(), sourceTable.GetName());
			SqlCollection<SqlColumn> list = new SqlCollection<SqlColumn>();
			for (int i = 0; i < columns.Length; i++)
			{
				ColumnInfo columnInfo = columns[i];
				// The same column list is used for the select and the insert, so the target needs
				// columns with the same names as the source.
				SqlColumn column = new SqlGeneralColumn((columnInfo as ColumnInfo).GetColumnName());
				list.Add(column);
			}
			SqlSelectStatement statement = new SqlSelectStatement((Dialect)null);
			(statement as SqlSelectStatement).SetColumns(list as SqlCollection<SqlColumn>);
			statement.SetTable(sourceTable);
			SqlInsertStatement sqlInsertStatement = new SqlInsertStatement((Dialect)null);
			(sqlInsertStatement as SqlInsertStatement).SetTable(targetTable);
			(sqlInsertStatement as SqlInsertStatement).SetColumns(list as SqlCollection<SqlColumn>);
			(sqlInsertStatement as SqlInsertStatement).SetSelect(statement as SqlSelectStatement);
			object builder = SqlBuilder.CreateBuilder();
			(builder as SqlBuilder).SetStatement((SqlInsertStatement)sqlInsertStatement);
			SQLQuery query = new SQLQuery(SqlParser.Parse((builder as SqlBuilder).Build()), 1);
			IResultSet resultSet = null;
			try
			{
				resultSet = access.ExecuteQuery(query, new QueryParameterCollection(), 0);
			}
			finally
			{
				if (resultSet as IResultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Builds and runs one statement that pairs target and source rows on column conditions,
		/// using the caller's column array rather than reading columns from the database.
		/// </summary>
		public static void MergeTableColumns(RealDbDataAccess access, EvdeFen.Sql.SqlTable sourceTable, EvdeFen.Sql.ColumnInfo[] columns, EvdeFen.Sql.SqlTable targetTable)
		{
			string sourceName = access.BuildTableName(sourceTable);
			// Two fixed prefixes tag each column reference as belonging to the source side or the
			// target side of the statement.
			string sourcePrefix = MelmeTro.core.ConnectionOption.DecodeString(15, 1116021751, 7);
			string targetName = access.BuildTableName(targetTable);
			string targetPrefix = ResponseParser.DecodeStringAlternate(0, 333518492, '\t');
			MelmeTro.core.j2cs.ByteBuffer keyConditions = new MelmeTro.core.j2cs.ByteBuffer();
			MelmeTro.core.j2cs.ByteBuffer valueConditions = new MelmeTro.core.j2cs.ByteBuffer();
			MelmeTro.core.j2cs.ByteBuffer updateList = new MelmeTro.core.j2cs.ByteBuffer();
			MelmeTro.core.j2cs.ByteBuffer insertColumns = new MelmeTro.core.j2cs.ByteBuffer();
			MelmeTro.core.j2cs.ByteBuffer insertValues = new MelmeTro.core.j2cs.ByteBuffer();
			foreach (ColumnInfo columnInfo in columns)
			{
				// The quoted name is used for both sides, so columnName and quotedName always hold
				// the same value.
				string quotedName = access.QuoteColumnName(columnInfo.GetColumnName());
				string columnName = quotedName;
				// Key columns go into keyConditions and all other columns into valueConditions,
				// each as a target-prefixed and source-prefixed pair.
				if (columnInfo.GetIsKey())
				{
					// Each list gets a separator only once it already holds text, so no list
					// starts with a separator.
					if (keyConditions.Length > 0)
					{
						keyConditions.Append(ResponseParser.DecodeStringAlternate(6, 333520879, '['));
					}
					keyConditions.Append(targetPrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnBinder.ႷႨႣ), 0, 1094158638)).Append(columnName);
					keyConditions.Append(ResponseParser.DecodeStringAlternate(0, 333513747, '('));
					keyConditions.Append(sourcePrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryState), 0, 1094158638)).Append(quotedName);
				}
				else
				{
					if (valueConditions.Length > 0)
					{
						valueConditions.Append(ResponseParser.DecodeStringAlternate(6, 333520879, 'N'));
					}
					valueConditions.Append(targetPrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConcatFlattenNormalizer), 8, 1094158630)).Append(columnName);
					valueConditions.Append(ResponseParser.DecodeStringAlternate(5, 333513750, 'Ù'));
					valueConditions.Append(sourcePrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ITypedNode), 5, 1094158635)).Append(quotedName);
				}
				// Every column, key or not, is added to the update list and to both insert lists.
				// With columns id (key), name and qty, that gives one key pair, two value pairs,
				// three update pairs, three insert names and three source values.
				if (updateList.Length > 0)
				{
					updateList.Append(ResponseParser.DecodeStringAlternate(2, 333517660, 'Ø'));
				}
				updateList.Append(targetPrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.CommandBehaviors), 1, 1094158639)).Append(columnName);
				updateList.Append(ResponseParser.DecodeStringAlternate(4, 333513751, '¯'));
				updateList.Append(sourcePrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.Sys.Internal.Public.RasBase), 1, 1094158639)).Append(quotedName);
				if (insertColumns.Length > 0)
				{
					insertColumns.Append(ResponseParser.DecodeStringAlternate(2, 333517660, 'æ'));
				}
				insertColumns.Append(columnName);
				if (insertValues.Length > 0)
				{
					insertValues.Append(ResponseParser.DecodeStringAlternate(6, 333517656, 'Û'));
				}
				insertValues.Append(sourcePrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxDlOpen), 4, 1094158634)).Append(quotedName);
			}
			MelmeTro.core.j2cs.ByteBuffer statementText = new MelmeTro.core.j2cs.ByteBuffer();
			// Matching uses the key conditions when at least one column is a key, and falls back
			// to comparing every non-key column otherwise.
			statementText.Append(MelmeTro.core.ConnectionOption.DecodeString(0, 1116021081, 7)).Append(targetName).Append(StringResolver.DecodeString(0L, null, 994151623, 8)).Append(targetPrefix).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3AutoExtList), 5, 1094172151)).Append(ReturnValueCommand.DecodeTableEntry(1079453761, 3, 6, 0L)).Append(sourceName).Append(StringResolver.DecodeString(3L, null, 994151630, 1)).Append(sourcePrefix).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '¶', 278969148)).Append(keyConditions.Length > 0 ? keyConditions : valueConditions).Append(MelmeTro.core.ConnectionOption.DecodeString(12, 1116023039, 5)).Append(ReturnValueCommand.DecodeTableEntry(1079459801, 21, 7, 3L)).Append(ReturnValueCommand.DecodeTableEntry(1079459835, 23, 8, 12L)).Append(updateList).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(FileLocator), 8, 1094172128)).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyValueEntry), 7, 1094172048)).Append(insertColumns).Append(MelmeTro.core.ConnectionOption.DecodeString(2, 1116023034, 0)).Append(MelmeTro.Formatters.toitalic.Ⴃ(991554658, 'u', 3)).Append(insertValues).Append(StringResolver.DecodeString(7L, null, 994151622, 0));
			// The assembled buffer goes through ValueConverter.GetValueOr before SqlParser.Parse
			// turns it into the query.
			SQLQuery query = new SQLQuery(SqlParser.Parse(ValueConverter.GetValueOr<object>(statementText, 338, 'ť')), 1);
			IResultSet resultSet = null;
			try
			{
				resultSet = access.ExecuteQuery(query, new QueryParameterCollection(), 0);
			}
			finally
			{
				if (resultSet as IResultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception ex)
					{
					}
				}
			}
		}

		/// <summary>
		/// Runs once, before the class is first used, and registers the resolver through
		/// QueryNormalizer2.
		/// </summary>
		static TableOperations()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns the current-culture, case-insensitive comparer only when the two arguments XOR
		/// to 89, and null otherwise.
		/// </summary>
		internal static StringComparer GetComparer(short first, short second)
		{
			// For example, first 0 and second 89 give 0 ^ 89 = 89, and 89 - 89 = 0, so the
			// comparer is returned.
			if ((first ^ second) - 89 == 0)
			{
				return StringComparer.CurrentCultureIgnoreCase;
			}
			return null;
		}
	}
}
