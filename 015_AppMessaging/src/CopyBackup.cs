/*
 * Backs up a table by copying its rows into a separate backup table, and restores it by emptying
 * the original and copying the rows back. The State field from TableBackupBase gates each step.
 * Backup runs only from OriginalState and Restore only from BackedUpState, so a repeated call does
 * nothing.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed class CopyBackup : TableBackupBase
	{
		public CopyBackup(BaseDataAccess connection, ILogger logger) : base(connection, logger) { }

		public override void Backup(SqlTable table)
		{
			if (!HasState(OriginalState))
			{
				return;
			}
			SqlTable backupTable = TableBackupBase.CreateBackupTable(table);
			try
			{
				// The returned table replaces the computed one. A failure here is logged and
				// rethrown with State still OriginalState.
				backupTable = Connection.CreateTempTable(table, backupTable, true);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to create the backup table of the '{0}' for backup. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex)
					});
				}
				throw ex;
			}
			try
			{
				SqlStatementHelper.CopyTableRows(Connection, table, backupTable);
				// State moves only after the copy succeeds, so after a failed copy Restore does
				// nothing.
				State = BackedUpState;
			}
			catch (Exception ex2)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to merge the original table '{0}' to the backup table for backup. Error: {1}", new string[2]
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
				SqlStatementHelper.DeleteAllRows(Connection, table);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to clear rows of the original table '{0}'. Error: {1}", new string[2]
					{
						table.GetFullName(),
						StringUtil.GetExceptionMessage(ex)
					});
				}
				throw ex;
			}
			SqlTable backupTable = TableBackupBase.CreateBackupTable(table);
			try
			{
				SqlStatementHelper.CopyTableRows(Connection, backupTable, table);
				// DropBackupTable runs before State is reset because it returns early unless State
				// is still BackedUpState.
				DropBackupTable(table);
				State = OriginalState;
			}
			catch (Exception ex2)
			{
				if (Logger != null)
				{
					Logger.Log(2, "", "Unable to merge the backup table back to the original table '{0}' for restoration. Error: {1}", new string[2]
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
