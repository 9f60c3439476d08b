using System;

namespace FA
{
    /// <summary>Where a read takes its value from; numbered as the FDT 2.0 ISA100 one.</summary>
    public enum ISA100Buffer
    {
        Device,
        Cache
    }

    /// <summary>Lease types of a port connection; numbered as the FDT 2.0 ISA100 ones.</summary>
    public enum ISA100LeaseTypes
    {
        ClientServer,
        Publisher,
        Subscriber
    }

    /// <summary>Protocols spoken over a port connection; numbered as the FDT 2.0 ISA100 ones.</summary>
    public enum ProtocolTypes
    {
        Native,
        Hart,
        Modbus
    }

    /// <summary>Overall status of an ISA100 request; numbered as the FDT 2.0 ISA100 one.</summary>
    public enum ISA100Statuses
    {
        Ok,
        Error
    }

    /// <summary>Detail of the status of an ISA100 request; numbered as the FDT 2.0 ISA100 one.</summary>
    public enum ISA100StatusDetails
    {
        None,
        ServiceFeedback,
        Timeout
    }

    /// <summary>Data sent to or read from an ISA100 device.</summary>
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

    /// <summary>Attribute that an ISA100 read request reads.</summary>
    public class FAISA100ReadAccessSpecificationVar
    {
        /// <summary>Id of the attribute.</summary>
        public int AttributeId { get; set; }

        /// <summary>First index into the attribute.</summary>
        public int AttributeIndex1 { get; set; }

        /// <summary>Second index into the attribute.</summary>
        public int AttributeIndex2 { get; set; }

        /// <summary>Where the value is taken from.</summary>
        public ISA100Buffer Buffer { get; set; }

        /// <summary>Id of the object holding the attribute.</summary>
        public int ObjectId { get; set; }
    }

    /// <summary>Attribute that an ISA100 write request writes.</summary>
    public class FAISA100WriteAccessSpecificationVar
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

    /// <summary>Method that an ISA100 method request executes.</summary>
    public class FAISA100MethodExecutionSpecificationVar
    {
        /// <summary>Id of the method.</summary>
        public int MethodId { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Id of the object holding the method.</summary>
        public int ObjectId { get; set; }
    }

    /// <summary>Connect request of an ISA100 device.</summary>
    public class FAISA100ConnectRequest : FAConnectRequest
    {
        /// <summary>Network address of the device.</summary>
        public string Address { get; set; }

        /// <summary>Burst rate asked for the device.</summary>
        public int Burst { get; set; }

        /// <summary>Unique id of the device.</summary>
        public string DeviceId { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; set; }
    }

    /// <summary>Disconnect request of an ISA100 device.</summary>
    public class FAISA100DisconnectRequest : FADisconnectRequest
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>Opens a port of the connected ISA100 device (CommunicationReference: the device connection).</summary>
    public class FAISA100ConnectPortRequest : FATransactionRequest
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

    /// <summary>Closes a port connection (CommunicationReference: the port connection).</summary>
    public class FAISA100DisconnectPortRequest : FATransactionRequest
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>Reads an attribute over a port connection (CommunicationReference: the port connection).</summary>
    public class FAISA100ReadRequest : FATransactionRequest
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>The attribute to read.</summary>
        public FAISA100ReadAccessSpecificationVar ReadAccessSpecificationVar { get; set; }
    }

    /// <summary>Writes an attribute over a port connection (CommunicationReference: the port connection).</summary>
    public class FAISA100WriteRequest : FATransactionRequest
    {
        /// <summary>Data to write.</summary>
        public ISA100CommunicationData CommunicationData { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>The attribute to write.</summary>
        public FAISA100WriteAccessSpecificationVar WriteAccessSpecificationVar { get; set; }
    }

    /// <summary>Executes a method over a port connection.</summary>
    public class FAISA100MethodRequest : FATransactionRequest
    {
        /// <summary>Arguments of the method.</summary>
        public ISA100CommunicationData CommunicationData { get; set; }

        /// <summary>The method to execute.</summary>
        public FAISA100MethodExecutionSpecificationVar MethodExecutionSpecificationVar { get; set; }

        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }
    }

    /// <summary>Begins a sequence of requests on a port connection.</summary>
    public class FAISA100SequenceBegin : FATransactionRequest
    {
        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }
    }

    /// <summary>Ends a sequence of requests on a port connection (CommunicationReference: the port connection).</summary>
    public class FAISA100SequenceEnd : FATransactionRequest
    {
    }

    /// <summary>Starts a sequence of requests on a port connection (CommunicationReference: the port connection).</summary>
    public class FAISA100SequenceStart : FATransactionRequest
    {
    }

    /// <summary>Subscribes to the data a port connection publishes.</summary>
    public class FAISA100SubscribeRequest : FATransactionRequest
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }
    }

    /// <summary>Connect response of an ISA100 device.</summary>
    public class FAISA100ConnectResponse : FAConnectResponse
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Status of the connection.</summary>
        public ISA100Status Status { get; set; }
    }

    /// <summary>Disconnect response of an ISA100 device.</summary>
    public class FAISA100DisconnectResponse : FADisconnectResponse
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Status of the disconnection.</summary>
        public ISA100Status Status { get; set; }
    }

    /// <summary>Base of the ISA100 responses on a port connection.</summary>
    public abstract class FAISA100PortResponse : FATransactionResponse
    {
        /// <summary>Id of the node in the topology.</summary>
        public int NodeId { get; set; }

        /// <summary>Reference of the port connection.</summary>
        public Guid PortCommunicationReference { get; set; }

        /// <summary>Status of the request.</summary>
        public ISA100Status Status { get; set; }
    }

    /// <summary>Base of the ISA100 responses on a port connection that carry data.</summary>
    public abstract class FAISA100DataResponse : FAISA100PortResponse
    {
        /// <summary>Data returned.</summary>
        public ISA100CommunicationData CommunicationData { get; set; }
    }

    /// <summary>Answer to a connect port request.</summary>
    public class FAISA100ConnectPortResponse : FAISA100PortResponse
    {
    }

    /// <summary>Answer to a disconnect port request.</summary>
    public class FAISA100DisconnectPortResponse : FAISA100PortResponse
    {
    }

    /// <summary>Answer to a write request.</summary>
    public class FAISA100WriteResponse : FAISA100PortResponse
    {
    }

    /// <summary>Answer to a read request.</summary>
    public class FAISA100ReadResponse : FAISA100DataResponse
    {
    }

    /// <summary>Answer to a method request.</summary>
    public class FAISA100MethodResponse : FAISA100DataResponse
    {
    }

    /// <summary>Answer to a subscribe request.</summary>
    public class FAISA100SubscribeResponse : FAISA100DataResponse
    {
        /// <summary>Version of the published content.</summary>
        public int ContentVersion { get; set; }

        /// <summary>Freshness sequence number of the published data.</summary>
        public int FreshnessSeqNo { get; set; }
    }
}
