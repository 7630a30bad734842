using System;
using System.Collections;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style Vector over ArrayList: Size, Get and the element methods of java.util.Vector.
    /// </summary>
    public class JavaVector : ArrayList
    {
        public JavaVector()
        {
        }

        public JavaVector(int capacity) : base(capacity)
        {
        }

        public JavaVector(ICollection collection) : base(collection)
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

        public object ElementAt(int index)
        {
            return this[index];
        }

        public object LastElement()
        {
            return this[Count - 1];
        }

        /// <summary>
        /// Replaces the element at index and returns the element it replaced.
        /// </summary>
        public object Set(int index, object element)
        {
            object previous = this[index];
            this[index] = element;
            return previous;
        }

        public void SetElementAt(object element, int index)
        {
            this[index] = element;
        }

        public void InsertElementAt(object element, int index)
        {
            Insert(index, element);
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }

        public void Add(int index, object element)
        {
            Insert(index, element);
        }

        public void AddElement(object element)
        {
            Add(element);
        }

        public void RemoveIndex(int index)
        {
            RemoveAt(index);
        }

        public bool AddAll(ICollection collection)
        {
            AddRange(collection);
            return collection.Count > 0;
        }

        /// <summary>
        /// Cuts the vector to size elements, or pads it with nulls up to size.
        /// </summary>
        public void SetSize(int size)
        {
            if (size < Count)
            {
                RemoveRange(size, Count - size);
            }
            while (Count < size)
            {
                Add(null);
            }
        }

        public JavaEnumeration Elements()
        {
            return new JavaVectorEnumeration(this);
        }
    }

    /// <summary>
    /// The typed vector: the element getters return T.
    /// </summary>
    public class JavaVector<T> : JavaVector
    {
        public JavaVector()
        {
        }

        public JavaVector(int capacity) : base(capacity)
        {
        }

        public JavaVector(ICollection collection) : base(collection)
        {
        }

        public new T Get(int index)
        {
            return (T)this[index];
        }

        public new T ElementAt(int index)
        {
            return (T)this[index];
        }

        public new T LastElement()
        {
            return (T)this[Count - 1];
        }

        /// <summary>
        /// Removes the element at index, as java.util.List.remove(int) does.
        /// </summary>
        public void Remove(int index)
        {
            RemoveAt(index);
        }
    }
}
