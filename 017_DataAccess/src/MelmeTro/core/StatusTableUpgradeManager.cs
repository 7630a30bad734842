using System;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
	/// <summary>
	///     This class provides tracking for status table and upgrade if necessary.
	/// </summary>
	/// <remarks>
	/// The status table layout is matched against the known versions, the first of which is the current one.
	/// An outdated table is renamed to a temporary name, its pending entry is replicated and then
	/// written to a status table of the current layout.
	/// </remarks>
	public class StatusTableUpgradeManager
	{
		private static string LegacyStatus = "Status";
		private static string TempStatus = "TempStatus";

		private static UpgradeStep[] versions = new UpgradeStep[] { new SqlTableCache(), new ReplicationTable(), new StatusTableCache(), new CacheTable() };
		private EvdeFenConnection conn;

		private EvdeFen.Sql.IDataAccess dataAccess;

		private SqlTable tableMetadata;

		private SqlTable cacheMetadata;

		private CacheOptions options;

		/// <summary>
		/// Create status table manager with a table to upgrade.
		/// </summary>
		/// <param name="conn">The data connection of the target database.</param>
		/// <param name="dataAccess">The data access to perform data copy.</param>
		/// <param name="options">The cache options provides additional instructions for upgrade process.</param>
		internal StatusTableUpgradeManager(EvdeFenConnection conn, EvdeFen.Sql.IDataAccess dataAccess, CacheOptions options)
		{
			this.conn = conn;
			this.options = options;
			this.dataAccess = dataAccess;
			string catalog = conn.GetCacheCatalogName();
			string schema = conn.GetCacheSchemaName();
			tableMetadata = new SqlTable(catalog, schema, LegacyStatus);
			cacheMetadata = new SqlTable(catalog, schema, TempStatus);
		}

		/// <summary>
		/// Upgrade for replicating status only.
		/// </summary>
		/// <param name="stmt">The replicate statement.</param>
		/// <param name="sourceKey">The source key of the data</param>
		/// <param name="destinationKey">The destination key of the data</param>
		/// <returns>1 if a status entry has been written, otherwise 0.</returns>
		public int Upgrade(SqlReplicateStatement stmt, string sourceKey, string destinationKey)
		{
			int result = 0;
			// The live table is examined first; only a table whose layout is outdated is moved
			// aside, so a current table is never renamed.
			UpgradeStep currentProcessor = GetProcessor(tableMetadata);
			UpgradeStep sourceProcessor;
			if (currentProcessor != null && !currentProcessor.IsCurrent())
			{
				// A temporary table left by an earlier run would block the rename, so it is
				// finished and its binding dropped first.
				sourceProcessor = GetProcessor(cacheMetadata);
				if (sourceProcessor != null)
				{
					sourceProcessor.Finish();
					sourceProcessor = null;
				}
				try
				{
					sourceProcessor = MoveToTempTable(currentProcessor);
					// Null here tells ApplyEntry to create a new table of the current layout,
					// since the outdated one now lives under the temporary name.
					currentProcessor = null;
				}
				catch (Exception exc)
				{
					throw new Exception("Failed to upgrade status table with specific logic", exc);
				}
			}
			else
			{
				// With no outdated table, an entry can still be pending in a temporary table left
				// by an earlier run; with neither, nothing is written and 0 is returned.
				sourceProcessor = GetProcessor(cacheMetadata);
				if (sourceProcessor == null)
				{
					return result;
				}
			}
			ExpressionContext statusUnit;
			try
			{
				statusUnit = sourceProcessor.Replicate(stmt, sourceKey, destinationKey);
			}
			catch (Exception db)
			{
				throw new Exception("Failed to insert a new row into Status_18_1 table", db);
			}
			// A missing entry in the moved table means nothing to carry over, so 0 is returned and
			// no new table is created.
			if (statusUnit == null)
			{
				return result;
			}
			try
			{
				result = ApplyEntry(currentProcessor, statusUnit, stmt, sourceKey, destinationKey);
			}
			catch (Exception de)
			{
				throw new Exception("Failed to refresh status table entry.", de);
			}
			return result;
		}

		/// <summary>
		/// Requires an outdated bound table; the rename must happen before binding, because the
		/// returned step reads from the temporary name.
		/// </summary>
		private UpgradeStep MoveToTempTable(UpgradeStep previous)
		{
			if (previous == null)
			{
				throw new Exception(MelmeTro.Formatters.toitalic.DecodeString(991534200, 'â', 8));
			}
			if (previous.IsCurrent())
			{
				throw new Exception(ConnectionOption.DecodeString(12, 1116040249, 2));
			}
			App.Messaging.SqlStatementHelper.RenameTable(dataAccess, this.tableMetadata, cacheMetadata);
			return previous.Bind(conn, dataAccess, cacheMetadata, options);
		}

		/// <summary>
		/// Check whether the managed status table exists with an outdated layout.
		/// </summary>
		/// <returns>True if the table exists and its layout is not the current one.</returns>
		public bool NeedToUpgrade()
		{
			UpgradeStep result = GetProcessor(tableMetadata);
			// A missing or unrecognised table yields null from GetProcessor and counts as not
			// needing an upgrade.
			return result != null ? !result.IsCurrent() : false;
		}

		internal static UpgradeStep GetFirstStep()
		{
			// The first entry of the versions array is treated as the current layout, so the
			// newest version must stay at index zero.
			return versions[0];
		}

		/// <summary>
		///     Fetches the columns of the specified table and binds the first matching version to it.
		/// </summary>
		/// <returns>The bound version, or null if the table is missing or no version matches.</returns>
		private UpgradeStep GetProcessor(SqlTable table)
		{
			ColumnInfo[] metadata = null;
			try
			{
				// Any failure reading the columns, such as a missing table, is treated as "no
				// table" rather than raised.
				metadata = dataAccess.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
			}
			catch (Exception)
			{
				return null;
			}

			UpgradeStep processor;
			int i = 0;
			while (true)
			{
				if (i >= versions.Length) break;
				processor = versions[i];

				// Versions are tried in array order and the first match wins, so layouts with
				// overlapping columns depend on this order.
				if (processor.ColumnsMatch(metadata))
				{
					return processor.Bind(conn, dataAccess, table, options);
				}

				i = i + 1;
			}
			return null;
		}

		/// <summary>Writes the replicated entry to the status table of the current layout.</summary>
		/// <param name="currentProcessor">The current status table, or null to create it.</param>
		/// <param name="statusUnit">The replicated entry.</param>
		/// <param name="stmt">The replicate statement.</param>
		/// <param name="sourceKey">The source key of the data</param>
		/// <param name="destinationKey">The destination key of the data</param>
		/// <returns>Always 1.</returns>
		private int ApplyEntry(UpgradeStep currentProcessor, ExpressionContext statusUnit, SqlReplicateStatement stmt, string sourceKey, string destinationKey)
		{
			if (currentProcessor == null)
			{
				// The status table is bound under its usual name and Begin is called before Apply,
				// which it needs to set the table up.
				currentProcessor = GetFirstStep().Bind(conn, dataAccess, tableMetadata, options);
				currentProcessor.Begin();
				currentProcessor.Apply(statusUnit);
			}
			else
			{
				if (!currentProcessor.IsCurrent())
				{
					throw new Exception("Complete Source ellashio that is supposed to have run before this step");
				}
				// An existing entry for the same keys is reverted first, so that applying the
				// carried entry does not leave two entries.
				if (currentProcessor.Replicate(stmt, sourceKey, destinationKey) != null)
				{
					currentProcessor.Revert(statusUnit);
				}
				currentProcessor.Apply(statusUnit);
			}
			return 1;
		}
	}
}
