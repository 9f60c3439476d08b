// Stand-in for the FDT 2.0 HART communication types (namespace Fdt.Communication.Hart) and the HART device address
// (namespace Fdt.Dtm.Network.Hart), with only the members the library calls.
using System;
using Fdt.Communication.Hart;
using Fdt.Dtm.Network.Hart;

namespace Fdt.Communication.Hart
{
    /// <summary>
    /// The five bytes of a HART long (unique) address.
    /// </summary>
    public class HartLongAddress
    {
        /// <summary>Creates an address of zeros.</summary>
        public HartLongAddress()
        {
        }

        /// <summary>Creates an address from its five bytes.</summary>
        public HartLongAddress(byte address1, byte address2, byte address3, byte address4, byte address5)
        {
            Address1 = address1;
            Address2 = address2;
            Address3 = address3;
            Address4 = address4;
            Address5 = address5;
        }

        /// <summary>First byte (manufacturer id).</summary>
        public byte Address1 { get; set; }

        /// <summary>Second byte (device type id).</summary>
        public byte Address2 { get; set; }

        /// <summary>Third byte (first byte of the device id).</summary>
        public byte Address3 { get; set; }

        /// <summary>Fourth byte (second byte of the device id).</summary>
        public byte Address4 { get; set; }

        /// <summary>Fifth byte (third byte of the device id).</summary>
        public byte Address5 { get; set; }
    }

    /// <summary>
    /// Asks for a connection to a HART device.
    /// </summary>
    public class HartConnectRequest : ConnectRequest
    {
        /// <summary>Creates the request for a device.</summary>
        public HartConnectRequest(Guid protocolId, Guid dtmSystemTag, HartDeviceAddress address)
        {
            ProtocolId = protocolId;
            DtmSystemTag = dtmSystemTag;
            Address = address;
        }

        /// <summary>Address of the device, or null.</summary>
        public HartDeviceAddress Address { get; private set; }

        /// <summary>Number of preambles sent before each frame.</summary>
        public int PreambleCount { get; set; }

        /// <summary>Whether the channel acts as primary master.</summary>
        public bool PrimaryMaster { get; set; }
    }

    /// <summary>
    /// Answer to a HART connect request.
    /// </summary>
    public class HartConnectResponse : ConnectResponse
    {
        /// <summary>Address of the connected device, or null.</summary>
        public HartDeviceAddress Address { get; set; }

        /// <summary>Number of preambles sent before each frame.</summary>
        public int PreambleCount { get; set; }

        /// <summary>Whether the channel acts as primary master.</summary>
        public bool PrimaryMaster { get; set; }
    }

    /// <summary>
    /// Ends a connection to a HART device.
    /// </summary>
    public class HartDisconnectRequest : DisconnectRequest
    {
        /// <summary>Creates the request for a connection.</summary>
        public HartDisconnectRequest(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }
    }

    /// <summary>
    /// Answer to a HART disconnect request.
    /// </summary>
    public class HartDisconnectResponse : DisconnectResponse
    {
    }

    /// <summary>
    /// Sends one HART command.
    /// </summary>
    public class HartTransactionRequest : TransactionRequest
    {
        /// <summary>Creates the request for a command.</summary>
        public HartTransactionRequest(byte commandNumber)
        {
            CommandNumber = commandNumber;
        }

        /// <summary>Number of the command.</summary>
        public byte CommandNumber { get; private set; }

        /// <summary>Data bytes of the command.</summary>
        public byte[] CommunicationData { get; set; }
    }

    /// <summary>
    /// The status bytes of a HART answer.
    /// </summary>
    public class HartStatus
    {
        /// <summary>Communication status (first status byte when it reports a communication error).</summary>
        public byte CommunicationStatus { get; set; }

        /// <summary>Command status (response code).</summary>
        public byte CommandStatus { get; set; }

        /// <summary>Field device status.</summary>
        public byte DeviceStatus { get; set; }
    }

    /// <summary>
    /// Answer to one HART command.
    /// </summary>
    public class HartTransactionResponse : TransactionResponse
    {
        /// <summary>Number of the command answered.</summary>
        public byte CommandNumber { get; set; }

        /// <summary>Whether the answer is a burst frame.</summary>
        public bool BurstFrame { get; set; }

        /// <summary>Status bytes, or null.</summary>
        public HartStatus Status { get; set; }

        /// <summary>Data bytes of the answer.</summary>
        public byte[] CommunicationData { get; set; }
    }
}

namespace Fdt.Dtm.Network.Hart
{
    /// <summary>
    /// Address of a HART device.
    /// </summary>
    public class HartDeviceAddress
    {
        /// <summary>
        /// How the device is addressed.
        /// </summary>
        public enum AddressingModeSelection
        {
            P2P,
            BURST_MODE,
            STANDARD,
            HALF_PRIMARY,
            HALF_SECONDARY
        }

        /// <summary>Creates the address.</summary>
        public HartDeviceAddress(byte shortAddress, string shortTag, string longTag, AddressingModeSelection addressingMode, HartLongAddress longAddress)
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
        public AddressingModeSelection AddressingMode { get; private set; }

        /// <summary>Long address, or null.</summary>
        public HartLongAddress LongAddress { get; private set; }
    }
}
