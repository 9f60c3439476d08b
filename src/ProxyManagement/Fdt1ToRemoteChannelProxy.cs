/*
 * Bridges an FDT 1.x communication channel to a remote channel agent. Connect, disconnect,
 * transaction and sequence calls become pass-through request objects sent through the agent. The
 * agent's response, error and abort events come back as calls on the caller's
 * IFdtCommunicationEvents callback. ConnectRequest registers that callback through
 * GlobarInterfaceTableUtility, and each handler looks it up again by the stored cookie. Response
 * handlers are subscribed lazily, one flag per event, and mCurrentRequest remembers the latest
 * outstanding invoke id and its kind so ClearChannelProxy can answer it with a synthetic error.
 * Abort sets mIsForcedAbort, which stops normal responses from being forwarded.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

using Logging;
using FA.ServiceClients;
using FA.CommonUtil;
using Fdt.Communication;
using Jigfdt.Fdt100;
using FA.FrameCommon.Utility;
using Welbetor.Fa.Config.Utility;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Proxy whose proxied object must be a RemoteChannelAgent. GetAgent checks this on every agent
    /// call and throws a plain Exception if it is not. One instance serves one callback at a time,
    /// tracked by a single cookie, and one outstanding request at a time, tracked by
    /// mCurrentRequest.
    /// </summary>
    public class Fdt1ToRemoteChannelProxy : Fdt1ChannelProxy
    {
        // Constructor
        public Fdt1ToRemoteChannelProxy(object toBeProxied, string blKey, ProtocolInfo protocolInfo)
            : base(toBeProxied, blKey)
        {
            // Kept as the fallback source of the protocol id when OnErrorResponseReceived picks an
            // XML schema and no ConnectRequest has stored mProtocolId yet.
            mProtocolInfo = protocolInfo;

            // A fresh tag per proxy instance; it is sent with every connect request this proxy
            // makes.
            mDtmSytemTag = Guid.NewGuid();

            mSequenceBegan = false;
            mSequenceEnded = false;

            mIsForcedAbort = false;

            // Zero means no callback is registered; ConnectRequest revokes an earlier registration
            // only when this is non-zero.
            mIFdtCommunicationEventsGITCookie = 0;

            // The default pair has a null key, which ClearChannelProxy reads as "no request
            // pending".
            mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>();
            try
            {
                // The error handler is subscribed once for the whole life of the proxy;
                // UnregisterEvents never removes it, so errors keep being routed after other
                // handlers are dropped. If GetAgent throws because the proxied object is the wrong
                // type, the failure is only logged and construction still completes.
                GetAgent().ErrorResponseReceived += new RemoteErrorResponseEvent(OnErrorResponseReceived);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "RemoteChannelAgent()");
            }
        }

        /// <summary>
        /// Handles the Request time out 
        /// </summary>
        public override void ClearChannelProxy()
        {
            // Only acts while a request is pending. After any response handler has cleared
            // mCurrentRequest, this method does nothing.
            if (!string.IsNullOrEmpty(mCurrentRequest.Key))
            {
                string uniqueTag = GetChannelAgentUniqueTag();
                FACommunicationError communicationError = new FACommunicationError(FACommunicationErrors.RequestTimeOut, uniqueTag);
                communicationError.ErrorCode = "21";
                communicationError.ErrorDescriptor = "Communication has been aborted by frame.";

                // The stored kind decides which callback method receives the error. A pending
                // Transaction, for example, is answered through OnTransactionResponse with the
                // invoke id the caller originally passed.
                this.OnErrorResponseReceived(mCurrentRequest.Key, communicationError, mCurrentRequest.Value);
                mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>();

                // Drops every response handler, so a late reply to the timed-out request is not
                // forwarded a second time.
                UnregisterEvents();
            }
        }

        /// <summary>
        /// Forces a disconnect and blocks the calling thread until OnDisconnectResponseReceived
        /// signals abortEvent or the configured timeout elapses. The outcome of the wait is not
        /// checked; the method continues the same way in both cases.
        /// </summary>
        public override void Abort(string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, string.Format("Function started : {0}", fieldbusFrame), "Fdt1ToRemoteChannelProxy", "Abort()");

            // Set before the disconnect is sent, so the response handlers already see it when the
            // reply arrives. They still unregister and signal, but they do not call the caller's
            // callback. Only the next ConnectRequest clears it.
            mIsForcedAbort = true;
            // A new event per abort, so a signal left over from an earlier abort cannot release
            // this wait.
            abortEvent = new ManualResetEvent(false);
            // Uses a new Guid as invoke id, which the caller never sees. DisconnectRequest also
            // records this id as the pending Disconnect, so a later ClearChannelProxy would report
            // an error under it.
            DisconnectRequest(Guid.NewGuid().ToString(), fieldbusFrame);

            // Timeout in milliseconds, "5000" when the key is absent. int.Parse throws if the
            // configured value is not an integer.
            string requestTimeOut = ConfigUtility.GetInstance().CommonConfigUtility.GetValueFromKey("ProxyRequestTimeOut", "5000");
            abortEvent.WaitOne(int.Parse(requestTimeOut));
            try
            {
                // Removes the abort handler whether or not the disconnect answered. The flag is
                // cleared afterwards so the next ConnectRequest subscribes it again.
                GetAgent().Aborted -= new RemoteCommunicationAbortedEvent(OnAbortCallback);
            }
            catch (Exception ex)
            {
                Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "ConnectRequest()");
            }
            mAbortEventRegistered = false;
            Logger.LogInternalMessage(InternalLogCategory.Trace, string.Format("Function ended"), "Fdt1ToRemoteChannelProxy", "Abort()");
        }

        /// <summary>
        /// Sets up the callback and handlers, then sends one pass-through connect request. Returns
        /// the agent's result. The caller's answer arrives later through OnConnectResponseReceived
        /// or OnErrorResponseReceived.
        /// </summary>
        public override bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId,
           string protocolId, string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, 
            	string.Format("Function started: InvokeId = {0}; ProtocolId = {1}; FieldbusFrame = {2}", invokeId, protocolId, fieldbusFrame), 
            	"Fdt1ToRemoteChannelProxy", "ConnectRequest()");

            bool result = true;
            // Resets the flag set by a previous Abort; otherwise responses on this new connection
            // would be swallowed.
            mIsForcedAbort = false;
            // Remembered for OnErrorResponseReceived, which prefers it over the constructor's
            // ProtocolInfo when choosing the error schema.
            mProtocolId = protocolId;

            Logger.LogInternalMessage(InternalLogCategory.Trace, 
            	"Registering interface to GIT", 
            	"Fdt1ToRemoteChannelProxy", "ConnectRequest()");

            // A connect after an Abort, or after a disconnect whose response was not forwarded,
            // leaves a cookie behind. It is revoked here so the proxy holds at most one
            // registration.
            if (mIFdtCommunicationEventsGITCookie != 0)
            {
                Logger.LogInternalMessage(InternalLogCategory.Trace, 
                	string.Format("IFdtCommunicationEvents has already been registered to GIT. Revoking interface from GIT: IFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie.ToString()), 
                	"Fdt1ToRemoteChannelProxy", "ConnectRequest()");
                GlobarInterfaceTableUtility.RevokeInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie);
            }
            
            Logger.LogInternalMessage(InternalLogCategory.Trace, 
            	"Registering interface to GIT", 
            	"Fdt1ToRemoteChannelProxy", "ConnectRequest()");
            
            // The cookie replaces the callBack reference. Every handler fetches the callback from
            // the table with this cookie and the same CLSID_IFdtCommunicationEvents Guid.
            mIFdtCommunicationEventsGITCookie = GlobarInterfaceTableUtility.RegisterInterfaceInGlobal(callBack, ref CLSID_IFdtCommunicationEvents);
            
            Logger.LogInternalMessage(InternalLogCategory.Information, 
            	string.Format("GIT cookie [{0}] of IFdtCommunicationEvents object", mIFdtCommunicationEventsGITCookie.ToString()), 
            	"Fdt1ToRemoteChannelProxy", "ConnectRequest()");

            // The connect handler unsubscribes itself after each response, so this flag is
            // normally false again by the next ConnectRequest.
            if (!mConnectEventRegistered)
            {
                try
                {
                    GetAgent().ConnectResponseReceived += new RemoteConnectResponseEvent(OnConnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "ConnectRequest()");
                }

                // Set even when the subscription threw, so a failed subscription is not retried
                // until the flag is reset.
                mConnectEventRegistered = true;
            }

            // The abort handler stays subscribed until Abort, UnregisterEvents or a disconnect
            // response removes it.
            if (!mAbortEventRegistered)
            {
                try
                {
                    GetAgent().Aborted += new RemoteCommunicationAbortedEvent(OnAbortCallback);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "ConnectRequest()");
                }

                mAbortEventRegistered = true;
            }

            // new Guid(protocolId) throws a FormatException for a string that is not a Guid. That
            // happens after the callback has already been registered above.
            FAConnectRequest connectRequest = new FAFdtPassThroughConnectRequest(new Guid(protocolId), mDtmSytemTag, fieldbusFrame, string.Empty);

            // Recorded before the send, so a timeout or error arriving at any point afterwards can
            // be matched to a Connect.
            mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>(invokeId, ErrorReceivedFrom.Connect);

            // Whatever the agent returns goes back to the caller.
            result = GetAgent().ConnectRequest(invokeId, connectRequest);

            Logger.LogInternalMessage(InternalLogCategory.Trace, 
            	string.Format("Function ended"), 
            	"Fdt1ToRemoteChannelProxy", "ConnectRequest()");
            
            return result;
        }

        /// <summary>
        /// Sends a pass-through disconnect carrying the caller's frame. The callback registration
        /// is not revoked here; OnDisconnectResponseReceived does that once the reply arrives.
        /// </summary>
        public override bool DisconnectRequest(string invokeId, string fieldbusFrame)
        {
          
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function started: InvokeId = {0}; FieldbusFrame = {1}", invokeId, fieldbusFrame),
                "Fdt1ToRemoteChannelProxy", "DisconnectRequest()");

            bool result = true;

            // Subscribed once. OnDisconnectResponseReceived then drops it together with all other
            // handlers through UnregisterEvents.
            if (!mDisconnectEventRegistered)
            {
                try
                {
                    GetAgent().DisconnectResponseReceived += new RemoteDisconnectResponseEvent(OnDisconnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "DisconnectRequest()");
                }

                mDisconnectEventRegistered = true;
            }

            // Overwrites any earlier pending request; only the latest invoke id can later be
            // answered by ClearChannelProxy.
            mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>(invokeId, ErrorReceivedFrom.Disconnect);
        
            result = GetAgent().DisconnectRequest(invokeId, new FAFdtPassThroughDisconnectRequest(fieldbusFrame));
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function ended"),
                "Fdt1ToRemoteChannelProxy", "DisconnectRequest()");

            return result;
        }

        /// <summary>
        /// Returns the agent's supported protocols as an FDT string. The result is empty when the
        /// agent reports null or no categories.
        /// </summary>
        public override string GetSupportedProtocols()
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function started"),
                "Fdt1ToRemoteChannelProxy", "GetSupportedProtocols()");

            string result = string.Empty;

            List<FABusCategory> busCategories = GetAgent().GetSupportedProtocols();

            if (busCategories != null && busCategories.Count > 0)
            {
                // Only the first entry is checked. If it is a pass-through category, its
                // ready-made BusCategory string is returned as is and any further entries are
                // ignored.
                if (busCategories[0] is FAFdtPassThroughBusCategory)
                {
                    result = (busCategories[0] as FAFdtPassThroughBusCategory).BusCategory;
                }
                else
                {
                    // Otherwise every category is rendered into DTMProtocolsSchema XML by
                    // ConvertFABusCategoryToXml.
                    result = ConvertFABusCategoryToXml(busCategories);
                }
            }
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function ended"),
                "Fdt1ToRemoteChannelProxy", "GetSupportedProtocols()");
            return result;
        }

        /// <summary>
        /// The fieldbus frame is only logged; the agent call takes no arguments. SequenceEnd and
        /// SequenceStart below work the same way.
        /// </summary>
        public override bool SequenceBegin(string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                  string.Format("Function started: FieldbusFrame = {0}", fieldbusFrame),
                  "Fdt1ToRemoteChannelProxy", "SequenceBegin()");

            // The agent's result is returned unchanged.
            bool result = GetAgent().SequenceBegin();

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function ended"),
                "Fdt1ToRemoteChannelProxy", "SequenceBegin()");

            return result;
        }

        public override bool SequenceEnd(string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                  string.Format("Function started: FieldbusFrame = {0}", fieldbusFrame),
                  "Fdt1ToRemoteChannelProxy", "SequenceEnd()");

            bool result = GetAgent().SequenceEnd();

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function ended"),
                "Fdt1ToRemoteChannelProxy", "SequenceEnd()");

            return result;
        }

        public override bool SequenceStart(string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                  string.Format("Function started: FieldbusFrame = {0}", fieldbusFrame),
                  "Fdt1ToRemoteChannelProxy", "SequenceStart()");

            bool result = GetAgent().SequenceStart();

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function ended"),
                "Fdt1ToRemoteChannelProxy", "SequenceStart()");

            return result;
        }

        /// <summary>
        /// Wraps one frame into a single-element request list and sends it. The answer arrives
        /// through OnTransactionResponseReceived or OnErrorResponseReceived.
        /// </summary>
        public override bool TransactionRequest(string invokeId, string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                  string.Format("Function started: InvokeId = {0}; FieldbusFrame = {1}", invokeId, fieldbusFrame),
                  "Fdt1ToRemoteChannelProxy", "TransactionRequest()");

            bool result = true;

            // Unlike the connect handler, this handler stays subscribed across transactions until
            // UnregisterEvents runs.
            if (!mTransactionEventRegistered)
            {
                try
                {
                    GetAgent().TransactionResponseReceived += new RemoteTransactionResponseEvent(OnTransactionResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "TransactionRequest()");
                }

                mTransactionEventRegistered = true;
            }
            
            // The invoke id travels inside the request object as well as alongside it in the agent
            // call.
            FAFdtPassThroughTransactionRequest requestFromProtocol = 
                new FAFdtPassThroughTransactionRequest(fieldbusFrame, invokeId);

            List<TransactionRequest> requests = new List<TransactionRequest>();
            requests.Add(requestFromProtocol);
                    
            // Any outstanding connect or earlier transaction is replaced, so a timeout now reports
            // against this invoke id.
            mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>(invokeId, ErrorReceivedFrom.Transaction);
                    
            // Whatever the agent returns goes back to the caller.
            result = GetAgent().TransactionRequest(invokeId, requests);          

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                string.Format("Function ended"),
                "Fdt1ToRemoteChannelProxy", "TransactionRequest()");

            return result;
        }

        protected override void HandleActiveTimeout()
        {
        }

        /// <summary>
        /// Handles an abort raised by the agent. The work is handed to ThreadUtility.FireDelegate
        /// instead of running inside the agent's event call.
        /// </summary>
        private void OnAbortCallback(FAAbortMessage abortMessage)
        {
            Action action = () =>
            {
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                 string.Format("Function started"), "Fdt1ToRemoteChannelProxy",
                 "OnAbortCallback()");
                // Every handler is removed before the caller is told, so no further responses on
                // this channel are forwarded after OnAbort.
                UnregisterEvents();
                try
                {
                    // The cookie is not revoked here, so the next ConnectRequest revokes it.
                    // mCurrentRequest is also left as it is.
                    object fdtCommunicationEventsFromGIT = GlobarInterfaceTableUtility.GetInterfaceFromGlobal
                        (mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);
                    if (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents != null)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Trace,
                            string.Format("Invoking OnAbort"), "Fdt1ToRemoteChannelProxy",
                            "OnAbortCallback()");
                        (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnAbort(abortMessage.CommunicationReference.ToString().ToLower());
                    }
                    else
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Error,
                            string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie.ToString()),
                            "Fdt1ToRemoteChannelProxy", "OnAbortCallback()");
                    }  
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "OnAbortCallback()");
                }
                 
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                    string.Format("Function ended"), "Fdt1ToRemoteChannelProxy",
                    "OnAbortCallback()");
            };

            ThreadUtility.FireDelegate(action);
        }

        /// <summary>
        /// Forwards a successful connect answer and then detaches itself, so each ConnectRequest
        /// gets at most one connect response.
        /// </summary>
        private void OnConnectResponseReceived(string invokeId, ConnectResponse response)
        {
            Action action = () =>
            {
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                    string.Format("Function started"), "Fdt1ToRemoteChannelProxy",
                    string.Format("OnConnectResponseReceived({0})", invokeId));
                // After a forced abort the response is dropped, but the unsubscribe below still
                // runs.
                if (!mIsForcedAbort)
                {
                    // A response of any other type is silently ignored, and the pending request
                    // stays recorded.
                    FAFdtPassThroughConnectResponse connectResponse = response as FAFdtPassThroughConnectResponse;
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                        string.Format("connectResponse"), "Fdt1ToRemoteChannelProxy",
                        string.Format("OnConnectResponseReceived({0})", invokeId));
                    if (connectResponse != null)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Trace,
                            string.Format("Connect response: InvokeId = {0}; Response = {1}", invokeId, connectResponse.Response),
                            "Fdt1ToRemoteChannelProxy", "OnConnectResponseReceived()");
                        try
                        {
                            object fdtCommunicationEventsFromGIT = GlobarInterfaceTableUtility.GetInterfaceFromGlobal
                                (mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);
                            if (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents != null)
                            {
                                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                    string.Format("Invoking OnConnectResponse"), "Fdt1ToRemoteChannelProxy",
                                    "OnConnectResponseReceived()");
                                (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnConnectResponse(invokeId, connectResponse.Response);

                                // The pending request is cleared only when the callback was
                                // actually reached; if the lookup fails, ClearChannelProxy can
                                // still answer it later.
                                mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>();
                            }
                            else
                            {
                                Logger.LogInternalMessage(InternalLogCategory.Error,
                                    string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie.ToString()),
                                    "Fdt1ToRemoteChannelProxy", "OnConnectResponseReceived()");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", 
                              ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                "Fdt1ToRemoteChannelProxy", "OnConnectResponseReceived()");
                        }
                    }
                }

                // Runs on every path, including forced abort and an unexpected response type. This
                // is why ConnectRequest has to subscribe again each time.
                try
                {
                    GetAgent().ConnectResponseReceived -= new RemoteConnectResponseEvent(OnConnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "OnConnectResponseReceived()");
                }

                // Cleared even when removal threw, so the next ConnectRequest subscribes again.
                mConnectEventRegistered = false;

                Logger.LogInternalMessage(InternalLogCategory.Trace,
                     string.Format("Function ended"), "Fdt1ToRemoteChannelProxy",
                     "OnConnectResponseReceived()");
            };

            ThreadUtility.FireDelegate(action);
        }

        /// <summary>
        /// Handles every disconnect answer, including the one triggered by Abort. It releases
        /// Abort's wait before deciding whether to forward anything to the caller.
        /// </summary>
        private void OnDisconnectResponseReceived(string invokeId, DisconnectResponse response)
        {
            Action action = () =>
            {
            	Logger.LogInternalMessage(InternalLogCategory.Trace,
                  string.Format("Function started"),
                  "Fdt1ToRemoteChannelProxy", "OnDisconnectResponseReceived()");

                // Drops all four handlers, including abort, so the channel is fully detached once
                // a disconnect is answered.
                UnregisterEvents();

                // Null until Abort has run once. Afterwards the same event is set again on each
                // later disconnect, which leaves it signalled but waited on by nobody.
                if (abortEvent != null)
                {
                    abortEvent.Set();
                }

                // On a forced abort the caller is not told and the cookie is not revoked;
                // ConnectRequest revokes it later.
                if (!mIsForcedAbort)
                {
                    FAFdtPassThroughDisconnectResponse disconnectResponse = response as FAFdtPassThroughDisconnectResponse;
                    if (disconnectResponse != null)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Trace,
                            string.Format("Disconnect response: InvokeId = {0}; Response = {1}", invokeId, disconnectResponse.Response),
                            "Fdt1ToRemoteChannelProxy", "OnDisconnectResponseReceived()");
                            
                        try
                        {
                            object fdtCommunicationEventsFromGIT = GlobarInterfaceTableUtility.GetInterfaceFromGlobal
                                (mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);
                            if (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents != null)
                            {
                                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                    string.Format("Removing IFdtCommunicationEvents object from GIT"),
                                    "Fdt1ToRemoteChannelProxy", "OnDisconnectResponseReceived()");
                                // Revoked before the callback runs. The object fetched above stays
                                // usable for the call below, but later lookups with the old cookie
                                // would fail.
                                GlobarInterfaceTableUtility.RevokeInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie);
                                // Zero marks "nothing registered", so the next ConnectRequest
                                // skips the revoke step.
                                mIFdtCommunicationEventsGITCookie = 0;

                                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                    string.Format("Invoking OnDisconnectResponse"), "Fdt1ToRemoteChannelProxy",
                                    "OnDisconnectResponseReceived()");
                                (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnDisconnectResponse(invokeId, disconnectResponse.Response);

                                mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>();
                            }
                            else
                            {
                                Logger.LogInternalMessage(InternalLogCategory.Error,
                                    string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}",
                                    mIFdtCommunicationEventsGITCookie.ToString()),
                                    "Fdt1ToRemoteChannelProxy", "OnDisconnectResponseReceived()");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "OnDisconnectResponseReceived()");
                        }
                    }
                }

                Logger.LogInternalMessage(InternalLogCategory.Trace,
                  string.Format("Function ended"),
                  "Fdt1ToRemoteChannelProxy", "OnDisconnectResponseReceived()");

            };

            ThreadUtility.FireDelegate(action);
        }

        /// <summary>
        /// Forwards the first pass-through entry of a transaction answer. The handler stays
        /// subscribed so later transactions reuse it.
        /// </summary>
        private void OnTransactionResponseReceived(string invokeId, List<TransactionResponse> response)
        {
            Action action = () =>
            {
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                    string.Format("Function started"), "Fdt1ToRemoteChannelProxy",
                    "OnTransactionResponseReceived()");

                // A forced abort, a null list or an empty list leaves the pending request
                // untouched for ClearChannelProxy.
                if (!mIsForcedAbort && response != null && response.Count > 0)
                {
                    // Only element 0 is looked at. Later entries in the list are never forwarded.
                    FAFdtPassThroughTransactionResponse transactionResponse = response[0] as FAFdtPassThroughTransactionResponse;
                    if (transactionResponse != null)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Trace,
                            string.Format("Transaction response: InvokeId = {0}; Response = {1}", invokeId, transactionResponse.Response),
                            "Fdt1ToRemoteChannelProxy", "OnTransactionResponseReceived()");
                        try
                        {
                            object fdtCommunicationEventsFromGIT = GlobarInterfaceTableUtility.GetInterfaceFromGlobal
                                (mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);
                            if (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents != null)
                            {
                                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                    string.Format("Invoking OnTransactionResponse"), "Fdt1ToRemoteChannelProxy",
                                    "OnTransactionResponseReceived()");
                                (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnTransactionResponse(invokeId, transactionResponse.Response);
                            }
                            else
                            {
                                Logger.LogInternalMessage(InternalLogCategory.Error,
                                    string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie.ToString()),
                                    "Fdt1ToRemoteChannelProxy", "OnTransactionResponseReceived()");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "OnTransactionResponseReceived()");
                        }
                    }

                    // Cleared whenever a non-empty answer arrived, even if the entry had the wrong
                    // type or the callback lookup failed. In that case the caller gets no answer
                    // and ClearChannelProxy will not produce one either.
                    mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>();
                }
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                    string.Format("Function ended"), "Fdt1ToRemoteChannelProxy",
                    "OnTransactionResponseReceived()");
            };

            ThreadUtility.FireDelegate(action);
        }

        private void OnErrorResponseReceived(string invokeId, FACommunicationError commErr, ServiceClients.ErrorReceivedFrom receivedFrom)
        {
            // A null error is ignored entirely: no callback, and the pending request stays as it
            // is.
            if (commErr != null)
            {
                string protocol = string.Empty;
                string protocolId = string.Empty;

                // When mProtocolInfo is null the id stays empty even if mProtocolId is set, and
                // the switch falls to the default schema.
                if (mProtocolInfo != null)
                {
                    // The id from the last ConnectRequest wins. ProtocolInfo is used only before
                    // any connect has stored one.
                    protocolId = string.IsNullOrEmpty(mProtocolId) ? mProtocolInfo.ProtocolId : mProtocolId;
                }

                // Upper-cased before matching. For example, a stored
                // "036d1497-387b-11d4-86e1-00e0987270b9" becomes the DPV0 label and selects
                // FDTProfibusDPV0CommunicationSchema.xml. Any id with no matching label, including
                // an empty one, gets the HART schema from the default branch.
                switch (protocolId.ToUpper())
                {
                    case "036D1498-387B-11D4-86E1-00E0987270B9": //HandheldEmulationHartFlatDeviceInfo
            		case "036D1485-387B-11D4-86E1-00E0987270B9": // Generic Device Information Provider
                    case "036D1693-387B-11D4-86E1-00E0987270B9": // ISA100WirelessHART
            		case "D637FA31-FA59-4478-AE2D-5AAF111322E7": // BaseDeviceInformationProvider
                    case "036D1501-387B-11D4-86E1-00E0987270B9": // HARTDeviceInformationProvider
                    case "036D1500-387B-11D4-86E1-00E0987270B9": // HARTDeviceInformationProvider
		            case "EF69DF40-2291-11d5-9ED7-005004693077": // HartToBildDevice_I
		            case "3B0709A4-037D-4d97-AA7F-29145B95CEC2": // HartToBild
					case "BA7B5AC1-4570-452a-829B-D12E15A793BA": // HartConnectionBus
					case "105F8D55-2AB7-49AA-812F-44DBF09837D3": // HartConnectionMODVIEW
					case "717916CD-252C-4B13-BB9E-A1E987C1F1F4": // HartConnection_TGW
					case "ABE5C123-0714-4BA1-B67C-9E1B45469ED2": // HartGatewayInfo_I
					case "41AC4930-B617-11D4-9393-004033A0F806": // HartGatewayInfo
					case "EB603792-D469-42d5-B415-B46A5DE18AE6": // MTGConnectionManager
                    case "E0C4EF38-1CB7-4E15-8B6F-F4CD5E290F2D": // HARTCommunication - Class factory; only used for standalone hway
                        protocol = "FDTHARTCommunicationSchema.xml";
                        break;
                    case "9E4F9043-3E57-4174-BB08-C8C5BA94EA6A": //Brain Protocol
                        protocol = "BRAINCommunicationSchema.xml";
                        break;
                    case "036D1497-387B-11D4-86E1-00E0987270B9": // DPV0
                        protocol = "FDTProfibusDPV0CommunicationSchema.xml";
                        break;
                    case "036D1499-387B-11D4-86E1-00E0987270B9": // DPV1
                        protocol = "FDTProfibusDPV1CommunicationSchema.xml";
                        break;
                    case "036D1691-387B-11D4-86E1-00E0987270B9": // FF H1
                        protocol = "FdtFFH1CommunicationSchema.xml";
                        break;
                    case "036D1692-387B-11D4-86E1-00E0987270B9": // FF HSE
                        protocol = "FdtFFHseCommunicationSchema.xml";
                        break;
                    default:
                        protocol = "FDTHARTCommunicationSchema.xml";
                        break;
                }

                // Each attribute value passes through SecurityElement.Escape, so characters such
                // as <, & and quotes in the label, code or descriptor become XML entities. The
                // communicationError attribute is always "unknownError".
                string errorData = string.Format("<fdt:CommunicationError communicationError=\"unknownError\"  tag=\"{0}\" errorCode=\"{1}\" descriptor=\"{2}\"/>",
                   SecurityElement.Escape(commErr.DtmSystemGuiLabel), SecurityElement.Escape(commErr.ErrorCode), SecurityElement.Escape(commErr.ErrorDescriptor));
                string paramErrorRes = string.Format("<FDT xmlns=\"x-schema:{0}\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">{1}</FDT>", protocol, errorData);
                string errorResponse = string.Format("<?xml version=\"1.0\"?>{0}", paramErrorRes);


                // The callback is fetched here, on the thread that raised the error, and captured
                // by whichever action is built below.
                object fdtCommunicationEventsFromGIT = GlobarInterfaceTableUtility.GetInterfaceFromGlobal
                            (mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);
                if (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents == null)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                   string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie.ToString()),
                                   "Fdt1ToRemoteChannelProxy", "OnErrorResponseReceived()");
                                   
                    // Without a callback the error cannot be delivered, so the pending request is
                    // dropped to stop ClearChannelProxy from trying again.
                    mCurrentRequest = new KeyValuePair<string, ErrorReceivedFrom>();
                    return;
                }

                Logger.LogInternalMessage(InternalLogCategory.Trace,
                    string.Format("Error response: {0}", errorResponse),
                    "Fdt1ToRemoteChannelProxy", "OnErrorResponseReceived()");

                // Stays null unless the kind is Connect, Disconnect or Transaction. For any other
                // value nothing is dispatched.
                Action action = null;

                // The same error XML goes to OnConnectResponse, OnDisconnectResponse or
                // OnTransactionResponse, so the caller receives it in place of the normal response
                // for that invoke id. mCurrentRequest is not cleared on this path;
                // ClearChannelProxy clears it itself after calling in.
                switch (receivedFrom)
                {
                    case ErrorReceivedFrom.Connect:
                        if (action == null)
                        {
                            action = () =>
                            {
                                try
                                {
                                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                        string.Format("Invoking OnConnectResponse"), "Fdt1ToRemoteChannelProxy",
                                        "OnErrorResponseReceived()");

                                    (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnConnectResponse(invokeId, errorResponse);
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                        string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                        "Fdt1ToRemoteChannelProxy", "OnErrorResponseReceived()");
                                }
                            };
                        }
                        break;
                    case ErrorReceivedFrom.Disconnect:
                        if (action == null)
                        {
                            action = () =>
                            {
                                try
                                {
                                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                        string.Format("Invoking OnDisconnectResponse"), "Fdt1ToRemoteChannelProxy",
                                        "OnErrorResponseReceived()");
                                    (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnDisconnectResponse(invokeId, errorResponse);
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                        string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                        "Fdt1ToRemoteChannelProxy", "OnErrorResponseReceived()");
                                }
                            };
                        }
                        break;
                    case ErrorReceivedFrom.Transaction:
                        if (action == null)
                        {
                            action = () =>
                            {
                                try
                                {
                                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                        string.Format("Invoking OnTransactionResponse"), "Fdt1ToRemoteChannelProxy",
                                        "OnErrorResponseReceived()");
                                    (fdtCommunicationEventsFromGIT as IFdtCommunicationEvents).OnTransactionResponse(invokeId, errorResponse);
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                        string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                        "Fdt1ToRemoteChannelProxy", "OnErrorResponseReceived()");
                                }
                            };
                        }
                        break;
                    // Unknown kinds produce no callback at all; the error is only visible in the
                    // trace log above.
                    default:
                        action = null;
                        break;
                }

                // The chosen call runs through ThreadUtility.FireDelegate, like the other
                // handlers. Exceptions from the callback are logged inside the action.
                if (action != null)
                {
                    ThreadUtility.FireDelegate(action);
                }
            }
        }

        /// <summary>
        /// Removes the connect, transaction, disconnect and abort handlers that are flagged as
        /// subscribed, and leaves the error handler in place. Safe to call repeatedly, because each
        /// branch is skipped once its flag is false.
        /// </summary>
        private void UnregisterEvents()
        {
            // Each flag is reset even when removal throws, so a failed removal is not retried.
            if (mConnectEventRegistered)
            {
                try
                {
                    GetAgent().ConnectResponseReceived -= new RemoteConnectResponseEvent(OnConnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "UnregisterEvents()");
                }

                mConnectEventRegistered = false;
            }

            if (mTransactionEventRegistered)
            {
                try
                {
                    GetAgent().TransactionResponseReceived -= new RemoteTransactionResponseEvent(OnTransactionResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "UnregisterEvents()");
                }

                mTransactionEventRegistered = false;
            }

            if (mDisconnectEventRegistered)
            {
                try
                {
                    GetAgent().DisconnectResponseReceived -= new RemoteDisconnectResponseEvent(OnDisconnectResponseReceived);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "UnregisterEvents()");
                }

                mDisconnectEventRegistered = false;
            }

            if (mAbortEventRegistered)
            {
                try
                {
                    GetAgent().Aborted -= new RemoteCommunicationAbortedEvent(OnAbortCallback);
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ToRemoteChannelProxy", "ConnectRequest()");
                }

                mAbortEventRegistered = false;
            }
        }

        /// <summary>
        /// Renders the categories as DTMProtocolsSchema XML. A null or empty list gives an empty
        /// string.
        /// </summary>
        private string ConvertFABusCategoryToXml(List<FABusCategory> busCategories)
        {
            string result = string.Empty;

            string busCategoryContent = string.Empty;
            if (busCategories != null && busCategories.Count > 0)
            {
                foreach (FABusCategory busCategory in busCategories)
                {
                    // Required maps to "required"; every other category type maps to "supported".
                    string typeContent = string.Format("<fdt:CommunicationTypeEntry communicationType=\"{0}\"/>",
                       busCategory.CommunicationType == FABusCategory.FACategoryType.Required ? "required" : "supported");

                    // Appends one BusCategory element per entry. Two categories, for example, give
                    // two sibling elements in list order, each with the upper-cased protocol Guid
                    // and its name.
                    busCategoryContent += string.Format("<fdt:BusCategory busCategory=\"{0}\" busCategoryName=\"{1}\">{2}</fdt:BusCategory>",
                    busCategory.ProtocolId.ToString().ToUpper(), busCategory.ProtocolName, typeContent);
                }

                // True whenever at least one category was processed, because each one adds a
                // non-empty element.
                if (busCategoryContent != string.Empty)
                {
                    result = string.Format("<?xml version=\"1.0\"?><FDT xmlns =\"x-schema:DTMProtocolsSchema.xml\" xmlns:fdt =\"x-schema:FDTDataTypesSchema.xml\"><fdt:BusCategories>{0}</fdt:BusCategories></FDT>",
                        busCategoryContent);
                }
            }

            return result;
        }

        /// <summary>
        /// Central access to the agent used by every request and subscription. A proxied object of
        /// another type makes each such call throw.
        /// </summary>
        private RemoteChannelAgent GetAgent()
        {
            // Checked on every call rather than once, because mProxiedObject is held by the base
            // class.
            if (mProxiedObject as RemoteChannelAgent == null)
            {
                throw new Exception("Unknown communication agent object.");
            }

            return mProxiedObject as RemoteChannelAgent;
        }

        // Fields
        protected ProtocolInfo mProtocolInfo;

        /// <summary>
        /// Set by Abort, cleared by ConnectRequest, and read by the connect, disconnect and
        /// transaction handlers to suppress forwarding.
        /// </summary>
        protected bool mIsForcedAbort;

        /// <summary>
        /// Generated once per proxy in the constructor and sent with each
        /// FAFdtPassThroughConnectRequest.
        /// </summary>
        protected Guid mDtmSytemTag;

        /// <summary>
        /// Handle of the caller's callback registration. It is replaced in ConnectRequest and
        /// zeroed only after a forwarded disconnect response.
        /// </summary>
        private uint mIFdtCommunicationEventsGITCookie;

        /// <summary>
        /// Protocol id from the most recent ConnectRequest; null until the first connect.
        /// </summary>
        private string mProtocolId;

        /// <summary>
        /// Invoke id and kind of the latest request sent. A new request overwrites it, and a null
        /// key means nothing is pending.
        /// </summary>
        private KeyValuePair<string, ErrorReceivedFrom> mCurrentRequest;

        /// <summary>
        /// Created anew by each Abort and signalled by OnDisconnectResponseReceived.
        /// </summary>
        private ManualResetEvent abortEvent;

        /// <summary>
        /// Interface Guid used both to register the callback and to fetch it back; the two uses
        /// must stay identical.
        /// </summary>
        private static System.Guid CLSID_IFdtCommunicationEvents =
new Guid("036D1485-387B-11D4-86E1-00E0987270B9");
    }
}
