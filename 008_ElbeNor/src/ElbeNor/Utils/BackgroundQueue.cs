using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace ElbeNor.Utils
{
    /// <summary>
    /// Runs queued ITask items one at a time, in arrival order, on the thread pool. A non-null
    /// _previousTask means a task is in flight.
    /// </summary>
    public class BackgroundQueue
    {
        /// <summary>
        /// The task that was started.
        /// </summary>
        private ITask _previousTask;

        /// <summary>
        /// Collection of tasks waiting to be completed.
        /// </summary>
        private Queue<ITask> _taskQueue;

        /// <summary>
        /// Guards _taskQueue and _previousTask.
        /// </summary>
        private readonly object _queueLock = new object();

        /// <summary>
        /// Adds the specified task to the waiting queue.
        /// </summary>
        /// <param name="task">The task to queue.</param>
        public void QueueTask(ITask task)
        {
            lock (_queueLock)
            {
                if (_taskQueue == null)
                    _taskQueue = new Queue<ITask>();

                _taskQueue.Enqueue(task);
                // While a task is in flight, doWork picks up the new one after that task finishes.
                if (_previousTask == null)
                    runTask();
            }
        }

        /// <summary>
        /// Run next item in the queue.
        /// </summary>
        private void runTask()
        {
            // check if queue is empty
            if (_taskQueue == null || _taskQueue.Count == 0)
            {
                // Clearing marks the queue idle so the next QueueTask starts work again.
                _previousTask = null;
                return;
            }

            // load the item at the front of the queue
            _previousTask = _taskQueue.Dequeue();

            // Run the next task, if there is one.  Otherwise, try again.
            if (_previousTask != null)
                ThreadPool.QueueUserWorkItem(doWork, _previousTask);
            else
                runTask();
        }

        /// <summary>
        /// Runs on a background thread.  Attempts to run a task.
        /// </summary>
        private void doWork(object obj)
        {
            ITask task = obj as ITask;
            if (task == null)
                return;

            // The next task is started from this pool thread after this one returns.
            task.RunTask();

            // after task is completed, recurse back into this method
            lock (_queueLock)
                runTask();
        }
    }

    /// <summary>
    /// Calls waitCallback(arg), then hands the result to completedCallBack on the same background
    /// thread. On an exception it logs the error and passes default(TResult), e.g. null or 0.
    /// </summary>
    public class Task<TArgument, TResult> : ITask
    {
        private readonly TArgument _arg;

        private readonly Func<TArgument, TResult> _waitCallback;
        private readonly Action<TResult> _completedCallBack;

        public Task(Func<TArgument, TResult> waitCallback, TArgument arg, Action<TResult> completedCallBack = null)
        {
            this._waitCallback = waitCallback;
            _completedCallBack = completedCallBack;
            _arg = arg;
        }

        public void RunTask()
        {
            try
            {
                // Pool threads are reused, so each run sets up its thread before the callback.
                App.SetThreadToEnglishAustralia();

                if (_waitCallback != null)
                {
                    var taskResult = _waitCallback.Invoke(_arg);
                    // If the completion callback itself throws, the catch below calls it again
                    // with default(TResult).
                    _completedCallBack?.Invoke(taskResult);
                }
            }
            catch (Exception ex)
            {
                ElneVo.DebugLogger.Logger.Append(ex);
                _completedCallBack?.Invoke(default(TResult));
            }
        }

    }

    /// <summary>
    /// One reusable timer. Each Defer restarts the countdown, so repeated calls run the action
    /// once, on the UI dispatcher, after the last delay. Create returns null for a null action.
    /// </summary>
    public class DeferredAction : IDisposable
    {
        public static DeferredAction Create(Action action)
        {
            return null == action ? null : new DeferredAction(action);
        }

        private readonly System.Threading.Timer _timer;

        private DeferredAction(Action action)
        {
            _timer = new System.Threading.Timer(a => {
                // With no current WPF application the action is skipped.
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(action);
            });
        }

        public void Defer(TimeSpan delay)
        {
            // A period of -1 ms means fire once. Calling again before it fires replaces the
            // pending due time.
            _timer.Change(delay, TimeSpan.FromMilliseconds(-1));
        }
        public void Dispose()
        {
            _timer.Dispose();
        }

        /// <summary>
        /// The one-argument Timer constructor passes the timer itself as state, which lets the
        /// callback stop and dispose it.
        /// </summary>
        public static void DeferAction(Action action, long timeInMilliseconds)
        {
            System.Threading.Timer timer = new System.Threading.Timer(e => {
                System.Threading.Timer timerTemp = e as System.Threading.Timer;
                if (timerTemp == null)
                    return;
                // Stop further firing before the blocking dispatcher call.
                timerTemp.Change(-1, -1);
                Application.Current.Dispatcher.Invoke(action);
                timerTemp.Dispose();
            });

            timer.Change(timeInMilliseconds, -1);
        }
    }
}
