using System;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// What the statements, the query preparer's connection wrapper and the gateway's procedures ask
	/// of the engine's connection, each as 015's ConnectionBase or its metadata cache answers it.
	/// </summary>
	internal abstract partial class EvdeFenConnection
	{
		/// <summary>
		/// The table's columns read with the given options (the listing CollectColumns makes).
		/// </summary>
		internal ColumnInfo[] GetColumnInfo(string catalog, string schema, string table, DataAccess.ProviderOptions2 options)
		{
			return CollectColumns(catalog, schema, table, options);
		}

		/// <summary>
		/// The provider's extension of the given type (options, data types, functions, bulk info
		/// columns, capabilities); null when none is loaded.
		/// </summary>
		internal object GetExtension(Type type)
		{
			object[] loaded = { extensions.ProviderOptionsExtension, extensions.DataTypeExtension, extensions.FunctionResolver,
				extensions.ExternalBulkInfoColumns, extensions.CustomizedCapabilities };
			foreach (object extension in loaded)
				if (extension != null && type.IsInstanceOfType(extension))
					return extension;
			return null;
		}

		/// <summary>
		/// Drops every cached metadata list, as 015's RESET SCHEMA does (CachingDataAccess.ResetCache).
		/// </summary>
		internal void ResetMetaCache()
		{
			App.Messaging.CachingDataAccess.ResetCache();
		}

		/// <summary>
		/// Drops the table's cached columns in the chain's metadata cache (015's
		/// CachingDataAccess.StoreMetadata), so the next listing asks the source.
		/// </summary>
		internal void ResetMetaCacheTable(string catalog, string schema, string table)
		{
			for (IDataAccess access = BuildDataAccess(); access != null; access = access.GetNext())
			{
				if (access is App.Messaging.CachingDataAccess)
				{
					((App.Messaging.CachingDataAccess)access).StoreMetadata(App.Messaging.CachingDataAccess.MetadataKind.Columns, catalog, schema, table);
					return;
				}
			}
		}

		/// <summary>
		/// The DML operations the source runs as batches (each statement looks for its own): none
		/// unless the provider supports bulk mode (015's IsBulkModeSupport, as its batch executor and
		/// adapter read it), else its DML capabilities, all that SupportsDml knows when it lists none.
		/// </summary>
		internal string[] GetBatchCapabilities(SqlStatement statement)
		{
			if (!GetDbOptionAsBoolean(DbOptions.IsBulkModeSupport, false))
				return new string[0];
			string[] capabilities = GetDbOption().DMLCapabilities;
			return capabilities ?? new string[] { "INSERT", "UPDATE", "DELETE", "UPSERT", "MERGE" };
		}
	}
}
