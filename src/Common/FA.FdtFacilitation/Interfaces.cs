using System;
using System.Collections.Generic;
using FA.FdtFacilitation.ProxyManagement;
using FA.FdtImpl.Services;
using Fdt;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// The frame's FDT 1.2 communication channel, seen per BLKey: requests return true when sent, and the answers
    /// come later on the events with the request's invoke id.
    /// </summary>
    public interface IFAFdtCommunication
    {
        /// <summary>Answers to connect requests.</summary>
        event ResponseEvent ConnectResponseReceived;

        /// <summary>Answers to disconnect requests.</summary>
        event ResponseEvent DisconnectResponseReceived;

        /// <summary>Answers to transaction requests.</summary>
        event ResponseEvent TransactionResponseReceived;

        /// <summary>Raised with the communication reference of an aborted connection.</summary>
        event AbortEvent Aborted;

        /// <summary>Sends an FDT 1.2 ConnectRequest.</summary>
        bool ConnectRequest(string blKey, string invokeId, string protocolId, string fieldbusFrame);

        /// <summary>Sends an FDT 1.2 DisconnectRequest.</summary>
        bool DisconnectRequest(string blKey, string invokeId, string fieldbusFrame);

        /// <summary>Sends an FDT 1.2 TransactionRequest.</summary>
        bool TransactionRequest(string blKey, string invokeId, string fieldbusFrame);

        /// <summary>Returns the FDT 1.2 DTMProtocols document of the channel.</summary>
        string GetSupportedProtocols(string blKey);

        /// <summary>Aborts a connection.</summary>
        void Abort(string blKey, string fieldbusFrame);

        /// <summary>Tells the channel that the connection is given up.</summary>
        void TriggerConnectionAborted();
    }

    /// <summary>
    /// Connection, transactions and disconnection with the frame's own request types.
    /// </summary>
    public interface IFACommunication
    {
        /// <summary>Starts transactions on a connection.</summary>
        IAsyncResult BeginCommunicationRequest(List<FATransactionRequest> request, Guid communicationReference, ProgressCallback<List<FATransactionResponse>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Ends transactions and returns their responses.</summary>
        List<FATransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);

        /// <summary>Cancels transactions.</summary>
        void CancelCommunicationRequest(IAsyncResult asyncResult);

        /// <summary>Starts a connection.</summary>
        IAsyncResult BeginConnect(FAConnectRequest request, ProgressCallback progress, FAAbortCallback abortCallback, AsyncCallback callback, object asyncState);

        /// <summary>Ends a connection and returns its response.</summary>
        FAConnectResponse EndConnect(IAsyncResult asyncResult);

        /// <summary>Cancels a connection.</summary>
        void CancelConnect(IAsyncResult asyncResult);

        /// <summary>Starts a disconnection.</summary>
        IAsyncResult BeginDisconnect(FADisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Ends a disconnection and returns its response.</summary>
        FADisconnectResponse EndDisconnect(IAsyncResult asyncResult);
    }

    /// <summary>
    /// A channel proxy that the frame uses with its own request types.
    /// </summary>
    public interface IFACommunicationChannelProxy : IFACommunication
    {
        /// <summary>Connection and transactions.</summary>
        IFACommunication Communication { get; }

        /// <summary>Protocols of the channel.</summary>
        List<FABusCategory> SupportedProtocols { get; }

        /// <summary>Whether the channel's agent is connected.</summary>
        bool IsAgentConnected { get; }
    }
}

namespace FA.FdtFacilitation
{
    /// <summary>
    /// Registry of the FDT service providers.
    /// </summary>
    public interface IFdtSPLocator
    {
        /// <summary>Registers the provider of an FDT generation.</summary>
        void SetFdtServiceProvider(FAFdtVersion version, IFdtServiceProvider fdtServiceProvider);

        /// <summary>Registers the provider of a BLKey.</summary>
        void SetFdtServiceProvider(string BLKey, IFdtServiceProvider fdtServiceProvider);

        /// <summary>Returns the provider of a device in a session.</summary>
        IFdtServiceProvider GetFdtServiceProvider(Guid sessionId, string uniqueDeviceTag);

