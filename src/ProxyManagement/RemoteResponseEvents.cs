/*
 * Callback signatures for results from a remote communication partner: connect, transaction,
 * disconnect, error and abort.
 */
using System.Collections.Generic;
using Fdt.Communication;
using FA.ServiceClients;
using FA;

namespace FA.FdtFacilitation.ProxyManagement
{
    public delegate void RemoteConnectResponseEvent(string invokeId, ConnectResponse response);
    /// <summary>
    /// All transaction responses for one invokeId come in a single list.
    /// </summary>
    public delegate void RemoteTransactionResponseEvent(string invokeId, List<TransactionResponse> response);
    public delegate void RemoteCommunicationAbortedEvent(FAAbortMessage abortMessage);
    public delegate void RemoteDisconnectResponseEvent(string invokeId, DisconnectResponse response);
    public delegate void RemoteErrorResponseEvent(string invokeId, FACommunicationError commErr, ErrorReceivedFrom receivedFrom);
    /// <summary>
    /// Identifies an abort only by its communication reference, not by an invokeId.
    /// </summary>
    public delegate void AbortEvent(string communicationReference);            
}
