// Stand-in for the FDT 2.0 DTM side (namespaces Fdt.Dtm.*, Fdt.Frame, Fdt.Frame.Storage): the interfaces of a DTM and
// the data they carry, with only the members the library calls and what a simple in-memory DTM needs.
using System;

namespace Fdt.Dtm
{
    /// <summary>
    /// An FDT 2.0 DTM.
    /// </summary>
    public interface IDtm
    {
        /// <summary>Label of the DTM shown to the user.</summary>
        string DtmSystemGuiLabel { get; }

        /// <summary>Identity of the DTM instance.</summary>
        Guid DtmSystemTag { get; }

        /// <summary>Device type the DTM handles.</summary>
        TypeInfo ActiveType { get; }

        /// <summary>Comparison of data sets.</summary>
        IComparison Comparison { get; }

        /// <summary>Data held in the device.</summary>
        DataAccess.IDeviceData DeviceData { get; }

        /// <summary>Identification of the hardware.</summary>
        IHardwareInformation HardwareInformation { get; }

        /// <summary>Data held in the DTM instance.</summary>
        DataAccess.IInstanceData InstanceData { get; }

        /// <summary>Network addresses and settings.</summary>
        Network.INetworkData NetworkData { get; }

        /// <summary>Process values, or null.</summary>
        IO.IProcessData ProcessData { get; }

        /// <summary>Reports.</summary>
        IReporting Reporting { get; }

        /// <summary>Ports of the device.</summary>
        IPorts Ports { get; }

        /// <summary>Messages between DTMs.</summary>
        IDtmMessaging DtmMessaging { get; }

        /// <summary>Returns the access object of a role.</summary>
        object GetDtmRoleAccess(Guid roleId);
    }

