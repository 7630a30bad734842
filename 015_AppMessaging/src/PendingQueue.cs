using System.Collections.Generic;

namespace App.Messaging
{
    /// <summary>
    /// A first-in first-out queue: A adds an item at the end, s takes the first one out, O tells
    /// whether it is empty, L gives the count and B empties it.
    /// </summary>
    internal sealed class PendingQueue<T>
    {
        private Queue<T> items = new Queue<T>();

        public void A(T item)
        {
            items.Enqueue(item);
        }

        public T s()
        {
            return items.Dequeue();
        }

        public bool O()
        {
            return items.Count == 0;
        }

        public int L()
        {
            return items.Count;
        }

        public void B()
        {
            items.Clear();
        }
    }
}
