// Stand-in for the FDT 2.0 PROFIBUS DPV1 schema transformer (namespace Fdt.Transformers): DPV1 requests and responses
// as documents of the FDT 1.2 PROFIBUS DPV1 communication schema.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Fdt.Communication;
using Fdt.Communication.Profibus;
using Fdt.Dtm.Network.Profibus;
using static Fdt.Transformers.Fdt1Values;

namespace Fdt.Transformers
{
    /// <summary>
    /// Turns PROFIBUS DPV1 communication objects into FDT 1.2 DPV1 documents and back.
    /// </summary>
    public class ProfibusDpv1CommunicationSchemaTransformer : FdtCommunicationSchemaTransformer
    {
        /// <summary>Namespace of the FDT 1.2 PROFIBUS DPV1 communication schema.</summary>
        protected override XNamespace SchemaNs
        {
            get { return "x-schema:FDTProfibusDPV1CommunicationSchema.xml"; }
        }

        /// <summary>Writes a DPV1 connect request.</summary>
        public override string CreateConnectRequestXml(ConnectRequest request)
        {
            Dpv1ConnectRequest dpv1 = (Dpv1ConnectRequest)request;
            return Document(Connect("ConnectRequest", null, dpv1.Api, dpv1.BusAddress, dpv1.DestNetworkAddress, dpv1.SrcNetworkAddress, dpv1.RedundantAddresses));
        }

        /// <summary>Reads a DPV1 connect request.</summary>
        public override ConnectRequest CreateConnectRequestFromXml(string xml, string parameters, string dtmSystemTag, List<Guid> protocolIds)
        {
            XElement body = Body(xml);
            return new Dpv1ConnectRequest(SystemTag(dtmSystemTag), ReadByte(body, "api"), ReadBusAddress(body))
            {
                ProtocolId = FirstProtocol(protocolIds),
                DestNetworkAddress = ReadNetworkAddress(body, "DestNetworkAddress"),
                SrcNetworkAddress = ReadNetworkAddress(body, "SrcNetworkAddress"),
                RedundantAddresses = ReadRedundantAddresses(body)
            };
        }

        /// <summary>Writes a DPV1 connect response.</summary>
        public override string CreateConnectResponseXml(ConnectResponse response)
        {
            Dpv1ConnectResponse dpv1 = (Dpv1ConnectResponse)response;
            XElement body = Connect("ConnectResponse", dpv1.CommunicationReference, dpv1.Api, dpv1.BusAddress, dpv1.DestNetworkAddress, dpv1.SrcNetworkAddress, dpv1.RedundantAddresses);
            body.Add(new XAttribute("maxLenDataUnit", dpv1.MaxLenDataUnit), new XAttribute("errorCode", dpv1.ErrorCode));
            return Document(body);
        }

        /// <summary>Reads a DPV1 connect response.</summary>
        public override ConnectResponse CreateConnectResponseFromXml(string xml)
        {
            XElement body = Body(xml);
            return new Dpv1ConnectResponse
            {
                CommunicationReference = ReadCommunicationReference(body),
                Api = ReadByte(body, "api"),
                BusAddress = ReadBusAddress(body),
                DestNetworkAddress = ReadNetworkAddress(body, "DestNetworkAddress"),
                SrcNetworkAddress = ReadNetworkAddress(body, "SrcNetworkAddress"),
                RedundantAddresses = ReadRedundantAddresses(body),
                MaxLenDataUnit = (int?)body.Attribute("maxLenDataUnit") ?? 0,
                ErrorCode = (int?)body.Attribute("errorCode") ?? 0
            };
        }

        /// <summary>Writes a DPV1 disconnect request.</summary>
        public override string CreateDisconnectRequestXml(DisconnectRequest request)
        {
            return Document(new XElement(SchemaNs + "DisconnectRequest",
                new XAttribute("communicationReference", request.CommunicationReference),
                new XAttribute("abortPendingTransactions", request.AbortPendingTransactions)));
        }

