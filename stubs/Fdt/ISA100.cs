// Stand-in for the ISA100 annex of the FDT 2.0 communication types (namespaces Lannovex.Fdt.Communication.ISA100 and
// Lannovex.Fdt.Datatypes.ISA100): requests, responses and data types, with only the members the library calls.
using System;
using Lannovex.Fdt.Datatypes.ISA100;

namespace Lannovex.Fdt.Communication.ISA100
{
    /// <summary>Connect request of an ISA100 device.</summary>
    public class ISA100ConnectRequest : global::Fdt.Communication.ConnectRequest
    {
        /// <summary>Network address of the device.</summary>
        public string Address { get; set; }

        /// <summary>Burst rate asked for the device.</summary>
        public int Burst { get; set; }

        /// <summary>Unique id of the device.</summary>
        public string DeviceID { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; set; }
    }

    /// <summary>Disconnect request of an ISA100 device.</summary>
    public class ISA100DisconnectRequest : global::Fdt.Communication.DisconnectRequest
    {
        /// <summary>Creates the request for a connection.</summary>
        public ISA100DisconnectRequest(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>Opens a port of the connected device.</summary>
    public class ISA100ConnectPortRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Lease period of the port connection.</summary>
        public int LeasePeriod { get; set; }

        /// <summary>Lease type of the port connection.</summary>
        public ISA100LeaseTypes LeaseType { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Protocol spoken over the port.</summary>
        public ProtocolTypes ProtocolType { get; set; }

        /// <summary>Short port to open.</summary>
        public int ShortPort { get; set; }
    }

    /// <summary>Closes a port connection.</summary>
    public class ISA100DisconnectPortRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>Reads an attribute over a port connection.</summary>
    public class ISA100ReadRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>The attribute to read.</summary>
        public ReadAccessSpecificationVar ReadAccessSpecificationVar { get; set; }
    }

    /// <summary>Writes an attribute over a port connection.</summary>
    public class ISA100WriteRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Data to write.</summary>
        public ISA100CommunicationData CommunicationData { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>The attribute to write.</summary>
        public WriteAccessSpecificationVar WriteAccessSpecificationVar { get; set; }
    }

    /// <summary>Executes a method over a port connection.</summary>
    public class ISA100MethodRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Arguments of the method.</summary>
        public ISA100CommunicationData CommunicationData { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>The method to execute.</summary>
        public MethodExecutionSpecificationVar MethodExecutionSpecificationVar { get; set; }
    }

    /// <summary>Subscribes to the data a port connection publishes.</summary>
    public class ISA100SubscribeRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>Begins a sequence of requests on a port connection.</summary>
    public class ISA100SequenceBegin : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }
    }

    /// <summary>Ends a sequence of requests on a port connection.</summary>
    public class ISA100SequenceEnd : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }
    }

    /// <summary>Starts the execution of a sequence of requests on a port connection.</summary>
    public class ISA100SequenceStart : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }
    }

    /// <summary>Connect response of an ISA100 device.</summary>
    public class ISA100ConnectResponse : global::Fdt.Communication.ConnectResponse
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Status of the connection.</summary>
        public ISA100Status Status { get; set; } = new ISA100Status();
    }

    /// <summary>Disconnect response of an ISA100 device.</summary>
    public class ISA100DisconnectResponse : global::Fdt.Communication.DisconnectResponse
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Status of the disconnection.</summary>
        public ISA100Status Status { get; set; } = new ISA100Status();
    }

    /// <summary>Base of the responses on a port connection.</summary>
    public abstract class ISA100PortResponse : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Status of the request.</summary>
        public ISA100Status Status { get; set; } = new ISA100Status();
    }

    /// <summary>Base of the responses on a port connection that carry data.</summary>
    public abstract class ISA100DataResponse : ISA100PortResponse
    {
        /// <summary>Data returned.</summary>
        public ISA100CommunicationData CommunicationData { get; set; } = new ISA100CommunicationData();
    }

    /// <summary>Answer to a connect port request.</summary>
    public class ISA100ConnectPortResponse : ISA100PortResponse
    {
    }

    /// <summary>Answer to a disconnect port request.</summary>
    public class ISA100DisconnectPortResponse : ISA100PortResponse
    {
    }

    /// <summary>Answer to a write request (and to the sequence requests).</summary>
    public class ISA100WriteResponse : ISA100PortResponse
    {
    }

    /// <summary>Answer to a read request.</summary>
    public class ISA100ReadResponse : ISA100DataResponse
    {
    }

    /// <summary>Answer to a method request.</summary>
    public class ISA100MethodResponse : ISA100DataResponse
    {
    }

    /// <summary>Answer to a subscribe request.</summary>
    public class ISA100SubscribeResponse : ISA100DataResponse
    {
        /// <summary>Version of the published content.</summary>
        public int ContentVersion { get; set; }

        /// <summary>Freshness sequence number of the published data.</summary>
        public int FreshnessSeqNo { get; set; }
    }
}

