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
    public class JavaArrayList<T> : ArrayList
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

        public T Get(int index)
        {
            return (T)this[index];
        }

        public bool AddAll(ICollection collection)
        {
            AddRange(collection);
            return collection.Count > 0;
        }

        public new JavaArrayListEnum<T> GetEnumerator()
        {
            return new JavaArrayListEnum<T>(this);
        }
    }
}
