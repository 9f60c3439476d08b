using System.Collections.Generic;
using Fdt.Communication;

namespace FA.ServiceClients
{
    /// <summary>
    /// Request whose answer is an error.
    /// </summary>
    public enum ErrorReceivedFrom
    {
        Connect,
        Disconnect,
        Transaction
    }

    /// <summary>
    /// An error of the remote services.
    /// </summary>
    public class FAOperationError
    {
        /// <summary>Code of the error.</summary>
        public int ErrorCode { get; set; }

        /// <summary>Text of the error.</summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Outcome of a remote operation.
    /// </summary>
    public class FAOperationStatusInfo
    {
        /// <summary>The error of the operation.</summary>
        public FAOperationError Error { get; set; }
    }

    /// <summary>
    /// Asks the remote services to abort a connection.
    /// </summary>
    public class FAAbortRequest
    {
        /// <summary>
        /// Creates the request for a connection.
        /// </summary>
        public FAAbortRequest(string communicationReference)
        {
            CommunicationReference = communicationReference;
        }

        /// <summary>Reference of the connection.</summary>
        public string CommunicationReference { get; private set; }
    }

    /// <summary>
    /// The frame's provider of service clients.
    /// </summary>
    public class ServiceClientProvider
    {
    }

    /// <summary>Answer to a connect request.</summary>
    public delegate void ConnectResponseEvent(string uniqueDeviceTag, string invokeId, ConnectResponse response);

    /// <summary>Answer to a disconnect request.</summary>
    public delegate void DisconnectResponseEvent(string uniqueDeviceTag, string invokeId, DisconnectResponse response);

    /// <summary>Answers to transaction requests.</summary>
    public delegate void TransactionResponseEvent(string uniqueDeviceTag, string invokeId, List<TransactionResponse> response);

    /// <summary>An error answering a request.</summary>
    public delegate void ErrorResponseEvent(string uniqueDeviceTag, string invokeId, FAOperationStatusInfo response, ErrorReceivedFrom receivedFrom);

    /// <summary>
    /// The remote communication services the frame hands in: every call is keyed by the channel's device tag, and the
    /// answers come on the events with the device tag and invoke id of the request.
    /// </summary>
    public interface ICommunicationServices
    {
        /// <summary>Answers to connect requests.</summary>
        event ConnectResponseEvent ConnectResponseReceived;

        /// <summary>Answers to disconnect requests.</summary>
        event DisconnectResponseEvent DisconnectResponseReceived;

        /// <summary>Answers to transaction requests.</summary>
        event TransactionResponseEvent TransactionResponseReceived;

        /// <summary>Errors answering requests.</summary>
        event ErrorResponseEvent ErrorResponseReceived;

        /// <summary>Sends a connect request; true when sent.</summary>
        bool ConnectRequest(string uniqueDeviceTag, string invokeId, FAConnectRequest request, FAAbortCallback abortCallback);

        /// <summary>Sends a disconnect request; true when sent.</summary>
        bool DisconnectRequest(string uniqueDeviceTag, string invokeId, FADisconnectRequest request);

        /// <summary>Sends transaction requests on a connection; true when sent.</summary>
        bool TransactionRequest(string uniqueDeviceTag, string invokeId, List<TransactionRequest> requests, System.Guid communicationReference);

        /// <summary>Returns the protocols of the device's channel.</summary>
        List<FABusCategory> GetSupportedProtocols(string uniqueDeviceTag);

        /// <summary>Aborts a connection.</summary>
        void Abort(string uniqueDeviceTag, FAAbortRequest request);
    }
}
