/*
 * Holds the connection, logger and State shared by the backup strategies. It also supplies the
 * backup table name and a DropBackupTable step that returns State to OriginalState.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal abstract class TableBackupBase
	{
		public static readonly int OriginalState = 1;

		public static readonly int BackedUpState = 2;

		protected internal BaseDataAccess Connection;

		protected internal ILogger Logger;

		protected internal int State;

		public abstract void Backup(SqlTable table);
		public abstract void Restore(SqlTable table);
		public TableBackupBase(BaseDataAccess connection, ILogger logger)
		{
			Connection = connection;
			Logger = logger;
			State = OriginalState;
		}

		public void DropBackupTable(SqlTable table)
		{
			if (!HasState(BackedUpState))
			{
				return;
			}
			SqlTable sqlTable = CreateBackupTable(table);
			try
			{
				SqlStatementHelper.DropTable(Connection, sqlTable);
				// On a failed drop, State stays BackedUpState and the error is only logged.
				State = OriginalState;
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to drop the backup table of '{0}'. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex)
					});
				}
			}
		}

		public bool HasState(int state)
		{
			// The states are single bits. With State 2, HasState(2) gives 2 & 2 = 2, which is
			// true, and HasState(1) gives 1 & 2 = 0, which is false.
			return (state & State) > 0;
		}

		protected internal static SqlTable CreateBackupTable(SqlTable table)
		{
			return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName() + "(evdefen_backup_table)");
		}
	}
}
