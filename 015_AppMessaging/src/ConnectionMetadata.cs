/*
 * Fetches a table's column metadata by passing the catalog, schema and table name to the
 * connection supplied at construction.
 */
namespace App.Messaging {
	using System;
	using EvdeFen.Sql;

	/// <summary>
	/// Table metadata retriever.
	/// </summary>
	internal sealed class ConnectionMetadata : IDataMetadata
	{
		private IDataConnection connection;

		public ConnectionMetadata(IDataConnection connection)
		{
			this.connection = connection;
		}

		public ColumnInfo[] GetTableMetadata(String catalog, String schema, String tableName)
		{
			// The connection's result is returned as is, with no filtering or caching here.
			return connection.GetColumns(catalog, schema, tableName);
		}

	}
}
