// Stand-in helper: runs the asynchronous FDT 2.0 operations of the stand-ins on pool threads, after a short bus time.
using System;
using System.Threading;
using FA.CommonUtil;
using Fdt;

namespace Hosts
{
    internal static class Async
    {
        /// <summary>
        /// Every operation here is delayed by this fixed 20 ms, whatever the request; on a real bus
        /// the time depends on the bus and the device.
        /// </summary>
        private const int BUS_TIME = 20;

        public static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object asyncState)
        {
            AsyncResult<T> result = new AsyncResult<T>(Guid.NewGuid(), callback, asyncState);
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(BUS_TIME);
                try
                {
                    result.Complete(work());
                }
                catch (Exception e)
                {
                    result.HandleException(e);
                }
            });
            return result;
        }

        public static void Later(Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(BUS_TIME);
                action();
            });
        }

        public static T End<T>(IAsyncResult asyncResult)
        {
            AsyncResult<T> result = (AsyncResult<T>)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            if (result.Exception != null)
            {
                throw result.Exception;
            }
            return result.Result;
        }

        public static void Cancel(IAsyncResult asyncResult)
        {
            ((AsyncResult)asyncResult).HandleException(new FdtOperationCancelledException("The operation was cancelled."));
        }
    }
}
