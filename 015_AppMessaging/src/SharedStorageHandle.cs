/*
 * Gives keyed DataRow2 records guarded by a HybridLock, stored either in a process-wide map or in
 * a file. Callers first take one of the two lock pairs, whose acquire step calls storage.Reset.
 * They then use GetValue and SetValue, and finally call the matching release, which runs Commit
 * before freeing the lock. In file mode the data file and a ".lock" file sit in the given
 * directory, or in the system temp directory.
 */
namespace App.Messaging {
	using EvdeFen.Sql;

    internal class SharedStorageHandle {
		private const int LockTimeoutMillis = 60000;
		private int storageMode;
		private HybridLock fileLock;
		private IQueryBuilder storage;
		private SharedStorageHandle() {
		}
		public static SharedStorageHandle CreateInMemory() {
			SharedStorageHandle handle = new SharedStorageHandle();

            handle.InitMemory();

            return handle;
		}

		public static SharedStorageHandle OpenNamed(string name) {
			SharedStorageHandle handle = new SharedStorageHandle();

            handle.InitFile(name, null);

            return handle;
		}

		public static SharedStorageHandle OpenInDirectory(string name, string directory) {
			SharedStorageHandle handle = new SharedStorageHandle();

            handle.InitFile(name, directory);

            return handle;
		}

		public static SharedStorageHandle OpenWithRetry(string name, string directory, int timeoutSeconds) {
			SharedStorageHandle handle = new SharedStorageHandle();

            handle.InitFileWithTimeout(name, directory, timeoutSeconds);

            return handle;
		}
		/// <summary>
		/// The lock is taken before Reset opens the file, and Unlock closes the file through Commit
		/// before the lock is released.
		/// </summary>
		public void AcquireExclusive() {
			this.fileLock.AcquireRead(60000);

            storage.Reset();
		}
		public void Unlock() {
			storage.Commit();

            this.fileLock.ReleaseRead();
		}

		public void AcquireShared() {
			this.fileLock.AcquireWrite(60000);

            storage.Reset();
		}

		public void ReleaseLock() {
			storage.Commit();

            this.fileLock.ReleaseWrite();
		}
		public DataRow2 GetValue(string key) {
			return this.storage.Resolve(key);
		}

		public void SetValue(string key, DataRow2 value) {
			storage.Bind(key, value);
		}

		public void Dispose() {
			this.fileLock.WriteMarker();
		}

		private void InitMemory() {
			// Mode 0 pairs a default HybridLock with the in-memory map.
			storageMode = 0;

            this.fileLock = new HybridLock();
			storage = new MemoryStorage();
		}

		private void InitFile(string name, string directory) {
			this.InitFileWithTimeout(name, directory, 0);
		}

		private void InitFileWithTimeout(string name, string directory, int timeoutSeconds) {
			storageMode = 1;

            directory = StringUtil.IsNullOrEmpty(directory) ? GetDefaultDirectory() : directory;

            // Example: name "cache" gives a lock file "cache.lock" beside the data file "cache".
            string lockPath = name + ".lock";
			string dataPath = name;

            if (!StringUtil.IsNullOrEmpty(directory)) {
				lockPath = StringUtil.CombinePath(directory, lockPath);

                dataPath = StringUtil.CombinePath(directory, dataPath);
			}

            MirorelException error;

            // A stale lock file is deleted before locking. Example: with timeoutSeconds 30, a lock
            // file last modified at time T is deleted once the clock passes T + 30000 ms.
            // OpenNamed and OpenInDirectory pass 0, which skips this step.
            if (StringUtil.FileExists(lockPath) && timeoutSeconds > 0) {
				try {
					long modified = StringUtil.GetLastModified(lockPath);

                    if (timeoutSeconds * 1000 + modified < Clock.CurrentTimeMillis()) {
						StringUtil.DeleteFile(lockPath);
					}
				}
				catch (System.IO.IOException ex) {
					throw new MirorelException("SharedStorage", StringUtil.GetMessage(ex));
				}
			}

            this.fileLock = new HybridLock(storageMode, lockPath);

            // Lock construction errors come back through GetLastError and are rethrown here,
            // before any storage is created.
            error = this.fileLock.GetLastError();

            if (error != null) {
				throw error;
			}

            storage = new FileStorage(dataPath);
		}

		private static string GetDefaultDirectory() {
			return System.IO.Path.GetTempPath();
		}
	}
}
