using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConverterCommunicationModels;

namespace PointCloudProcessor
{
    // HINT: Enumerations are thread safe
    internal class TaskQueue
    {
        private readonly ConcurrentQueue<TaskItem> _queue = new ConcurrentQueue<TaskItem>();
        /// <summary>
        /// Counts enqueued items, cancelled ones included, so each successful wait matches one item
        /// in the queue.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(0);
        private CancellationTokenSource _tokenSource;
        public CancellationToken StoppingToken;
        /// <summary>
        /// Ids of queued items cancelled before they started; each is dropped once when dequeued.
        /// </summary>
        private readonly List<string> _cancelled = new List<string>();
        private string _currentId = "";
        private readonly object _lock = new object();

        public TaskQueue()
        {
            ResetCancel();
        }

        public void Enqueue(TaskItem item)
        {
            _queue.Enqueue(item);
            _semaphore.Release();
        }

        public List<TaskItem> ToList()
        {
            return _queue.ToList();
        }

        /* Task dequeue mostly used by the processing threads.
         When a task is cancelled it still needs to be waken up so it can be removed from the queue
         thus a timeout has been introduced
         */
        public async Task<TaskItem> Dequeue(CancellationToken cancelled, int timeout = Timeout.Infinite)
        {
            TaskItem item = null;
            do
            {
                // WaitAsync returns false only when the timeout elapses; a cancelled token throws
                // instead.
                if ((await _semaphore.WaitAsync(timeout, cancelled).ConfigureAwait(false)) == false) return null;

                _queue.TryDequeue(out item);
                lock (_lock)
                {
                    // A cancelled item uses up its semaphore count, and the loop waits for the
                    // next one.
                    if (_cancelled.Contains(item.Id))
                    {
                        // if item is part of cancellation list
                        _cancelled.Remove(item.Id);
                        item = null;
                        // continue jumps to the while check; item is null there, so the loop waits
                        // again.
                        continue;
                    }
                    // remember which task is currently running
                    _currentId = item.Id;
                }
            } while (item == null);

            return item;
        }

        public void CancelCurrent()
        {
            _tokenSource.Cancel();
        }

        public bool Cancel(string taskId)
        {
            lock (_lock)
            {
                // The running item is stopped through the token; any other id is remembered until
                // it is dequeued. Returns whether the running item was hit.
                if (_currentId == taskId)
                {
                    // if id is matching, abort processing using the cancellation token
                    _tokenSource.Cancel();
                    return true;
                }

                _cancelled.Add(taskId);
                return false;
            }
        }

        public void ResetCancel()
        {
            // A new source each time, since a cancelled source can't be reset.
            _tokenSource = new CancellationTokenSource();
            StoppingToken = _tokenSource.Token;
        }
    }
}
