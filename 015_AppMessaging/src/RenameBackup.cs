/*
 * Backs up a table by renaming it to its backup name and restores it by renaming the backup back,
 * so no rows are copied. As in the other backup classes, State decides whether each call does
 * anything, and it changes only after the rename succeeds.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class RenameBackup : TableBackupBase
	{
		public RenameBackup(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

		public override void Backup(SqlTable table)
		{
			if (!HasState(OriginalState))
			{
				return;
			}
			SqlTable sqlTable = CreateBackupTable(table);
			try
			{
				// Any backup table under the same name is dropped first. A failure is logged at
				// level 5 and ignored, since the table may not exist.
				SqlStatementHelper.DropTable(Connection, sqlTable);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(5, "", "Unable to drop the table '{0}' for backup. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex)
					});
				}
			}
			try
			{
				SqlStatementHelper.RenameTable(Connection, table, sqlTable);
				// If the rename throws, State stays OriginalState, so a later Restore does
				// nothing.
				State = BackedUpState;
			}
			catch (Exception ex2)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to rename the table '{0}' for backup. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex2)
					});
				}
				throw ex2;
			}
		}

		public override void Restore(SqlTable table)
		{
			if (!HasState(BackedUpState))
			{
				return;
			}
			try
			{
				// A failed drop is only logged since the table may not exist; the rename below
				// then brings the backup back.
				SqlStatementHelper.DropTable(Connection, table);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(5, "", "Unable to drop the table '{0}' for restoration. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex)
					});
				}
			}
			SqlTable backupTable = TableBackupBase.CreateBackupTable(table);
			try
			{
				// On failure State stays BackedUpState, so Restore can be called again.
				SqlStatementHelper.RenameTable(Connection, backupTable, table);
				State = OriginalState;
			}
			catch (Exception ex2)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to rename the backup table back to the table '{0}' for restoration. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex2)
					});
				}
				throw ex2;
			}
		}
	}
}
