// Stand-in for the FDT 1.2 COM interop interfaces (namespace Jigfdt.Fdt100) that the library implements and calls.
namespace Jigfdt.Fdt100
{
    /// <summary>
    /// An FDT 1.2 communication channel; requests and responses are FDT 1.2 XML.
    /// </summary>
    public interface IFdtCommunication
    {
        /// <summary>Aborts a connection.</summary>
        void Abort(string fieldbusFrame);

        /// <summary>Starts a connection; the answer comes through callBack.</summary>
        bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame);

        /// <summary>Starts a disconnection.</summary>
        bool DisconnectRequest(string invokeId, string fieldbusFrame);

        /// <summary>Returns the supported protocols as FDT 1.2 XML.</summary>
        string GetSupportedProtocols();

        /// <summary>Begins a sequence of transactions.</summary>
        bool SequenceBegin(string fieldbusFrame);

        /// <summary>Ends a sequence of transactions.</summary>
        bool SequenceEnd(string fieldbusFrame);

        /// <summary>Starts the sequence of transactions.</summary>
        bool SequenceStart(string fieldbusFrame);

        /// <summary>Starts a transaction.</summary>
        bool TransactionRequest(string invokeId, string fieldbusFrame);
    }

    /// <summary>
    /// Receives the answers of an FDT 1.2 communication channel.
    /// </summary>
    public interface IFdtCommunicationEvents
    {
        /// <summary>Called when a connection was aborted.</summary>
        void OnAbort(string communicationReference);

        /// <summary>Called with the answer to a connect request.</summary>
        void OnConnectResponse(string invokeId, string response);

        /// <summary>Called with the answer to a disconnect request.</summary>
        void OnDisconnectResponse(string invokeId, string response);

        /// <summary>Called with the answer to a transaction request.</summary>
        void OnTransactionResponse(string invokeId, string response);
    }

    /// <summary>
    /// An FDT 1.2 DTM.
    /// </summary>
    public interface IDtm
    {
    }
}
