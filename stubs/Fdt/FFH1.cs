// Stand-in for the FDT 2.0 FOUNDATION Fieldbus H1 annex (namespaces Lannovex.Fdt.Communication.FFH1 and
// Lannovex.Fdt.Datatypes.FFH1): the FF H1 requests, responses and data types, with only the members the library calls.
using System.Collections.Generic;
using Lannovex.Fdt.Datatypes.FFH1;

namespace Lannovex.Fdt.Datatypes.FFH1
{
    /// <summary>
    /// How an FMS connection finds its virtual field device.
    /// </summary>
    public enum FFH1ConnectOption
    {
        ByAddress,
        ByTag
    }

    /// <summary>
    /// Services that answer with an SM standard response.
    /// </summary>
    public enum FFH1SmServiceID
    {
        SmIdentify,
        SmSetPDTag,
        SmSetAddress
    }

    /// <summary>
    /// Outcome of an SM service.
    /// </summary>
    public enum FFH1SmStandardResponseReasonCode
    {
        Success,
        DeviceNotFound,
        Rejected,
        Timeout
    }

    /// <summary>
    /// Services that answer with an FMS standard response.
    /// </summary>
    public enum FFH1ResponseType
    {
        FmsWrite,
        FmsAbort
    }

    /// <summary>
    /// Data link address of a device on the H1 link.
    /// </summary>
    public class FFH1DeviceAddress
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
    public class FFH1VfdTag
    {
        private FFH1VfdTag()
        {
        }

        /// <summary>
        /// Creates the tag.
        /// </summary>
        public FFH1VfdTag(string vfdTag)
        {
            VfdTag = vfdTag;
        }

        /// <summary>The tag.</summary>
        public string VfdTag { get; set; }

        /// <summary>Whether read access is asked for.</summary>
        public bool ReadAccess { get; set; }

        /// <summary>Whether write access is asked for.</summary>
        public bool WriteAccess { get; set; }
    }

    /// <summary>
    /// Index of an object in the object dictionary.
    /// </summary>
    public class FFH1Index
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
    public class FFH1AccessSpecificationVar
    {
        /// <summary>Index of the variable.</summary>
        public FFH1Index Index { get; set; }
    }

    /// <summary>
    /// Subindex of an element of a variable.
    /// </summary>
    public class FFH1SubIndex
    {
        /// <summary>The subindex.</summary>
        public int SubIndex { get; set; }
    }

    /// <summary>
    /// Data carried by an FMS service.
    /// </summary>
    public class FFH1CommunicationData
    {
        /// <summary>The data.</summary>
        public byte[] ByteArray { get; set; }
    }

    /// <summary>
    /// A name of the object dictionary.
    /// </summary>
    public class FFH1NameElement
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// First index of a range of object descriptions.
    /// </summary>
    public class FFH1StartIndex
    {
        /// <summary>The index.</summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// The object descriptions an FMS GetOD asks for.
    /// </summary>
    public class FFH1AccessSpecificationOd
    {
        /// <summary>Index of the object.</summary>
        public FFH1Index Index { get; set; }

        /// <summary>Name of a domain.</summary>
        public FFH1NameElement DomainName { get; set; }

        /// <summary>Name of an event.</summary>
        public FFH1NameElement EventName { get; set; }

        /// <summary>Name of a program invocation.</summary>
        public FFH1NameElement PiName { get; set; }

        /// <summary>Name of a variable list.</summary>
        public FFH1NameElement VariableListName { get; set; }

        /// <summary>Name of a variable.</summary>
        public FFH1NameElement VariableName { get; set; }

        /// <summary>First index of a range.</summary>
        public FFH1StartIndex StartIndex { get; set; }
    }

    /// <summary>
    /// Description of an FMS error.
    /// </summary>
    public class FFH1ErrorDescription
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
    public class FFH1ErrorInfo
    {
        /// <summary>Additional code.</summary>
        public int additionalCode { get; set; }

        /// <summary>Additional text.</summary>
        public string additionalDescription { get; set; }

        /// <summary>Error class.</summary>
        public int errorClass { get; set; }

        /// <summary>Error code.</summary>
        public int errorCode { get; set; }

        /// <summary>Description of the error.</summary>
        public FFH1ErrorDescription ErrorDescription { get; set; }
    }

    /// <summary>
    /// An FMS error common to all services.
    /// </summary>
    public class FFH1CommonErrorType
    {
        /// <summary>Node of the error.</summary>
        public int nodeId { get; set; }

        /// <summary>Class and code of the error.</summary>
        public FFH1ErrorInfo ErrorInfo { get; set; }
    }

    /// <summary>
    /// An FMS error of the object dictionary.
    /// </summary>
    public class FFH1ODErrorType
    {
        /// <summary>Class and code of the error.</summary>
        public FFH1ErrorInfo ErrorInfo { get; set; }

