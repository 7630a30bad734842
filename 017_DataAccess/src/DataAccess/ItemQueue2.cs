/*
 * Wraps a private first-in-first-out queue, passing count, add, remove-oldest and clear straight
 * through to it.
 */
using System.Collections.Generic;

namespace DataAccess
{
    internal sealed class ItemQueue2<T>
    {
        public int GetCount()
        {
            return items.Count;
        }

        public void Enqueue(T a)
        {
            items.Enqueue(a);
        }

        public T Dequeue()
        {
            // Throws InvalidOperationException when the queue is empty, as Queue<T>.Dequeue does.
            return items.Dequeue();
        }

        public void Clear()
        {
            items.Clear();
        }

        private Queue<T> items = new Queue<T>();
    }
}
