/*
 * Min-priority queue held in a SortedList keyed by Pair(priority, sequence). PairComparer orders
 * keys by priority, then by sequence. Equal priorities therefore leave first-in first-out. Dequeue
 * takes index 0, which holds the smallest key.
 */
using System;
using System.Collections.Generic;

namespace common_infra.Unity.lib
{
    public class PriorityQueue<T>
    {
        /// <summary>
        /// count duplicates _list.Count, and Enqueue and Dequeue keep both in step.
        /// </summary>
        private SortedList<Pair<int>, T> _list;

        private int count;

        private int sequence;

        public PriorityQueue()
        {
            _list = new SortedList<Pair<int>, T>(new PairComparer<int>());

            count = 0;
        }

        /// <summary>
        /// Returns null for a null or empty source. Carrying sequence over keeps later Enqueue
        /// calls on the copy from reusing an existing key.
        /// </summary>
        public static PriorityQueue<T> CopyOfPriorityQueue(PriorityQueue<T> main)
        {
            if (main == null || main.count == 0)
            {
                return null;
            }

            var copyOfPriorityQueue = new PriorityQueue<T>
            {
                _list = new SortedList<Pair<int>, T>(main.GetListOfItems(), new PairComparer<int>()),
                count = main.GetCount(),
                sequence = main.sequence
            };

            return copyOfPriorityQueue;
        }

        public void Enqueue(T item, int priority)
        {
            // sequence never drops, so each key is new: equal priorities leave in the order they came.
            _list.Add(new Pair<int>(priority, sequence), item);
            sequence++;
            count++;
        }

        public int GetCount()
        {
            return count;
        }

        /// <summary>
        /// Example: Enqueue(a, 5), Enqueue(b, 1), Enqueue(c, 1) dequeue as b, c, a. On an empty
        /// queue, Keys[0] throws ArgumentOutOfRangeException.
        /// </summary>
        public T Dequeue()
        {
            var root = _list[_list.Keys[0]];
            _list.RemoveAt(0);
            count--;

            return root;
        }

        public Dictionary<Pair<int>, T> GetListOfItems()
        {
            Dictionary<Pair<int>, T> dictOfItems = new Dictionary<Pair<int>, T>();
            var items = _list;
            foreach (var item in items)
            {
                dictOfItems.Add(item.Key, item.Value);
            }

            return dictOfItems;
        }
    }

    /// <summary>
    /// Equality and hashing use both members, so two pairs with the same values match as dictionary
    /// keys.
    /// </summary>
    public class Pair<T>
    {
        public T First { get; private set; }
        public T Second { get; private set; }

        public Pair(T first, T second)
        {
            this.First = first;
            this.Second = second;
        }

        public override int GetHashCode()
        {
            return First.GetHashCode() ^ Second.GetHashCode();
        }

        public override bool Equals(object other)
        {
            var pair = other as Pair<T>;
            if (pair == null)
            {
                return false;
            }

            return this.First.Equals(pair.First) && this.Second.Equals(pair.Second);
        }
    }

    /// <summary>
    /// Lexicographic order on First, then Second. With unique sequences, no two queue keys compare
    /// equal.
    /// </summary>
    internal class PairComparer<T> : IComparer<Pair<T>> where T : IComparable
    {
        public int Compare(Pair<T> x, Pair<T> y)
        {
            if (x.First.CompareTo(y.First) < 0)
                return -1;
            if (x.First.CompareTo(y.First) > 0)
                return 1;

            return x.Second.CompareTo(y.Second);
        }
    }
}