        /// <summary>Index the error concerns.</summary>
        public FFH1Index Index { get; set; }
    }
}

namespace Lannovex.Fdt.Communication.FFH1
{
    /// <summary>
    /// Connects to an FF H1 device.
    /// </summary>
    public class FFH1ConnectRequest : global::Fdt.Communication.ConnectRequest
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Answer to an FF H1 connect request.
    /// </summary>
    public class FFH1ConnectResponse : global::Fdt.Communication.ConnectResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Disconnects from an FF H1 device.
    /// </summary>
    public class FFH1DisconnectRequest : global::Fdt.Communication.DisconnectRequest
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Answer to an FF H1 disconnect request.
    /// </summary>
    public class FFH1DisconnectResponse : global::Fdt.Communication.DisconnectResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// SM identify: asks a device for its tag and id.
    /// </summary>
    public class FFH1SmIdentifyRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Address of the device.</summary>
        public FFH1DeviceAddress DataLinkAddress { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// SM set PD tag: sets or clears the tag of a device.
    /// </summary>
    public class FFH1SmSetPDTagRequest : global::Fdt.Communication.TransactionRequest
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
    public class FFH1SmSetAddressRequest : global::Fdt.Communication.TransactionRequest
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
    /// FMS initiate: opens the FMS connection to a virtual field device.
    /// </summary>
    public class FFH1FmsInitiateRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Whether the caller supports access protection.</summary>
        public bool AccessProtectionSupportedCalling { get; set; }

        /// <summary>How the device is found.</summary>
        public FFH1ConnectOption ConnectOption { get; set; }

        /// <summary>Address of the device.</summary>
        public FFH1DeviceAddress DataLinkAddress { get; set; }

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

        /// <summary>The virtual field device.</summary>
        public FFH1VfdTag VfdTag { get; set; }
    }

    /// <summary>
    /// FMS abort: closes the FMS connection to a virtual field device.
    /// </summary>
    public class FFH1FmsAbortRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Reference of the FMS connection, as the FMS initiate response gave it.</summary>
        public string FmsCommunicationReference { get; set; }
    }

    /// <summary>
    /// FMS read of a variable.
    /// </summary>
    public class FFH1FmsReadRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>The variable.</summary>
        public FFH1AccessSpecificationVar AccessSpecificationVar { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Subindex of the element read.</summary>
        public FFH1SubIndex SubIndex { get; set; }
    }

    /// <summary>
    /// FMS write of a variable.
    /// </summary>
    public class FFH1FmsWriteRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>The variable.</summary>
        public FFH1AccessSpecificationVar AccessSpecificationVar { get; set; }

        /// <summary>The data written.</summary>
        public FFH1CommunicationData CommunicationData { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Subindex of the element written.</summary>
        public FFH1SubIndex SubIndex { get; set; }
    }

    /// <summary>
    /// FMS GetOD: reads object descriptions.
    /// </summary>
    public class FFH1FmsGetOdRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>The object descriptions asked for.</summary>
        public FFH1AccessSpecificationOd AccessSpecificationOd { get; set; }

        /// <summary>Whether all attributes are asked for.</summary>
        public bool AllAttributes { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>Whether this starts a new range.</summary>
        public bool StartFlag { get; set; }
    }

    /// <summary>
    /// FMS identify: asks a device for vendor, model and revision.
    /// </summary>
    public class FFH1FmsIdentifyRequest : global::Fdt.Communication.TransactionRequest
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// A device found by SM identify.
    /// </summary>
    public class FFH1SmIdentifyResponseEntry
    {
        /// <summary>Id of the device.</summary>
        public string DeviceId { get; set; }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// Answer to SM identify.
    /// </summary>
    public class FFH1SmIdentifyResponse : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The devices found.</summary>
        public List<FFH1SmIdentifyResponseEntry> SmIdentifyResponseEntries { get; set; }
    }

    /// <summary>
    /// Answer to SM set PD tag and SM set address.
    /// </summary>
    public class FFH1SmStandardResponse : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The service answered.</summary>
        public FFH1SmServiceID smServiceID { get; set; }

        /// <summary>Outcome of the service.</summary>
        public FFH1SmStandardResponseReasonCode smStandardResponseReasonCode { get; set; }
    }

    /// <summary>
    /// Answer to FMS initiate.
    /// </summary>
    public class FFH1FmsInitiateResponse : global::Fdt.Communication.TransactionResponse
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

        /// <summary>Reference of the FMS connection opened; none when it failed.</summary>
        public string FmsCommunicationReference { get; set; }
    }

    /// <summary>
    /// FMS initiate refused by the device.
    /// </summary>
    public class FFH1FmsInitiateError : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int nodeId { get; set; }

        /// <summary>Largest PDU the device receives.</summary>
        public int maxFmsPduReceivingCalled { get; set; }

        /// <summary>Largest PDU the device sends.</summary>
        public int maxFmsPduSendingCalled { get; set; }

        /// <summary>FMS features the device supports (bit string).</summary>
        public byte[] fmsFeaturesSupported { get; set; }

        /// <summary>The error.</summary>
        public FFH1CommonErrorType CommonErrorType { get; set; }
    }

    /// <summary>
    /// FMS service refused by the device.
    /// </summary>
    public class FFH1FmsServiceError : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int nodeId { get; set; }

        /// <summary>The error, when common to all services.</summary>
        public FFH1CommonErrorType CommonErrorType { get; set; }

        /// <summary>The error, when of the object dictionary.</summary>
        public FFH1ODErrorType ODErrorType { get; set; }
    }

    /// <summary>
    /// Answer to FMS read.
    /// </summary>
    public class FFH1FmsReadResponse : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>The data read.</summary>
        public FFH1CommunicationData CommunicationData { get; set; }

        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }
    }

    /// <summary>
    /// Answer to FMS write and FMS abort.
    /// </summary>
    public class FFH1FmsStandardResponse : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>Node of the device.</summary>
        public int NodeId { get; set; }

        /// <summary>The service answered.</summary>
        public FFH1ResponseType ResponseType { get; set; }

        /// <summary>Reference of the FMS connection an FMS abort closed.</summary>
        public string FmsCommunicationReference { get; set; }
    }

    /// <summary>
    /// Answer to FMS GetOD.
    /// </summary>
    public class FFH1FmsGetOdResponse : global::Fdt.Communication.TransactionResponse
    {
        /// <summary>The object descriptions.</summary>
        public FFH1CommunicationData CommunicationData { get; set; }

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
    public class FFH1FmsIdentifyResponse : global::Fdt.Communication.TransactionResponse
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
