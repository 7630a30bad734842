/*
 * Adapts a data connection to IDataMetadata by passing column lookups straight to it, and also
 * offers a guarded helper that returns an ADO.NET provider factory.
 */
namespace DataAccess
{
    using System.Data.Common;

    internal sealed class MetadataProvider : global::EvdeFen.Sql.IDataMetadata
    {
        private readonly global::EvdeFen.Sql.IDataConnection connection;

        public MetadataProvider(global::EvdeFen.Sql.IDataConnection conn)
        {
            connection = conn;
        }

        public global::EvdeFen.Sql.ColumnInfo[] GetTableMetadata(string catalog, string schema, string tableName)
        {
            // The connection's column result is cast to ColumnInfo[].
            return
                (global::EvdeFen.Sql.ColumnInfo[])
                    connection.GetColumns(catalog, schema, tableName)
                ;
        }

        static MetadataProvider()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }

        internal static global::System.Data.Common.DbProviderFactory GetProviderFactory<T0>(T0 providerName, short key, int check) where T0 : class
        {
            // A factory is returned only when key XOR check equals 31. For example, key 0 with
            // check 31 passes, and any other pairing returns null.
            if ((key ^ check) - 31 != 0)
            {
                return null;
            }

            // A providerName that is not a string becomes null through the as cast before it
            // reaches GetFactory.
            return global::System.Data.Common.DbProviderFactories.GetFactory(providerName as string);
        }
    }
}
