/*
 * Runs a caller's action on queued items on one background thread, in the order they were pushed.
 * Push enqueues under queueLock and signals pushEvent; Run wakes, drains the queue until it is
 * empty and then waits again. The action runs outside the lock, so Push never waits for an item to
 * be processed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Galdetix.Helpers
{
    public class QueueProcessorHelper<T> : IDisposable
    {
        private readonly Queue<T> queue;
        private readonly Action<T> process;
        private readonly Thread thread;
        private readonly object queueLock;

        private AutoResetEvent pushEvent;
        private bool isDisposed;

        /// <summary>
        /// A negative capacity uses the Queue default; otherwise it sets the initial capacity, not
        /// a limit. The thread is a background thread, so it does not keep the process alive.
        /// </summary>
        public QueueProcessorHelper(Action<T> process, int capacity)
        {
            if (capacity < 0)
            {
                queue = new Queue<T>();
            }
            else
            {
                queue = new Queue<T>(capacity);
            }
            pushEvent = new AutoResetEvent(false);
            this.process = process;
            thread = new Thread(Run) { IsBackground = true };
            queueLock = new object();
            isDisposed = false;

            thread.Start();
        }

        public QueueProcessorHelper(Action<T> process) : this(process, -1) { }

        ~QueueProcessorHelper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        
        /// <summary>
        /// Items still queued are dropped, not processed. Join waits for the item currently
        /// running, so Dispose must not be called from inside the process action or it deadlocks.
        /// The finalizer path and a second Dispose do nothing.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (isDisposing && !isDisposed)
            {
                isDisposed = true;
                lock (queueLock)
                {
                    queue.Clear();
                }
                pushEvent.Set();
                thread.Join();
                pushEvent.Close();
            }
        }

        public void Push(T element)
        {
            lock (queueLock)
            {
                queue.Enqueue(element);
            }

            pushEvent.Set();
        }

        private void Run()
        {
            while (!isDisposed)
            {
                // Several Sets before this wait collapse into one signal on an AutoResetEvent. One
                // signal is enough because the inner loop empties the whole queue.
                pushEvent.WaitOne();

                while (true)
                {
                    T element;
                    lock (queueLock)
                    {
                        if (queue.Count == 0)
                        {
                            break;
                        }

                        element = queue.Dequeue();
                    }

                    // With a null action, items are dequeued and dropped.
                    if (process != null)
                    {
                        process(element);
                    }
                }
            }
        }
    }
}
