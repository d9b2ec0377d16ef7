using System;
using System.Threading;
using System.Threading.Tasks;

namespace mellatix
{
    /// <summary>
    /// Muliti-tasking class. This class run "Task" of thread library.<br/>
    /// 
    /// When overriding the process, the "Polling" method is called and the break (cancel) process is executed.
    /// </summary>
    public class STask
    {
        /// <summary>
        /// Any code that runs inside the task has to call Polling for Cancel to take effect,
        /// because cancelling only sets the token.
        /// </summary>
        Task _task;
        CancellationTokenSource _cancel;
        Action _canceledDelegate;

        /// <summary>
        /// Task start.
        /// </summary>
        /// <param name="func">Action.</param>
        /// <param name="cancel">The task to execute when the task is cancelled.</param>
        /// <returns>The STask object.</returns>
        public static STask TaskStart(Action<STask> func, Action cancel = null)
        {
            return new STask(func, cancel);
        }

        /// <summary>
        /// Task start.
        /// </summary>
        /// <param name="func">Action.</param>
        /// <param name="args">Parameters for function.</param>
        /// <returns>The STask object.</returns> 
        public static STask TaskStartParams(Delegate func, params object[] args)
        {
            return new STask(func, args);
        }

        /// <summary>
        /// Wait a specified time.
        /// </summary>
        /// <param name="time">Time(milli seconds).</param>
        public static void Sleep(int time)
        {
            Thread.Sleep(time);
        }

        /// <summary>
        /// flag, whether the task is running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // A faulted or cancelled task also counts as completed, so IsRunning is false for
                // those too.
                return !_task.IsCompleted;
            }
        }

        /// <summary>
        /// Flag, whether cancelled.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                // This is true only when the task body ended by throwing through Polling, which is
                // tied to the same token.
                return _task.IsCanceled;
            }
        }

        STask(Action<STask> func, Action canceledDelegate = null)
        {
            _cancel = new CancellationTokenSource();
            _func = func;
            // If the token is already cancelled before the task starts, ThreadFunc never runs.
            _task = Task.Factory.StartNew(ThreadFunc, _cancel.Token);
            // _canceledDelegate is assigned after the task has started, but it is only read later,
            // in Cancel.
            _canceledDelegate = canceledDelegate;
        }

        STask(Delegate func, params object[] args)
        {
            _cancel = new CancellationTokenSource();
            _delegate = func;
            _args = args;
            _task = Task.Factory.StartNew(ThreadFuncArgs, _cancel.Token);
            _canceledDelegate = null;
        }

        /// <summary>
        /// Wait for the end of the task.
        /// </summary>
        public void Wait()
        {
            _task.Wait();
        }

        /// <summary>
        /// Cancel the task.
        /// </summary>
        public void Cancel()
        {
            if (IsRunning)
            {
                try
                {
                    _cancel.Cancel();
                    // Wait throws an AggregateException when the task is cancelled or faults, and
                    // only that path invokes the callback. A task that ignores cancellation
                    // returns normally and the callback is not called.
                    _task.Wait();
                }
                catch (Exception)
                {
                    if (_canceledDelegate != null)
                    {
                        _canceledDelegate.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Do not use this method directly.
        /// </summary>
        public void Polling()
        {
            _cancel.Token.ThrowIfCancellationRequested();
        }

        void ThreadFunc()
        {
            _func(this);
        }

        void ThreadFuncArgs()
        {
            // DynamicInvoke checks the number and types of args at run time, and the target's own
            // exceptions come out wrapped in TargetInvocationException.
            _delegate.DynamicInvoke(_args);
        }

        Action<STask> _func;
        Delegate _delegate;
        object[] _args;
    }
}
