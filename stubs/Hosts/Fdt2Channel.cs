// Stand-in for an FDT 2.0 communication channel that the frame hands in, in front of a simulated device. It also
// stands in for the remote BL frame's channel: FA pass-through requests carrying FDT 1.2 documents are answered with
// the FA pass-through responses the device computes. Every operation completes on another thread.
using System;
using System.Collections.Generic;
using System.Linq;
using FA;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;

namespace Hosts
{
    /// <summary>
    /// An FDT 2.0 channel to a simulated device.
    /// </summary>
    public class Fdt2Channel : ICommunicationChannel, ICommunication, IScanning, ISubscription
    {
        private readonly Dictionary<Guid, AbortCallback> mAbortCallbacks = new Dictionary<Guid, AbortCallback>();

        private readonly HashSet<Guid> mSubscriptions = new HashSet<Guid>();

        /// <summary>
        /// Creates the channel to a device.
        /// </summary>
        public Fdt2Channel(SimulatedDevice device)
        {
            Device = device;
        }

        /// <summary>The device behind the channel.</summary>
        public SimulatedDevice Device { get; private set; }

        /// <summary>The protocol of the device.</summary>
        public FdtList<BusCategory> SupportedProtocols
        {
            // This list always holds one entry, the device's own protocol, marked Required; a real
            // channel reports the protocols that its bus supports.
            get { return new FdtList<BusCategory> { new BusCategory(Device.ProtocolId, Device.ProtocolName, CommunicationTypes.Required) }; }
        }

        /// <summary>Connection and transactions.</summary>
        public ICommunication Communication { get { return this; } }

        /// <summary>Scan of the bus.</summary>
        public IScanning Scanning { get { return this; } }

        /// <summary>Subscriptions.</summary>
        public ISubscription Subscription { get { return this; } }

        /// <summary>Starts a connection.</summary>
        public IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() =>
            {
                FAFdtPassThroughConnectRequest passThrough = request as FAFdtPassThroughConnectRequest;
                ConnectResponse response = passThrough == null
                    ? Device.Connect(request)
                    : new FAFdtPassThroughConnectResponse(Check(Device.ConnectXml(passThrough.FieldbusFrame)));
                if (passThrough != null)
                {
                    response.CommunicationReference = Device.Transformer.CreateConnectResponseFromXml(((FAFdtPassThroughConnectResponse)response).Response).CommunicationReference;
                }
                lock (mAbortCallbacks)
                {
                    mAbortCallbacks[response.CommunicationReference] = abortCallback;
                }
                return response;
            }, callback, asyncState);
        }

        /// <summary>Starts transactions on a connection.</summary>
        public IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> request, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => new FdtList<TransactionResponse>(request.Select(transaction => transaction is FAFdtPassThroughTransactionRequest
                ? new FAFdtPassThroughTransactionResponse(Device.TransactXml(((FAFdtPassThroughTransactionRequest)transaction).FieldbusFrame), transaction.Id)
                : Device.Transact(transaction, communicationReference))), callback, asyncState);
        }

        /// <summary>Starts a disconnection.</summary>
        public IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() =>
            {
                FAFdtPassThroughDisconnectRequest passThrough = request as FAFdtPassThroughDisconnectRequest;
                return passThrough == null
                    ? Device.Disconnect(request)
                    : new FAFdtPassThroughDisconnectResponse(Check(Device.DisconnectXml(passThrough.FieldbusFrame))) { CommunicationReference = request.CommunicationReference };
            }, callback, asyncState);
        }

        /// <summary>Cancels transactions.</summary>
        public void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        /// <summary>Cancels a connection.</summary>
        public void CancelConnect(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        /// <summary>Ends transactions.</summary>
        public FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
        {
            return Async.End<FdtList<TransactionResponse>>(asyncResult);
        }

        /// <summary>Ends a connection.</summary>
        public ConnectResponse EndConnect(IAsyncResult asyncResult)
        {
            return Async.End<ConnectResponse>(asyncResult);
        }

        /// <summary>Ends a disconnection.</summary>
        public DisconnectResponse EndDisconnect(IAsyncResult asyncResult)
        {
            return Async.End<DisconnectResponse>(asyncResult);
        }

        /// <summary>Starts a scan: the simulated bus holds the one device.</summary>
        public IAsyncResult BeginScanRequest(ScanRequest request, ProgressCallback<FdtList<DeviceScanInfo>> progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => new FdtList<DeviceScanInfo>(request.ProtocolId == Device.ProtocolId
                ? new[] { new DeviceScanInfo { Address = Device.ProtocolName, Tag = Device.Tag } }
                : new DeviceScanInfo[0]), callback, asyncState);
        }

        /// <summary>Cancels a scan.</summary>
        public void CancelScanRequest(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        /// <summary>Ends a scan.</summary>
        public FdtList<DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult)
        {
            return Async.End<FdtList<DeviceScanInfo>>(asyncResult);
        }

        /// <summary>Starts a subscription on a connection; the callback gets the subscription.</summary>
        public IAsyncResult BeginSubscriptionInitialization(SubscribeRequest request, ProgressCallback progress, SubscriptionCallback subscriptionCallback, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() =>
            {
                if (!Device.IsOpen(request.CommunicationReference))
                {
                    throw new FdtOperationFailedException("Unknown communication reference " + request.CommunicationReference);
                }
                SubscribeResponse response = new SubscribeResponse { SubscriptionReference = Guid.NewGuid() };
                lock (mSubscriptions)
                {
                    mSubscriptions.Add(response.SubscriptionReference);
                }
                subscriptionCallback(response, asyncState);
                return response;
            }, callback, asyncState);
        }

        /// <summary>Ends a subscription.</summary>
        public IAsyncResult BeginSubscriptionTermination(UnsubscribeRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() =>
            {
                lock (mSubscriptions)
                {
                    if (!mSubscriptions.Remove(request.SubscriptionReference))
                    {
                        throw new FdtOperationFailedException("Unknown subscription " + request.SubscriptionReference);
                    }
                }
                return new UnsubscribeResponse { SubscriptionReference = request.SubscriptionReference };
            }, callback, asyncState);
        }

        /// <summary>Ends the start of a subscription.</summary>
        public SubscribeResponse EndSubscriptionInitialization(IAsyncResult asyncResult)
        {
            return Async.End<SubscribeResponse>(asyncResult);
        }

        /// <summary>Ends the end of a subscription.</summary>
        public UnsubscribeResponse EndSubscriptionTermination(IAsyncResult asyncResult)
        {
            return Async.End<UnsubscribeResponse>(asyncResult);
        }

        /// <summary>
        /// The device drops its connections (as when it is unplugged); each client's abort callback is called.
        /// </summary>
        public void AbortConnections()
        {
            foreach (Guid reference in Device.AbortAll())
            {
                AbortCallback abortCallback;
                lock (mAbortCallbacks)
                {
                    mAbortCallbacks.TryGetValue(reference, out abortCallback);
                }
                if (abortCallback != null)
                {
                    abortCallback(new AbortMessage { CommunicationReference = reference, Details = new FdtList<AbortDetails> { new AbortDetails { Cause = "Device aborted", DtmSystemGuiLabel = Device.Tag } } });
                }
            }
        }

        private string Check(string answer)
        {
            if (Device.Transformer.GetTypeOfTransactionResponse(answer) == Fdt.Transformers.FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Error)
            {
                throw new FdtOperationFailedException(Device.Transformer.CreateCommunicationErrorFromXml(answer).ErrorDescriptor);
            }
            return answer;
        }
    }
}
