/*
 * Adapts a channel object that must implement ICommunicationServices for a single device tag. It
 * forwards connect, disconnect, transaction and abort calls to that service using UniqueDeviceTag,
 * and re-raises the service's notifications as this agent's events after filtering by tag. Each
 * request method subscribes lazily to the matching service event, guarded by a registration flag.
 * The response handlers check the tag, the forced-abort flag and a non-null response before
 * raising anything. The connect response supplies the communication reference that later
 * transactions and Abort send back, and transactions can be buffered between SequenceBegin and
 * SequenceEnd and sent together by SequenceStart.
 */
using FA.FrameCommon;
using FA.ServiceClients;
using Fdt.Communication;
using Logging;
using System;
using System.Collections.Generic;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Object wich has the responsibility to provide the communication services.
    /// </summary>
    internal class RemoteChannelAgent: ChannelAgent
    {

        #region Events

        /// <summary>
        /// Raised with the service's abort message from OnAbortCallback, only after the agent's
        /// response subscriptions have been removed.
        /// </summary>
        public event RemoteCommunicationAbortedEvent Aborted;
        /// <summary>
        /// For a batch sent by SequenceStart, the invoke id in the response belongs to the fresh
        /// Guid string generated there, not to any of the buffered calls.
        /// </summary>
        public event RemoteTransactionResponseEvent TransactionResponseReceived;
        public event RemoteConnectResponseEvent ConnectResponseReceived;
        public event RemoteDisconnectResponseEvent DisconnectResponseReceived;
        /// <summary>
        /// Raised for every error on this device tag regardless of the forced-abort flag, because
        /// the error subscription is made once in the constructor rather than per request.
        /// </summary>
        public event RemoteErrorResponseEvent ErrorResponseReceived; 

        #endregion

        #region Fields

        /// <summary>
        /// Buffer for requests collected between SequenceBegin and SequenceEnd; it stays null until
        /// the first SequenceBegin and is cleared, not replaced, after each send.
        /// </summary>
        protected List<TransactionRequest> mSequenceRequest;
        /// <summary>
        /// Each of these flags records that the matching service event has this agent's handler, so
        /// repeated requests add no duplicate handlers; a flag is set even if the subscription
        /// threw, and is reset by the handlers or UnregisterEvents.
        /// </summary>
        protected bool mConnectEventRegistered;
        protected bool mDisconnectEventRegistered; 
        protected bool mTransactionEventRegistered; 
        /// <summary>
        /// Requests are buffered only while mSequenceBegan is set and mSequenceEnded is not, and
        /// SequenceStart sends only when both are set.
        /// </summary>
        protected bool mSequenceBegan;
        protected bool mSequenceEnded;
        /// <summary>
        /// Set by Abort and cleared by the next ConnectRequest; while set, connect, disconnect and
        /// transaction responses are dropped instead of raised.
        /// </summary>
        protected bool mIsForcedAbort;
        protected Guid mDtmSytemTag;
        /// <summary>
        /// Communication reference taken from the last accepted connect response; sent with every
        /// transaction and, as a lowercase string, with Abort.
        /// </summary>
        protected Guid mCommRef; 

        #endregion

        #region Constructor

        /// <summary>
        /// The error subscription made here lasts for the agent's lifetime; if the channel is not
        /// an ICommunicationServices, GetCommServices throws inside the try and construction
        /// continues with only a logged warning.
        /// </summary>
        public RemoteChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol)
            : base(uniqueDeviceTag, commChannel, protocol)
        {
            // Generate an unique dtm system tag
            mDtmSytemTag = Guid.NewGuid();
            this.mSequenceBegan = false;
            this.mSequenceEnded = false;
            this.mIsForcedAbort = false;

            try
            {
                this.GetCommServices().ErrorResponseReceived += new ErrorResponseEvent(OnErrorResponseReceived);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.Warning,
                    string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                    "RemoteChannelAgent", "RemoteChannelAgent()");
            }
        }

        #endregion

        #region Overridden implementations

        /// <summary>
        /// The cleanup runs only for a false argument: the base first, then the error handler and
        /// whichever response handlers the flags mark as attached. Removing a new delegate for the
        /// same method works because C# event removal matches by target and method.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                base.Dispose(isDisposing);
                try
                {
                    this.GetCommServices().ErrorResponseReceived -= new ErrorResponseEvent(OnErrorResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "RemoteChannelAgent()");
                }

                UnregisterEvents();
            }
        }

        /// <summary>
        /// Called by GetCommServices on every access, so a channel of the wrong type fails each
        /// call with a plain Exception.
        /// </summary>
        protected override void ValidateCommChannelObject()
        {
            // The RemoteChannelAgent should manage commChannel of type ICommunicationServices only
            if (!(mCommChannel is ICommunicationServices))
                throw new Exception("Unknown object to be proxied.");
        }        

        public virtual void Abort()
        {
            Logger.LogInternalMessage(
                     InternalLogCategory.Method,
                     string.Format("Function started"),
                     "RemoteChannelAgent", "Abort()");

            // The flag is set before the service call so that responses arriving while the abort
            // is in progress are already dropped.
            mIsForcedAbort = true;
            this.GetCommServices().Abort(this.UniqueDeviceTag, new FAAbortRequest(mCommRef.ToString().ToLower()));

            Logger.LogInternalMessage(
                     InternalLogCategory.Method,
                     string.Format("Function ended"),
                     "RemoteChannelAgent", "Abort()");
        }

        public override void Abort(string blKey, bool dontSendRequest = false)
        {
            // Nothing at all happens when dontSendRequest is true, not even setting the
            // forced-abort flag.
            if (!dontSendRequest)
                this.Abort();
        }

        #endregion

        #region APIs

        public virtual bool ConnectRequest(string invokeId, FAConnectRequest request)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "ConnectRequest()");

            bool bRetVal = true;
            // Clearing the flag lets responses to this new connection be raised again after an
            // earlier Abort.
            this.mIsForcedAbort = false;

            // The connect handler removes itself after the first response for this tag, so each
            // connect re-subscribes here.
            if (!mConnectEventRegistered)
            {
                try
                {
                    this.GetCommServices().ConnectResponseReceived += new ConnectResponseEvent(OnConnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "ConnectRequest()");
                }
                mConnectEventRegistered = true;
            }

            // OnAbortCallback is handed to the service as the abort callback for this connection;
            // the service's result is returned unchanged.
            bRetVal = this.GetCommServices().ConnectRequest(this.UniqueDeviceTag, invokeId, request, new FAAbortCallback(OnAbortCallback));

            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "ConnectRequest()");

            return bRetVal;
        }

        public virtual bool DisconnectRequest(string invokeId, FADisconnectRequest request)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "DisconnectRequest()");

            bool bRetVal = true;

            // The disconnect handler calls UnregisterEvents, so after each disconnect response all
            // response subscriptions are gone and the next request subscribes again.
            if (!mDisconnectEventRegistered)
            {
                try
                {
                    this.GetCommServices().DisconnectResponseReceived += new DisconnectResponseEvent(OnDisconnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "DisconnectRequest()");
                }
                mDisconnectEventRegistered = true;
            }            

            // The forced-abort flag is not cleared here, so after Abort the disconnect response is
            // still dropped.
            bRetVal = this.GetCommServices().DisconnectRequest(this.UniqueDeviceTag, invokeId, request);

            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "DisconnectRequest()");

            return bRetVal;
        }

        /// <summary>
        /// Get the list of supported protocols
        /// </summary>
        public virtual List<FABusCategory> GetSupportedProtocols()
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "GetSupportedProtocols()");

            // Passes straight through to the service; no event or flag is involved.
            List<FABusCategory> supportedProtocols = this.GetCommServices().GetSupportedProtocols(this.UniqueDeviceTag);

            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function ended"),
                "RemoteChannelAgent", "GetSupportedProtocols()");

            return supportedProtocols;
        }

        /// <summary>
        /// Perform a Batch Transaction by marking the beginning.
        /// </summary>
        public virtual bool SequenceBegin()
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "SequenceBegin()");

            bool bRetVal = true;

            // Reusing an existing list means a second SequenceBegin before SequenceStart keeps the
            // requests already buffered.
            if (mSequenceRequest == null)
            {
                mSequenceRequest = new List<TransactionRequest>();
            }
            mSequenceBegan = true;

            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function ended"),
                "RemoteChannelAgent", "SequenceBegin()");

            return bRetVal;
        }

        /// <summary>
        /// Perform a Batch Transaction by marking the end.
        /// </summary>
        public virtual bool SequenceEnd()
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "SequenceEnd()");

            bool bRetVal = true;

            // Only marks the end; nothing is sent until SequenceStart, and from now on
            // TransactionRequest sends directly instead of buffering.
            mSequenceEnded = true;

            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function ended"),
                "RemoteChannelAgent", "SequenceEnd()");

            return bRetVal;
        }

        /// <summary>
        /// Perform a Batch Transaction by marking the start.
        /// </summary>
        public virtual bool SequenceStart()
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "SequenceStart()");

            bool bRetVal = false;

            // Example: SequenceBegin, two TransactionRequest calls with three and two items,
            // SequenceEnd, then SequenceStart sends one request of five items under a new
            // lowercase Guid invoke id. If either flag is missing, nothing is sent and false is
            // returned.
            if (mSequenceBegan && mSequenceEnded)
            {
                bRetVal = this.GetCommServices().TransactionRequest(this.UniqueDeviceTag, Guid.NewGuid().ToString().ToLower(), mSequenceRequest, mCommRef);

                // Both flags and the buffer are reset after the call so the next sequence starts
                // empty.
                mSequenceBegan = false;
                mSequenceEnded = false;
                mSequenceRequest.Clear();
            }

            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function ended"),
                "RemoteChannelAgent", "SequenceStart()");
            return bRetVal;
        }

        public virtual bool TransactionRequest(string invokeId, List<TransactionRequest> request)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.Method,
                string.Format("Function started"),
                "RemoteChannelAgent", "TransactionRequest()");

            bool bRetVal = true;

            // Subscribing before the request is sent or buffered means the response handler is
            // already attached when the service answers.
            if (!mTransactionEventRegistered)
            {
                try
                {
                    this.GetCommServices().TransactionResponseReceived += new TransactionResponseEvent(OnTransactionResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "TransactionRequest()");
                }
                mTransactionEventRegistered = true;
            }

            // Buffered requests return true without contacting the service; mSequenceBegan is set
            // only after the list exists, so AddRange always has a target.
            if (mSequenceBegan && !mSequenceEnded)
            {
                mSequenceRequest.AddRange(request);
            }
            else
            {
                bRetVal = this.GetCommServices().TransactionRequest(this.UniqueDeviceTag, invokeId, request, mCommRef);
            }            

            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "TransactionRequest()");

            return bRetVal;
        }

        private void OnAbortCallback(FAAbortMessage abortMessage)
        {
            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function started"),
                    "RemoteChannelAgent", "OnAbortCallback()");

            // Without an Aborted subscriber nothing happens and the response subscriptions stay in
            // place; unregistering first stops later responses from being raised.
            if (Aborted != null)
            {
                UnregisterEvents();
                Aborted(abortMessage);
            }

            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "OnAbortCallback()");
        }

        private void OnConnectResponseReceived(string uniqueDeviceTag, string invokeId, ConnectResponse response)
        {
            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function started"),
                    "RemoteChannelAgent", "OnConnectResponseReceived()");

            // Responses for other device tags arrive on the shared service event; returning here
            // without unsubscribing keeps this handler waiting for this tag's response.
            if (uniqueDeviceTag != this.UniqueDeviceTag)
            {
                return;
            }

            if (ConnectResponseReceived != null)
            {
                if (uniqueDeviceTag == this.UniqueDeviceTag)
                {
                    if (!mIsForcedAbort)
                    {
                        // A null response, or one arriving after a forced abort, still
                        // unsubscribes below but leaves mCommRef unchanged.
                        if (response != null)
                        {
                            mCommRef = response.CommunicationReference;
                            ConnectResponseReceived(invokeId, response);
                        }
                    }
                }
            }

            try
            {
                // The connect handler is one-shot: it is removed after the first response for this
                // tag, whether or not that response was raised, and the flag is reset so the next
                // ConnectRequest subscribes again.
                this.GetCommServices().ConnectResponseReceived -= new ConnectResponseEvent(OnConnectResponseReceived);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.Warning,
                    string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "RemoteChannelAgent", "OnConnectResponseReceived()");
            }

            mConnectEventRegistered = false;

            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "OnConnectResponseReceived()");
        }

        private void OnDisconnectResponseReceived(string uniqueDeviceTag, string invokeId, DisconnectResponse response)
        {
            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function started"),
                    "RemoteChannelAgent", "OnDisconnectResponseReceived()");

            if (uniqueDeviceTag != this.UniqueDeviceTag)
            {
                return;
            }

            // Unregistering before the checks detaches every response handler, including this one,
            // even when the response is then dropped as null or forced-aborted.
            UnregisterEvents();

            if (DisconnectResponseReceived != null)
            {
                if (uniqueDeviceTag == this.UniqueDeviceTag)
                {
                    if (!mIsForcedAbort)
                    {
                        if (response != null)
                        {
                            DisconnectResponseReceived(invokeId, response);
                        }
                    }
                }
            }

            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "OnDisconnectResponseReceived()");
        }

        private void OnTransactionResponseReceived(string uniqueDeviceTag, string invokeId, List<TransactionResponse> response)
        {
            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function started"),
                    "RemoteChannelAgent", "OnTransactionResponseReceived()");
            // Unlike the connect and disconnect handlers, this one stays subscribed after a
            // response, so one subscription serves all transactions until UnregisterEvents.
            if (TransactionResponseReceived != null)
            {
                if (uniqueDeviceTag == this.UniqueDeviceTag)
                {
                    if (!mIsForcedAbort)
                    {
                        if (response != null)
                        {
                            TransactionResponseReceived(invokeId, response);
                        }
                    }
                }
            }
            Logger.LogInternalMessage(
                    InternalLogCategory.Method,
                    string.Format("Function ended"),
                    "RemoteChannelAgent", "OnTransactionResponseReceived()");
        }

        /// <summary>
        /// Builds an FACommunicationError with the device tag as GUI label, the error code's
        /// numeric value as a decimal string (an enum value of 12 gives "12"), and the description.
        /// Null responses and other tags are ignored.
        /// </summary>
        private void OnErrorResponseReceived(string uniqueDeviceTag, string invokeId, FAOperationStatusInfo response, ErrorReceivedFrom receivedFrom)
        {
            if (response != null)
            {
                if (uniqueDeviceTag == this.UniqueDeviceTag)
                {
                    FACommunicationError communicationError = new FACommunicationError()
                    {
                        DtmSystemGuiLabel = uniqueDeviceTag,
                        ErrorCode = string.Format("{0}",(int)response.Error.ErrorCode),
                        ErrorDescriptor = response.Error.Description
                    };
                    if (ErrorResponseReceived != null)
                    {
                        ErrorResponseReceived(invokeId, communicationError, receivedFrom);
                    }
                }                
            }
            
        }
        #endregion

        #region Private methods

        /// <summary>
        /// A handler is removed only if its flag says it was added, and each flag is reset even
        /// when removal throws, so a second call does nothing. The error handler is not touched
        /// here.
        /// </summary>
        private void UnregisterEvents()
        {
            if (mConnectEventRegistered)
            {
                try
                {
                    this.GetCommServices().ConnectResponseReceived -= new ConnectResponseEvent(OnConnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "UnregisterEvents()");
                }
                mConnectEventRegistered = false;
            }

            if (mTransactionEventRegistered)
            {
                try
                {
                    this.GetCommServices().TransactionResponseReceived -= new TransactionResponseEvent(OnTransactionResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "UnregisterEvents()");
                }
                mTransactionEventRegistered = false;
            }

            if (mDisconnectEventRegistered)
            {
                try
                {
                    this.GetCommServices().DisconnectResponseReceived -= new DisconnectResponseEvent(OnDisconnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.Warning,
                        string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                        "RemoteChannelAgent", "UnregisterEvents()");
                }
                mDisconnectEventRegistered = false;
            }
        }

        /// <summary>
        /// Validates on every call, then casts, so callers get either the typed service or the
        /// exception from ValidateCommChannelObject.
        /// </summary>
        private ICommunicationServices GetCommServices()
        {
            ValidateCommChannelObject();

            return (mCommChannel as ICommunicationServices);
        }

        #endregion
    }
}