        /// <summary>Returns the provider of a BLKey.</summary>
        IFdtServiceProvider GetFdtServiceProvider(string BLKey);

        /// <summary>Returns the provider of an FDT generation.</summary>
        IFdtServiceProvider GetFdtServiceProvider(FAFdtVersion fdtVersion);

        /// <summary>Returns the provider of a BLKey's parent.</summary>
        IFdtServiceProvider GetParentFdtServiceProvider(string childBLKey);

        /// <summary>Removes the provider of a BLKey.</summary>
        bool RemoveFdtServiceProvider(string blKey);

        /// <summary>Shuts all FDT 1.2 providers down.</summary>
        void KillAllFdt1ImplService();
    }

    /// <summary>
    /// Factory of DTM and channel proxies.
    /// </summary>
    public interface IProxyCreator
    {
        /// <summary>Creates the channel proxy of a BLKey.</summary>
        IProxy CreateChannelProxy(string BLKey, string channelDeviceTag, ProxyMode mode, object commChannel, ProtocolInfo protocol);

        /// <summary>Creates the DTM proxy of a BLKey.</summary>
        IProxy CreateDtmProxy(string BLKey, string uniqueDeviceTag, ProxyMode mode, object dtm);

        /// <summary>Returns the channel proxy of a BLKey.</summary>
        IProxy GetChannelProxy(string BLKey);

        /// <summary>Returns the DTM proxy of a BLKey.</summary>
        IProxy GetDtmProxy(string BLKey);

        /// <summary>Removes the channel proxy of a BLKey.</summary>
        void RemoveChannelProxy(string BLKey);

        /// <summary>Removes the DTM proxy of a BLKey.</summary>
        void RemoveDtmProxy(string BLKey);
    }

    /// <summary>
    /// Directory of the business-logic instances.
    /// </summary>
    public interface IBLInstanceInfoHelper
    {
        /// <summary>Returns the BLKey of a device in a session.</summary>
        string GenerateBLKey(Guid sessionId, string uniqueDeviceTag);

        /// <summary>Returns the BLKey whose service provider serves a BLKey.</summary>
        string GetServiceProviderBLKey(string BLKey);

        /// <summary>Adds an instance.</summary>
        void AddBLInstanceInfo(BLInstanceInfo instanceInfo);

        /// <summary>Removes an instance.</summary>
        void RemoveBLInstanceInfo(string strBLKey);

        /// <summary>Returns an instance, or null.</summary>
        BLInstanceInfo GetBLInstanceInfo(string strBLKey);

        /// <summary>Returns the session of an instance.</summary>
        Guid GetSessionId(string BLKey);

        /// <summary>Returns the device tag of an instance.</summary>
        string GetUniqueDeviceTag(string BLKey);

        /// <summary>Returns the connection type of an instance.</summary>
        ConnectionType GetConnectionType(string strBLKey);

        /// <summary>Returns the instances of a session.</summary>
        List<BLInstanceInfo> GetBLInstanceInfosFromSessionId(Guid SessionId);

        /// <summary>Returns the instances of a device.</summary>
        List<BLInstanceInfo> GetBLInstanceInfosFromUniqueDeviceTag(string udt);

        /// <summary>Returns the catalog item key of an instance.</summary>
        string GetCatalogItemKey(string strBLKey);

        /// <summary>Returns the label of an instance.</summary>
        string GetSystemGuiLabel(string strBLKey);

        /// <summary>Returns the DTM type of an instance.</summary>
        Fdt.Dtm.TypeInfo GetTypeInfo(string strBLKey);

        /// <summary>Changes the label of an instance.</summary>
        void UpdateSystemGuiLabel(string strBLKey, string systemGuiLabel);

        /// <summary>Returns the database key of the instance of a dataset.</summary>
        string GetDBKeyFromDatasetKey(string datasetKey);

        /// <summary>Returns the device tag of the instance of a dataset.</summary>
        string GetUniqueDeviceTagFromDatasetKey(string datasetKey);
    }
}
