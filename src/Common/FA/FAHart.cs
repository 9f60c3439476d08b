using System;

namespace FA
{
    /// <summary>
    /// The frame's request for a connection to a HART device.
    /// </summary>
    public class FAHartConnectRequest : FAConnectRequest
    {
        /// <summary>Id of the HART protocol to connect with.</summary>
        public Guid BusProtocolId { get; set; }

        /// <summary>Address of the device, or null.</summary>
        public FAHartDeviceAddress Address { get; set; }

        /// <summary>Number of preambles sent before each frame.</summary>
        public int PreambleCount { get; set; }

        /// <summary>Whether the channel acts as primary master.</summary>
        public bool PrimaryMaster { get; set; }
    }

    /// <summary>
    /// Address of a HART device, as the frame sees it.
    /// </summary>
    public class FAHartDeviceAddress
    {
        /// <summary>
        /// How the device is addressed; numbered as the FDT 2.0 one.
        /// </summary>
        public enum FAAddressingModeSelection
        {
            P2P,
            BURST_MODE,
            STANDARD,
            HALF_PRIMARY,
            HALF_SECONDARY
        }

        /// <summary>Creates the address.</summary>
        public FAHartDeviceAddress(byte shortAddress, string shortTag, string longTag, FAAddressingModeSelection addressingMode, FAHartLongAddress longAddress)
        {
            ShortAddress = shortAddress;
            ShortTag = shortTag;
            LongTag = longTag;
            AddressingMode = addressingMode;
            LongAddress = longAddress;
        }

        /// <summary>Polling address.</summary>
        public byte ShortAddress { get; private set; }

        /// <summary>Short (8 character) tag.</summary>
        public string ShortTag { get; private set; }

        /// <summary>Long (32 character) tag.</summary>
        public string LongTag { get; private set; }

        /// <summary>How the device is addressed.</summary>
        public FAAddressingModeSelection AddressingMode { get; private set; }

        /// <summary>Long address, or null.</summary>
        public FAHartLongAddress LongAddress { get; private set; }
    }

    /// <summary>
    /// The five bytes of a HART long address, as the frame sees it.
    /// </summary>
    public class FAHartLongAddress
    {
        /// <summary>Creates the address from its five bytes.</summary>
        public FAHartLongAddress(byte address1, byte address2, byte address3, byte address4, byte address5)
        {
            Address1 = address1;
            Address2 = address2;
            Address3 = address3;
            Address4 = address4;
            Address5 = address5;
        }

        /// <summary>First byte (manufacturer id).</summary>
        public byte Address1 { get; private set; }

        /// <summary>Second byte (device type id).</summary>
        public byte Address2 { get; private set; }

        /// <summary>Third byte.</summary>
        public byte Address3 { get; private set; }

        /// <summary>Fourth byte.</summary>
        public byte Address4 { get; private set; }

        /// <summary>Fifth byte.</summary>
        public byte Address5 { get; private set; }
    }

    /// <summary>
    /// Answer to the frame's HART connect request.
    /// </summary>
    public class FAHartConnectResponse : FAConnectResponse
    {
        /// <summary>Creates the answer.</summary>
        public FAHartConnectResponse(Guid communicationReference, int preambleCount, bool primaryMaster, FAHartDeviceAddress address)
        {
            CommunicationReference = communicationReference;
            PreambleCount = preambleCount;
            PrimaryMaster = primaryMaster;
            Address = address;
        }

        /// <summary>Number of preambles sent before each frame.</summary>
        public int PreambleCount { get; private set; }

        /// <summary>Whether the channel acts as primary master.</summary>
        public bool PrimaryMaster { get; private set; }

        /// <summary>Address of the connected device, or null.</summary>
        public FAHartDeviceAddress Address { get; private set; }
    }

    /// <summary>
    /// The frame's request to end a HART connection.
    /// </summary>
    public class FAHartDisconnectRequest : FADisconnectRequest
    {
    }

    /// <summary>
    /// Answer to the frame's HART disconnect request.
    /// </summary>
    public class FAHartDisconnectResponse : FADisconnectResponse
    {
        /// <summary>Creates the answer for a connection.</summary>
        public FAHartDisconnectResponse(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }
    }

    /// <summary>
    /// The frame's request to send one HART command.
    /// </summary>
    public class FAHartTransactionRequest : FATransactionRequest
    {
        /// <summary>Number of the command.</summary>
        public int CommandNumber { get; set; }

        /// <summary>Data bytes of the command.</summary>
        public byte[] CommunicationData { get; set; }
    }

    /// <summary>
    /// The status bytes of a HART answer, as the frame sees them.
    /// </summary>
    public class FAHartStatus
    {
        /// <summary>Creates the status with its device status.</summary>
        public FAHartStatus(byte deviceStatus)
        {
            DeviceStatus = deviceStatus;
        }

        /// <summary>Communication status.</summary>
        public byte CommunicationStatus { get; set; }

        /// <summary>Command status (response code).</summary>
        public byte CommandStatus { get; set; }

        /// <summary>Field device status.</summary>
        public byte DeviceStatus { get; set; }
    }

    /// <summary>
    /// Answer to the frame's HART command.
    /// </summary>
    public class FAHartTransactionResponse : FATransactionResponse
    {
        /// <summary>Creates the answer.</summary>
        public FAHartTransactionResponse(Guid communicationReference, byte commandNumber, bool burstFrame, FAHartStatus status)
        {
            CommunicationReference = communicationReference;
            CommandNumber = commandNumber;
            BurstFrame = burstFrame;
            Status = status;
        }

        /// <summary>Number of the command answered.</summary>
        public byte CommandNumber { get; private set; }

        /// <summary>Whether the answer is a burst frame.</summary>
        public bool BurstFrame { get; private set; }

        /// <summary>Status bytes, or null.</summary>
        public FAHartStatus Status { get; private set; }

        /// <summary>Data bytes of the answer.</summary>
        public byte[] CommunicationData { get; set; }
    }
}