        /// <summary>Reads a DPV1 disconnect request.</summary>
        public override DisconnectRequest CreateDisconnectRequestFromXml(string xml)
        {
            XElement body = Body(xml);
            return new Dpv1DisconnectRequest(ReadCommunicationReference(body))
            {
                AbortPendingTransactions = (bool?)body.Attribute("abortPendingTransactions") ?? false
            };
        }

        /// <summary>Writes a DPV1 disconnect response.</summary>
        public override string CreateDisconnectResponseXml(DisconnectResponse response)
        {
            return Document(new XElement(SchemaNs + "DisconnectResponse", new XAttribute("communicationReference", response.CommunicationReference)));
        }

        /// <summary>Reads a DPV1 disconnect response.</summary>
        public override DisconnectResponse CreateDisconnectResponseFromXml(string xml)
        {
            return new Dpv1DisconnectResponse { CommunicationReference = ReadCommunicationReference(Body(xml)) };
        }

        /// <summary>Writes a DPV1 read or write for a connection.</summary>
        public override string CreateTransactionRequestXml(TransactionRequest request, Guid communicationReference)
        {
            Dpv1WriteRequest write = request as Dpv1WriteRequest;
            if (write != null)
            {
                return Record("WriteRequest", communicationReference, write.Slot, write.Index, Data(SchemaNs, write.CommunicationData));
            }
            Dpv1ReadRequest read = (Dpv1ReadRequest)request;
            return Record("ReadRequest", communicationReference, read.Slot, read.Index);
        }

        /// <summary>Reads a DPV1 read or write.</summary>
        public override TransactionRequest CreateTransactionRequestFromXml(string xml)
        {
            XElement body = Body(xml);
            if (body.Name == SchemaNs + "WriteRequest")
            {
                return new Dpv1WriteRequest
                {
                    CommunicationReference = ReadCommunicationReference(body),
                    Slot = ReadByte(body, "slot"),
                    Index = ReadByte(body, "index"),
                    CommunicationData = ReadData(SchemaNs, body)
                };
            }
            return new Dpv1ReadRequest { CommunicationReference = ReadCommunicationReference(body), Slot = ReadByte(body, "slot"), Index = ReadByte(body, "index") };
        }

        /// <summary>Writes the answer to a DPV1 read or write.</summary>
        public override string CreateTransactionResponseXml(TransactionResponse response)
        {
            Dpv1ReadResponse read = response as Dpv1ReadResponse;
            if (read != null)
            {
                return Record("ReadResponse", read.CommunicationReference, read.Slot, read.Index,
                    new XAttribute("errorCode", read.ErrorCode), Data(SchemaNs, read.CommunicationData));
            }
            Dpv1WriteResponse write = (Dpv1WriteResponse)response;
            return Record("WriteResponse", write.CommunicationReference, write.Slot, write.Index, new XAttribute("errorCode", write.ErrorCode));
        }

        /// <summary>Reads the answer to a DPV1 read or write.</summary>
        public override TransactionResponse CreateTransactionResponseFromXml(string xml)
        {
            XElement body = Body(xml);
            if (body.Name == SchemaNs + "ReadResponse")
            {
                return new Dpv1ReadResponse
                {
                    CommunicationReference = ReadCommunicationReference(body),
                    Slot = ReadByte(body, "slot"),
                    Index = ReadByte(body, "index"),
                    ErrorCode = (int?)body.Attribute("errorCode") ?? 0,
                    CommunicationData = ReadData(SchemaNs, body)
                };
            }
            return new Dpv1WriteResponse
            {
                CommunicationReference = ReadCommunicationReference(body),
                Slot = ReadByte(body, "slot"),
                Index = ReadByte(body, "index"),
                ErrorCode = (int?)body.Attribute("errorCode") ?? 0
            };
        }

