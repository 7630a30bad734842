/*
 * Pairs a cache connection with per-key expiry times: SetExpiry stamps a key, Invalidate forgets
 * it, and IsFresh compares the stamp with the current time; null or empty keys are ignored
 * throughout.
 */
namespace App.Messaging {
	/// <summary>
	/// Keeps expiry times per key in milliseconds since Clock.CurrentTimeMillis.
	/// </summary>
	internal class ExpiringQueryCache {

		private BaseDataAccess connection;
		private PropertyMap expirations;

		public void SetConnection(BaseDataAccess conn) {
			connection = conn;
		}

		public BaseDataAccess GetConnection() {
			return connection;
		}

		public bool IsFresh(string key) {
			if (!StringUtil.IsNullOrEmpty(key) && expirations != null && expirations.ContainsKey(key) && (long) expirations.Get(key) > Clock.CurrentTimeMillis()) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// Duration is in seconds: at a clock of 1,000,000 ms, a duration of 60 stores 1,060,000;
		/// setting a key again overwrites its time.
		/// </summary>
		public void SetExpiry(string key, int duration) {
			if (!StringUtil.IsNullOrEmpty(key)) {
				if (expirations == null) {
					expirations = new PropertyMap();
				}
				long curTime = Clock.CurrentTimeMillis();
				expirations.Put(key, (curTime + duration * 1000));
			}
		}


		/*
		 * Remove a single key 
		 */
		public void Invalidate(string key) {
			if (!StringUtil.IsNullOrEmpty(key) && expirations != null) {
				expirations.Remove(key);
			}
		}
	}
}
