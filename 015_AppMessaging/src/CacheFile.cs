/*
 * Guards a cache database file and its connection: whenever the connection is requested, a file
 * not accessed for over 30 minutes is deleted, with the connection closed before the deletion and
 * reopened after it, and a file that remains has its last access time set to now.
 */
namespace App.Messaging {

	using System;
	using System.IO;

	internal class CacheFile {

		private BaseDataAccess connection;
		private string location;

		public CacheFile(string location) {
			this.location = location;
		}

		public void PurgeIfStale(BaseDataAccess orgConn, string fileName) {
			FileInfo fi = new FileInfo(fileName);
			if (fi.Exists) {
				if (DateTime.Now.Subtract(fi.LastAccessTime).TotalMinutes > 30) {
					if (orgConn != null) {
						orgConn.Disconnect();
					}

					//Delete file
					try {
						fi.Delete();
					} catch (Exception e) {
						throw ErrorFactory2.Create("CacheException", "The metadata used for additional design-time integration could not be loaded.", e.Message);
					}

					//Re-open the connection
					if (orgConn != null) {
						orgConn.Connect();
					}
				}
			}

			// Re-read after a possible delete, so only a file that still exists gets its access
			// time updated.
			fi = new FileInfo(fileName);
			if (fi.Exists) {
				fi.LastAccessTime = DateTime.Now;
			}
		}

		public void SetConnection(BaseDataAccess conn) {
			this.connection = conn;
		}

		public BaseDataAccess GetConnection() {
			PurgeIfStale(connection, location);
			return connection;
		}
	}
}
