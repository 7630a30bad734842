/*
 * Lazily creates and holds a connection's cache resources: a SQLite query cache, a SQLite cache
 * file under the configured cache location, and a batch data access, with the SQLite connections
 * made through one DataAccessManager. Each getter builds its resource on first use and returns the
 * same instance afterwards. DisposeConnections disconnects whichever resources exist. A
 * fingerprint string combines the connection string with hash codes of non-string property values.
 */
namespace App.Messaging {
	using System;


	internal partial class QueryCacheManager {

		private ConnectionBase connection;
		public string CacheFileName = "cache.db";

		public QueryCacheManager(ConnectionBase connection) {
			this.connection = connection;
		}

		private static object syncLock = ConnectionBase.SyncRoot;

		public void Initialize() {
		}

		/*
		 * Close all db connection 
		 */
		public void DisposeConnections() {
			// Each disconnect is wrapped on its own so one failure does not stop the rest; the
			// final DisconnectAll is not wrapped.
			if (queryCache != null) {
				try {
					queryCache.GetConnection().Disconnect();
				} catch (Exception) {
				}
			}

			if (cacheFile != null) {
				try {
					// GetConnection first runs the stale-file check, which can delete the file and
					// reconnect before this disconnect.
					cacheFile.GetConnection().Disconnect();
				} catch (Exception) {
				}
			}

			if (batchDataAccess != null) {
				try {
					batchDataAccess.ClearTableCache();
				} catch (Exception) {
				}
			}

			if (dataAccessManager != null) {
				dataAccessManager.DisconnectAll();
			}
		}

		private int revision = -1;


		public void RefreshFingerprint(bool force) {
			// The fingerprint starts empty, so nothing happens until a call with force true; after
			// that every call rebuilds it. Non-string property values add ";name=hash", e.g. an
			// int property Timeout of 30 adds ";Timeout=30".
			if (force || !StringUtil.IsNullOrEmpty(fingerprint)) {
				string newKey = connection.BuildConnectionString(true);
				using (ItemEnumerator2<string> var = connection.ListConnectionPropertyNames().Iterate()) {
					while (var.MoveNext()) {
						string name = var.s;
						object value = connection.GetPropertyValue(name);
						if (!(value is string)) {
							newKey = newKey + ";" + name + "=" + value.GetHashCode();
						}
					}
				}

				fingerprint = newKey;
			}
		}

		private string fingerprint = "";

		public int GetRevision() {
			return revision;
		}

		private ExpiringQueryCache queryCache;

		/// <summary>
		/// Created only when createIfNull is true; an empty QueryCacheLocation gives an in-memory
		/// database, otherwise the location is prefixed with "//" inside a "data source=file:"
		/// connection string.
		/// </summary>
		public ExpiringQueryCache GetQueryCache(bool createIfNull) {
			if (queryCache == null && createIfNull) {
				string fileName = connection.GetConnectionProperty("QueryCacheLocation");
				if (StringUtil.IsNullOrEmpty(fileName)) {
					fileName = ":memory:";
				} else {
					fileName = "//" + fileName;
				}

				BaseDataAccess conn = OpenConnection("Community.CsharpSqlite.SQLiteClient.SqliteConnection", "data source=file:" + fileName);

				conn.Connect();
				ExpiringQueryCache qhc = new ExpiringQueryCache();
				qhc.SetConnection(conn);
				queryCache = qhc;
			}
			return queryCache;
		}

		private CacheFile cacheFile;


		public CacheFile GetCacheFile() {
			if (cacheFile == null) {
				string fileName = GetCacheLocation();
				BaseDataAccess nc = OpenConnection("Community.CsharpSqlite.SQLiteClient.SqliteConnection", "data source=file:" + fileName);

				CacheFile fsc = new CacheFile(fileName);
				// The stale check runs before connecting and with no connection to cycle, so an
				// old file is deleted before the new connection opens it.
				fsc.PurgeIfStale(null, fileName);
				nc.Connect();
				fsc.SetConnection(nc);
				cacheFile = fsc;
			}
			return cacheFile;
		}

		private BatchDataAccess batchDataAccess;

		public BatchDataAccess GetDataAccess() {
			if (batchDataAccess == null) {
				batchDataAccess = new BatchDataAccess(connection, null);
			}

			return batchDataAccess;
		}

		private DataAccessManager dataAccessManager;


		private DataAccessManager GetDataAccessManager() {
			if (dataAccessManager == null) {
				dataAccessManager = new DataAccessManager(connection);
			}

			return dataAccessManager;
		}


		/// <summary>
		/// Puts the provider name and connection string into a property map and lets the shared
		/// DataAccessManager create the data access; the caller still has to Connect.
		/// </summary>
		private BaseDataAccess OpenConnection(string providerName, string connString) {
			PropertyMap connDetails = new PropertyMap();

			connDetails.Put("providername", providerName);
			connDetails.Put("connectionstring", connString);

			return (BaseDataAccess) GetDataAccessManager().CreateDataAccess(providerName, connDetails);
		}

		/*
		 * Retrieve cache location from connection properties
		 * then make sure the directory exists
		 */
		private string GetCacheLocation() {
			string cacheFullPath = connection.GetConnectionProperty("cachelocation");

			// Validate the input file path
			cacheFullPath = ConnectionBase.ResolveLocation(cacheFullPath);

			//Check to see if path exists
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(cacheFullPath);
			// A directory that cannot be created surfaces as a CacheException carrying the system
			// message.
			if (!di.Exists) {
				try {
					di.Create();
				} catch (Exception e) {
					throw ErrorFactory2.Create("CacheException", "The metadata used for additional design-time integration could not be loaded.", e.Message);
				}
			}
			return System.IO.Path.Combine(cacheFullPath, "DrabeDexEFCache.db");
		}


	}
}
