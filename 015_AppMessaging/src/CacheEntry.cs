/*
 * Timestamped cache value checked against a lifetime in seconds, so a 5 second duration expires
 * once 5000 ms have passed; Clone2 requires the value to be an object array.
 */
namespace App.Messaging {
	internal sealed class CacheEntry {
		public long timestamp;
		public object value;


		public bool IsExpired(int duration) {
			return Clock.CurrentTimeMillis() - timestamp >= duration * 1000;
		}


		public CacheEntry Clone2() {
			return new CacheEntry() {
				timestamp = timestamp, value = ((object[]) this.value).Clone()
			};
		}
	}
}
