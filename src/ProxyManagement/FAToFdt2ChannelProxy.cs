using System;
using System.Collections.Generic;
using System.Linq;
using Fdt.Communication;
using FA;
using FAEx = FA.FAException;
using Fdt;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Comm Service to FDT 1.2 channel proxy
    /// </summary>
    internal class FAToFdt2ChannelProxy : FAChannelProxy
    {
        /// <summary>
        /// Progress callbacks keyed by the caller's request list. List&lt;T&gt; compares by
        /// reference, so one list instance identifies one request. Reusing an instance while it is
        /// pending keeps the first callback, because duplicates are ignored on add.
        /// </summary>
        private Dictionary<List<FATransactionRequest>,Fdt.ProgressCallback<List<FATransactionResponse>>> mTransactionProgressMap;
        /// <summary>
        /// Holds the original FA request for each agent async result; the End methods need it to
        /// convert the agent's response back to FA types.
        /// </summary>
        private Dictionary<IAsyncResult, object> mAsyncResultRequestMap;
        private CommServiceTypeConversionHelper mConversionHelper;
        /// <summary>
        /// Holds the communication reference from the most recent connect response, which SendAbort
        /// reports.
        /// </summary>
        private Guid mConnectCommReference;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channel">FDT 1.2 channel proxied</param>
        public FAToFdt2ChannelProxy(object channel, string blKey) : base(channel, blKey)
        {
            mAsyncResultRequestMap = new Dictionary<IAsyncResult, object>();
            mConversionHelper = new CommServiceTypeConversionHelper();
            mTransactionProgressMap = new Dictionary<List<FATransactionRequest>, Fdt.ProgressCallback<List<FATransactionResponse>>>();
            mConnectCommReference = new Guid();

            // Subscribe to agent's AgentConnectionTimeoutElapsed event even though some methods such as communication request does not need the Abort (i.e. for InitiateQuery methods - Multi Drop Polling)
            GetAgent().AgentConnectionTimeoutElapsed += new Action<object>(OnAgentConnectionTimeoutElapsed);                      
        }

        private void OnAgentConnectionTimeoutElapsed(object data)
        {
            if (this.CommChannelProxyTimeout != null)
            {
                this.CommChannelProxyTimeout(data);
            }
        }

        public override bool IsAgentConnected
        {
            get { return GetAgent().IsConnected; }
        }

        /// <summary>
        /// Make a communication request to a device
        /// </summary>
        /// <param name="request">Request information</param>
        /// <param name="progressCallback">Callback to progress method</param>
        /// <param name="callback">Completed callback</param>
        /// <param name="asyncState">Application-defined object that qualifies or contains information about an asynchronous operation</param>
        /// <returns>AsyncResult object</returns>
        public override IAsyncResult BeginCommunicationRequest(List<FATransactionRequest> request, Guid communicationReference, Fdt.ProgressCallback<List<FATransactionResponse>> progress,
                                                               AsyncCallback callback, object asyncState)
        {
            IAsyncResult result = null;

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "BeginCommunicationRequest()");
            SetActive();

            // Map channel proxy progress with corresponding request - it is therefore caller's responsibility to use unique requests            
            ProgressCallback<FdtList<Fdt.Communication.TransactionResponse>> progressCallback = null;
            // The agent gets OnTransactionProgressCallback, which routes each progress report back
            // to the caller's callback through mTransactionProgressMap. Without a progress
            // callback, the agent gets null and nothing is registered.
            if (progress != null)
            {
                progressCallback = OnTransactionProgressCallback;
                AddTransactionProgress(request, progress);
            }

            FdtList<Fdt.Communication.TransactionRequest> fdtRequest = null; 
            // If conversion fails, the progress entry registered above is removed before
            // rethrowing, so the failed call leaves no entry in that map.
            try
            {
                // Convert from FA objects to FDT 1.2 objects
                fdtRequest = mConversionHelper.ConvertTransactionRequestToFdt(request);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "FAToFdt2ChannelProxy", "BeginCommunicationRequest()");
                RemoveTransactionProgress(request);
                throw new FAEx("Error converting the request to FDT 1.2 request", ex);
            }

            // Make an asynchronous call
            result = GetAgent().BeginCommunicationRequest(fdtRequest, communicationReference, progressCallback, callback, asyncState);

            // Stored only after the agent returns, because its async result is the map key.
            // EndCommunicationRequest needs this request to convert the response.
            AddRequest(result, request);

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "BeginCommunicationRequest()");
            return result;
        }

        /// <summary>
        /// This does not contact the agent. It only raises the caller's abort callback
        /// asynchronously, with the reference from the last connect response and an empty details
        /// list. Nothing happens when no connect has set a callback.
        /// </summary>
        public override void SendAbort()
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "SendAbort()");

            // An abort need to sent
            if (mAbortCallback != null)
            {     
                FA.FAAbortMessage abortMsg = new FA.FAAbortMessage();
                abortMsg.CommunicationReference = mConnectCommReference;
                abortMsg.Details = new List<FAAbortDetails>();
                mAbortCallback.BeginInvoke(abortMsg, null, null);
            }

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "SendAbort()");
        }

        /// <summary>
        /// Returns the response of a communication request
        /// </summary>
        /// <param name="asyncResult">AsyncResult object returned by BeginCommunicationRequest</param>
        /// <returns>List of TransactionResponse</returns>
        public override List<FATransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "EndCommunicationRequest()");
            List<FATransactionResponse> response = null;
            FdtList<Fdt.Communication.TransactionResponse> fdtResponse = null;

            // The request is read before the finally block removes it. A missing entry gives null.
            List<FATransactionRequest> request = GetRequest(asyncResult) as List<FATransactionRequest>;
            try
            {
                // The filter on the catch below wraps only exceptions thrown once fdtResponse is
                // non-null, that is, conversion errors. Exceptions from the agent's own
                // EndCommunicationRequest propagate unchanged. In both cases the finally block
                // drops both map entries.
                fdtResponse = GetAgent().EndCommunicationRequest(asyncResult);

                // Convert from back to Comm Service objects from FDT 1.2 objects                
                response = mConversionHelper.ConvertTransactionResponseToCS(fdtResponse, request);
            }
            catch (Exception ex) when (fdtResponse != null)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("Exception: {0}", ex.ToString()), "FAToFdt2ChannelProxy", "EndCommunicationRequest()");
                throw new FAEx("Error converting the response from FDT 1.2 to Comm Service equivalent", ex);
            }
            finally
            {
                // Bug 15447: Move remove of request and transaction progress in a finally block to be also removed even if there is an exception
                RemoveRequest(asyncResult);
                RemoveTransactionProgress(request);
            }

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "EndCommunicationRequest()");
            return response;
        }

        public override void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "CancelCommunicationRequest()");
            // Only delegates to the agent. The map entries are removed only when
            // EndCommunicationRequest is called.
            GetAgent().CancelCommunicationRequest(asyncResult);
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "CancelCommunicationRequest()");
        }

        /// <summary>
        /// Connect to an already connected device
        /// </summary>
        /// <param name="request">Request information</param>
        /// <param name="progressCallback">Callback to progress</param>
        /// <param name="callback">Completed callback - bugfix 16121: Should call to the proxymanager in order to use the channelrequesthandler</param>
        /// <param name="asyncState">Application-defined object that qualifies or contains information about an asynchronous operation</param>
        /// <returns>AsyncResult object</returns>
        public override IAsyncResult BeginConnect(FAConnectRequest request, Fdt.ProgressCallback progress, FAAbortCallback abortCallback, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "BeginConnect()");
            IAsyncResult result = null;

            SetActive();

            // Convert from CS objects to FDT 1.2 objects
            Fdt.Communication.ConnectRequest fdtRequest = null;            
            try
            {
                fdtRequest = mConversionHelper.ConvertConnectRequestToFdt(request);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "FAToFdt2ChannelProxy", "BeginConnect()");
                throw new FAEx("Error converting the request to FDT 1.2 request", ex);
            }

            // Set only after conversion succeeded, so a failed BeginConnect keeps the previous
            // callback. The agent gets OnAbortCallback, which translates FDT abort messages into
            // FA ones for this callback.
            this.mAbortCallback = abortCallback;

            // Make an asynchronous call
            result = GetAgent().BeginConnect(fdtRequest, new AbortCallback(OnAbortCallback), progress, callback, asyncState);

            AddRequest(result, request);

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "BeginConnect()");
            return result;
        }

        /// <summary>
        /// Returns the connect response
        /// </summary>
        /// <param name="asyncResult">AsyncResult object returned by BeginConnect</param>
        /// <returns>ConnectResponse</returns>
        public override FAConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "EndConnect()");
            FAConnectResponse response = null;
            Fdt.Communication.ConnectResponse fdtResponse = null;

            FAConnectRequest request = GetRequest(asyncResult) as FAConnectRequest;
            try
            {
                // As in EndCommunicationRequest, only exceptions raised after the agent returned a
                // response are wrapped in FAException.
                fdtResponse = GetAgent().EndConnect(asyncResult);
                // Stored before conversion, so it is updated even when converting the response
                // fails.
                mConnectCommReference = fdtResponse.CommunicationReference;

                // Convert back to Comm Service objects from FDT 1.2 objects                
                response = mConversionHelper.ConvertConnectResponseToCS(fdtResponse, request);
            }
            catch (Exception ex) when (fdtResponse != null)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "FAToFdt2ChannelProxy", "EndConnect()");
                throw new FAEx("Error converting the response from FDT 1.2 to Comm Service equivalent", ex);
            }
            finally
            {
                // Bug 15447: Move remove of request in a finally block to be also removed even if there is an exception
                RemoveRequest(asyncResult);
            }

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "EndConnect()");
            return response;
        }

        public override void CancelConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "CancelConnect()");
            GetAgent().CancelConnect(asyncResult);
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "CancelConnect()");
        }

        /// <summary>
        /// Disconnect 
        /// </summary>
        /// <param name="request">Request information</param>
        /// <param name="progress">Callback to progress</param>
        /// <param name="callback">Completed callback - bugfix 16121: Should call to the proxymanager in order to use the channelrequesthandler</param>
        /// <param name="asyncState">Application-defined object that qualifies or contains information about an asynchronous operation</param>
        /// <returns>AsyncResult object</returns>
        public override IAsyncResult BeginDisconnect(FADisconnectRequest request, Fdt.ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "BeginDisconnect()");
            IAsyncResult result = null;
            SetActive();

            // Convert from CS objects to FDT 1.2 objects
            Fdt.Communication.DisconnectRequest fdtDisconnectRequest = null;
            try
            {
                fdtDisconnectRequest = mConversionHelper.ConvertDisconnectRequestToFdt(request);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "FAToFdt2ChannelProxy", "BeginDisconnect()");
                throw new FAEx("Error converting the request to FDT 1.2 request", ex);
            }

            // Make an asynchronous call
            result = GetAgent().BeginDisconnect(fdtDisconnectRequest, progress, callback, asyncState);

            AddRequest(result, request);

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "BeginDisconnect()");
            return result;
        }

        /// <summary>
        /// Returns the disconnect response
        /// </summary>
        /// <param name="asyncResult">AsyncResult object returned by BeginDisconnect</param>
        /// <returns>DisconnectResponse</returns>
        public override FADisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "EndDisconnect()");

            FADisconnectResponse response = null;
            // Unlike the other End methods, this agent call is outside the try, so its exceptions
            // propagate unwrapped.
            Fdt.Communication.DisconnectResponse fdtDisconnectResponse = GetAgent().EndDisconnect(asyncResult);
            FADisconnectRequest request = GetRequest(asyncResult) as FADisconnectRequest;
            try
            {
                // Convert back to Comm Service objects from FDT 1.2 objects                
                response = mConversionHelper.ConvertDisconnectResponseToCS(fdtDisconnectResponse, request);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "FAToFdt2ChannelProxy", "EndDisconnect()");
                throw new FAEx("Error converting the response from FDT 1.2 to Comm Service equivalent", ex);
            }
            finally
            {                    
                // Bug 15447: Move remove of request in a finally block to be also removed even if there is an exception
                RemoveRequest(asyncResult);
                // The abort callback is cleared whether conversion succeeded or not.
                this.mAbortCallback = null;
            }
                
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "EndDisconnect()");
            return response;
        }

        /// <summary>
        /// Return the list of protocols supported by the device - taken directly from the device description
        /// </summary>
        /// <returns>List of supported protocols</returns>
        protected override List<FABusCategory> GetSupportedProtocols()
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "GetSupportedProtocols()");

            List<FABusCategory> protocols = new List<FABusCategory>();
            // Read from the agent's SupportedProtocols property. Only conversion errors are
            // wrapped.
            FdtList<Fdt.BusCategory> fdtProtocols = GetAgent().SupportedProtocols;
            try
            {
                // Convert back to Comm Service objects from FDT 1.2 objects                
                protocols = mConversionHelper.ConvertBusCategoryToCS(fdtProtocols);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "FAToFdt2ChannelProxy", "GetSupportedProtocols()");
                throw new FAEx("Error converting the response from FDT 1.2 to Comm Service equivalent", ex);
            }

            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "GetSupportedProtocols()");
            return protocols;
        }


        protected override void HandleActiveTimeout()
        {
            // Base timeout handling runs first, and only then is the agent aborted for this BL
            // key.
            base.HandleActiveTimeout();

            // Abort the FDT 1.2 agent - session activity timeout
            GetAgent().Abort(BLKey, true);
        }

        #region Callback helper methods

        /// <summary>
        /// Invokes the Transaction Complete Progress Callback
        /// </summary>
        /// <param name="progressState">progress state object</param>
        /// <param name="asyncState">User async state object passed by the caller</param>
        private void OnTransactionProgressCallback(ProgressInfo<FdtList<Fdt.Communication.TransactionResponse>> progressInfo, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "OnTransactionProgressCallback()");

            // Only reports with at least one intermediate result can be routed. The first result's
            // Id selects the caller's request list, so the agent's transaction ids must match the
            // Ids of the FA requests.
            if (progressInfo != null && progressInfo.IntermediateResult != null && progressInfo.IntermediateResult.Count > 0)
            {
                // Find the FA transaction request with ID matching the intermediate transaction id
                List<FATransactionRequest> request = null;
                ProgressCallback<List<FATransactionResponse>> callback = null;

                // First throws when no registered list contains that Id. The catch then leaves
                // request and callback null, and the report is dropped.
                try
                {
                    lock (mTransactionProgressMap)
                    {
                        var item = mTransactionProgressMap.Where(r => r.Key.Where(t => t.Id == progressInfo.IntermediateResult[0].Id).FirstOrDefault() != null).First();
                        request = item.Key;
                        callback = item.Value;
                    }
                }
                catch
                {
                    // request and callback will remain null
                }

                if (request != null && callback != null)
                {
                    // Conversion and the caller's callback run outside the lock, so a slow
                    // callback does not hold mTransactionProgressMap.
                    ProgressInfo<List<FATransactionResponse>> progressResponse = new ProgressInfo<List<FATransactionResponse>>();
                    List<FATransactionResponse> response = mConversionHelper.ConvertTransactionResponseToCS(progressInfo.IntermediateResult, request);
                    progressResponse.IntermediateResult = response;
                    progressResponse.Message = progressInfo.Message;
                    progressResponse.PercentComplete = progressInfo.PercentComplete;

                    // Now arg points to CS typed object hence invoke callback
                    callback(progressResponse, asyncState);
                }
            }
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "OnTransactionProgressCallback()");
        }           

        private void OnAbortCallback(Fdt.Communication.AbortMessage abortMessage)
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function started"), "FAToFdt2ChannelProxy", "OnAbortCallback()");
            // Reports that arrive after EndDisconnect cleared mAbortCallback, or that carry no
            // message, are ignored.
            if (mAbortCallback != null && abortMessage != null)
            {               
                FA.FAAbortMessage abortMsg = new FA.FAAbortMessage();
                abortMsg.CommunicationReference = abortMessage.CommunicationReference;
                // Details are copied only when the agent supplied them. Otherwise the FA message
                // keeps whatever its constructor sets.
                if (abortMessage.Details != null)
                {
                    abortMsg.Details = new List<FAAbortDetails>();
                    foreach (AbortDetails detail in abortMessage.Details)
                    {
                        FAAbortDetails abortDetail = new FAAbortDetails(detail.Cause, detail.DtmSystemGuiLabel);
                        abortMsg.Details.Add(abortDetail);
                    }
                }   

                // Invoked asynchronously, so the agent's abort path does not wait for the caller's
                // handler.
                mAbortCallback.BeginInvoke(abortMsg, null, null);
            }
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Function ended"), "FAToFdt2ChannelProxy", "OnAbortCallback()");
        }


        #endregion



        #region Get Agent

        /// <summary>
        /// Gets the FdtCommAgent proxy object
        /// </summary>
        /// <returns>Returns the FdtCommAgent object</returns>
        private Fdt2ChannelAgent GetAgent()
        {
            // Every agent access goes through this check. The constructor already calls it, so a
            // wrong channel type fails at construction.
            if (!(mProxiedObject is Fdt2ChannelAgent))
            {
                throw new Exception("Unknown communication agent object.");
            }

            return (mProxiedObject as Fdt2ChannelAgent);
        }

        #endregion

        #region Async result and Callback mappings

        /// <summary>
        /// Gets the Request needed for FA Extension conversions based from the AsyncResult object
        /// </summary> 
        /// <returns>Request object</returns>
        private object GetRequest(IAsyncResult asyncResult)
        {
            object request = null;
            lock (mAsyncResultRequestMap)
            {
                mAsyncResultRequestMap.TryGetValue(asyncResult, out request);
            }
            return request;
        }

        /// <summary>
        /// Adds an item in the AsyncResult object and Request object used for FA Extension conversions mapping
        /// </summary>
        /// <param name="asyncResult">AsyncResult object</param>
        /// <param name="request">Request object</param>
        private void AddRequest(IAsyncResult asyncResult, object request)
        {            
            lock (mAsyncResultRequestMap)
            {
                // All map helpers lock the map itself. Duplicate keys are ignored, and the first
                // entry stays.
                if (!mAsyncResultRequestMap.ContainsKey(asyncResult))
                {
                    mAsyncResultRequestMap.Add(asyncResult, request);                    
                }
            }
        }

        /// <summary>
        /// Removes an item in the AsyncResult object and Request object used for 
        /// FA Extension conversions mapping
        /// </summary>
        /// <param name="asyncResult">AsyncResult object</param>        
        public void RemoveRequest(IAsyncResult asyncResult)
        {                        
            lock (mAsyncResultRequestMap)
            {
                // Check if exists
                if (mAsyncResultRequestMap.ContainsKey(asyncResult))
                {
                    mAsyncResultRequestMap.Remove(asyncResult);
                }
            }            
        }

        /// <summary>
        /// Gets the Progress needed for FA Extension conversions based from the transaction request
        /// </summary> 
        /// <returns>Progress Callback object</returns>
        private Fdt.ProgressCallback<List<FATransactionResponse>> GetTransactionProgress(List<FATransactionRequest> request)
        {
            Fdt.ProgressCallback<List<FATransactionResponse>> progress = null;
            lock (mTransactionProgressMap)
            {
                mTransactionProgressMap.TryGetValue(request, out progress);
            }
            return progress;
        }

        /// <summary>
        /// Adds an item in the TransactionRequest and ProgressCallback used for 
        /// FA Extension conversions mapping
        /// </summary>
        /// <param name="request">Transaction to CS - FA Extension conversions mapping</param>
        /// <param name="progress">ProgressCallback</param>
        private void AddTransactionProgress(List<FATransactionRequest> request, Fdt.ProgressCallback<List<FATransactionResponse>> progress)
        {            
            lock (mTransactionProgressMap)
            {
                // Keyed by list reference, so a second registration of the same list instance is
                // ignored.
                if (!mTransactionProgressMap.ContainsKey(request))
                {
                    mTransactionProgressMap.Add(request, progress);                    
                }
            }
        }

        /// <summary>
        /// Removes an item in the TransactionRequest and ProgressCallback used for 
        /// FA Extension conversions mapping
        /// </summary>
        /// <param name="request">Transaction to CS - FA Extension conversions mapping</param>        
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

        #endregion
    }
}
