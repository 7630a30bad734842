/*
 * Builds a DaemonDataSource2 by copying into a new registry the data source of each database in
 * the layered model that has one, then passing the registry, name and logger along. A separate
 * static helper returns either a symmetric algorithm's block size or the number it was given.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using MelmeTro.core;

namespace DataAccess {
    internal sealed partial class DaemonDataSourceFactory : MelmeTro.core.IDaemonDSFactory {

        private readonly LayeredDataModel accounts;

        private readonly IDaemonLogger logger;

        public DaemonDataSourceFactory(LayeredDataModel accounts, IDaemonLogger logger) {
            this.accounts = accounts;
            this.logger = logger;
        }

        /// <summary>
        /// A pass-through source over the daemon's own databases: those that already have a data
        /// source are registered with it here, later ones through IDataSourceBinder.
        /// </summary>
        public DaemonDataSource CreateDataSource(string name, string driver, string connectionString, string mode) {
            DataSourceRegistry registry = new DataSourceRegistry();
            foreach (string database in accounts.ListDatabases()) {
                DbInfoBase info = accounts.GetDatabase(database);
                // Databases with no info, or no data source yet, are skipped rather than
                // registered.
                if (info != null && info.GetDataSource() != null) {
                    registry.Register(database, info.GetDataSource());
                }
            }
            return new DaemonDataSource2(registry, name, logger);
        }

        internal static int GetBlockPadding<T>(T algorithm, short a, int b) where T : System.Security.Cryptography.SymmetricAlgorithm {
            // True only when b ^ a equals 64: a = 0, b = 64 returns BlockSize, while a = 1, b = 64
            // (xor 65) returns 64.
            if ((b ^ a) - 64 == 0) {
                return algorithm.BlockSize;
            }

            return b;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct DecodeCache {
            internal TreeNode3 Entries;
        }
    }
}
