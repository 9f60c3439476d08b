/*
 * Layers the FA communication contract over ChannelProxy's activity timer and proxied object:
 * derived classes supply the asynchronous Begin, End and Cancel calls for transactions, connect
 * and disconnect, plus the agent's connection state and protocol list.
 */
using System;
using System.Collections.Generic;
using Fdt;

namespace FA.FdtFacilitation.ProxyManagement
{
    internal abstract class FAChannelProxy : ChannelProxy, IFACommunicationChannelProxy
    {

        /// <summary>
        /// Starts null; FAToFdt2ChannelProxy stores the caller's callback in BeginConnect and
        /// clears it in EndDisconnect, so aborts are only relayed between those calls.
        /// </summary>
        protected FAAbortCallback mAbortCallback;

        public abstract IAsyncResult BeginCommunicationRequest(List<FATransactionRequest> request, Guid communicationReference, ProgressCallback<List<FATransactionResponse>> progress, AsyncCallback callback, object asyncState);

        public abstract List<FATransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);

        public abstract void CancelCommunicationRequest(IAsyncResult asyncResult);

        public abstract IAsyncResult BeginConnect(FAConnectRequest request, ProgressCallback progress, FAAbortCallback abortCallback, AsyncCallback callback, object asyncState);

        public abstract FAConnectResponse EndConnect(IAsyncResult asyncResult);

        public abstract void CancelConnect(IAsyncResult asyncResult);

        public abstract IAsyncResult BeginDisconnect(FADisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);

        public abstract FADisconnectResponse EndDisconnect(IAsyncResult asyncResult);

        protected abstract List<FABusCategory> GetSupportedProtocols();

        public FAChannelProxy(object channel, string blKey) : base(channel, blKey)
        {
            this.mAbortCallback = null;
        }

        public virtual IFACommunication Communication { get { return this; } }

        /// <summary>
        /// Not cached: each read calls GetSupportedProtocols again, which in FAToFdt2ChannelProxy
        /// queries the agent and converts its list.
        /// </summary>
        public virtual List<FABusCategory> SupportedProtocols { get { return GetSupportedProtocols(); } }

        public abstract Boolean IsAgentConnected { get; }
    }
}
