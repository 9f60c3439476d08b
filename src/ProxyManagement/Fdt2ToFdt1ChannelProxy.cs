/*
 * Adapts channel calls made through FDT 2.0 style asynchronous Begin/End/Cancel methods onto a
 * wrapped Fdt1ChannelAgent. Each Begin method marks the channel active, builds a request handler
 * around the agent and the current communication schema transformer, registers it in a locked map
 * keyed by its RequestId, and returns the handler's own IAsyncResult. Cancel and End methods find
 * the handler again by the Id of the AsyncResult they receive. BeginConnect is the only place here
 * that picks the transformer, so connect requests must run before communication or disconnect
 * requests get a non-null transformer. Supported protocols are read from the agent as XML and
 * turned into a BusCategory list by a protocol-specific transformer.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Transformers;
using Fdt.Communication;
using Fdt.Dtm;
using FA.FrameCommon.Utility;
using FA.CommonUtil;
using Logging;
using Welbetor.Transformer;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Proxy whose proxied object must be an Fdt1ChannelAgent; GetAgent rejects anything else at
    /// call time, not at construction.
    /// </summary>
    class Fdt2ToFdt1ChannelProxy : Fdt2ChannelProxy
    {
        /// <summary>
        /// Chosen in BeginConnect and handed to every later handler; it stays null until the first
        /// BeginConnect call.
        /// </summary>
        protected FdtCommunicationSchemaTransformer mTransformer;
        /// <summary>
        /// Outstanding handlers keyed by RequestId, guarded by locking the dictionary itself so
        /// concurrent Begin/End/Cancel calls do not corrupt it.
        /// </summary>
        protected Dictionary<Guid, ProxyRequestHandler> mRequestHandlerMap;


        //Constructor
        public Fdt2ToFdt1ChannelProxy(object channelAgent, string blKey)
            : base(channelAgent, blKey)
        {
            mRequestHandlerMap = new Dictionary<Guid, ProxyRequestHandler>();
        }


        /// <summary>
        /// The transaction handler reuses the transformer picked by the last BeginConnect rather
        /// than choosing its own.
        /// </summary>
        public override IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> request, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "BeginCommunicationRequest()");

            //Mark the channel as active
            SetActive();

            //Instantiate the ProxyRequestHandler
            ProxyRequestHandler requestHandler = new Fdt2ProxyTransactionRequestHandler(BLKey, request, progress, communicationReference, GetAgent(), mTransformer);
            // Registration comes before Begin so that a completion callback raised during Begin
            // can already find the handler in EndCommunicationRequest.
            AddRequestHandler(requestHandler.RequestId, requestHandler);

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "BeginCommunicationRequest()");

            // The returned IAsyncResult is produced by the handler; the End and Cancel methods
            // rely on its Id to look the handler up again.
            return requestHandler.Begin(callback, asyncState);
        }

        public override IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "BeginConnect()");

            // Stays Guid.Empty when the request names no protocol and the agent reports none, and
            // that empty id is then passed to the transformer lookup.
            Guid protocolId = Guid.Empty;
            //Mark the channel as active
            SetActive();

            //Find the proper Protocol Transformer
            if (request != null && request.ProtocolId != Guid.Empty)
            {
                // An explicit protocol in the request takes priority over what the agent reports.
                protocolId = request.ProtocolId;
            }
            else
            {
                // With a null request or an empty ProtocolId, the first protocol the agent lists
                // is used, for example the first of two BusCategory entries.
                FdtList<BusCategory> busCategoryList = GetSupportedProtocols();
                if (busCategoryList.Count > 0)
                {
                    // This queries the agent and transforms its XML a second time instead of
                    // reusing busCategoryList.
                    protocolId = GetSupportedProtocols()[0].ProtocolId;
                }
            }
            // Overwrites the shared transformer, so a later connect with another protocol changes
            // the transformer used by all subsequent communication and disconnect requests.
            mTransformer = TransformerUtility.GetCommunicationSchemaTransformer(protocolId);

            //Instantiate the ProxyRequestHandler
            ProxyRequestHandler requestHandler = new Fdt2ProxyConnectRequestHandler(BLKey, request, progress, GetAgent(), mTransformer);
            AddRequestHandler(requestHandler.RequestId, requestHandler);

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "BeginConnect()");

            return requestHandler.Begin(callback, asyncState);

        }

        /// <summary>
        /// Uses whatever transformer the last BeginConnect stored.
        /// </summary>
        public override IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "BeginDisconnect()");

            //Mark the channel as active
            SetActive();

            //Instantiate the ProxyRequestHandler
            ProxyRequestHandler requestHandler = new Fdt2ProxyDisconnectRequestHandler(BLKey, request, progress, GetAgent(), mTransformer);
            AddRequestHandler(requestHandler.RequestId, requestHandler);

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "BeginDisconnect()");

            return requestHandler.Begin(callback, asyncState);
        }

        /// <summary>
        /// Cancels only a handler still in the map; once its End method has run, the handler is
        /// gone and cancel does nothing.
        /// </summary>
        public override void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "CancelCommunicationRequest()");

            // The argument is cast with as, so anything that is not an AsyncResult gives a null
            // and then a NullReferenceException on reading Id.
            ProxyRequestHandler requestHandler = GetRequestHandler((asyncResult as AsyncResult).Id);
            if (requestHandler != null)
            {
                requestHandler.Cancel();
            }

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "CancelCommunicationRequest()");
        }

        public override void CancelConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "CancelConnect()");

            ProxyRequestHandler requestHandler = GetRequestHandler((asyncResult as AsyncResult).Id);
            if (requestHandler != null)
            {
                requestHandler.Cancel();
            }

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "CancelConnect()");
        }

        /// <summary>
        /// Returns null when no handler is registered for the Id or when the handler's result is
        /// not a TransactionResponse list.
        /// </summary>
        public override FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "EndCommunicationRequest()");

            FdtList<TransactionResponse> fdtResponse = null;

            ProxyRequestHandler requestHandler = GetRequestHandler((asyncResult as AsyncResult).Id);

            // The handler is removed before End is called, so even if End throws it is no longer
            // tracked and a second End for the same result returns null.
            RemoveRequestHandler((asyncResult as AsyncResult).Id);
            if (requestHandler != null)
            {
                // End may block until the operation finishes; the result is cast with as, so a
                // result of another type becomes null instead of an exception.
                fdtResponse = requestHandler.End() as FdtList<TransactionResponse>;
            }

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "EndCommunicationRequest()");

            return fdtResponse;
        }

        /// <summary>
        /// Same lookup, remove and cast pattern as EndCommunicationRequest, yielding a
        /// ConnectResponse or null.
        /// </summary>
        public override ConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "EndConnect()");

            ConnectResponse fdtResponse = null;

            ProxyRequestHandler requestHandler = GetRequestHandler((asyncResult as AsyncResult).Id);

            RemoveRequestHandler((asyncResult as AsyncResult).Id);
            if (requestHandler != null)
            {
                fdtResponse = requestHandler.End() as ConnectResponse;
            }

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "EndConnect()");

            return fdtResponse;
        }

        /// <summary>
        /// Same lookup, remove and cast pattern, yielding a DisconnectResponse or null.
        /// </summary>
        public override DisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "EndDisconnect()");

            DisconnectResponse fdtResponse = null;

            ProxyRequestHandler requestHandler = GetRequestHandler((asyncResult as AsyncResult).Id);

            RemoveRequestHandler((asyncResult as AsyncResult).Id);
            if (requestHandler != null)
            {
                fdtResponse = requestHandler.End() as DisconnectResponse;
            }

            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "EndDisconnect()");

            return fdtResponse;
        }


        /// <summary>
        /// Returns an empty list, not null, when neither transformer is available for the agent's
        /// protocol.
        /// </summary>
        protected override FdtList<BusCategory> GetSupportedProtocols()
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function started"), "Fdt2ToFdt1ChannelProxy", "GetSupportedProtocols()");

            FdtList<BusCategory> busCategoryList = new FdtList<BusCategory>();

            // The agent answers with FDT 1.2 protocol XML for this BLKey, which must be turned
            // into FDT 2.0 objects.
            string protocolsXml = GetAgent().GetSupportedProtocols(BLKey);

            //Get the Fdt 2.0 Framework Transformer
            BasicDtmProtocolsSchemaTransformer busCategoryTransformer = TransformerUtility.GetBasicDtmProtocolsSchemaTransformer(new Guid(GetAgent().ProtocolInfo.ProtocolId));

            // The standard framework transformer is tried first; the FA transformer is only a
            // fallback when none is registered for this protocol id.
            if(busCategoryTransformer != null)
            {
                //Use this transformer to transform the FDT 1.2 xml to FDT 2.0 List
                busCategoryList = busCategoryTransformer.CreateBusCategoriesFromXml(protocolsXml);
            }
            else
            {
                //Get the FA Framework Transformer
                FABasicDtmProtocolsSchemaTransformer faBusCategoryTransformer = TransformerUtility.GetFABasicDtmProtocolsSchemaTransformer(new Guid(GetAgent().ProtocolInfo.ProtocolId));

                if (faBusCategoryTransformer != null)
                {
                    //Use this transformer to transform the FDT 1.2 xml to FDT 2.0 List
                    busCategoryList = faBusCategoryTransformer.CreateBusCategoriesFromXml(protocolsXml);
                }
            }
            Logger.LogInternalMessage(InternalLogCategory.Trace, String.Format("Function ended"), "Fdt2ToFdt1ChannelProxy", "GetSupportedProtocols()");

            return busCategoryList;
        }

        #region Helper Methods

        /// <summary>
        /// Throws when mProxiedObject is null or of another type, so every public method here fails
        /// with this exception for a wrongly built proxy.
        /// </summary>
        private Fdt1ChannelAgent GetAgent()
        {
            if (!(mProxiedObject is Fdt1ChannelAgent))
                throw new Exception("Unknown communication agent object.");

            return mProxiedObject as Fdt1ChannelAgent;
        }

        /// <summary>
        /// A duplicate RequestId is silently ignored and the first handler stays registered.
        /// </summary>
        protected void AddRequestHandler(Guid requestId, ProxyRequestHandler requestHandler)
        {
            //Add thread lock
            lock (mRequestHandlerMap)
            {
                if (!mRequestHandlerMap.ContainsKey(requestId))
                {
                    mRequestHandlerMap.Add(requestId, requestHandler);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id, which callers treat as nothing to cancel or end.
        /// </summary>
        protected ProxyRequestHandler GetRequestHandler(Guid requestId)
        {
            ProxyRequestHandler requestHandler = null;

            //Add thread lock
            lock (mRequestHandlerMap)
            {
                mRequestHandlerMap.TryGetValue(requestId, out requestHandler);
            }

            return requestHandler;
        }

        /// <summary>
        /// Removing an id that is not present is a no-op, so repeated End calls do not throw here.
        /// </summary>
        protected void RemoveRequestHandler(Guid requestId)
        {
            //Add thread lock
            lock (mRequestHandlerMap)
            {
                if (mRequestHandlerMap.ContainsKey(requestId))
                {
                    mRequestHandlerMap.Remove(requestId);
                }
            }
        }
        #endregion
    }
}
