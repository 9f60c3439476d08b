// Stand-in for the FDT 2.0 PROFIBUS DPV1 communication types (namespace Fdt.Communication.Profibus) and the PROFIBUS
// addresses (namespace Fdt.Dtm.Network.Profibus), with only the members the library calls.
using System;
using Fdt.Dtm.Network.Profibus;

namespace Fdt.Communication.Profibus
{
    /// <summary>
    /// Asks for a DPV1 connection to a PROFIBUS slave.
    /// </summary>
    public class Dpv1ConnectRequest : ConnectRequest
    {
        /// <summary>Creates the request for a slave.</summary>
        public Dpv1ConnectRequest(Guid dtmSystemTag, byte api, ProfibusDeviceAddress busAddress)
        {
            DtmSystemTag = dtmSystemTag;
            Api = api;
            BusAddress = busAddress;
        }

        /// <summary>Application process identifier.</summary>
        public byte Api { get; private set; }

        /// <summary>Bus address of the slave, or null.</summary>
        public ProfibusDeviceAddress BusAddress { get; private set; }

        /// <summary>Network address of the slave when routed, or null.</summary>
        public ProfibusNetworkAddress DestNetworkAddress { get; set; }

        /// <summary>Network address of the master when routed, or null.</summary>
        public ProfibusNetworkAddress SrcNetworkAddress { get; set; }

        /// <summary>Other addresses of a redundant slave, or null.</summary>
        public FdtList<ProfibusSlaveAddress> RedundantAddresses { get; set; }
    }

    /// <summary>
    /// Answer to a DPV1 connect request.
    /// </summary>
    public class Dpv1ConnectResponse : ConnectResponse
    {
        /// <summary>Application process identifier.</summary>
        public byte Api { get; set; }

        /// <summary>Bus address of the slave, or null.</summary>
        public ProfibusDeviceAddress BusAddress { get; set; }

        /// <summary>Network address of the slave when routed, or null.</summary>
        public ProfibusNetworkAddress DestNetworkAddress { get; set; }

        /// <summary>Network address of the master when routed, or null.</summary>
        public ProfibusNetworkAddress SrcNetworkAddress { get; set; }

        /// <summary>Other addresses of a redundant slave, or null.</summary>
        public FdtList<ProfibusSlaveAddress> RedundantAddresses { get; set; }

        /// <summary>Largest data unit of the connection.</summary>
        public int MaxLenDataUnit { get; set; }

        /// <summary>DPV1 error code, 0 when none.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// Ends a DPV1 connection.
    /// </summary>
    public class Dpv1DisconnectRequest : DisconnectRequest
    {
        /// <summary>Creates the request for a connection.</summary>
        public Dpv1DisconnectRequest(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }
    }

    /// <summary>
    /// Answer to a DPV1 disconnect request.
    /// </summary>
    public class Dpv1DisconnectResponse : DisconnectResponse
    {
    }

    /// <summary>
    /// Reads a DPV1 record.
    /// </summary>
    public class Dpv1ReadRequest : TransactionRequest
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }
    }

    /// <summary>
    /// Writes a DPV1 record.
    /// </summary>
    public class Dpv1WriteRequest : TransactionRequest
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }

        /// <summary>Bytes to write.</summary>
        public byte[] CommunicationData { get; set; }
    }

    /// <summary>
    /// Answer to a DPV1 read.
    /// </summary>
    public class Dpv1ReadResponse : TransactionResponse
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }

        /// <summary>Bytes read.</summary>
        public byte[] CommunicationData { get; set; }

        /// <summary>DPV1 error code, 0 when none.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// Answer to a DPV1 write.
    /// </summary>
    public class Dpv1WriteResponse : TransactionResponse
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }

        /// <summary>DPV1 error code, 0 when none.</summary>
        public int ErrorCode { get; set; }
    }
}

namespace Fdt.Dtm.Network.Profibus
{
    /// <summary>
    /// Bus address of a PROFIBUS device.
    /// </summary>
    public class ProfibusDeviceAddress
    {
        /// <summary>Creates the address.</summary>
        public ProfibusDeviceAddress(byte busAddress)
        {
            BusAddress = busAddress;
        }

        /// <summary>Station address on the bus.</summary>
        public byte BusAddress { get; private set; }

        /// <summary>Whether the device may be read.</summary>
        public bool IsReadable { get; set; }

        /// <summary>Whether the device may be written.</summary>
        public bool IsWritable { get; set; }
    }

    /// <summary>
    /// Network address of a PROFIBUS station reached through a router.
    /// </summary>
    public class ProfibusNetworkAddress
    {
        /// <summary>Creates the address.</summary>
        public ProfibusNetworkAddress(byte api, byte scl, byte[] networkMacAddress)
        {
            Api = api;
            Scl = scl;
            NetworkMacAddress = networkMacAddress;
        }

        /// <summary>Application process identifier.</summary>
        public byte Api { get; private set; }

        /// <summary>Security level.</summary>
        public byte Scl { get; private set; }

        /// <summary>Network and MAC address bytes.</summary>
        public byte[] NetworkMacAddress { get; private set; }
    }

    /// <summary>
    /// Bus address of a redundant PROFIBUS slave.
    /// </summary>
    public class ProfibusSlaveAddress
    {
        /// <summary>Creates the address.</summary>
        public ProfibusSlaveAddress(byte busAddress)
        {
            BusAddress = busAddress;
        }

        /// <summary>Station address on the bus.</summary>
        public byte BusAddress { get; private set; }
    }
}
