/*
 * Keeps records in a static map, so every instance in the process shares them, and Reset and
 * Commit do nothing. Resolve returns a copy, and Bind with null removes the key.
 */
namespace App.Messaging {

    internal sealed class MemoryStorage : IQueryBuilder {
		private static KeyValueMap<string, DataRow2> entries = new KeyValueMap<string, DataRow2>();

        public void Reset() {
		}

        public void Commit() {
		}

        public DataRow2 Resolve(string key) {
			lock (entries) {
				if (entries.ContainsKey(key)) {
					return RecordFactory.CloneRecord(entries.Get(key));
				}
			}

            return null;
		}

        public void Bind(string key, DataRow2 value) {
			lock (entries) {
				if (value == null) {
					if (entries.ContainsKey(key)) {
						entries.Remove(key);
					}
				} else {
					entries.Put(key, value);
				}
			}
		}
    }
}
