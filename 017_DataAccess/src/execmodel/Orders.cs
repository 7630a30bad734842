/*
 * Sorted row map whose keys are ordered by their own CompareToKey, exposing keys and values as
 * collections.
 */
using System.Collections.Generic;

namespace execmodel {
	public class Orders<K, V> : MelmeTro.core.j2cs.JavaTreeMap<K, V>, ISortedRows<K, V> where K : ISortedKey {
		public Orders() : base(new ColumnListComparer()) {
		}

		public class ColumnListComparer : System.Collections.Generic.IComparer<K> {
			public int Compare(K k1, K k2) {
				// Two null keys compare equal; a null first key sorts before any non-null key.
				return k1 == null ? k2 == null ? 0 : -int.MaxValue : k1.CompareToKey(k2);
			}
		}

		public System.Collections.Generic.ICollection<K> Keys() {
			return (ICollection<K>)base.Keys;
		}

		public System.Collections.Generic.ICollection<V> Values() {
			return base.Values as ICollection<V>;
		}
	}
}
