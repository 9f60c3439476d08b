/*
 * Exposes an Fdt2ChannelAgent through the FDT2 communication channel interfaces, forwarding each
 * call unchanged to the agent held as the proxied object. The proxy itself serves as its
 * Communication, Scanning and Subscription facets, so callers always reach the same forwarding
 * methods. Connect, disconnect and communication requests call SetActive before forwarding.
 * Cancel, end, scan and subscription calls forward without it. Every member is virtual, so
 * subclasses can replace single operations.
 */
using System;

using Fdt;

using Fdt.Frame;
using Fdt.Communication;

namespace FA.FdtFacilitation.ProxyManagement
{
    class Fdt2ChannelProxy : ChannelProxy, ICommunicationChannelProxy, ICommunication, IScanning, ISubscription
    {
        #region Constructors

        /// <summary>
        /// The base class keeps channelAgent. CommChannelProxyHandler passes an Fdt2ChannelAgent
        /// here, which GetAgent requires on every call.
        /// </summary>
        public Fdt2ChannelProxy(object channelAgent, string blKey)
            : base(channelAgent, blKey)
        {
        }
        #endregion

        #region IcommunicationChannelProxy Implementation
        public virtual ICommunication Communication
        {
            get { return this; }
        }

        public virtual IScanning Scanning
        {
            get { return this; }
        }

        public virtual ISubscription Subscription
        {
            get { return this; }
        }

        /// <summary>
        /// Read through the virtual GetSupportedProtocols on each access, so a subclass can change
        /// the list without overriding the property.
        /// </summary>
        public virtual FdtList<BusCategory> SupportedProtocols
        {
            get { return GetSupportedProtocols(); }
        }

        /// <summary>
        /// SetActive runs before the agent is reached, so it runs even when GetAgent then throws
        /// for a wrong agent type.
        /// </summary>
        public virtual System.IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> request, System.Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, System.AsyncCallback callback, object asyncState)
        {
            SetActive();
            return GetAgent().BeginCommunicationRequest(request, communicationReference, progress, callback, asyncState);
        }

        public virtual IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            SetActive();
            return GetAgent().BeginConnect(request, abortCallback, progress, callback, asyncState);
        }

        public virtual IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            SetActive();
            return GetAgent().BeginDisconnect(request, progress, callback, asyncState);
        }

        /// <summary>
        /// Cancel and End calls pass the IAsyncResult straight to the agent, which matches it to
        /// the Begin call that returned it.
        /// </summary>
        public virtual void CancelCommunicationRequest(System.IAsyncResult asyncResult)
        {
            GetAgent().CancelCommunicationRequest(asyncResult); 
        }

        public virtual void CancelConnect(IAsyncResult asyncResult)
        {
            GetAgent().CancelConnect(asyncResult);
        }

        public virtual FdtList<TransactionResponse> EndCommunicationRequest(System.IAsyncResult asyncResult)
        {
            return GetAgent().EndCommunicationRequest(asyncResult);
        }

        public virtual ConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            return GetAgent().EndConnect(asyncResult);
        }

        public virtual DisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            return GetAgent().EndDisconnect(asyncResult);
        }

        protected virtual FdtList<BusCategory> GetSupportedProtocols()
        {
            return GetAgent().SupportedProtocols;
        }
        #endregion

        #region IScanning members
        /// <summary>
        /// Scan requests go to the agent without SetActive, unlike connect and communication
        /// requests.
        /// </summary>
        public virtual IAsyncResult BeginScanRequest(ScanRequest request, ProgressCallback<FdtList<Fdt.Dtm.DeviceScanInfo>> progress, AsyncCallback callback, object asyncState)
        {
            return GetAgent().BeginScanRequest(request, progress, callback, asyncState);
        }


        public virtual void CancelScanRequest(IAsyncResult asyncResult)
        {
            GetAgent().CancelScanRequest(asyncResult);
        }


        public virtual FdtList<Fdt.Dtm.DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult)
        {
            return GetAgent().EndScanRequest(asyncResult);
        }
        #endregion

        #region ISubscription Members

        /// <summary>
        /// subscriptionCallback is handed to the agent as is; this proxy adds no wrapping around
        /// it.
        /// </summary>
        public virtual IAsyncResult BeginSubscriptionInitialization(SubscribeRequest request, ProgressCallback progress, SubscriptionCallback subscriptionCallback, AsyncCallback callback, object asyncState)
        {
            return GetAgent().BeginSubscriptionInitialization(request, progress, subscriptionCallback, callback, asyncState);
        }

        public virtual IAsyncResult BeginSubscriptionTermination(UnsubscribeRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return GetAgent().BeginSubscriptionTermination(request, progress, callback, asyncState);
        }

        public virtual SubscribeResponse EndSubscriptionInitialization(IAsyncResult asyncResult)
        {
            return GetAgent().EndSubscriptionInitialization(asyncResult);
        }

        public virtual UnsubscribeResponse EndSubscriptionTermination(IAsyncResult asyncResult)
        {
            return GetAgent().EndSubscriptionTermination(asyncResult);
        }
        #endregion

        /// <summary>
        /// Checked on every call rather than once in the constructor. Any other proxied object
        /// type, including null, raises a plain Exception instead of a cast failure.
        /// </summary>
        private Fdt2ChannelAgent GetAgent()
        {
            if (!(mProxiedObject is Fdt2ChannelAgent))
            {
                throw new Exception("Unknown communication agent object.");
            }

            return (mProxiedObject as Fdt2ChannelAgent);
        }
    }//Fdt2ChannelProxy
}
