/*
 * Maps FA channel operations (transactions, connect, disconnect) onto an FDT 1.0 channel agent
 * held as the proxied object. Each Begin method creates a request handler, registers it under its
 * RequestId in a locked map, marks the proxy active and starts the handler. The matching End
 * method looks the handler up by the async result's Id, removes it, and returns its result cast to
 * the expected type. Cancel methods look the handler up without removing it. Agent abort and
 * connection-timeout events, subscribed in the constructor, are forwarded to the abort callback
 * stored by BeginConnect and to CommChannelProxyTimeout.
 */
using System;
using System.Collections.Generic;
using Fdt;
using FA;
using FA.CommonUtil;
using Jigfdt.Fdt100;
using Logging;
using DatatypeKey = System.Collections.Generic.Dictionary<string, System.Object>;
using FdtConnectResponse = Fdt.Communication.ConnectResponse;
using FdtDisconnectResponse = Fdt.Communication.DisconnectResponse;

namespace FA.FdtFacilitation.ProxyManagement
{
    class FAToFdt1ChannelProxy : FAChannelProxy
    {
        // ---------------------- Data Members ------------------------
        protected Dictionary<Guid, ProxyRequestHandler> mRequestHandlerMap;
        // ---------------------- End Data Members ------------------------

        public FAToFdt1ChannelProxy(object channel, string blKey)
            : base(channel, blKey)
        {
            mRequestHandlerMap = new Dictionary<Guid, ProxyRequestHandler>();

            // GetAgent throws when the proxied channel is not an Fdt1ChannelAgent, so constructing
            // this proxy over any other channel object fails here.
            GetAgent().CommunicationAborted += new AbortEvent(OnCommunicationAborted);
            GetAgent().AgentConnectionTimeoutElapsed += new Action<object>(OnAgentConnectionTimeout);
        }

        public override void SendAbort()
        {
            // Passes false as the second argument, where HandleActiveTimeout passes true.
            GetAgent().Abort(BLKey, false);
        }

        private void OnAgentConnectionTimeout(object data)
        {
            // With no subscriber the timeout is dropped silently.
            if (CommChannelProxyTimeout != null)
            {
                CommChannelProxyTimeout(data);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                GetAgent().CommunicationAborted -= new AbortEvent(OnCommunicationAborted);
                GetAgent().AgentConnectionTimeoutElapsed -= new Action<object>(OnAgentConnectionTimeout);
            }

            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Return true if fdt 1.0 agent is connected.
        /// </summary>
        public override bool IsAgentConnected
        {
            get { return GetAgent().IsConnected; }
        }

        #region Transaction Request Members
        public override IAsyncResult BeginCommunicationRequest(List<FATransactionRequest> request,
            Guid communicationReference,
            ProgressCallback<List<FATransactionResponse>> progress,
            AsyncCallback callback,
            object asyncState)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "BeginCommunicationRequest()");

            // The handler receives the agent directly and talks to it; the proxy only tracks the
            // handler until End is called.
            ProxyRequestHandler handler = new FAProxyTransactionRequestHandler(BLKey, request, progress, GetAgent());
            AddRequestHandler(handler.RequestId, handler);
            SetActive();

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "BeginCommunicationRequest()");

