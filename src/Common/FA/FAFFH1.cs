using System;
using System.Collections.Generic;

namespace FA
{
    /// <summary>
    /// How an FMS connection finds its virtual field device; numbered as the FDT 2.0 one.
    /// </summary>
    public enum FAFFH1ConnectOption
    {
        ByAddress,
        ByTag
    }

    /// <summary>
    /// Services that answer with an SM standard response; numbered as the FDT 2.0 one.
    /// </summary>
    public enum FAFFH1SmServiceID
    {
        SmIdentify,
        SmSetPDTag,
        SmSetAddress
    }

    /// <summary>
    /// Outcome of an SM service; numbered as the FDT 2.0 one.
    /// </summary>
    public enum FAFFH1SmStandardResponseReasonCode
    {
        Success,
        DeviceNotFound,
        Rejected,
        Timeout
    }

    /// <summary>
    /// Services that answer with an FMS standard response; numbered as the FDT 2.0 one.
    /// </summary>
    public enum FAFFH1ResponseType
    {
        FmsWrite,
        FmsAbort
    }

    /// <summary>
    /// The frame's request for a connection to an FF H1 device.
    /// </summary>
    public class FAFFH1ConnectRequest : FAConnectRequest
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Answer to an FF H1 connect request.
    /// </summary>
    public class FAFFH1ConnectResponse : FAConnectResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// The frame's request to disconnect from an FF H1 device.
    /// </summary>
    public class FAFFH1DisconnectRequest : FADisconnectRequest
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Answer to an FF H1 disconnect request.
    /// </summary>
    public class FAFFH1DisconnectResponse : FADisconnectResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Data link address of a device on the H1 link.
    /// </summary>
    public class FAFFH1DeviceAddress
    {
        /// <summary>Node address of the device.</summary>
        public int FFNodeId { get; set; }

        /// <summary>Id of the link.</summary>
        public int LinkId { get; set; }

        /// <summary>Selector of the service access point.</summary>
        public int Selector { get; set; }
    }

    /// <summary>
    /// Tag of a virtual field device, with the access asked for.
    /// </summary>
    public class FAFFH1VfdTag
    {
        /// <summary>The tag.</summary>
        public string vfdTag { get; set; }

        /// <summary>Whether read access is asked for.</summary>
        public bool ReadAccess { get; set; }

        /// <summary>Whether write access is asked for.</summary>
        public bool WriteAccess { get; set; }
    }

    /// <summary>
    /// Index of an object in the object dictionary.
    /// </summary>
    public class FAFFH1Index
    {
        /// <summary>The index.</summary>
        public int Index { get; set; }

        /// <summary>Whether the object may be read.</summary>
        public bool ReadAccess { get; set; }

        /// <summary>Whether the object may be written.</summary>
        public bool WriteAccess { get; set; }
    }

    /// <summary>
    /// The variable an FMS read or write accesses.
    /// </summary>
    public class FAFFH1AccessSpecificationVar
    {
        /// <summary>Index of the variable.</summary>
        public FAFFH1Index Index { get; set; }
    }

    /// <summary>
    /// The object descriptions an FMS GetOD asks for.
    /// </summary>
    public class FAFFH1AccessSpecificationOd
    {
        /// <summary>Index of the object.</summary>
        public FAFFH1Index Index { get; set; }

        /// <summary>Name of a domain.</summary>
        public string DomainName { get; set; }

        /// <summary>Name of an event.</summary>
        public string EventName { get; set; }

        /// <summary>Name of a program invocation.</summary>
        public string PiName { get; set; }

        /// <summary>Name of a variable list.</summary>
        public string VariableListName { get; set; }

        /// <summary>Name of a variable.</summary>
        public string VariableName { get; set; }

        /// <summary>First index of a range, or null.</summary>
        public int? StartIndex { get; set; }
    }

