/*
 * Keeps the table's original rows across a write, with CurrentFlags tracking which step is due.
 * OnBeforeWrite acts only in DefaultMode: it creates the temporary table, copies the rows into it,
 * keeps it in savedTable and switches to SwappedMode. OnAfterWrite acts only in SwappedMode and
 * switches back to DefaultMode once the rows are restored. Each failure is logged when a logger
 * exists and then rethrown.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Before a write, copies the table's rows into a temporary table.
	/// After the write, clears the table and copies the saved rows back.
	/// </summary>
	internal sealed class TemporaryTableHandler : BulkWriterBase
	{
		/// <summary>
		/// Set only after a successful copy; OnAfterWrite reads it as the source of the rows to
		/// restore.
		/// </summary>
		private SqlTable savedTable;

		public TemporaryTableHandler(prirolor.RealDbDataAccess parent, ILogger logger)
			: base(parent, logger)
		{ }

		public override void OnBeforeWrite(SqlTable table)
		{
			if (!HasFlag(DefaultMode))
			{
				return;
			}
			SqlTable clone = (SqlTable)CloneTable(table);
			try
			{
				clone = DataAccess.CreateTemporaryTable(table, clone, true);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, ResponseParser.DecodeStringAlternate(2, 333513040, 'á'), nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675253794), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
				throw;
			}
			try
			{
				TableOperations.CopyTableData(DataAccess, table, clone);
				savedTable = clone;
				// Runs only after both creation and copy succeed, so a failure leaves DefaultMode
				// and the next OnAfterWrite returns at once.
				CurrentFlags = SwappedMode;
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, ResponseParser.DecodeStringAlternate(4, 333513046, 'é'), MelmeTro.Formatters.toitalic.DecodeString(991554590, 'ß', 5), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
				throw;
			}
		}

		public override void OnAfterWrite(SqlTable table)
		{
			if (!HasFlag(SwappedMode))
			{
				return;
			}
			try
			{
				// If this throws, the mode stays SwappedMode and savedTable is kept.
				TableOperations.DeleteAllRows(DataAccess, table);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, ResponseParser.DecodeStringAlternate(8, 333513050, 'Ì'), ResponseParser.DecodeStringAlternate(6, 333520479, 'è'), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
				throw;
			}
			SqlTable clone = savedTable;
			try
			{
				TableOperations.CopyTableData(DataAccess, clone, table);
				ExecuteForTable(table);
				// Reached only after copy-back and ExecuteForTable succeed; on failure the mode
				// stays SwappedMode.
				CurrentFlags = DefaultMode;
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, ResponseParser.DecodeStringAlternate(5, 333513047, 'õ'), StringResolver.DecodeString(10L, null, 994151382, 7), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
				throw;
			}
		}

		/// <summary>
		/// Runs once before the type is first used.
		/// </summary>
		static TemporaryTableHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
