using System;
using System.Collections.Generic;

namespace FA
{
    /// <summary>
    /// The frame's request for a DPV1 connection to a PROFIBUS slave.
    /// </summary>
    public class FADpv1ConnectRequest : FAConnectRequest
    {
        /// <summary>Application process identifier.</summary>
        public byte Api { get; set; }

        /// <summary>Bus address of the slave, or null.</summary>
        public FAProfibusDeviceAddress BusAddress { get; set; }

        /// <summary>Network address of the slave when routed, or null.</summary>
        public FAProfibusNetworkAddress DestNetworkAddress { get; set; }

        /// <summary>Network address of the master when routed, or null.</summary>
        public FAProfibusNetworkAddress SrcNetworkAddress { get; set; }

        /// <summary>Other addresses of a redundant slave, or null.</summary>
        public List<FAProfibusSlaveAddress> RedundantAddresses { get; set; }
    }

    /// <summary>
    /// Answer to the frame's DPV1 connect request.
    /// </summary>
    public class FADpv1ConnectResponse : FAConnectResponse
    {
        /// <summary>Application process identifier.</summary>
        public byte Api { get; set; }

        /// <summary>Bus address of the slave, or null.</summary>
        public FAProfibusDeviceAddress BusAddress { get; set; }

        /// <summary>Network address of the slave when routed, or null.</summary>
        public FAProfibusNetworkAddress DestNetworkAddress { get; set; }

        /// <summary>Network address of the master when routed, or null.</summary>
        public FAProfibusNetworkAddress SrcNetworkAddress { get; set; }

        /// <summary>Other addresses of a redundant slave, or null.</summary>
        public List<FAProfibusSlaveAddress> RedundantAddresses { get; set; }

        /// <summary>Largest data unit of the connection.</summary>
        public int MaxLenDataUnit { get; set; }

        /// <summary>DPV1 error code, 0 when none.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// The frame's request to end a DPV1 connection.
    /// </summary>
    public class FADpv1DisconnectRequest : FADisconnectRequest
    {
    }

    /// <summary>
    /// Answer to the frame's DPV1 disconnect request.
    /// </summary>
    public class FADpv1DisconnectResponse : FADisconnectResponse
    {
        /// <summary>Creates the answer for a connection.</summary>
        public FADpv1DisconnectResponse(Guid communicationReference)
        {
            CommunicationReference = communicationReference;
        }
    }

    /// <summary>
    /// The frame's request to read a DPV1 record.
    /// </summary>
    public class FADpv1ReadRequest : FATransactionRequest
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }
    }

    /// <summary>
    /// The frame's request to write a DPV1 record.
    /// </summary>
    public class FADpv1WriteRequest : FATransactionRequest
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }

        /// <summary>Bytes to write.</summary>
        public byte[] CommunicationData { get; set; }
    }

    /// <summary>
    /// Answer to the frame's DPV1 read.
    /// </summary>
    public class FADpv1ReadResponse : FATransactionResponse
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
    /// Answer to the frame's DPV1 write.
    /// </summary>
    public class FADpv1WriteResponse : FATransactionResponse
    {
        /// <summary>Slot of the record.</summary>
        public byte Slot { get; set; }

        /// <summary>Index of the record.</summary>
        public byte Index { get; set; }

        /// <summary>DPV1 error code, 0 when none.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// Bus address of a PROFIBUS device, as the frame sees it.
    /// </summary>
    public class FAProfibusDeviceAddress
    {
        /// <summary>Creates the address.</summary>
        public FAProfibusDeviceAddress(byte busAddress)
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
    /// Network address of a routed PROFIBUS station, as the frame sees it.
    /// </summary>
    public class FAProfibusNetworkAddress
    {
        /// <summary>Creates the address.</summary>
        public FAProfibusNetworkAddress(byte api, byte scl, byte[] networkMacAddress)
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
    /// Bus address of a redundant PROFIBUS slave, as the frame sees it.
    /// </summary>
    public class FAProfibusSlaveAddress
    {
        /// <summary>Creates the address.</summary>
        public FAProfibusSlaveAddress(byte busAddress)
        {
            BusAddress = busAddress;
        }

        /// <summary>Station address on the bus.</summary>
        public byte BusAddress { get; private set; }
    }
}
