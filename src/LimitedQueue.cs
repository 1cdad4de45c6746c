/*
 * A FIFO queue that drops its oldest entries whenever an Enqueue pushes the count past Limit.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class LimitedQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public LimitedQueue(int limit)
        {
            Limit = limit;
        }

        public int Limit { get; set; }

        public void Enqueue(T obj)
        {
            _queue.Enqueue(obj);

            // Changing Limit trims nothing until the next Enqueue, and a limit of 0 or less leaves
            // the queue empty after every Enqueue.
            while (_queue.Count > Limit)
            {
                if (!_queue.TryDequeue(out _))
                {
                    break;
                }
            }
        }

        public T Dequeue()
        {
            return _queue.Dequeue();
        }

        public T Peek()
        {
            return _queue.Peek();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
