using System;
using System.Collections;
using System.Collections.Generic;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style ArrayList over ArrayList: Size, Get and AddAll of java.util.ArrayList.
    /// </summary>
    public class JavaArrayList : ArrayList
    {
        public JavaArrayList()
        {
        }

        public JavaArrayList(int capacity) : base(capacity)
        {
        }

        public JavaArrayList(ICollection collection) : base(collection)
        {
        }

        public int Size()
        {
            return Count;
        }

        public object Get(int index)
        {
            return this[index];
        }

        public bool AddAll(ICollection collection)
        {
            AddRange(collection);
            return collection.Count > 0;
        }
    }

    /// <summary>
    /// The typed list: Get and the enumerator give T.
    /// </summary>
    public class JavaArrayList<T> : App.Messaging.ItemList<T>
    {
        public JavaArrayList()
        {
        }

        public JavaArrayList(int capacity) : base(capacity)
        {
        }

        public JavaArrayList(ICollection collection) : base(System.Linq.Enumerable.Cast<T>(collection))
        {
        }

        public new JavaArrayListEnum<T> GetEnumerator()
        {
            return new JavaArrayListEnum<T>(this);
        }
    }
}
