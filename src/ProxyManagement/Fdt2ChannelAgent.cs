namespace FA.FdtFacilitation.ProxyManagement
{
    using Fdt;
    using Fdt.Communication;
    using FA.FdtFacilitation;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Represents the Fdt2ChannelAgent
    /// </summary>
    internal class Fdt2ChannelAgent : ChannelAgent, ICommunication, IScanning, ISubscription
    {
        private const string CLASS_NAME = "Fdt2ChannelAgent";

        /// <summary>
        /// Set only by BeginConnect. Abort invokes it only when it is non-null, so an Abort before
        /// any BeginConnect sends nothing.
        /// </summary>
        private AbortCallback mAbortCallback;
        /// <summary>
        /// Holds the default Guid until EndConnect stores the reference from the connect response.
        /// Abort reports whatever value is held at that moment.
        /// </summary>
        private Guid mConnectCommRef = new Guid();

        /// <summary>
        /// Initializes the Fdt2ChannelAgent
        /// </summary>
        /// <param name="uniqueDeviceTag">unique device tag from the request</param>
        /// <param name="commChannel">DTM1 comm channel</param>
        /// <param name="protocol">communication protocol</param>
        public Fdt2ChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol)
            : base(uniqueDeviceTag, commChannel, protocol)
        {
        }

        /// <summary>
        /// Gets the supported protocol of the communication channel.
        /// </summary>
        public virtual FdtList<BusCategory> SupportedProtocols
        {
            get
            {
                // Every access re-runs ValidateCommChannelObject, so reading this property throws
                // if the wrapped object is not an ICommunicationChannel.
                return GetCommChannel().SupportedProtocols;
            }
        }

        /// <summary>
        /// Timer elapsed event when agent is idle for longer than the configured standby time.
        /// </summary>
        /// <param name="data"></param>
        private void timerElapsed(object data)
        {
            // Cleared before the event is raised, so handlers already observe the agent as
            // disconnected.
            IsConnected = false;

            if (AgentConnectionTimeoutElapsed != null)
            {
                AgentConnectionTimeoutElapsed(UniqueDeviceTag);
            }
        }

        /// <summary>
        /// Validate the communication channel object
        /// </summary>
        protected override void ValidateCommChannelObject()
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "ValidateCommChannelObject()");

            // Every delegating member reaches the channel through GetCommChannel, so a wrongly
            // typed channel object fails each call here rather than at construction.
            if (!(mCommChannel is ICommunicationChannel))
            {
                throw new Exception("Unknown object to be proxied.");
            }
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "ValidateCommChannelObject()");
        }

        /// <summary>
        /// Abort a connection to the communication channel
        /// </summary>
        /// <param name="blKey">BL Key</param>
        /// <param name="dontSendRequest">Dont Send Request flag</param>
        public override void Abort(string blKey, bool dontSendRequest = false)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "Abort()");

            // With dontSendRequest set, neither validation nor the abort callback runs; only the
            // log entries are written.
            if (!dontSendRequest)
            {
                ValidateCommChannelObject();

                if (null != mAbortCallback)
                {
                    // The abort message always carries an empty details list.
                    List<FAAbortDetails> abortDetails = new List<FAAbortDetails>();

                    // Uses the reference captured by the last successful EndConnect, not one
                    // supplied by the caller.
                    mAbortCallback(new FAAbortMessage(mConnectCommRef, abortDetails));
                }
            }
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "Abort()");
        }

        /// <summary>
        /// Validate the connections of the channel agent.
        /// </summary>
        protected override void ValidateConnection()
        {
            // do nothing
        }

        #region Fdt.Communication.ICommunication

        /// <summary>
        /// Pure pass-through; unlike EndCommunicationRequest, starting a request does not touch the
        /// standby timer.
        /// </summary>
        public virtual IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> request, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "BeginCommunicationRequest()");

            IAsyncResult result = null;
            result = GetCommChannel().Communication.BeginCommunicationRequest(request, communicationReference, progress, callback, asyncState);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "BeginCommunicationRequest()");
            return result;
        }

        /// <summary>
        /// Begins the establishment of the communication channel with the device
        /// </summary>
        /// <param name="request">input parameter for the begin connection</param>
        /// <param name="callback">call back function</param>
        /// <param name="asyncState">async states</param>
        /// <returns>asynchronous result of the connection</returns>
        public virtual IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "BeginConnect()");

            IAsyncResult result = null;
            // Stored before forwarding, so the callback stays registered even if the channel's
            // BeginConnect throws.
            mAbortCallback = abortCallback;
            result = GetCommChannel().Communication.BeginConnect(request, abortCallback, progress, callback, asyncState);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "BeginConnect()");
            return result;
        }

        /// <summary>
        /// Begins the disconnection of the communication channel with the device
        /// </summary>
        /// <param name="request">input parameter for the begin disconnection</param>
        /// <param name="callback">call back function</param>
        /// <param name="asyncState">async states</param>
        /// <returns>asynchronous result of the disconnection</returns>
        public virtual IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "BeginDisconnect()");

            IAsyncResult result = null;
            result = GetCommChannel().Communication.BeginDisconnect(request, progress, callback, asyncState);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "BeginDisconnect()");

            return result;
        }

        /// <summary>
        /// Cancels a communication request
        /// </summary>
        /// <param name="asyncResult">asynchronous call</param>
        public virtual void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "CancelCommunicationRequest()");

            GetCommChannel().Communication.CancelCommunicationRequest(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "CancelCommunicationRequest()");
        }

        /// <summary>
        /// Cancels the beginning if the connection
        /// </summary>
        /// <param name="asyncResult">asynchronous call</param>
        public virtual void CancelConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "CancelConnect()");

            GetCommChannel().Communication.CancelConnect(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "CancelConnect()");
        }

        /// <summary>
        /// Ends the communication request
        /// </summary>
        /// <param name="asyncResult">asynchronous call</param>
        public virtual FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "EndCommunicationRequest()");

            FdtList<TransactionResponse> result = null;
            result = GetCommChannel().Communication.EndCommunicationRequest(asyncResult);

            // Read on every completed request. Only the exact lowercase string "true" enables the
            // standby handling; "True" or "1" leave the timer untouched.
            string strIsPRMConfigValue = Welbetor.Fa.Config.Utility.ConfigUtility.GetInstance().
                BLFrameServerConfigUtility.GetValueFromKey("IsPRMConfiguration", "");
            if (strIsPRMConfigValue.Equals("true"))
            {
                // Only a timer already created by EndConnect is rescheduled; none is created here.
                // Each completed request therefore restarts the standby countdown.
                if (mConnectionTimeoutTimer != null)
                {
                    int maxPrmStandbyTime = 0;
                    if (int.TryParse(Welbetor.Fa.Config.Utility.ConfigUtility.GetInstance().
                        BLFrameServerConfigUtility.GetValueFromKey("MaxPRMStandbyTime", ""), out maxPrmStandbyTime))
                    {
                        // A zero period makes the timer fire once. For example, a setting of "30"
                        // fires timerElapsed 30 minutes after the last completed request, and a
                        // setting of "0" fires it immediately. Timer rejects negative spans other
                        // than -1 ms, so a negative setting makes Change throw.
                        mConnectionTimeoutTimer.Change(TimeSpan.FromMinutes(maxPrmStandbyTime), TimeSpan.Zero);
                    }
                    else
                    {
                        //Default 48 hrs
                        mConnectionTimeoutTimer.Change(TimeSpan.FromMinutes(2880), TimeSpan.Zero);
                    }
                }
            }
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "EndCommunicationRequest()");

            return result;
        }

        /// <summary>
        /// Ends the beginning of the connection
        /// </summary>
        /// <param name="asyncResult">asynchronous call</param>
        public virtual ConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "EndConnect()");

            ConnectResponse result = null;
            result = GetCommChannel().Communication.EndConnect(asyncResult);
            // The reference is kept for Abort. The response is dereferenced without a null check.
            mConnectCommRef = result.CommunicationReference;

            // Same case-sensitive "true" check as in EndCommunicationRequest. Without it, no timer
            // exists and the agent never times out on its own.
            string strIsPRMConfigValue = Welbetor.Fa.Config.Utility.ConfigUtility.GetInstance().
                BLFrameServerConfigUtility.GetValueFromKey("IsPRMConfiguration", "");
            if (strIsPRMConfigValue.Equals("true"))
            {
                int maxStandbyTime = 0;
                if (int.TryParse(Welbetor.Fa.Config.Utility.ConfigUtility.GetInstance().
                    BLFrameServerConfigUtility.GetValueFromKey("MaxPRMStandbyTime", ""), out maxStandbyTime))
                {
                    // The timer is created at most once per agent. A later EndConnect does not
                    // restart it; only EndCommunicationRequest reschedules it.
                    if (mConnectionTimeoutTimer == null)
                    {
                        // The communication reference is passed as timer state. The due time is
                        // MaxPRMStandbyTime in minutes, and the zero period makes it a one-shot.
                        mConnectionTimeoutTimer = new Timer(new TimerCallback(timerElapsed), result.CommunicationReference,
                            TimeSpan.FromMinutes(maxStandbyTime), TimeSpan.Zero);
                    }
                }
                else
                {
                    //Default 48 hrs
                    if (mConnectionTimeoutTimer == null)
                    {
                        // A missing or unparseable MaxPRMStandbyTime falls back to 2880 minutes,
                        // which is 48 hours.
                        mConnectionTimeoutTimer = new Timer(new TimerCallback(timerElapsed), result.CommunicationReference,
                            TimeSpan.FromMinutes(2880), TimeSpan.Zero);
                    }
                }
            }

            // Set regardless of the PRM setting, and only after the channel's EndConnect returned
            // without throwing.
            IsConnected = true;
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "EndConnect()");
            return result;
        }

        /// <summary>
        /// Ends the disconnection
        /// </summary>
        /// <param name="asyncResult">asynchronous call</param>
        public virtual DisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "EndDisconnect()");

            DisconnectResponse result = null;
            // Failures from the channel are logged and swallowed, so callers receive null instead
            // of an exception.
            try
            {
                result = GetCommChannel().Communication.EndDisconnect(asyncResult);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.ERROR, string.Format("Exception: {0}", ex.ToString()),
                    CLASS_NAME, "EndDisconnect()");
            }
            finally
            {
                // Runs on both success and failure, so the agent is always marked disconnected
                // after EndDisconnect.
                IsConnected = false;
            }
            
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "EndDisconnect()");

            return result;
        }

        #endregion Fdt.Communication.ICommunication

        #region Fdt.Communication.IScanning

        /// <summary>
        /// Begins the asynchronous scan request.
        /// </summary>
        /// <param name="request">Input request for scanning</param>
        /// <param name="progress">Scan progress</param>
        /// <param name="callback">Callback for asynchronous scan operation</param>
        /// <param name="asyncState">Asynchronous state</param>
        /// <returns>Asynchronous result</returns>
        public virtual IAsyncResult BeginScanRequest(ScanRequest request, ProgressCallback<FdtList<Fdt.Dtm.DeviceScanInfo>> progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "BeginScanRequest()");

            IAsyncResult result = null;
            result = GetCommChannel().Scanning.BeginScanRequest(request, progress, callback, asyncState);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "BeginScanRequest()");
            return result;
        }

        /// <summary>
        /// Cancels the begin asynchonous scan request.
        /// </summary>
        /// <param name="asyncResult">Asynchonous result</param>
        public virtual void CancelScanRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "CancelScanRequest()");

            GetCommChannel().Scanning.CancelScanRequest(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "CancelScanRequest()");
        }

        /// <summary>
        /// Ends the asynchronous scan request.
        /// </summary>
        /// <param name="asyncResult">Asynchronous result</param>
        /// <returns>The collection of information about devices discovered</returns>
        public virtual FdtList<Fdt.Dtm.DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "EndScanRequest()");

            FdtList<Fdt.Dtm.DeviceScanInfo> result = null;
            result = GetCommChannel().Scanning.EndScanRequest(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "EndScanRequest()");

            return result;
        }

        #endregion

        #region Fdt.Communication.ISubscription

        /// <summary>
        /// Starts the establishment of a subscription between the DTM and the client.
        /// </summary>
        /// <param name="request">Subscription part of the configuration</param>
        /// <param name="progress">Operation progress state</param>
        /// <param name="subscriptionCallback">The callback for delivering subscriptions from the DTM to the client</param>
        /// <param name="callback">Callback for asynchronous subscription operation</param>
        /// <param name="asyncState">Asynchronous state</param>
        /// <returns>Asynchronous result</returns>
        public virtual IAsyncResult BeginSubscriptionInitialization(SubscribeRequest request, ProgressCallback progress, SubscriptionCallback subscriptionCallback, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "BeginSubscriptionInitialization()");

            IAsyncResult result = null;
            result = GetCommChannel().Subscription.BeginSubscriptionInitialization(request, progress, subscriptionCallback, callback, asyncState);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "BeginSubscriptionInitialization()");
            return result;
        }

        /// <summary>
        /// Starts the termination of the subscription with the DTM.
        /// </summary>
        /// <param name="request">Common part of the configuration</param>
        /// <param name="progress">Operation progress state</param>
        /// <param name="callback">Callback for asynchronous unsubscribe operation</param>
        /// <param name="asyncState">Asynchronous state</param>
        /// <returns>Asynchronous result</returns>
        public virtual IAsyncResult BeginSubscriptionTermination(UnsubscribeRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "BeginSubscriptionTermination()");

            IAsyncResult result = null;
            result = GetCommChannel().Subscription.BeginSubscriptionTermination(request, progress, callback, asyncState);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "BeginSubscriptionTermination()");
            return result;
        }

        /// <summary>
        /// Ends the subscribe session operation.
        /// </summary>
        /// <param name="asyncResult">The representation of the operation.</param>
        /// <returns>Contains information which operation configuration was applied.</returns>
        public virtual SubscribeResponse EndSubscriptionInitialization(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "EndSubscriptionInitialization()");

            SubscribeResponse result = null;
            result = GetCommChannel().Subscription.EndSubscriptionInitialization(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "EndSubscriptionInitialization()");

            return result;
        }

        /// <summary>
        /// Ends the unsubscribe session operation.
        /// </summary>
        /// <param name="asyncResult">The representation of the operation.</param>
        /// <returns>Contains information which operation configuration was applied.</returns>
        public virtual UnsubscribeResponse EndSubscriptionTermination(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function started"),
                CLASS_NAME, "EndSubscriptionTermination()");

            UnsubscribeResponse result = null;
            result = GetCommChannel().Subscription.EndSubscriptionTermination(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.INFO, string.Format("Function ended"),
                CLASS_NAME, "EndSubscriptionTermination()");

            return result;
        }


        #endregion

        /// <summary>
        /// Gets the communication channel
        /// </summary>
        /// <returns>communication channel</returns>
        private ICommunicationChannel GetCommChannel()
        {
            // Validation runs on every call, so each forwarded operation throws the same exception
            // when the channel object has the wrong type.
            ValidateCommChannelObject();
            return mCommChannel as ICommunicationChannel;
        }
    }
}
