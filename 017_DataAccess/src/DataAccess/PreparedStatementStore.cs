/*
 * Creates, finds and removes prepared statements by numeric id. Create builds one parameter
 * definition per statement parameter, all with type code 253. It builds column definitions only
 * for SELECT statements, then stores the entry under a lock on the table. Find and Remove check
 * whether the key exists under that same lock.
 */
using System.Collections;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
using MySQL.Core;

namespace DataAccess
{
	internal sealed class PreparedStatementStore
	{
		private JavaHashtable<long, PreparedStatement> statements;

		private int lastId;

		public PreparedStatementStore()
		{
			lastId = 0;
			statements = new JavaHashtable<long, PreparedStatement>();
		}

		public PreparedStatement Create(SqlStatementInfo paramSqlStatementInfo, int paramInt)
		{
			PreparedStatement prepared = new PreparedStatement();
			prepared.Id = NextId();
			prepared.Statement = paramSqlStatementInfo;
			// This parameter count sizes both Parameters and Values, so they always have the same
			// length.
			int i = paramSqlStatementInfo.GetStatement().GetParameterList().Size();
			prepared.Parameters = new ColumnDefinition[i];
			for (int j = 0; j < i; j++)
			{
				prepared.Parameters[j] = new ColumnDefinition(ResponseParser.DecodeStringAlternate(8, 333513050, '¼'),
					ResponseParser.DecodeStringAlternate(6, 333513044, 'g'),
					ResponseParser.DecodeStringAlternate(3, 333513041, 'Ì'),
					ReturnValueCommand.DecodeTableEntry(1079453050, 3, 1, 14L),
					ResponseParser.DecodeStringAlternate(0, 333513042, '\u001D'),
					paramInt, 0, 253, 128, 0);
			}
			prepared.Values = new object[i];
			ISqlCloneable sqlCloneable = paramSqlStatementInfo.GetStatement();
			object obj2 = ((SqlStatement)sqlCloneable).GetColumns();
			int k;
			// Any statement that is not a SELECT gets an empty Columns array.
			if (sqlCloneable is SqlSelectStatement)
				k = ((SqlCollection<SqlColumn>)obj2).Size();
			else
				k = 0;
			prepared.Columns = new ColumnDefinition[k];
			for (int j = 0; j < k; j++)
			{
				SqlColumn sqlColumn = (SqlColumn)((SqlCollection<SqlColumn>)obj2).Get(j);
				prepared.Columns[j] = new ColumnDefinition(ResponseParser.DecodeStringAlternate(3, 333513041, 't'),
					sqlColumn.GetTableName(),
					sqlColumn.GetTableName(),
					sqlColumn.GetColumnName(),
					sqlColumn.GetAlias(),
					paramInt, 0, 253, 0, 0);
			}
			// Entries are published only after they are fully built, so Find never returns a
			// half-filled statement.
			lock (statements)
			{
				statements.Put(prepared.Id, prepared);
			}
			return prepared;
		}

		public void Remove(long paramLong)
		{
			lock (statements)
			{
				// An unknown id is ignored rather than treated as an error.
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(statements, paramLong, 199, 213))
				{
					statements.Remove(paramLong);
				}
			}
		}

		public PreparedStatement Find(long paramLong)
		{
			// Stays null when the id is absent, so callers must check for null.
			PreparedStatement result = null;
			lock (statements)
			{
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(statements, paramLong, 580, 598))
				{
					result = statements.Get(paramLong);
				}
			}
			return result;
		}

		/// <summary>
		/// Ids count up from 1 to 999999. The call after 999999 resets to 0 and returns 0, then
		/// counting starts again at 1. After wraparound, a new id can equal one that is still
		/// stored.
		/// </summary>
		private long NextId()
		{
			if (lastId < 999999)
			{
				lastId = lastId + 1;
			}
			else
			{
				lastId = 0;
			}
			return lastId;
		}
		
		static PreparedStatementStore()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