    /// <summary>
    /// Compares the DTM's data with the device or a data set.
    /// </summary>
    public interface IComparison
    {
        /// <summary>Starts a comparison with the device.</summary>
        IAsyncResult BeginDeviceDataCompare(ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts a comparison with a data set.</summary>
        IAsyncResult BeginInstanceDataCompare(Frame.Storage.IDataset datasetToCompare, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels a comparison with the device.</summary>
        void CancelDeviceDataCompare(IAsyncResult asyncResult);

        /// <summary>Cancels a comparison with a data set.</summary>
        void CancelInstanceDataCompare(IAsyncResult asyncResult);

        /// <summary>Ends a comparison with the device.</summary>
        Comparison.ComparisonResult EndDeviceDataCompare(IAsyncResult asyncResult);

        /// <summary>Ends a comparison with a data set.</summary>
        Comparison.ComparisonResult EndInstanceDataCompare(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Identifies the hardware on the bus.
    /// </summary>
    public interface IHardwareInformation
    {
        /// <summary>Starts a hardware scan.</summary>
        IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels a hardware scan.</summary>
        void CancelHardwareScan(IAsyncResult asyncResult);

        /// <summary>Ends a hardware scan and returns the device found.</summary>
        DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Generates reports.
    /// </summary>
    public interface IReporting
    {
        /// <summary>Reports the DTM offers.</summary>
        Reporting.ReportInfo Reports { get; }

        /// <summary>Starts the generation of a report.</summary>
        IAsyncResult BeginGenerateReport(int reportId, Uri directoryPath, ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels the generation of a report.</summary>
        void CancelGenerateReport(IAsyncResult asyncResult);

        /// <summary>Ends the generation of a report and returns its file name.</summary>
        string EndGenerateReport(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Ports of the device.
    /// </summary>
    public interface IPorts
    {
        /// <summary>Starts reading the port information.</summary>
        IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState);

        /// <summary>Ends reading the port information.</summary>
        PortInfo EndGetPortInfo(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Messages between DTMs.
    /// </summary>
    public interface IDtmMessaging
    {
        /// <summary>Starts sending messages.</summary>
        IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requests, ProgressCallback<FdtList<DtmResponseMessage>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels sending messages.</summary>
        void CancelSendMessages(IAsyncResult asyncResult);

        /// <summary>Ends sending messages and returns the responses.</summary>
        FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult);

        /// <summary>Private message types the DTM understands.</summary>
        DtmMessageTypes PrivateMessageTypes { get; }
    }

    /// <summary>
    /// A device found by a scan.
    /// </summary>
    public class DeviceScanInfo
    {
        /// <summary>
        /// Bus address of the device.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Tag of the device.
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Device type of a DTM.
    /// </summary>
    public class TypeInfo
    {
        /// <summary>
        /// Name of the type.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Port information of a device.
    /// </summary>
    public class PortInfo
    {
    }

    /// <summary>
    /// A message to a DTM.
    /// </summary>
    public class DtmRequestMessage
    {
    }

    /// <summary>
    /// A message from a DTM.
    /// </summary>
    public class DtmResponseMessage
    {
    }

    /// <summary>
    /// Message types of a DTM.
    /// </summary>
    public class DtmMessageTypes
    {
    }
}

namespace Fdt.Dtm.Comparison
{
    /// <summary>
    /// Result of a comparison.
    /// </summary>
    public class ComparisonResult
    {
    }
}

namespace Fdt.Dtm.Reporting
{
    /// <summary>
    /// Reports a DTM offers.
    /// </summary>
    public class ReportInfo
    {
    }
}

namespace Fdt.Dtm.IO
{
    /// <summary>
    /// Process values of a device.
    /// </summary>
    public interface IProcessData
    {
        /// <summary>Starts reading the process data information.</summary>
        IAsyncResult BeginGetProcessData(Guid protocolId, AsyncCallback callback, object asyncState);

        /// <summary>Ends reading the process data information.</summary>
        ProcessDataInfo EndGetProcessData(IAsyncResult asyncResult);

        /// <summary>Raised when process data changed.</summary>
        event ProcessDataChangedEventHandler ProcessDataChanged;

        /// <summary>Names a process value in the control system.</summary>
        void SetIOSignalInfo(Guid protocolId, string id, string frameApplicationTag, bool isLocked);
    }

    /// <summary>
    /// Process data information.
    /// </summary>
    public class ProcessDataInfo
    {
    }

    /// <summary>
    /// Called when process data changed.
    /// </summary>
    public delegate void ProcessDataChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos);
}

namespace Fdt.Dtm.Network
{
    /// <summary>
    /// Network addresses and settings of a device.
    /// </summary>
    public interface INetworkData
    {
        /// <summary>Raised when addresses changed.</summary>
        event AddressInfoChangedEventHandler AddressInfoChanged;

        /// <summary>Returns the addresses for a protocol.</summary>
        AddressInfo GetAddressInfo(Guid protocolId);

        /// <summary>Returns the network data for a protocol.</summary>
        NetworkDataInfo GetNetworkDataInfo(Guid protocolId);

        /// <summary>Raised when network data changed.</summary>
        event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged;

        /// <summary>Sets the addresses.</summary>
        void SetAddressInfo(AddressInfo deviceAddresses);

        /// <summary>Protocols in use.</summary>
        FdtList<BusCategory> ActiveProtocols { get; set; }

        /// <summary>Sets the network data.</summary>
        void SetNetworkData(NetworkData networkData);
    }

    /// <summary>
    /// Addresses of a device.
    /// </summary>
    public class AddressInfo
    {
    }

    /// <summary>
    /// Network data information of a device.
    /// </summary>
    public class NetworkDataInfo
    {
    }

    /// <summary>
    /// Network data to set.
    /// </summary>
    public class NetworkData
    {
    }

    /// <summary>
    /// Called when addresses changed.
    /// </summary>
    public delegate void AddressInfoChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedDeviceAddresses);

    /// <summary>
    /// Called when network data changed.
    /// </summary>
    public delegate void NetworkDataInfoChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems);
}

namespace Fdt.Dtm.DataAccess
{
    /// <summary>
    /// Data held in the device.
    /// </summary>
    public interface IDeviceData
    {
        /// <summary>Whether the data in the device was modified.</summary>
        ModificationInDevice ModifiedInDevice { get; }

        /// <summary>Raised when ModifiedInDevice changed.</summary>
        event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;

        /// <summary>Starts reading the data information.</summary>
        IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts reading values.</summary>
        IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts writing values.</summary>
        IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels reading the data information.</summary>
        void CancelGetDataInfo(IAsyncResult asyncResult);

        /// <summary>Cancels reading values.</summary>
        void CancelRead(IAsyncResult asyncResult);

        /// <summary>Cancels writing values.</summary>
        void CancelWrite(IAsyncResult asyncResult);

        /// <summary>Raised when the data information changed.</summary>
        event DataInfoChangedEventHandler DataInfoChanged;

        /// <summary>Ends reading the data information.</summary>
        DataInfo EndGetDataInfo(IAsyncResult asyncResult);

        /// <summary>Ends reading values and returns them.</summary>
        FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult);

        /// <summary>Ends writing values and returns the written ones.</summary>
        FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Data held in the DTM instance.
    /// </summary>
    public interface IInstanceData
    {
        /// <summary>Whether the data in the DTM was modified.</summary>
        ModificationInDtm ModifiedInDtm { get; }

        /// <summary>Raised when ModifiedInDtm changed.</summary>
        event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;

        /// <summary>Raised when values changed.</summary>
        event DataInfoChangedEventHandler DataValueChanged;

        /// <summary>Starts reading the data information.</summary>
        IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts reading values.</summary>
        IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Starts writing values.</summary>
        IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);

        /// <summary>Cancels reading the data information.</summary>
        void CancelGetDataInfo(IAsyncResult asyncResult);

        /// <summary>Cancels reading values.</summary>
        void CancelRead(IAsyncResult asyncResult);

        /// <summary>Cancels writing values.</summary>
        void CancelWrite(IAsyncResult asyncResult);

        /// <summary>Raised when the data information changed.</summary>
        event DataInfoChangedEventHandler DataInfoChanged;

        /// <summary>Ends reading the data information.</summary>
        DataInfo EndGetDataInfo(IAsyncResult asyncResult);

        /// <summary>Ends reading values and returns them.</summary>
        FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult);

        /// <summary>Ends writing values and returns the written ones.</summary>
        FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult);
    }

    /// <summary>
    /// Reads one value.
    /// </summary>
    public class ReadRequest
    {
        /// <summary>
        /// Id of the value.
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// Writes one value.
    /// </summary>
    public class WriteRequest
    {
        /// <summary>
        /// Id of the value.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Value to write.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// A value read or written.
    /// </summary>
    public class ResponseInfo
    {
        /// <summary>
        /// Id of the value.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The value.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// The values a DTM offers.
    /// </summary>
    public class DataInfo
    {
        /// <summary>
        /// Ids of the values.
        /// </summary>
        public FdtList<string> Ids { get; set; }
    }

    /// <summary>
    /// Whether the data in the device was modified.
    /// </summary>
    public enum ModificationInDevice
    {
        /// <summary>Not modified.</summary>
        NotModified,

        /// <summary>Modified.</summary>
        Modified
    }

    /// <summary>
    /// Whether the data in the DTM was modified.
    /// </summary>
    public enum ModificationInDtm
    {
        /// <summary>Not modified.</summary>
        NotModified,

        /// <summary>Modified.</summary>
        Modified
    }

    /// <summary>
    /// Called when data information or values changed.
    /// </summary>
    public delegate void DataInfoChangedEventHandler(Guid dtmSystemTag, FdtList<IdReference> changedAccessibleData);

    /// <summary>
    /// Called when ModifiedInDevice changed.
    /// </summary>
    public delegate void ModifiedInDeviceChangedEventHandler(Guid dtmSystemTag, bool modifiedInDevice);

    /// <summary>
    /// Called when ModifiedInDtm changed.
    /// </summary>
    public delegate void ModifiedInDtmChangedEventHandler(Guid dtmSystemTag, bool modifiedInDtm);
}

namespace Fdt.Frame
{
    /// <summary>
    /// A DTM seen through the frame.
    /// </summary>
    public interface IDtmProxy
    {
    }

    /// <summary>
    /// Access object of a DTM role.
    /// </summary>
    public interface IDtmProxyRoleAccess
    {
    }
}

namespace Fdt.Frame.Storage
{
    /// <summary>
    /// A stored data set of a DTM.
    /// </summary>
    public interface IDataset
    {
    }
}
