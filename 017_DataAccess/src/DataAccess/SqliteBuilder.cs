/*
 * Builds SQL using the SQLite rebuild options but passes no dialect object to the base builder. It
 * also holds a guarded helper that reads a URI scheme, plus two small holders for a logger and for
 * event handlers.
 */
namespace DataAccess
{
    internal sealed class SqliteBuilder : global::EvdeFen.Sql.SqlBuilder
    {
        /// <summary>
        /// Null is passed as the dialect, so only the cloned SQLite options configure this builder.
        /// </summary>
        public SqliteBuilder() : base(null)
        {
            SetBuildOptions(global::EvdeFen.Sql.RebuildOptions.SQLite.Clone());
        }

        public override string GetDialect()
        {
            return
                (string)
                    global::DataAccess.DaemonDataSourceFactory.ResolveName('>', 0, 1485131745, typeof (Sha256))
                ;
        }

        public override global::EvdeFen.Sql.SqlBuilder Clone()
        {
            // Like the other builders, Clone constructs a new default instance instead of copying
            // current options.
            return new SqliteBuilder() as global::EvdeFen.Sql.SqlBuilder;
        }

        static SqliteBuilder()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }

        internal static string GetUriScheme<T0>(T0 uri, short key, int check) where T0 : global::System.Uri
        {
            // The scheme is returned only when check XOR key equals 88. For example, key 8 with
            // check 80 gives 88 and passes, and other pairings return null.
            if ((check ^ key) - 88 != 0)
            {
                return null;
            }

            return uri.Scheme;
        }

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct LoggerState
        {
            /// <summary>
            /// Holds a name together with the logger it refers to.
            /// </summary>
            internal string Name;

            internal global::nsoftware.core.ICMSLogger Logger;
        }

        internal sealed class EventSink
        {
            internal global::nsoftware.IPWorks.IEODataEvents Events;
        }
    }
}
