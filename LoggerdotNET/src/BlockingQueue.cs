/*
 * A thread-safe FIFO queue whose Dequeue blocks until an item is available. The semaphore counts
 * queued items, and the lock guards the underlying Queue.
 */
namespace LoggerdotNET
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class BlockingQueue<T>
    {
        private Queue<T> _que;
        private Semaphore _sem = new Semaphore(0, int.MaxValue);

        public BlockingQueue(int count)
        {
            _que = new Queue<T>(count);
        }

        public int Count => _que.Count();

        public void Enqueue(T item)
        {
            lock (_que) _que.Enqueue(item);
            // Release only after the item is queued, so a waiting Dequeue never wakes to an empty
            // queue.
            _sem.Release();
        }

        public T Dequeue()
        {
            _sem.WaitOne();
            lock (_que) return _que.Dequeue();
        }
    }
}
