// Stand-in for the FDT 2.0 communication types (namespace Fdt.Communication): requests, responses, errors and the
// channel interfaces, with only the members the library calls.
using System;

namespace Fdt.Communication
{
    /// <summary>
    /// Base of the protocol-specific connect requests.
    /// </summary>
    public abstract class ConnectRequest
    {
        /// <summary>
        /// Id of the protocol to connect with.
        /// </summary>
        public Guid ProtocolId { get; set; }

        /// <summary>
        /// System tag of the DTM that connects.
        /// </summary>
        public Guid DtmSystemTag { get; set; }
    }

    /// <summary>
    /// Base of the protocol-specific connect responses.
    /// </summary>
    public abstract class ConnectResponse
    {
        /// <summary>
        /// Reference of the connection.
        /// </summary>
        public Guid CommunicationReference { get; set; }
    }

    /// <summary>
    /// Base of the protocol-specific disconnect requests.
    /// </summary>
    public abstract class DisconnectRequest
    {
        /// <summary>
        /// Reference of the connection to end.
        /// </summary>
        public Guid CommunicationReference { get; set; }

        /// <summary>
        /// Whether pending transactions are aborted.
        /// </summary>
        public bool AbortPendingTransactions { get; set; }
    }

    /// <summary>
    /// Base of the protocol-specific disconnect responses.
    /// </summary>
    public abstract class DisconnectResponse
    {
        /// <summary>
        /// Reference of the ended connection.
        /// </summary>
        public Guid CommunicationReference { get; set; }
    }

    /// <summary>
    /// Base of the protocol-specific transaction requests.
    /// </summary>
    public abstract class TransactionRequest
    {
        /// <summary>
        /// Id that the matching response carries.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Reference of the connection.
        /// </summary>
        public Guid CommunicationReference { get; set; }
    }

    /// <summary>
    /// Base of the protocol-specific transaction responses.
    /// </summary>
    public abstract class TransactionResponse
    {
        /// <summary>
        /// Id of the request answered.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Reference of the connection.
        /// </summary>
        public Guid CommunicationReference { get; set; }

        /// <summary>
        /// The error, when the transaction failed.
        /// </summary>
        public CommunicationError ErrorInformation { get; set; }
    }

    /// <summary>
    /// Kinds of communication errors.
    /// </summary>
    public enum CommunicationErrors
    {
        Undefined,
        RequestCanceled,
        RequestTimeOut,
        DataTypeMismatch,
        InternalError,
        InvalidCommunicationReference,
        ConnectionFailed
    }

    /// <summary>
    /// A communication error.
    /// </summary>
    public class CommunicationError
    {
        /// <summary>
        /// Kind of the error.
        /// </summary>
        public CommunicationErrors Error { get; set; }

        /// <summary>
        /// Text of the error.
        /// </summary>
        public string ErrorDescriptor { get; set; }

        /// <summary>
        /// Label of the DTM or device that reported the error.
        /// </summary>
        public string DtmSystemGuiLabel { get; set; }

        /// <summary>
        /// Protocol-specific code of the error.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// The error that caused this one.
        /// </summary>
        public CommunicationError InnerError { get; set; }
    }

    /// <summary>
    /// Why a connection was aborted, for one DTM.
    /// </summary>
    public class AbortDetails
    {
        /// <summary>
        /// Cause of the abort.
        /// </summary>
        public string Cause { get; set; }

        /// <summary>
        /// Label of the DTM concerned.
        /// </summary>
        public string DtmSystemGuiLabel { get; set; }
    }

    /// <summary>
    /// Tells a client that its connection was aborted.
    /// </summary>
    public class AbortMessage
    {
        /// <summary>
        /// Reference of the aborted connection.
        /// </summary>
        public Guid CommunicationReference { get; set; }

        /// <summary>
        /// Why the connection was aborted.
        /// </summary>
        public FdtList<AbortDetails> Details { get; set; }
    }

    /// <summary>
    /// Called when a connection is aborted.
    /// </summary>
    public delegate void AbortCallback(AbortMessage abortMessage);

    /// <summary>
    /// Called when a subscription delivers.
    /// </summary>
    public delegate void SubscriptionCallback(SubscribeResponse subscription, object asyncState);

