using System;
using System.Threading;

namespace FA.CommonUtil
{
    /// <summary>
    /// The state of an asynchronous operation: completes once, with a result or an exception.
    /// </summary>
    public class AsyncResult : IAsyncResult
    {
        /// <summary>
        /// A manual-reset event stays signalled, so waiters arriving after completion do not block.
        /// IsCompleted polls it with a zero timeout.
        /// </summary>
        private readonly ManualResetEvent mWaitHandle = new ManualResetEvent(false);

        private readonly AsyncCallback mCallback;

        /// <summary>
        /// Stays 0 until the first Finish, and is swapped atomically to 1 there.
        /// </summary>
        private int mCompleted;

        /// <summary>
        /// Creates the state of an operation.
        /// </summary>
        public AsyncResult(Guid id, AsyncCallback callback, object asyncState)
        {
            Id = id;
            mCallback = callback;
            AsyncState = asyncState;
        }

        /// <summary>Id of the operation.</summary>
        public Guid Id { get; private set; }

        /// <summary>The exception of a failed or cancelled operation.</summary>
        public Exception Exception { get; private set; }

        /// <summary>State given by the caller.</summary>
        public object AsyncState { get; private set; }

        /// <summary>Signalled when the operation completes.</summary>
        public WaitHandle AsyncWaitHandle { get { return mWaitHandle; } }

        /// <summary>Always false.</summary>
        public bool CompletedSynchronously { get { return false; } }

        /// <summary>Whether the operation completed.</summary>
        public bool IsCompleted { get { return mWaitHandle.WaitOne(0); } }

        /// <summary>
        /// Completes the operation with an exception.
        /// </summary>
        public void HandleException(Exception exception)
        {
            // Has no effect if the operation has already completed.
            Finish(() => Exception = exception);
        }

        /// <summary>
        /// Completes the operation once: records its outcome, signals the wait handle and runs the callback.
        /// </summary>
        protected void Finish(Action record)
        {
            // Only the first of Complete, HandleException or Cancel records an outcome. Later
            // calls return without changing the outcome or running the callback again.
            if (Interlocked.Exchange(ref mCompleted, 1) != 0)
            {
                return;
            }
            // The outcome is recorded before the handle is set, so a thread woken by the handle
            // sees Result or Exception.
            record();
            mWaitHandle.Set();
            if (mCallback != null)
            {
                // Runs on the completing thread, after the handle is set, so the callback can wait
                // on the handle without blocking.
                mCallback(this);
            }
        }
    }

    /// <summary>
    /// The state of an asynchronous operation with a result.
    /// </summary>
    public class AsyncResult<T> : AsyncResult
    {
        /// <summary>
        /// Creates the state of an operation.
        /// </summary>
        public AsyncResult(Guid id, AsyncCallback callback, object asyncState)
            : base(id, callback, asyncState)
        {
        }

        /// <summary>The result of the operation.</summary>
        public T Result { get; private set; }

        /// <summary>
        /// Completes the operation with its result.
        /// </summary>
        public void Complete(T result)
        {
            Finish(() => Result = result);
        }
    }

    /// <summary>
    /// The state of an asynchronous operation that can be cancelled.
    /// </summary>
    public class CancellableAsyncResult : AsyncResult
    {
        /// <summary>
        /// Creates the state of an operation.
        /// </summary>
        public CancellableAsyncResult(Guid id, AsyncCallback callback, object asyncState)
            : base(id, callback, asyncState)
        {
        }

        /// <summary>
        /// Completes the operation as cancelled.
        /// </summary>
        public void Cancel()
        {
            // Cancelling an operation that has already completed changes nothing.
            HandleException(new OperationCanceledException("The operation was cancelled."));
        }
    }

    /// <summary>
    /// The state of an asynchronous operation with a result that can be cancelled.
    /// </summary>
    public class CancellableAsyncResult<T> : CancellableAsyncResult
    {
        /// <summary>
        /// Creates the state of an operation.
        /// </summary>
        public CancellableAsyncResult(Guid id, AsyncCallback callback, object asyncState)
            : base(id, callback, asyncState)
        {
        }

        /// <summary>The result of the operation.</summary>
        public T Result { get; private set; }

        /// <summary>
        /// Completes the operation with its result.
        /// </summary>
        public void Complete(T result)
        {
            Finish(() => Result = result);
        }
    }

    /// <summary>
    /// Runs work on other threads.
    /// </summary>
    public static class ThreadUtility
    {
        /// <summary>
        /// Runs an action on a pool thread and returns at once.
        /// </summary>
        public static void FireDelegate(Action action)
        {
            // The caller cannot wait for the action. An exception thrown in it is not caught here,
            // and an unhandled exception on a pool thread ends the process.
            ThreadPool.QueueUserWorkItem(state => action());
        }
    }
}
