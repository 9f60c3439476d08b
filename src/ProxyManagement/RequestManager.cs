namespace FA.FdtFacilitation.ProxyManagement
{
    using Logging;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the request manager
    /// </summary>
    internal class RequestManager : IDisposable
    {
        /// <summary>
        /// Request processor thread
        /// </summary>
        private RequestProcessorThread mRequestProcessor = null;

        /// <summary>
        /// Request map
        /// </summary>
        private Dictionary<string, Fdt1RequestHandler> mRequestMap = null;

        /// <summary>
        /// Gets the abort status
        /// </summary>
        public bool IsAborted
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes the request manager
        /// </summary>
        public RequestManager()
        {
            // The processing signal must be set, or the worker would block at its first pause
            // check once paused. The worker thread is already running when this constructor
            // returns.
            mRequestProcessor = new RequestProcessorThread();
            mRequestProcessor.ContinueProcessingSignal.Set(); // Enable Processing
            mRequestMap = new Dictionary<string, Fdt1RequestHandler>();
            mRequestProcessor.OnProcessCompleted += new ProcessThread.ProcessCompleted(OnProcessCompleted);
        }

        /// <summary>
        /// Disposes the request manager.
        /// </summary>
        public void Dispose()
        {
            // The handler is detached first, so completions raised during shutdown no longer touch
            // the request map.
            mRequestProcessor.OnProcessCompleted -= new ProcessThread.ProcessCompleted(OnProcessCompleted);
            mRequestProcessor.Dispose();
        }

        /// <summary>
        /// Processes the normal priority request.
        /// </summary>
        /// <param name="request">request</param>
        public void ProcessRequest(Fdt1RequestHandler request)
        {
            lock (mRequestMap)
            {
                // Dictionary.Add throws on a duplicate or null InvokeId. In that case the request
                // is not queued.
                mRequestMap.Add(request.InvokeId, request);
            }
            mRequestProcessor.AddToQueue(request);
        }

        /// <summary>
        /// Processes the high priority request
        /// </summary>
        /// <param name="request">request</param>
        public void ProcessPriorityRequest(Fdt1RequestHandler request)
        {
            // This runs synchronously on the caller's thread and bypasses both the queue and the
            // map. CancelRequest cannot reach it, and OnProcessCompleted is not raised for it.
            mRequestProcessor.ProcessPriorityRequest(request);
        }

        /// <summary>
        /// Replace request communication references
        /// </summary>
        /// <param name="blkey">BLKey</param>
        /// <param name="oldCommRef">old communication reference</param>
        /// <param name="newCommRef">new communication reference</param>
        public void ReplaceRequestCommRef(string blkey, string oldCommRef, string newCommRef)
        {
            mRequestProcessor.ReplaceCommRefs(blkey, oldCommRef, newCommRef);
        }

        /// <summary>
        /// Sets the thread to pause
        /// </summary>
        /// <param name="isPaused">IsPaused status</param>
        public void SetProcessThreadToPaused(bool isPaused)
        {
            // Pausing takes effect before the next queued request starts. A request that is
            // already running finishes first.
            if (isPaused)
            {
                mRequestProcessor.PauseProcessQueue = isPaused;
                mRequestProcessor.ContinueProcessingSignal.Reset(); // Disable Processing when set to false
            }
            else
            {
                mRequestProcessor.PauseProcessQueue = isPaused;
                mRequestProcessor.ContinueProcessingSignal.Set(); // Enable Processing
            }
        }

        /// <summary>
        /// Aborts the requests
        /// </summary>
        public void Abort()
        {
            // Only this method sets IsAborted, and nothing in this class clears it.
            IsAborted = true;

            // Queued requests are dropped without HandleCancel and without a completion event. A
            // request that is already executing keeps running.
            mRequestProcessor.DequeueAllRequest(); // Dequeue any request on the queue
            lock (mRequestMap)
            {
                mRequestMap.Clear(); // Remove any FDT1 requests for cancellation
            }
        }

        /// <summary>
        /// Cancels the request.
        /// </summary>
        /// <param name="invokeId">Invoke Id</param>
        public void CancelRequest(string invokeId)
        {
            // Only requests still in the map can be cancelled, that is, ones queued or executing
            // through ProcessRequest. An unknown id is ignored.
            lock (mRequestMap)
            {
                if (mRequestMap.ContainsKey(invokeId))
                {
                    mRequestMap[invokeId].HandleCancel();
                }
            }
        }

        /// <summary>
        /// Cancels the requests by BLKey
        /// </summary>
        /// <param name="blKey">BLKey</param>
        public void CancelRequestsByBlKey(string blKey)
        {
            // This reaches only requests still waiting in the queue, because the executing one has
            // already been dequeued.
            mRequestProcessor.CancelBLKeyRelatedRequest(blKey);
        }

        /// <summary>
        /// Cancels all requests
        /// </summary>
        public void CancelAllRequests()
        {
            mRequestProcessor.CancelAllRequest();
        }

        /// <summary>
        /// Handles the process completed event to remove the request after. 
        /// It is up to the consumer to know when the FDT has been cancelled.
        /// </summary>
        /// <param name="request">request</param>
        private void OnProcessCompleted(Fdt1RequestHandler request)
        {
            lock (mRequestMap)
            {
                if (request != null)
                {
                    // After Abort has cleared the map, the entry may already be gone.
                    if (mRequestMap.ContainsKey(request.InvokeId))
                    {
                        mRequestMap.Remove(request.InvokeId);
                    }
                }
            }
        }
    }
}