namespace Lannovex.Fdt.Datatypes.ISA100
{
    /// <summary>Where a read takes its value from.</summary>
    public enum ISA100Buffer
    {
        Device,
        Cache
    }

    /// <summary>Lease types of a port connection.</summary>
    public enum ISA100LeaseTypes
    {
        ClientServer,
        Publisher,
        Subscriber
    }

    /// <summary>Protocols spoken over a port connection.</summary>
    public enum ProtocolTypes
    {
        Native,
        Hart,
        Modbus
    }

    /// <summary>Overall status of an ISA100 request.</summary>
    public enum ISA100Statuses
    {
        Ok,
        Error
    }

    /// <summary>Detail of the status of an ISA100 request.</summary>
    public enum ISA100StatusDetails
    {
        None,
        ServiceFeedback,
        Timeout
    }

    /// <summary>Data sent to or read from a device.</summary>
    public class ISA100CommunicationData
    {
        /// <summary>The bytes.</summary>
        public byte[] ByteArray { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>Status of an ISA100 request.</summary>
    public class ISA100Status
    {
        /// <summary>Additional code.</summary>
        public int AdditionalCode { get; set; }

        /// <summary>Text of the additional code.</summary>
        public string AdditionalDescription { get; set; }

        /// <summary>Text of the service feedback code.</summary>
        public string ServiceFeebackDescription { get; set; }

        /// <summary>Service feedback code of the device.</summary>
        public int ServiceFeedbackCode { get; set; }

        /// <summary>Overall status.</summary>
        public ISA100Statuses Status { get; set; }

        /// <summary>Status code.</summary>
        public int StatusCode { get; set; }

        /// <summary>Text of the status.</summary>
        public string StatusDescription { get; set; }

        /// <summary>Detail of the status.</summary>
        public ISA100StatusDetails StatusDetail { get; set; }
    }

    /// <summary>Attribute that a read request reads.</summary>
    public class ReadAccessSpecificationVar
    {
        /// <summary>Id of the attribute.</summary>
        public int AttributeId { get; set; }

        /// <summary>First index into the attribute.</summary>
        public int AttributeIndex1 { get; set; }

        /// <summary>Second index into the attribute.</summary>
        public int AttributeIndex2 { get; set; }

        /// <summary>Where the value is taken from.</summary>
        public ISA100Buffer Buffer { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Id of the object holding the attribute.</summary>
        public int ObjectId { get; set; }
    }

    /// <summary>Attribute that a write request writes.</summary>
    public class WriteAccessSpecificationVar
    {
        /// <summary>Id of the attribute.</summary>
        public int AttributeId { get; set; }

        /// <summary>First index into the attribute.</summary>
        public int AttributeIndex1 { get; set; }

        /// <summary>Second index into the attribute.</summary>
        public int AttributeIndex2 { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Id of the object holding the attribute.</summary>
        public int ObjectId { get; set; }
    }

    /// <summary>Method that a method request executes.</summary>
    public class MethodExecutionSpecificationVar
    {
        /// <summary>Id of the method.</summary>
        public int MethodId { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Id of the object holding the method.</summary>
        public int ObjectId { get; set; }
    }
}
