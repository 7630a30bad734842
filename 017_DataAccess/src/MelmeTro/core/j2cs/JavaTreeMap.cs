/*
 * Sorted map whose three constructors forward to JavaSortedMap: empty, copied from a dictionary,
 * or ordered by a given key comparer.
 */
using System.Collections.Generic;
namespace MelmeTro.core.j2cs
{
    public class JavaTreeMap<K, V> : JavaSortedMap<K, V>
    {
      public JavaTreeMap() {
      }
      public JavaTreeMap(IDictionary<K, V> dictionary): base(dictionary) {
      }
      public JavaTreeMap(IComparer<K> comparer): base(comparer) {
      }
    }
}
