/*
 * Holds a table's catalog, schema and table names, plus a helper that tests whether a directory
 * exists.
 */
namespace EvdeFen.Sql {
    public class SqlTableMeta {
        public string CatalogName;
        public string SchemaName;
        public string TableName;

        public SqlTableMeta() {
        }

        internal static bool DirectoryExists<T0>(T0 path, char b, char c) where T0 : class {
            // The path must be a string at runtime, or the cast throws InvalidCastException.
            return System.IO.Directory.Exists((string)(object)path);
        }
    }
}
