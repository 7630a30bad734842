using System;
using System.Collections;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style Hashtable over Hashtable: Put and Remove return the value they replaced or
    /// removed, Get gives null for a missing key, and Keys() and Elements() are enumerations.
    /// </summary>
    public class JavaHashtable : Hashtable
    {
        public JavaHashtable()
        {
        }

        public JavaHashtable(int capacity) : base(capacity)
        {
        }

        public JavaHashtable(IDictionary dictionary) : base(dictionary)
        {
        }

        public object Put(object key, object value)
        {
            object previous = this[key];
            this[key] = value;
            return previous;
        }

        public object Get(object key)
        {
            return this[key];
        }

        public new object Remove(object key)
        {
            object previous = this[key];
            base.Remove(key);
            return previous;
        }

        public int Size()
        {
            return Count;
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }

        public new JavaEnumeration Keys()
        {
            return new JavaCollectionEnumeration(new ArrayList(base.Keys));
        }

        public JavaEnumeration Elements()
        {
            return new JavaCollectionEnumeration(new ArrayList(base.Values));
        }

        /// <summary>
        /// A shallow copy of the same table type.
        /// </summary>
        public override object Clone()
        {
            JavaHashtable copy = (JavaHashtable)Activator.CreateInstance(GetType());
            foreach (DictionaryEntry entry in this)
            {
                copy[entry.Key] = entry.Value;
            }
            return copy;
        }
    }

    /// <summary>
    /// The typed table: Put, Get and Remove take K and give V.
    /// </summary>
    public class JavaHashtable<K, V> : JavaHashtable
    {
        public JavaHashtable()
        {
        }

        public JavaHashtable(int capacity) : base(capacity)
        {
        }

        public JavaHashtable(IDictionary dictionary) : base(dictionary)
        {
        }

        public V Put(K key, V value)
        {
            return ToValue(base.Put(key, value));
        }

        public V Get(K key)
        {
            return ToValue(this[key]);
        }

        public V Remove(K key)
        {
            return ToValue(base.Remove(key));
        }

        public bool ContainsKey(K key)
        {
            return base.ContainsKey(key);
        }

        private static V ToValue(object value)
        {
            return value is V ? (V)value : default(V);
        }
    }
}
