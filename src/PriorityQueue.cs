/*
 * Each entry is stored as (element, priority, order), where order is a counter stamped at Enqueue.
 * Less compares priority first and order second, which gives the first-in tie break. Enqueue and
 * Dequeue restore the heap with SiftUp and SiftDown. UpdateElement finds its element by linear
 * search before re-sifting it.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Binary min-heap: Dequeue returns the element of the lowest priority, and of equal
    /// priorities the one enqueued first.
    /// </summary>
    public class PriorityQueue<T>
    {
        private readonly List<(T Element, float Priority, long Order)> _heap;
        /// <summary>
        /// Only grows between Clear calls, so ties are ordered by insertion since the last Clear.
        /// </summary>
        private long _nextOrder;

        public PriorityQueue(int capacity)
        {
            _heap = new List<(T, float, long)>(capacity);
        }

        public int Count => _heap.Count;

        public void Clear()
        {
            _heap.Clear();
            _nextOrder = 0;
        }

        public void Enqueue(T element, float priority)
        {
            _heap.Add((element, priority, _nextOrder++));
            SiftUp(_heap.Count - 1);
        }

        /// <summary>
        /// Requires Count &gt; 0: on an empty list, reading _heap[0] throws.
        /// </summary>
        public T Dequeue()
        {
            var top = _heap[0].Element;
            var last = _heap.Count - 1;
            // The last entry moves to the root and then sinks. With one element, last is 0, so the
            // entry is written over itself and removed, and no sift runs.
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            if (_heap.Count > 0)
            {
                SiftDown(0);
            }

            return top;
        }

        /// <summary>
        /// Gives a queued element a new priority; an element not in the queue is left out.
        /// </summary>
        public void UpdateElement(T element, float priority)
        {
            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < _heap.Count; i++)
            {
                if (comparer.Equals(_heap[i].Element, element))
                {
                    _heap[i] = (element, priority, _heap[i].Order);
                    // Both sifts run because the new priority may be lower or higher, and at most
                    // one of them moves the entry. The old order is kept, so among equal
                    // priorities the element keeps its place.
                    SiftUp(i);
                    SiftDown(i);
                    return;
                }
            }
        }

        private bool Less(int a, int b)
        {
            return _heap[a].Priority < _heap[b].Priority ||
                   (_heap[a].Priority == _heap[b].Priority && _heap[a].Order < _heap[b].Order);
        }

        private void Swap(int a, int b)
        {
            (_heap[a], _heap[b]) = (_heap[b], _heap[a]);
        }

        private void SiftUp(int i)
        {
            while (i > 0)
            {
                // Children of i sit at 2i+1 and 2i+2, so index 5 or 6 has parent 2.
                var parent = (i - 1) / 2;
                if (!Less(i, parent))
                {
                    break;
                }

                Swap(i, parent);
                i = parent;
            }
        }

        private void SiftDown(int i)
        {
            while (true)
            {
                var smallest = i;
                var left = 2 * i + 1;
                var right = left + 1;
                if (left < _heap.Count && Less(left, smallest))
                {
                    smallest = left;
                }

                if (right < _heap.Count && Less(right, smallest))
                {
                    smallest = right;
                }

                if (smallest == i)
                {
                    return;
                }

                Swap(i, smallest);
                i = smallest;
            }
        }
    }
}