    /// <summary>
    /// SM identify: asks a device for its tag and id.
    /// </summary>
    public class FAFFH1SmIdentifyRequest : FATransactionRequest
    {
        /// <summary>Address of the device, or null.</summary>
        public FAFFH1DeviceAddress DataLinkAddress { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// FMS initiate: opens the FMS connection to a virtual field device.
    /// </summary>
    public class FAFFH1FmsInitiateRequest : FATransactionRequest
    {
        /// <summary>Whether the caller supports access protection.</summary>
        public bool AccessProtectionSupportedCalling { get; set; }

        /// <summary>How the device is found.</summary>
        public FAFFH1ConnectOption ConnectOption { get; set; }

        /// <summary>Address of the device, or null.</summary>
        public FAFFH1DeviceAddress DataLinkAddress { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Password and access groups of the caller.</summary>
        public int PasswordAndAccessGroupsCalling { get; set; }

        /// <summary>Profile number of the caller.</summary>
        public int ProfileNumberCalling { get; set; }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; set; }

        /// <summary>Object dictionary version of the caller.</summary>
        public int VersionOdCalling { get; set; }

        /// <summary>The virtual field device, or null.</summary>
        public FAFFH1VfdTag VfdTag { get; set; }
    }

    /// <summary>
    /// FMS read of a variable.
    /// </summary>
    public class FAFFH1FmsReadRequest : FATransactionRequest
    {
        /// <summary>The variable.</summary>
        public FAFFH1AccessSpecificationVar AccessSpecificationVar { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Subindex of the element read.</summary>
        public int SubIndex { get; set; }
    }

    /// <summary>
    /// FMS write of a variable.
    /// </summary>
    public class FAFFH1FmsWriteRequest : FATransactionRequest
    {
        /// <summary>The variable.</summary>
        public FAFFH1AccessSpecificationVar AccessSpecificationVar { get; set; }

        /// <summary>The data written.</summary>
        public byte[] CommunicationData { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Subindex of the element written.</summary>
        public int SubIndex { get; set; }
    }

    /// <summary>
    /// FMS GetOD: reads object descriptions.
    /// </summary>
    public class FAFFH1FmsGetOdRequest : FATransactionRequest
    {
        /// <summary>The object descriptions asked for.</summary>
        public FAFFH1AccessSpecificationOd AccessSpecificationOd { get; set; }

        /// <summary>Whether all attributes are asked for.</summary>
        public bool AllAttributes { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Whether this starts a new range.</summary>
        public bool StartFlag { get; set; }
    }

    /// <summary>
    /// SM set PD tag: sets or clears the tag of a device.
    /// </summary>
    public class FAFFH1SmSetPDTagRequest : FATransactionRequest
    {
        /// <summary>Whether the tag is cleared.</summary>
        public bool ClearPDTag { get; set; }

        /// <summary>Id of the device.</summary>
        public string DevId { get; set; }

        /// <summary>Node address of the device.</summary>
        public int FFNodeId { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The tag.</summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// SM set address: gives a device a node address.
    /// </summary>
    public class FAFFH1SmSetAddressRequest : FATransactionRequest
    {
        /// <summary>The node address.</summary>
        public int FFNodeId { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Clock synchronisation interval.</summary>
        public int SmAPClockSyncInterval { get; set; }

        /// <summary>Primary time publisher.</summary>
        public int SmPrimaryAPTimePublisher { get; set; }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// FMS identify: asks a device for vendor, model and revision.
    /// </summary>
    public class FAFFH1FmsIdentifyRequest : FATransactionRequest
    {
        /// <summary>Node of the device, or null.</summary>
        public int? NodeId { get; set; }
    }

    /// <summary>
    /// A device found by SM identify.
    /// </summary>
    public class FAFFH1SmIdentifyResponseEntry
    {
        /// <summary>Id of the device.</summary>
        public string DeviceId { get; set; }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Answer to SM identify.
    /// </summary>
    public class FAFFH1SmIdentifyResponse : FATransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The devices found, or null.</summary>
        public List<FAFFH1SmIdentifyResponseEntry> SmIdentifyResponseEntries { get; set; }
    }

    /// <summary>
    /// Answer to FMS initiate.
    /// </summary>
    public class FAFFH1FmsInitiateResponse : FATransactionResponse
    {
        /// <summary>Whether the device supports access protection.</summary>
        public bool AccessProtectionSupportedCalled { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Password and access groups of the device.</summary>
        public int PasswordAndAccessGroupsCalled { get; set; }

        /// <summary>Profile number of the device.</summary>
        public int ProfileNumberCalled { get; set; }

        /// <summary>Object dictionary version of the device.</summary>
        public int VersionOd { get; set; }
    }

    /// <summary>
    /// Answer to SM set PD tag and SM set address.
    /// </summary>
    public class FAFFH1SmStandardResponse : FATransactionResponse
    {
        /// <summary>Creates the response for a connection.</summary>
        public FAFFH1SmStandardResponse(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The service answered.</summary>
        public FAFFH1SmServiceID smServiceID { get; set; }

        /// <summary>Outcome of the service.</summary>
        public FAFFH1SmStandardResponseReasonCode smStandardResponseReasonCode { get; set; }
    }

    /// <summary>
    /// Description of an FMS error.
    /// </summary>
    public class FAFFH1ErrorDescription
    {
        /// <summary>Node of the error.</summary>
        public int nodeid { get; set; }

        /// <summary>Text of the error.</summary>
        public string descriptor { get; set; }

        /// <summary>Index the error concerns.</summary>
        public int index { get; set; }

        /// <summary>Name the error concerns.</summary>
        public string name { get; set; }
    }

    /// <summary>
    /// Class and code of an FMS error.
    /// </summary>
    public class FAFFH1ErrorInfo
    {
        /// <summary>Node of the error.</summary>
        public int nodeId { get; set; }

        /// <summary>Additional code.</summary>
        public int additionalCode { get; set; }

        /// <summary>Additional text.</summary>
        public string additionalDescription { get; set; }

        /// <summary>Error class.</summary>
        public int errorClass { get; set; }

        /// <summary>Error code.</summary>
        public int errorCode { get; set; }

        /// <summary>Description of the error, or null.</summary>
        public FAFFH1ErrorDescription ErrorDescription { get; set; }
    }

    /// <summary>
    /// An FMS error common to all services.
    /// </summary>
    public class FAFFH1CommonErrorType
    {
        /// <summary>Node of the error.</summary>
        public int nodeId { get; set; }

        /// <summary>Class and code of the error, or null.</summary>
        public FAFFH1ErrorInfo ErrorInfo { get; set; }
    }

    /// <summary>
    /// An FMS error of the object dictionary.
    /// </summary>
    public class FAFFH1ODErrorType
    {
        /// <summary>Node of the error.</summary>
        public int nodeId { get; set; }

        /// <summary>Class and code of the error, or null.</summary>
        public FAFFH1ErrorInfo ErrorInfo { get; set; }

        /// <summary>Index the error concerns, or null.</summary>
        public FAFFH1Index Index { get; set; }
    }

    /// <summary>
    /// FMS initiate refused by the device.
    /// </summary>
    public class FAFFH1FmsInitiateError : FATransactionResponse
    {
        /// <summary>Creates the error for a connection.</summary>
        public FAFFH1FmsInitiateError(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }

        /// <summary>Node of the device.</summary>
        public int nodeId { get; set; }

        /// <summary>Largest PDU the device receives.</summary>
        public int maxFmsPduReceivingCalled { get; set; }

        /// <summary>Largest PDU the device sends.</summary>
        public int maxFmsPduSendingCalled { get; set; }

        /// <summary>FMS features the device supports (bit string).</summary>
        public byte[] fmsFeaturesSupported { get; set; }

        /// <summary>The error, or null.</summary>
        public FAFFH1CommonErrorType CommonErrorType { get; set; }
    }

    /// <summary>
    /// FMS service refused by the device.
    /// </summary>
    public class FAFFH1FmsServiceError : FATransactionResponse
    {
        /// <summary>Creates the error for a connection.</summary>
        public FAFFH1FmsServiceError(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }

        /// <summary>Node of the device.</summary>
        public int nodeId { get; set; }

        /// <summary>The error, when common to all services, or null.</summary>
        public FAFFH1CommonErrorType CommonErrorType { get; set; }

        /// <summary>The error, when of the object dictionary, or null.</summary>
        public FAFFH1ODErrorType ODErrorType { get; set; }
    }

    /// <summary>
    /// Answer to FMS read.
    /// </summary>
    public class FAFFH1FmsReadResponse : FATransactionResponse
    {
        /// <summary>The data read, or null.</summary>
        public byte[] CommunicationData { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Answer to FMS write.
    /// </summary>
    public class FAFFH1FmsStandardResponse : FATransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The service answered.</summary>
        public FAFFH1ResponseType ResponseType { get; set; }
    }

    /// <summary>
    /// Answer to FMS GetOD.
    /// </summary>
    public class FAFFH1FmsGetOdResponse : FATransactionResponse
    {
        /// <summary>The object descriptions, or null.</summary>
        public byte[] CommunicationData { get; set; }

        /// <summary>Whether more descriptions follow.</summary>
        public bool MoreFollows { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Number of descriptions returned.</summary>
        public int NumberOfObjectDescriptions { get; set; }
    }

    /// <summary>
    /// Answer to FMS identify.
    /// </summary>
    public class FAFFH1FmsIdentifyResponse : FATransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Vendor of the device.</summary>
        public string Vendor { get; set; }

        /// <summary>Model of the device.</summary>
        public string Model { get; set; }

        /// <summary>Revision of the device.</summary>
        public string Revision { get; set; }
    }
}
