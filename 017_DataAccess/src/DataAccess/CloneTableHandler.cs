/*
 * Keeps a table's existing data aside during a bulk write by renaming the table to its clone's
 * name, then drops the written table and renames the clone back. The two overrides share
 * CurrentFlags. OnBeforeWrite acts only in DefaultMode and ends in SwappedMode. OnAfterWrite acts
 * only in SwappedMode and ends in DefaultMode, so it must follow OnBeforeWrite.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Before a write, renames the table under the name of its clone so the
	/// original data is kept aside. After the write, drops the written table
	/// and renames the clone back.
	/// </summary>
	internal sealed class CloneTableHandler : BulkWriterBase
	{
		public CloneTableHandler(prirolor.RealDbDataAccess parent, ILogger logger)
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
				// Clears the clone name so the rename below has a free target; a failure here is
				// only logged and the rename still runs.
				TableOperations.DropTable(DataAccess, clone);
			}
			catch (Exception ex)
			{
				// A missing backup table is not an error; only log it.
				if (Logger != null)
				{
					Logger.Log(LogLevel.WARNING, ResponseParser.DecodeStringAlternate(7, 333513045, 'N'), MelmeTro.Formatters.toitalic.DecodeString(991554764, 'ý', 0), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
			}
			try
			{
				TableOperations.RenameTable(DataAccess, table, clone);
				// Set only after the rename succeeds, so a failed rename keeps DefaultMode and
				// OnAfterWrite skips the restore.
				CurrentFlags = SwappedMode;
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, ResponseParser.DecodeStringAlternate(3, 333513041, ']'), ResponseParser.DecodeStringFromTable(8, 851954798, 'H'), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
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
				// If this drop fails, the flags stay SwappedMode, so a later OnAfterWrite call
				// tries the drop again.
				TableOperations.DropTable(DataAccess, table);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.WARNING, ResponseParser.DecodeStringAlternate(8, 333513050, 'ó'), ResponseParser.DecodeStringAlternate(5, 333520788, '\u0007'), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
				throw;
			}
			SqlTable clone = (SqlTable)CloneTable(table);
			try
			{
				TableOperations.RenameTable(DataAccess, clone, table);
				CurrentFlags = DefaultMode;
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, ResponseParser.DecodeStringAlternate(8, 333513050, '?'), ResponseParser.DecodeStringFromTable(6, 851954734, 'î'), new string[] { table.GetFullName(), Utilities.GetExceptionMessage(ex) });
				}
				throw;
			}
		}

		static CloneTableHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