            return handler.Begin(callback, asyncState);
        }

        public override List<FATransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "EndCommunicationRequest()");

            List<FATransactionResponse> retVal = null;

            // An IAsyncResult that is not an AsyncResult makes this line throw a
            // NullReferenceException.
            Guid id = (asyncResult as AsyncResult).Id;
            ProxyRequestHandler handler = GetRequestHandler(id);
            // The entry is removed before End runs, so a second End call with the same async
            // result finds no handler and returns null.
            RemoveRequestHandler(id);
            if (handler != null)
            {
                // A result of any other type also yields null through the as cast.
                retVal = handler.End() as List<FATransactionResponse>;
            }

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "EndCommunicationRequest()");

            return retVal;
        }

        public override void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "CancelCommunicationRequest()");

            // Cancel leaves the handler registered; EndCommunicationRequest must still be called
            // to take it out of the map.
            ProxyRequestHandler handler = GetRequestHandler((asyncResult as AsyncResult).Id);
            if (handler != null)
            {
                handler.Cancel();
            }

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "CancelCommunicationRequest()");
        }


        #endregion

        #region Connect Members
        public override IAsyncResult BeginConnect(FAConnectRequest request,
            ProgressCallback progress,
            FAAbortCallback abortCallback,
            AsyncCallback callback,
            object asyncState)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "BeginConnect()");

            ProxyRequestHandler handler = new FAProxyConnectRequestHandler(BLKey, request, progress, GetAgent());
            AddRequestHandler(handler.RequestId, handler);
            // Each BeginConnect replaces the stored abort callback. OnCommunicationAborted uses it
            // until EndDisconnect clears it.
            this.mAbortCallback = abortCallback;
            SetActive();

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "BeginConnect()");

            return handler.Begin(callback, asyncState);
        }

        public override FAConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "EndConnect()");

            Guid handlerId = (asyncResult as AsyncResult).Id;
            FAConnectResponse retVal = null;

            ProxyRequestHandler handler = GetRequestHandler(handlerId);
            RemoveRequestHandler(handlerId);
            if (handler != null)
            {
                // Same lookup, remove and End sequence as EndCommunicationRequest, with the result
                // cast to FAConnectResponse.
                retVal = handler.End() as FAConnectResponse;
            }

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "EndConnect()");

            return retVal;
        }

        public override void CancelConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "CancelConnect()");

            ProxyRequestHandler handler = GetRequestHandler((asyncResult as AsyncResult).Id);
            if (handler != null)
            {
                handler.Cancel();
            }

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "CancelConnect()");
        }


        #endregion


        #region Disconnect Members
        public override IAsyncResult BeginDisconnect(FADisconnectRequest request,
            ProgressCallback progress,
            AsyncCallback callback,
            object asyncState)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "BeginDisconnect()");

            // Non-pass-through disconnect requests are converted inside the handler's constructor,
            // so a conversion failure only surfaces once the handler runs.
            ProxyRequestHandler handler = new FAProxyDisconnectRequestHandler(BLKey, request, progress, GetAgent());
            AddRequestHandler(handler.RequestId, handler);
            SetActive();

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "BeginDisconnect()");

            return handler.Begin(callback, asyncState);
        }

        public override FADisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "EndDisconnect()");

            FADisconnectResponse retVal = null;

            ProxyRequestHandler handler = GetRequestHandler((asyncResult as AsyncResult).Id);
            // The Id is read from the async result twice; a non-AsyncResult argument throws on the
            // first read.
            RemoveRequestHandler((asyncResult as AsyncResult).Id);
            if (handler != null)
            {
                retVal = handler.End() as FADisconnectResponse;
            }

            // The abort callback is cleared only when a disconnect response actually came back.
            // With no handler, or a result of another type, it stays in place and later aborts are
            // still reported.
            if (retVal != null)
                mAbortCallback = null;

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "EndDisconnect()");

            return retVal;
        }



        #endregion


        /// <summary>
        /// Returns a collection of protocol information that channel agent supports.
        /// </summary>
        /// <returns>Collection of protocol information that channel agent supports.</returns>
        protected override List<FABusCategory> GetSupportedProtocols()
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "GetSupportedProtocols()");

            List<FABusCategory> supportedProtocols = new List<FABusCategory>();

            // The agent returns its supported protocols as XML, which is parsed into FDT bus
            // categories.
            var xmlSupportedProtocols = GetAgent().GetSupportedProtocols(this.BLKey);
            var basicProtocolTransformer = new Welbetor.Transformer.FABasicDtmProtocolsSchemaTransformer();
            var fdtBusCategoreisList = basicProtocolTransformer.CreateBusCategoriesFromXml(xmlSupportedProtocols);
            FAFdtPassThroughBusCategory busCat;

            foreach (Fdt.BusCategory fdtBusCat in fdtBusCategoreisList)
            {
                // Every entry carries the full XML of all protocols plus its own id and name. For
                // example, an agent reporting two protocols gives two entries that share the same
                // XML string.
                busCat = new FAFdtPassThroughBusCategory(xmlSupportedProtocols);
                busCat.ProtocolId = fdtBusCat.ProtocolId;
                busCat.ProtocolName = fdtBusCat.ProtocolName;
                supportedProtocols.Add(busCat);
            }

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAToFdt1ChannelProxy",
                "GetSupportedProtocols()");

            return supportedProtocols;
        }

        /// <summary>
        /// This method should be overloaded by sub class and cleanup procedures
        /// for active connection is done.
        /// </summary>
        protected override void HandleActiveTimeout()
        {
            // Base timeout handling runs first, then the agent is told to abort this key's
            // requests with true as the second argument.
            base.HandleActiveTimeout();

            //Call Jig.Comm API to Abort requests.
            GetAgent().Abort(BLKey, true);
        }

        #region Private members
        private Fdt1ChannelAgent GetAgent()
        {
            // Every agent access goes through this check, so a wrong proxied type throws on each
            // use, not only at construction.
            if (!(mProxiedObject is Fdt1ChannelAgent))
            {
                throw new Exception("Unknown communication agent object.");
            }

            return (mProxiedObject as Fdt1ChannelAgent);
        }

        protected void AddRequestHandler(Guid requestId, ProxyRequestHandler requestHandler)
        {
            lock (mRequestHandlerMap)
            {
                // A duplicate id is ignored and the first handler stays registered.
                if (!mRequestHandlerMap.ContainsKey(requestId))
                {
                    mRequestHandlerMap.Add(requestId, requestHandler);
                }
            }
        }

        protected ProxyRequestHandler GetRequestHandler(Guid requestId)
        {
            ProxyRequestHandler handler = null;
            lock (mRequestHandlerMap)
            {
                mRequestHandlerMap.TryGetValue(requestId, out handler);
            }
            return handler;
        }

        protected void RemoveRequestHandler(Guid requestId)
        {
            lock (mRequestHandlerMap)
            {
                // Removing an id that is not present does nothing.
                if (mRequestHandlerMap.ContainsKey(requestId))
                {
                    mRequestHandlerMap.Remove(requestId);
                }
            }
        }

        private void OnCommunicationAborted(string communicationReference)
        {
            if (mAbortCallback != null)
            {
                FAAbortMessage message = new FAAbortMessage();
                // new Guid throws FormatException if the agent's reference string is not in a GUID
                // format.
                message.CommunicationReference = new Guid(communicationReference);
                // BeginInvoke runs the callback asynchronously, so the agent's event raise returns
                // without waiting for the callback.
                mAbortCallback.BeginInvoke(message, null, null);
            }
        }
        #endregion
    }
}
