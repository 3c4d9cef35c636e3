using System.Collections.Generic;
using System.Threading;

namespace ZalriLio.SQLMultiScript.Engine
{
    /// <summary>
    /// A queue shared between threads. Every item gets its own key when queued, by which it can
    /// be removed again while it waits. Priority items go ahead of normal items, in the order
    /// they were queued. Dequeue waits for an item; Enqueue waits while the queue is full.
    /// </summary>
    internal sealed class BlockingQueue<T>
    {
        private readonly object sync = new object();
        private readonly LinkedList<KeyValuePair<int, T>> priorityItems = new LinkedList<KeyValuePair<int, T>>();
        private readonly LinkedList<KeyValuePair<int, T>> items = new LinkedList<KeyValuePair<int, T>>();
        private int capacity;
        private int nextKey;

        /// <summary>
        /// The number of items the queue holds before Enqueue waits; 0 means no limit. Priority
        /// items are never held back, but they count towards the limit.
        /// </summary>
        public void SetCapacity(int capacity)
        {
            lock (sync)
            {
                this.capacity = capacity;
                Monitor.PulseAll(sync);
            }
        }

        public int Enqueue(T item)
        {
            lock (sync)
            {
                while (capacity > 0 && priorityItems.Count + items.Count >= capacity)
                {
                    Monitor.Wait(sync);
                }

                int key = nextKey++;
                items.AddLast(new KeyValuePair<int, T>(key, item));
                Monitor.PulseAll(sync);
                return key;
            }
        }

        public int EnqueuePriority(T item)
        {
            lock (sync)
            {
                int key = nextKey++;
                priorityItems.AddLast(new KeyValuePair<int, T>(key, item));
                Monitor.PulseAll(sync);
                return key;
            }
        }

        public KeyValuePair<int, T> Dequeue()
        {
            lock (sync)
            {
                while (priorityItems.Count == 0 && items.Count == 0)
                {
                    Monitor.Wait(sync);
                }

                LinkedList<KeyValuePair<int, T>> list = priorityItems.Count > 0 ? priorityItems : items;
                KeyValuePair<int, T> item = list.First.Value;
                list.RemoveFirst();
                Monitor.PulseAll(sync);
                return item;
            }
        }

        /// <summary>
        /// Drops the item with this key if it is still waiting in the queue.
        /// </summary>
        public void Remove(int key)
        {
            lock (sync)
            {
                if (Remove(priorityItems, key) || Remove(items, key))
                {
                    Monitor.PulseAll(sync);
                }
            }
        }

        private static bool Remove(LinkedList<KeyValuePair<int, T>> list, int key)
        {
            for (LinkedListNode<KeyValuePair<int, T>> node = list.First; node != null; node = node.Next)
            {
                if (node.Value.Key == key)
                {
                    list.Remove(node);
                    return true;
                }
            }
            return false;
        }
    }
}
