namespace FA.FdtFacilitation.ProxyManagement
{
    using Logging;
    using System;
    using System.Security;
    using System.Threading;
    using System.Timers;
    using Welbetor.Fa.Config.Utility;

    /// <summary>
    /// Represents the FDT1 request handler
    /// </summary>
    internal class Fdt1RequestHandler : IDisposable
    {
        /// <summary>
        /// Type of communication errors
        /// </summary>
        protected enum CommErrType
        {
            /// <summary>
            /// Member names are written verbatim via ToString into the communicationError
            /// attribute. Renaming or recasing a member changes the generated XML.
            /// </summary>
            abort,
            busy,
            invalidCommunicationReference,
            noConnection,
            noParallelServices,
            noPendingRequest,
            unknownError,
            timeout,
            dtmSpecific,
            notSupportedFeature,
            sequenceTimeExpired,
        }

        /// <summary>
        /// Wait handle of the request
        /// </summary>
        protected readonly ManualResetEvent mWaitHandle;

        /// <summary>
        /// Class name
        /// </summary>
        protected string CLASS_NAME;

        /// <summary>
        /// Is disposed status
        /// </summary>
        private bool mIsDisposed = false;

        /// <summary>
        /// Request timer object
        /// </summary>
        private System.Timers.Timer mRequestTimer;

        /// <summary>
        /// Response event
        /// </summary>
        private Fdt1ResponseEvent mResponseEvent;

        /// <summary>
        /// Response event
        /// </summary>
        public event Fdt1ResponseEvent ResponseReceived
        {
            // Lock-free subscribe: read the delegate, build a combined one, and publish it only if
            // no other thread replaced it meanwhile. Otherwise retry, so concurrent adds are never
            // lost.
            add
            {
                Fdt1ResponseEvent tempEventHandler, next, current;
                do
                {
                    current = mResponseEvent;
                    tempEventHandler = (Fdt1ResponseEvent)Delegate.Combine(current, value);
                    next = Interlocked.CompareExchange<Fdt1ResponseEvent>(ref mResponseEvent, tempEventHandler, current);
                }
                while (next != current);
            }
            // The same compare-and-swap retry as add. Removing a handler that is not subscribed
            // leaves the delegate unchanged and the loop ends after one pass.
            remove
            {
                Fdt1ResponseEvent tempEventHandler, next, current;
                do
                {
                    current = mResponseEvent;
                    tempEventHandler = (Fdt1ResponseEvent)Delegate.Remove(current, value);
                    next = Interlocked.CompareExchange<Fdt1ResponseEvent>(ref mResponseEvent, tempEventHandler, current);
                }
                while (next != current);
            }
        }

