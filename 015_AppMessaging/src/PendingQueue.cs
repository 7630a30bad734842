using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// A first-in first-out queue: Enqueue adds an item at the end, Dequeue takes the first one
    /// out, IsEmpty tells whether it is empty, Count gives the count and Clear empties it.
    /// </summary>
    internal sealed class PendingQueue<T>
    {
        private Queue<T> items = new Queue<T>();

        public void Enqueue(T item)
        {
            items.Enqueue(item);
        }

        public T Dequeue()
        {
            return items.Dequeue();
        }

        public bool IsEmpty()
        {
            return items.Count == 0;
        }

        public int Count()
        {
            return items.Count;
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
