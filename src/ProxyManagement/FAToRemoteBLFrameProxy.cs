/*
 * Adapts an Fdt2ChannelAgent, held by the base proxy, to the FA communication-channel interface.
 * Each Begin/End call is forwarded to the agent, with FA request and response types converted to
 * FDT types and back. Two maps tie the calls together. One maps the async result the agent returns
 * to the original request, so the End call can find it. The other maps each request list to the
 * client's progress callback, so agent progress can be routed back and converted. Begin calls mark
 * the proxy active, and on an activity timeout the agent is aborted for this BL key; agent aborts
 * and connection timeouts are relayed to client callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt;
using Fdt.Communication;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    internal class FAToRemoteBLFrameProxy : FAChannelProxy
    {
        #region Member fields

        /// <summary>
        /// Keyed by the request list instance. List&lt;T&gt; uses reference equality, so only the
        /// same list object that was passed to BeginCommunicationRequest finds its entry.
        /// </summary>
        private Dictionary<List<FATransactionRequest>, ProgressCallback<List<FATransactionResponse>>> mTransactionProgressMap;
        /// <summary>
        /// Maps each agent async result to the FA request that started it. The Begin methods add
        /// entries and the matching End methods remove them.
        /// </summary>
        private Dictionary<IAsyncResult, object> mAsyncResultRequestMap;
        private CommServiceTypeConversionHelper mConversionHelper;
        /// <summary>
        /// Holds the communication reference from the last successful EndConnect; it is Guid.Empty
        /// until then.
        /// </summary>
        private Guid mConnectCommReference;
        private FA.ServiceClients.ServiceClientProvider mServiceClient = null;
        private Guid mSessionIdFromSCP;


        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// GetAgent throws if channel is not an Fdt2ChannelAgent, and the constructor calls it to
        /// subscribe to the agent's timeout event, so such a proxy fails at construction.
        /// </summary>
        public FAToRemoteBLFrameProxy(object channel, string blkey) : base(channel, blkey)
        {
            mConversionHelper = new CommServiceTypeConversionHelper();
            mAsyncResultRequestMap = new Dictionary<IAsyncResult, object>();
            mTransactionProgressMap = new Dictionary<List<FATransactionRequest>, ProgressCallback<List<FATransactionResponse>>>();
            mConnectCommReference = Guid.Empty;

            // subscribe to the event need to subscribe to this event in order to report error back to the client application.
            GetAgent().AgentConnectionTimeoutElapsed += new Action<object>(OnAgentConnectionTimeout);
        }

        #endregion

        public override bool IsAgentConnected
        {
            get
            {
                // Reads the agent's state on every call; nothing is cached here.
                return GetAgent().IsConnected;
            }
        }

        #region Communication Service Implementation

        public override IAsyncResult BeginCommunicationRequest(List<FATransactionRequest> request, Guid communicationReference, ProgressCallback<List<FATransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "BeginCommunicationRequest()");

            IAsyncResult asyncResult = null;
            // Marks the proxy active; HandleActiveTimeout later aborts the agent when that
            // activity times out.
            SetActive();

            ProgressCallback<FdtList<TransactionResponse>> fdtProgress = null;
            // Without a client callback, null goes to the agent and no map entry is made, so
            // OnTransactionProgressCallback never runs for this request.
            if (progress != null)
            {
                fdtProgress = new ProgressCallback<FdtList<TransactionResponse>>(OnTransactionProgressCallback);
                AddTransactionProgress(request, progress);
            }

            FdtList<TransactionRequest> fdtFARequest = null;
            try
            {
                fdtFARequest = ConvertTransactionRequestsToFdt(request);
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.ERROR_LOG, 
                    string.Format("{0} on {1}:{2} -- {3}", e.GetType().Name, e.Source, e.TargetSite, e.Message), 
                    "FAToFdt2ChannelProxy", "BeginCommunicationRequest()");
                // Conversion failures reach the caller as an FAException wrapping the original
                // one, and the agent is not called.
                throw new FAException("Error converting the request to FDT 1.2 request", e);
            }
            asyncResult = GetAgent().BeginCommunicationRequest(fdtFARequest, communicationReference, fdtProgress, callback, asyncState);
            // Recorded after the agent call so EndCommunicationRequest can recover the request
            // list and drop its progress entry.
            AddRequest(asyncResult, request);

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "BeginCommunicationRequest()");
            return asyncResult;
        }

        private FdtList<TransactionRequest> ConvertTransactionRequestsToFdt(List<FATransactionRequest> transactionRequests)
        {
            FdtList<TransactionRequest> fdtFARequest = new FdtList<TransactionRequest>();

            foreach (FATransactionRequest transaction in transactionRequests)
            {
                // Relies on FATransactionRequest being assignable to TransactionRequest; no
                // field-by-field conversion happens here.
                fdtFARequest.Add(transaction);
            }

            return fdtFARequest;
        }


        public override List<FATransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "EndCommunicationRequest()");

            List<FATransactionResponse> response = null;
            FdtList<TransactionResponse> frameResponse = null;
            // Looked up before the agent call so that the finally block can still remove the
            // progress entry whatever happens.
            List<FATransactionRequest> fARequest = GetRequest(asyncResult) as List<FATransactionRequest>;
            try
            {
                // If this throws, frameResponse is still null, so the exception filter below does
                // not match and the agent's exception propagates unchanged. Only conversion
                // failures are logged and wrapped in FAException.
                frameResponse = GetAgent().EndCommunicationRequest(asyncResult);
                response = ConvertTransactionResponsesToFA(frameResponse);
            }
            catch (Exception e) when (frameResponse != null)
            {
                Logger.LogInternalMessage(InternalLogCategory.ERROR_LOG, 
                    string.Format("{0} on {1}:{2} -- {3}", e.GetType().Name, e.Source, e.TargetSite, e.Message), 
                    "FAToFdt2ChannelProxy", "EndCommunicationRequest()");
                throw new FAException("Error converting the response from FDT 1.2 to Comm Service equivalent", e);
            }
            finally
            {
                // Both entries are removed on success and on failure alike, so each completed
                // Begin/End pair leaves nothing behind in either map.
                RemoveRequest(asyncResult);
                RemoveTransactionProgress(fARequest);
            }

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "EndCommunicationRequest()");
            return response;
        }

        private List<FATransactionResponse> ConvertTransactionResponsesToFA(FdtList<TransactionResponse> responses)
        {
            List<FATransactionResponse> faResponses = new List<FATransactionResponse>();

            foreach (TransactionResponse trans in responses)
            {
                // The as cast yields a null entry for any response that is not an
                // FATransactionResponse, so the list keeps the same length as the agent's.
                faResponses.Add(trans as FATransactionResponse);
            }

            return faResponses;
        }

        public override void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "CancelCommunicationRequest()");

            // Passed straight to the agent; the async-result map entry is not removed here.
            GetAgent().CancelCommunicationRequest(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "CancelCommunicationRequest()");
        }

        public override IAsyncResult BeginConnect(FAConnectRequest request, ProgressCallback progress, FAAbortCallback abortCallback, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "BeginConnect()");

            IAsyncResult asyncResult = null;

            SetActive();

            // Stored in the base field that OnAbortCallback reads. The agent gets the private
            // wrapper instead of the client delegate, so abort messages are converted to FA types
            // first.
            mAbortCallback = abortCallback;

            asyncResult = GetAgent().BeginConnect(request, new AbortCallback(OnAbortCallback), progress, callback, asyncState);

            AddRequest(asyncResult, request);

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "BeginConnect()");
            return asyncResult;
        }

        public override FAConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "EndConnect()");

            //the AsyncResult obtained upon the EndConnect() is no longer valid and cannot be used with the CancelConnect() method.
            ConnectResponse response = null;
            try
            {
                response = GetAgent().EndConnect(asyncResult);
                // A null response from the agent throws here; in every case the finally block
                // still drops the map entry.
                mConnectCommReference = response.CommunicationReference;
            }
            finally
            {
                RemoveRequest(asyncResult);
            }
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "EndConnect()");
            // Returns null if the agent's response is not an FAConnectResponse.
            return response as FAConnectResponse;
        }

        public override void CancelConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "CancelConnect()");

            GetAgent().CancelConnect(asyncResult);

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "CancelConnect()");
        }

        public override IAsyncResult BeginDisconnect(FADisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "BeginDisconnect()");

            IAsyncResult asyncResult = null;

            // Marks the proxy active, then takes the communication reference from the request's
            // fieldbus frame XML and writes it onto the request before it goes to the agent. The
            // request must be an FAFdtPassThroughDisconnectRequest; otherwise the as cast yields
            // null and the dereference throws.
            SetActive();
            ((DisconnectRequest)request).CommunicationReference = GetCommRefFromXml(((request as FAFdtPassThroughDisconnectRequest).FieldbusFrame));
            asyncResult = GetAgent().BeginDisconnect(request, progress, callback, asyncState);

            AddRequest(asyncResult, request);

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "BeginDisconnect()");
            return asyncResult;
        }

        public override FADisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "EndDisconnect()");

            // Called before the try, so if the agent throws, the map entry stays and the abort
            // callback remains set.
            DisconnectResponse response = GetAgent().EndDisconnect(asyncResult);
            try
            {
            }
            finally
            {
                RemoveRequest(asyncResult);
                // Clearing the client callback stops later agent aborts from being forwarded after
                // the disconnect.
                this.mAbortCallback = null;
            }
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "EndDisconnect()");
            return response as FADisconnectResponse;
        }

        protected override List<FABusCategory> GetSupportedProtocols()
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "GetSupportedProtocols()");

            List<FABusCategory> busCats = new List<FABusCategory>();
            // Read before the try, so exceptions from the agent's property are not wrapped; only
            // conversion errors become FAException.
            FdtList<BusCategory> fdtBusCats = GetAgent().SupportedProtocols;
            try
            {
                busCats = mConversionHelper.ConvertBusCategoryToCS(fdtBusCats);
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.ERROR_LOG, string.Format("{0} on {1}:{2} -- {3}", e.GetType().Name, e.Source, e.TargetSite, e.Message), "FAToFdt2ChannelProxy", "GetSupportedProtocols()");
                throw new FAException("Error converting the response from FDT 1.2 to Comm Service equivalent", e);
            }

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "GetSupportedProtocols()");
            return busCats;
        }

        protected override void HandleActiveTimeout()
        {
            // reset the active flag  
            base.HandleActiveTimeout();

            // Passes this proxy's BL key to the agent's Abort once the base has reset the active
            // flag.
            GetAgent().Abort(BLKey, true);
        }
      
        #endregion


        //---------------------------------------------------------------------
        #region private methods

        private Fdt2ChannelAgent GetAgent()
        {
            // Every agent call goes through this check, so the proxy only works over an
            // Fdt2ChannelAgent.
            if (!(mProxiedObject is Fdt2ChannelAgent))
            {
                throw new Exception("Unknown communication agent object.");
            }
            return mProxiedObject as Fdt2ChannelAgent;
        }

        public virtual Guid GetCommRefFromXml(string xml)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started: xml = {0}", xml), "Fdt1ChannelAgent", "GetCommRefFromXml()");

            Guid commRef = Guid.Empty;
            try
            {
                string tagName = "communicationReference";
                // Example: for input containing communicationReference="G", the substring starts
                // at the tag. Splitting on '=' and '"' into at most 4 parts gives
                // "communicationReference", "" (between = and "), "G" and the unsplit remainder,
                // so tokens[2] holds the value. If the tag is absent, IndexOf returns -1 and
                // Substring throws.
                string fromTag = xml.Substring(xml.IndexOf(tagName));
                string[] tokens =
                    fromTag.Split(new char[] { Convert.ToChar(@"="), Convert.ToChar(@""""), Convert.ToChar(@"="), Convert.ToChar(@"""") },
                                                    4, StringSplitOptions.None);

                if (tokens != null && tokens.GetLength(0) > 2)
                {
                    commRef = new Guid(tokens[2]);
                }
            }
            catch (Exception e)
            {
                // Any failure, such as null xml, a missing tag or a value that is not a Guid, is
                // logged here, and the method returns Guid.Empty.
                Logger.LogInternalMessage(InternalLogCategory.ERROR_LOG, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", e.GetType().Name, e.Source, e.TargetSite, e.Message), "Fdt1ChannelAgent", "GetCommRefFromXml()");
            }

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended: commRef = {0}", commRef), "Fdt1ChannelAgent", "GetCommRefFromXml()");
            return commRef;
        }

        private object GetRequest(IAsyncResult asyncResult)
        {
            object request = null;
            lock (mAsyncResultRequestMap)
            {
                // Returns null for an unknown async result.
                mAsyncResultRequestMap.TryGetValue(asyncResult, out request);
            }
            return request;
        }

        private void AddRequest(IAsyncResult asyncResult, object request)
        {
            lock (mAsyncResultRequestMap)
            {
                // A second add with the same async result keeps the first request.
                if (!mAsyncResultRequestMap.ContainsKey(asyncResult))
                {
                    mAsyncResultRequestMap.Add(asyncResult, request);
                }
            }
        }

        public void RemoveRequest(IAsyncResult asyncResult)
        {
            lock (mAsyncResultRequestMap)
            {
                // Removing an absent key is a no-op, so the End and finally paths can call this
                // freely.
                if (mAsyncResultRequestMap.ContainsKey(asyncResult))
                {
                    mAsyncResultRequestMap.Remove(asyncResult);
                }
            }
        }

        private void AddTransactionProgress(List<FATransactionRequest> request, ProgressCallback<List<FATransactionResponse>> progress)
        {
            lock (mTransactionProgressMap)
            {
                // If the same list instance is registered twice, the first callback is kept.
                if (!mTransactionProgressMap.ContainsKey(request))
                {
                    mTransactionProgressMap.Add(request, progress);
                }
            }
        }

        public void RemoveTransactionProgress(List<FATransactionRequest> request)
        {
            lock (mTransactionProgressMap)
            {
                if (mTransactionProgressMap.ContainsKey(request))
                {
                    mTransactionProgressMap.Remove(request);
                }
            }
        }

        private void OnAbortCallback(AbortMessage abortMessage)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "OnAbortCallback()");

            // Aborts are dropped when no client callback is set (before BeginConnect or after
            // EndDisconnect) or when the message is null.
            if (mAbortCallback != null)
            {
                if (abortMessage != null)
                {
                    FAAbortMessage FAAbortMsg = new FAAbortMessage();

                    FAAbortMsg.CommunicationReference = abortMessage.CommunicationReference;

                    if (abortMessage.Details != null)
                    {
                        // Details stays unset unless the agent sent at least one entry; each entry
                        // copies the cause and the DTM label.
                        if (abortMessage.Details.Count > 0)
                        {
                            FAAbortMsg.Details = new List<FAAbortDetails>();
                            foreach (AbortDetails abortDetails in abortMessage.Details)
                            {
                                FAAbortMsg.Details.Add(new FAAbortDetails(abortDetails.Cause, abortDetails.DtmSystemGuiLabel));
                            }
                        }
                    }

                    // Invoked through the delegate's BeginInvoke, so the client callback runs
                    // asynchronously and the agent's thread does not wait for it.
                    mAbortCallback.BeginInvoke(FAAbortMsg, null, null);
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "OnAbortCallback()");
        }

        private void OnTransactionProgressCallback(ProgressInfo<FdtList<TransactionResponse>> progressInfo, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function started"), "FAToRemoteBLFrameProxy", "OnTransactionProgressCallback()");

            // Missing or empty intermediate results are ignored, because routing depends on the Id
            // of the first response.
            if (progressInfo != null && progressInfo.IntermediateResult != null && progressInfo.IntermediateResult.Count > 0)
            {
                List<FATransactionRequest> transactionRequest = null;
                ProgressCallback<List<FATransactionResponse>> transactionProgress = null;
                try
                {
                    lock (mTransactionProgressMap)
                    {
                        // Finds the registered request list that contains a request with the same
                        // Id as the first intermediate response. First throws if none matches; the
                        // empty catch swallows that and leaves both locals null, so no callback
                        // fires.
                        var pair = mTransactionProgressMap.Where(r => r.Key.Where(t => t.Id == progressInfo.IntermediateResult[0].Id).FirstOrDefault() != null).First();
                        transactionRequest = pair.Key;
                        transactionProgress = pair.Value;
                    }
                }
                catch
                {
                }

                // invoke the client's callback
                if (transactionRequest != null && transactionProgress != null)
                {
                    ProgressInfo<List<FATransactionResponse>> progressInfoCS = new ProgressInfo<List<FATransactionResponse>>();
                    List<FATransactionResponse> intermediateResultList =
                        mConversionHelper.ConvertTransactionResponseToCS(progressInfo.IntermediateResult, transactionRequest);
                    progressInfoCS.IntermediateResult = intermediateResultList;
                    progressInfoCS.Message = progressInfo.Message;
                    progressInfoCS.PercentComplete = progressInfo.PercentComplete;

                    // Unlike aborts, progress is delivered synchronously on the agent's callback
                    // thread, with the asyncState the agent supplied.
                    transactionProgress(progressInfoCS, asyncState);
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, string.Format("Function ended"), "FAToRemoteBLFrameProxy", "OnTransactionProgressCallback()");
        }

        private void OnAgentConnectionTimeout(object data)
        {
            // Relays the agent's timeout to subscribers of CommChannelProxyTimeout; with no
            // subscriber, the timeout is dropped.
            if (CommChannelProxyTimeout != null)
            {
                CommChannelProxyTimeout(data);
            }
        }

        #endregion
    }
}