        /// <summary>
        /// Gets the communication channel
        /// </summary>
        protected IFAFdtCommunication Fdt1CommChannel
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the invoke ID
        /// </summary>
        public string InvokeId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the request
        /// </summary>
        public string Request
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the protocol ID
        /// </summary>
        protected string ProtocolId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the response
        /// </summary>
        public string Response
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the BLKey of this request handler
        /// </summary>
        public string BLKey
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the unique device tag of this request handler.
        /// </summary>
        public string UniqueDeviceTag
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets self's wait handle.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return mWaitHandle;
            }
        }

        /// <summary>
        /// Gets or sets the boolean if request is cancelled. Default false.
        /// </summary>
        public bool IsCancelTriggered
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes the FDT1RequestHandler
        /// </summary>
        /// <param name="blKey">BlKey</param>
        /// <param name="uniqueDeviceTag">Unique Device Tag</param>
        /// <param name="fdt1CommChannel">FDT 1 Communication Channel</param>
        /// <param name="invokeId">Invoke Id</param>
        /// <param name="request">Request</param>
        /// <param name="protocolId">Protocol Id</param>
        protected Fdt1RequestHandler(string blKey, string uniqueDeviceTag, IFAFdtCommunication fdt1CommChannel, string invokeId, string request, string protocolId)
        {
            CLASS_NAME = this.GetType().FullName;
            BLKey = blKey;
            UniqueDeviceTag = uniqueDeviceTag;
            Fdt1CommChannel = fdt1CommChannel;
            InvokeId = invokeId;
            Request = request;
            ProtocolId = protocolId;
            mIsDisposed = false;
            mWaitHandle = new ManualResetEvent(false);
        }

        /// <summary>
        /// Disposes the FDT1RequestHandler
        /// </summary>
        public void Dispose()
        {
            // Passes the current flag, so a second Dispose call returns at once and does not
            // dispose the wait handle twice.
            Dispose(mIsDisposed);
        }

        /// <summary>
        /// Disposes the FDT1RequestHandler
        /// </summary>
        /// <param name="isDisposed">IsDisposed flag of the object</param>
        protected virtual void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                return;
            }
            else
            {
                // The timer is stopped first so its Elapsed handler cannot run afterwards and call
                // Set on the disposed wait handle.
                UninitRequestTimer();

                if (mWaitHandle != null)
                {
                    mWaitHandle.Dispose();
                }
                // Drops every subscriber, so a later raise through OnResponseReceivedEventHandler
                // does nothing.
                mResponseEvent = null;

                mIsDisposed = true;
            }
        }

        /// <summary>
        /// Executes the request handler.
        /// </summary>
        public virtual void Execute()
        {
            // Do nothing. This method must be overridden by the
            // derived request handler.
        }

        /// <summary>
        /// Notifies the request handler that the response has been received.
        /// </summary>
        /// <param name="invokeId">Invoke Id</param>
        /// <param name="response">Response</param>
        public virtual void OnResponseReceived(string invokeId, string response)
        {
            // Do nothing by default. Override this method in the derived class.
            // Just leave it blank here to avoid being called by the base class.
        }

        /// <summary>
        /// Handles the cancellation.
        /// </summary>
        public virtual void HandleCancel()
        {
            // The timer and the response subscription are torn down before the abort error is
            // built. This stops a timeout or a late device response from producing a second
            // result.
            IsCancelTriggered = true;
            UninitRequestTimer();
            UnsubsribeResponseEvent();
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Request has been cancelled"),
                CLASS_NAME, "HandleCancel()");
            Response = GenerateCommunicationError(CommErrType.abort, "Request has been cancelled.");
            // Response is assigned before Set, so a thread released from AsyncWaitHandle reads the
            // abort error and not the previous value.
            mWaitHandle.Set();
            OnResponseReceivedEventHandler();
        }

        /// <summary>
        /// Generates the communication error based on generic FDT 1 schema.
        /// </summary>
        /// <param name="errType">Communication error</param>
        /// <param name="defaultDesc">Description</param>
        /// <returns>Communication error XML form</returns>
        protected virtual string GenerateCommunicationError(CommErrType errType, string defaultDesc)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Generating communication error response"),
                CLASS_NAME, "GenerateCommunicationError()");

            string fdtTypeSchema = string.Empty;

            // ProtocolId must not be null, or ToUpper throws. Any ID not listed falls through to
            // the HART schema.
            switch (ProtocolId.ToUpper())
            {
                case "036D1693-387B-11D4-86E1-00E0987270B9":
                case "D637FA31-FA59-4478-AE2D-5AAF111322E7":
                case "9E4F9043-3E57-4174-BB08-C8C5BA94EA6A":
                case "036D1501-387B-11D4-86E1-00E0987270B9":
                case  "036D1500-387B-11D4-86E1-00E0987270B9":
                case "EF69DF40-2291-11d5-9ED7-005004693077":
                case "3B0709A4-037D-4d97-AA7F-29145B95CEC2":
                case "BA7B5AC1-4570-452a-829B-D12E15A793BA":
                case "105F8D55-2AB7-49AA-812F-44DBF09837D3":
                case "717916CD-252C-4B13-BB9E-A1E987C1F1F4":
                case "ABE5C123-0714-4BA1-B67C-9E1B45469ED2":
                case "41AC4930-B617-11D4-9393-004033A0F806":
                case "EB603792-D469-42d5-B415-B46A5DE18AE6":
                case "E0C4EF38-1CB7-4E15-8B6F-F4CD5E290F2D":
                case "036D1498-387B-11D4-86E1-00E0987270B9":
                    fdtTypeSchema = "FDTHARTCommunicationSchema.xml";
                    break;
                case "036D1497-387B-11D4-86E1-00E0987270B9":
                    fdtTypeSchema = "FDTProfibusDPV0CommunicationSchema.xml";
                    break;
                case "036D1499-387B-11D4-86E1-00E0987270B9":
                    fdtTypeSchema = "FDTProfibusDPV1CommunicationSchema.xml";
                    break;
                case "036D1691-387B-11D4-86E1-00E0987270B9":
                    fdtTypeSchema = "FdtFFH1CommunicationSchema.xml";
                    break;
                case "036D1692-387B-11D4-86E1-00E0987270B9":
                    fdtTypeSchema = "FdtFFHseCommunicationSchema.xml";
                    break;
                default: // The default is HART until it is proven otherwise
                    fdtTypeSchema = "FDTHARTCommunicationSchema.xml";
                    break;
            }

            // SecurityElement.Escape escapes XML special characters, so quotes or angle brackets
            // in the tag or description cannot break the attribute values.
            string internalError = string.Format(@"<fdt:CommunicationError communicationError=""{0}""  tag=""{1}"" descriptor=""{2}""/>",
                errType.ToString(), SecurityElement.Escape(UniqueDeviceTag), SecurityElement.Escape(defaultDesc));
            string errorResponse = string.Format(@"<FDT xmlns=""x-schema:{0}"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">{1}</FDT>",
                fdtTypeSchema, internalError);
            // Example for a timeout on DPV0: <?xml version="1.0"?><FDT
            // xmlns="x-schema:FDTProfibusDPV0CommunicationSchema.xml" ...><fdt:CommunicationError
            // communicationError="timeout" .../></FDT>.
            string actualResult = string.Format(@"<?xml version=""1.0""?>{0}", errorResponse);

            return actualResult;
        }

        /// <summary>
        /// Handles the invocation of the response event.
        /// </summary>
        protected void OnResponseReceivedEventHandler()
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "OnResponseReceivedEventHandler()");

            // With no subscribers the response is only stored in Response and nothing is raised.
            if (mResponseEvent != null)
            {
                mResponseEvent(BLKey, InvokeId, Response);
            }

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "OnResponseReceivedEventHandler()");
        }

        /// <summary>
        /// Gets the request timeout.
        /// </summary>
        /// <returns>Request timeout in milliseconds</returns>
        protected virtual int GetRequestTimeout()
        {
            // Milliseconds, 60000 (60 s) when the key is absent. A non-numeric value makes
            // int.Parse throw FormatException.
            return int.Parse(ConfigUtility.GetInstance().BLFrameServerConfigUtility.GetValueFromKey("ProxyRequestTimeOut", "60000"));
        }

        /// <summary>
        /// Initializes the request timer.
        /// </summary>
        protected void InitRequestTimer()
        {
            int requestTimeout = GetRequestTimeout();
            // Zero or a negative value disables the timeout, and the request waits until a
            // response or a cancel arrives.
            if (requestTimeout <= 0)
            {
                mRequestTimer = null;
                return;
            }

            // Elapsed runs on a thread-pool thread, concurrently with response handling and
            // HandleCancel.
            mRequestTimer = new System.Timers.Timer(requestTimeout);
            mRequestTimer.Enabled = true;
            mRequestTimer.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Request has timeout"),
                CLASS_NAME, "InitRequestTimer()");

                // The handler removes the timer and the response subscription first, so this error
                // is the only result. A response arriving later is not forwarded.
                UninitRequestTimer();
                UnsubsribeResponseEvent();
                Response = GenerateCommunicationError(Fdt1RequestHandler.CommErrType.timeout, "Request has timed-out.");
                // Unlike HandleCancel, subscribers are notified here before the wait handle is
                // released.
                OnResponseReceivedEventHandler();
                mWaitHandle.Set();
            });
            mRequestTimer.Start();
        }

        /// <summary>
        /// Uninitializes the request timer.
        /// </summary>
        protected void UninitRequestTimer()
        {
            // The swap to null lets exactly one caller stop and dispose the timer: the timer
            // thread, a cancel or Dispose. Everyone else sees null and does nothing.
            System.Timers.Timer requestTimer = Interlocked.Exchange(ref mRequestTimer, null);
            if (requestTimer != null)
            {
                requestTimer.Stop();
                requestTimer.Dispose();
            }
        }

        /// <summary>
        /// Unsubscribes the FDT1 response event.
        /// </summary>
        protected virtual void UnsubsribeResponseEvent()
        {
            // Do nothing in the base class.
            // Override this method in the derived class.
        }
    }
}