    /// <summary>
    /// Asks a channel for the devices on its bus.
    /// </summary>
    public class ScanRequest
    {
        /// <summary>
        /// Protocol to scan with.
        /// </summary>
        public Guid ProtocolId { get; set; }
    }

    /// <summary>
    /// Asks a channel for the data a device publishes.
    /// </summary>
    public class SubscribeRequest
    {
        /// <summary>
        /// Reference of the connection.
        /// </summary>
        public Guid CommunicationReference { get; set; }
    }

    /// <summary>
    /// Answer to a subscribe request.
    /// </summary>
    public class SubscribeResponse
    {
        /// <summary>
        /// Reference of the subscription.
        /// </summary>
        public Guid SubscriptionReference { get; set; }
    }

    /// <summary>
    /// Ends a subscription.
    /// </summary>
    public class UnsubscribeRequest
    {
        /// <summary>
        /// Reference of the subscription.
        /// </summary>
        public Guid SubscriptionReference { get; set; }
    }

    /// <summary>
    /// Answer to an unsubscribe request.
    /// </summary>
    public class UnsubscribeResponse
    {
        /// <summary>
        /// Reference of the ended subscription.
        /// </summary>
        public Guid SubscriptionReference { get; set; }
    }

    /// <summary>
    /// Connection, transactions and disconnection of a communication channel.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>Starts transactions on a connection.</summary>
        IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> request, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts a connection.</summary>
        IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts a disconnection.</summary>
        IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels transactions.</summary>
        void CancelCommunicationRequest(IAsyncResult asyncResult);

        /// <summary>Cancels a connection.</summary>
        void CancelConnect(IAsyncResult asyncResult);

        /// <summary>Ends transactions and returns their responses.</summary>
        FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);

        /// <summary>Ends a connection and returns its response.</summary>
        ConnectResponse EndConnect(IAsyncResult asyncResult);

        /// <summary>Ends a disconnection and returns its response.</summary>
        DisconnectResponse EndDisconnect(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Scan of the devices on a channel's bus.
    /// </summary>
    public interface IScanning
    {
        /// <summary>Starts a scan.</summary>
        IAsyncResult BeginScanRequest(ScanRequest request, ProgressCallback<FdtList<Fdt.Dtm.DeviceScanInfo>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels a scan.</summary>
        void CancelScanRequest(IAsyncResult asyncResult);

        /// <summary>Ends a scan and returns the devices found.</summary>
        FdtList<Fdt.Dtm.DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Subscription to data a device publishes.
    /// </summary>
    public interface ISubscription
    {
        /// <summary>Starts a subscription.</summary>
        IAsyncResult BeginSubscriptionInitialization(SubscribeRequest request, ProgressCallback progress, SubscriptionCallback subscriptionCallback, AsyncCallback callback, object asyncState);

        /// <summary>Starts the end of a subscription.</summary>
        IAsyncResult BeginSubscriptionTermination(UnsubscribeRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Ends the start of a subscription.</summary>
        SubscribeResponse EndSubscriptionInitialization(IAsyncResult asyncResult);

        /// <summary>Ends the end of a subscription.</summary>
        UnsubscribeResponse EndSubscriptionTermination(IAsyncResult asyncResult);
    }

    /// <summary>
    /// An FDT 2.0 communication channel.
    /// </summary>
    public interface ICommunicationChannel
    {
        /// <summary>Protocols the channel supports.</summary>
        FdtList<BusCategory> SupportedProtocols { get; }

        /// <summary>Connection and transactions.</summary>
        ICommunication Communication { get; }

        /// <summary>Scan of the bus.</summary>
        IScanning Scanning { get; }

        /// <summary>Subscriptions.</summary>
        ISubscription Subscription { get; }
    }

    /// <summary>
    /// A proxy of an FDT 2.0 communication channel.
    /// </summary>
    public interface ICommunicationChannelProxy : ICommunication, IScanning, ISubscription
    {
        /// <summary>Protocols the channel supports.</summary>
        FdtList<BusCategory> SupportedProtocols { get; }

        /// <summary>Connection and transactions.</summary>
        ICommunication Communication { get; }

        /// <summary>Scan of the bus.</summary>
        IScanning Scanning { get; }

        /// <summary>Subscriptions.</summary>
        ISubscription Subscription { get; }
    }
}
