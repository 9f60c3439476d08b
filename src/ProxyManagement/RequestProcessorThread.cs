/*
 * Runs queued request handlers one at a time on a background thread. The constructor starts a
 * worker that waits on a stop event and a new-message event. AddToQueue locks the shared queue,
 * enqueues a handler and signals the worker, restarting it if it is neither running nor waiting.
 * The worker calls the subclass's ProcessRequestQueue while the queue is not empty. Before each
 * item it checks for stop and, when paused, waits for the previous item to finish and for
 * ContinueProcessingSignal. Dispose stops the worker, empties the queue and waits up to five
 * seconds before aborting the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FA.FdtFacilitation.ProxyManagement
{
    internal abstract class ProcessThread : IDisposable
    {
        /// <summary>
        /// Raised on the worker thread after a queued request finishes, so handlers must not block
        /// for long or they delay the next item.
        /// </summary>
        public delegate void ProcessCompleted(Fdt1RequestHandler request);
        public event ProcessCompleted OnProcessCompleted;

        /// <summary>
        /// Auto-reset: each Set wakes the worker's WaitAny once and then clears, so several Sets
        /// before the worker wakes count as one.
        /// </summary>
        protected AutoResetEvent mNewMessageEvent;
        protected ManualResetEvent mStopThreadEvent;
        /// <summary>
        /// Non-generic queue whose every mutation locks on the queue object itself; other code that
        /// touches it must take the same lock.
        /// </summary>
        protected Queue mProcessQueue;
        protected Thread mRequestThread;
        bool mPauseProcessQueue;

        /// <summary>
        /// Starts set so the first pause check does not block; it is reset while an item runs and
        /// set again afterwards.
        /// </summary>
        private ManualResetEvent LastProcessCompletedSignal = new ManualResetEvent(true);
        /// <summary>
        /// Manual-reset and initially unset: once set it stays set, so a paused worker keeps
        /// processing until someone calls Reset.
        /// </summary>
        public ManualResetEvent ContinueProcessingSignal = new ManualResetEvent(false);


        protected ProcessThread()
        {
            mNewMessageEvent = new AutoResetEvent(false);

            mProcessQueue = new Queue();
            mStopThreadEvent = new ManualResetEvent(false);

            // Started in the constructor so a request added right after construction is picked up
            // without any further call.
            mRequestThread = new Thread(ProcessRequestQueueThread);
            mRequestThread.Start(this);
        }


        #region " Public methods "

        public void Dispose()
        {
            Logging.Logger.LogInternalMessage(
            Logging.InternalLogCategory.Debug, string.Format("Disposing process thread"),
            "ProcessThread", "Dispose()");

            // Stop is set before the queue is cleared so the worker quits at its next check
            // instead of taking another item.
            mStopThreadEvent.Set();
            TimeSpan ThreadWaitTimeSpan = new TimeSpan(0, 0, 5);
            DequeueAllRequest();
            // If a request is still executing after five seconds, the thread is aborted, and any
            // exception from Abort is ignored.
            if (!mRequestThread.Join(ThreadWaitTimeSpan))
            {
                Logging.Logger.LogInternalMessage(
                Logging.InternalLogCategory.Debug, string.Format("Aborting process thread"),
                "ProcessThread", "Dispose()");
                try
                {
                    mRequestThread.Abort();
                }
                catch
                { 
                }
            }
        }

        public void DequeueAllRequest()
        {
            lock (mProcessQueue)
            {
                // Removes pending items without calling HandleCancel on them.
                mProcessQueue.Clear();   
            }
        }

        /// <summary>
        /// Calls HandleCancel on queued requests whose BLKey matches, ignoring case, but leaves
        /// them in the queue; null entries are skipped.
        /// </summary>
        public void CancelBLKeyRelatedRequest(string blKey)
        {
            if (mProcessQueue != null && mProcessQueue.Count > 0)
            {
                lock (mProcessQueue)
                {
                    foreach (Fdt1RequestHandler request in mProcessQueue)
                    {
                        if (null != request && request.BLKey.Equals(blKey, StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.HandleCancel();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like CancelBLKeyRelatedRequest but for every queued item, with no null check on entries.
        /// </summary>
        public void CancelAllRequest()
        {
            if (mProcessQueue != null && mProcessQueue.Count > 0)
            {
                lock (mProcessQueue)
                {
                    foreach (Fdt1RequestHandler request in mProcessQueue)
                    {
                        request.HandleCancel();
                    }
                }
            }
        }

        /// <summary>
        /// Empties the queue under the lock, rewrites the Request text of entries with a matching
        /// BLKey, then re-adds every entry in its original order.
        /// </summary>
        public void ReplaceCommRefs(string blkey, string oldCommRef, string newCommRef)
        {
            Queue retryQueue = null;
            lock (mProcessQueue)
            {
                // Requests added by other threads between this clear and the re-add end up ahead
                // of the copied entries.
                retryQueue = mProcessQueue.Clone() as Queue;
                mProcessQueue.Clear();
            }

            if (retryQueue != null && retryQueue.Count > 0)
            {
                var list = retryQueue.ToArray().ToList();
                var matchRetryBLkey = list.FindAll((object p)=>
                {
                    bool result=false;
                    var request = p as Fdt1RequestHandler;
                    if (request!=null && request.BLKey.Equals(blkey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result=true;
                    }
                    return result;
                });
                if (null != matchRetryBLkey && matchRetryBLkey.Count>0)
                {
                    foreach (var obj in matchRetryBLkey)
                    {
                        var request = obj as Fdt1RequestHandler;
                        // Replaces every occurrence, e.g. Request "X-old-Y" with oldCommRef "old"
                        // and newCommRef "new" becomes "X-new-Y".
                        request.Request = request.Request.Replace(oldCommRef, newCommRef);
                    }
                }
                foreach (var obj in list)
                {
                    // Each re-add signals the worker; null entries are dropped by AddToQueue's
                    // null check.
                    AddToQueue(obj as Fdt1RequestHandler);
                }
            }
        }

        public void AddToQueue(Fdt1RequestHandler request)
        {
            lock (mProcessQueue)
            {
                // A worker that has ended, for example after Dispose, is replaced by a fresh
                // thread before the request is queued.
                if (mRequestThread.ThreadState != ThreadState.Running
                && mRequestThread.ThreadState != ThreadState.WaitSleepJoin)
                {
                    mRequestThread = null;
                    mRequestThread = new Thread(ProcessRequestQueueThread);
                    mRequestThread.Start(this);
                }
            }

            if (null != request)
            {
                lock (mProcessQueue)
                {
                    mProcessQueue.Enqueue(request);
                }
                // Signalled outside the lock; since the worker drains until empty, one wake is
                // enough for several queued items.
                mNewMessageEvent.Set();
            }
        }

        #endregion

        #region Thread related process methods

        protected Fdt1RequestHandler DeQueue()
        {
            Fdt1RequestHandler retVal = null;
            lock (mProcessQueue)
            {
                if (mProcessQueue.Count > 0)
                {
                    retVal = mProcessQueue.Dequeue() as Fdt1RequestHandler;
                }
            }
            // Re-arms the message event after every take, so once the inner loop empties the queue
            // the outer wait returns at once and the count is checked again.
            mNewMessageEvent.Set();

            return retVal;
        }

        protected void ProcessRequestQueueThread(object processThread)
        {
            bool keepGoing = true;

            while (keepGoing)
            {
                WaitHandle[] waitObjects = new WaitHandle[2];
                waitObjects[0] = mStopThreadEvent;
                waitObjects[1] = mNewMessageEvent;

                // WaitAny returns the lowest index when both are set, so stop wins over a pending
                // new-message signal.
                int sigcaught = WaitHandle.WaitAny(waitObjects);

                if (sigcaught == 0)
                {
                    keepGoing = false;
                }
                else if (sigcaught == 1)
                {
                    // Each pass handles at most one item, so the stop and pause checks run between
                    // items.
                    while (mProcessQueue.Count > 0)
                    {
                        // Keep looping until we are told to stop
                        // or the queue is empty
                        if (mStopThreadEvent.WaitOne(0))
                        {
                            keepGoing = false;
                            break;
                        }

                        // While paused, the worker first waits for the previous item to finish,
                        // then for ContinueProcessingSignal.
                        if (PauseProcessQueue)
                        {
                            LastProcessCompletedSignal.WaitOne();
                            ContinueProcessingSignal.WaitOne();
                        }

                        // Reset before and set after each item so a pause request can tell when
                        // the current item has finished.
                        LastProcessCompletedSignal.Reset();
                        ProcessRequestQueue();
                        LastProcessCompletedSignal.Set();
                    }
                }
            }
        }

        protected abstract void ProcessRequestQueue();
        public abstract void ProcessPriorityRequest(Fdt1RequestHandler request);

        /// <summary>
        /// Raises the completion event only when there are subscribers, and also marks the last
        /// item finished.
        /// </summary>
        protected void OnProcessCompletedEventHandler(Fdt1RequestHandler request)
        {
            if (OnProcessCompleted != null)
            {
                OnProcessCompleted(request);
                LastProcessCompletedSignal.Set();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read by the worker before each item; changing it does not interrupt an item that is
        /// already running.
        /// </summary>
        public bool PauseProcessQueue
        {
            get { return mPauseProcessQueue; }
            set
            { 
                mPauseProcessQueue = value; 
            }
        }

        #endregion
    }

    internal class RequestProcessorThread : ProcessThread
    {
        /// <summary>
        /// Takes one item, runs Execute and blocks on its AsyncWaitHandle, so items finish strictly
        /// one after another.
        /// </summary>
        protected override void ProcessRequestQueue()
        {
            if (mProcessQueue.Count > 0)
            {
                Fdt1RequestHandler request = DeQueue();

                if (null != request)
                {
                    try
                    {
                        request.Execute();
                        request.AsyncWaitHandle.WaitOne();
                    }
                    catch (Exception ex)
                    {                        
                        Logging.Logger.LogInternalMessage(
                            Logging.InternalLogCategory.Exception, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                            "RequestProcessorThread", "ProcessRequestQueue()");                        
                    }
                    // Raised even when Execute throws, since the exception is only logged.
                    OnProcessCompletedEventHandler(request);
                }
            }
        }

        /// <summary>
        /// Runs the request on the caller's thread, outside the queue and without raising
        /// OnProcessCompleted.
        /// </summary>
        public override void ProcessPriorityRequest(Fdt1RequestHandler request)
        {
            try
            {
                request.Execute();
                request.AsyncWaitHandle.WaitOne();
            }
            catch (Exception ex)
            {
                Logging.Logger.LogInternalMessage(
                    Logging.InternalLogCategory.Exception, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                    "RequestProcessorThread", "ProcessRequest()");
            }
        }
    }
}