        /// <summary>Creates the empty answer to a DPV1 read or write (null for other requests).</summary>
        public override TransactionResponse CreateEmptyTransactionResponse(TransactionRequest request)
        {
            if (request is Dpv1ReadRequest)
            {
                return new Dpv1ReadResponse();
            }
            return request is Dpv1WriteRequest ? new Dpv1WriteResponse() : null;
        }

        /// <summary>
        /// Writes a connect body: the communication reference first, then api and the slave's busAddress (the channel
        /// agent reads both by their first occurrence), then the routing and redundancy addresses.
        /// </summary>
        private XElement Connect(string name, Guid? communicationReference, byte api, ProfibusDeviceAddress busAddress,
            ProfibusNetworkAddress destNetworkAddress, ProfibusNetworkAddress srcNetworkAddress, FdtList<ProfibusSlaveAddress> redundantAddresses)
        {
            return new XElement(SchemaNs + name,
                communicationReference == null ? null : new XAttribute("communicationReference", communicationReference.Value),
                new XAttribute("api", api),
                busAddress == null ? null : new[]
                {
                    new XAttribute("busAddress", busAddress.BusAddress),
                    new XAttribute("isReadable", busAddress.IsReadable),
                    new XAttribute("isWritable", busAddress.IsWritable)
                },
                NetworkAddress("DestNetworkAddress", destNetworkAddress),
                NetworkAddress("SrcNetworkAddress", srcNetworkAddress),
                redundantAddresses == null ? null : new XElement(SchemaNs + "RedundantAddresses",
                    redundantAddresses.Select(address => new XElement(SchemaNs + "SlaveAddress", new XAttribute("busAddress", address.BusAddress)))));
        }

        /// <summary>Writes a routing address element, or nothing for null.</summary>
        private XElement NetworkAddress(string name, ProfibusNetworkAddress address)
        {
            return address == null ? null : new XElement(SchemaNs + name,
                new XAttribute("api", address.Api),
                new XAttribute("scl", address.Scl),
                address.NetworkMacAddress == null ? null : new XAttribute("networkMacAddress", Text(address.NetworkMacAddress)));
        }

        /// <summary>Reads the slave's bus address of a connect body, or null when it has none.</summary>
        private static ProfibusDeviceAddress ReadBusAddress(XElement body)
        {
            return body.Attribute("busAddress") == null ? null : new ProfibusDeviceAddress(ReadByte(body, "busAddress"))
            {
                IsReadable = (bool?)body.Attribute("isReadable") ?? false,
                IsWritable = (bool?)body.Attribute("isWritable") ?? false
            };
        }

        /// <summary>Reads a routing address element, or null when there is none.</summary>
        private ProfibusNetworkAddress ReadNetworkAddress(XElement body, string name)
        {
            XElement address = body.Element(SchemaNs + name);
            return address == null ? null : new ProfibusNetworkAddress(ReadByte(address, "api"), ReadByte(address, "scl"), Bytes((string)address.Attribute("networkMacAddress")));
        }

        /// <summary>Reads the redundancy addresses of a connect body, or null when there are none.</summary>
        private FdtList<ProfibusSlaveAddress> ReadRedundantAddresses(XElement body)
        {
            XElement addresses = body.Element(SchemaNs + "RedundantAddresses");
            return addresses == null ? null : new FdtList<ProfibusSlaveAddress>(
                addresses.Elements(SchemaNs + "SlaveAddress").Select(address => new ProfibusSlaveAddress(ReadByte(address, "busAddress"))));
        }

        /// <summary>Writes a read or write document: communication reference, slot, index, then the given content.</summary>
        private string Record(string name, Guid communicationReference, byte slot, byte index, params object[] content)
        {
            return Document(new XElement(SchemaNs + name,
                new XAttribute("communicationReference", communicationReference),
                new XAttribute("slot", slot),
                new XAttribute("index", index),
                content));
        }
    }
}
