// Stand-in for the FDT 2.0 HART schema transformer (namespace Fdt.Transformers): HART requests and responses as
// documents of the FDT 1.2 HART communication schema.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.Network.Hart;
using static Fdt.Transformers.Fdt1Values;

namespace Fdt.Transformers
{
    /// <summary>
    /// Turns HART communication objects into FDT 1.2 HART documents and back.
    /// </summary>
    public class HartCommunicationSchemaTransformer : FdtCommunicationSchemaTransformer
    {
        /// <summary>Namespace of the FDT 1.2 HART communication schema.</summary>
        protected override XNamespace SchemaNs
        {
            get { return "x-schema:FDTHARTCommunicationSchema.xml"; }
        }

        /// <summary>Writes a HART connect request; its long address is spelled LongAdress, as FDT 1.2 clients do.</summary>
        public override string CreateConnectRequestXml(ConnectRequest request)
        {
            HartConnectRequest hart = (HartConnectRequest)request;
            return Document(Connect("ConnectRequest", null, hart.Address, hart.PreambleCount, hart.PrimaryMaster, "LongAdress"));
        }

        /// <summary>Reads a HART connect request.</summary>
        public override ConnectRequest CreateConnectRequestFromXml(string xml, string parameters, string dtmSystemTag, List<Guid> protocolIds)
        {
            XElement body = Body(xml);
            return new HartConnectRequest(FirstProtocol(protocolIds), SystemTag(dtmSystemTag), ReadAddress(body))
            {
                PreambleCount = (int?)body.Attribute("preambleCount") ?? 0,
                PrimaryMaster = (bool?)body.Attribute("primaryMaster") ?? false
            };
        }

        /// <summary>Writes a HART connect response.</summary>
        public override string CreateConnectResponseXml(ConnectResponse response)
        {
            HartConnectResponse hart = (HartConnectResponse)response;
            return Document(Connect("ConnectResponse", hart.CommunicationReference, hart.Address, hart.PreambleCount, hart.PrimaryMaster, "LongAddress"));
        }

        /// <summary>Reads a HART connect response.</summary>
        public override ConnectResponse CreateConnectResponseFromXml(string xml)
        {
            XElement body = Body(xml);
            return new HartConnectResponse
            {
                CommunicationReference = ReadCommunicationReference(body),
                Address = ReadAddress(body),
                PreambleCount = (int?)body.Attribute("preambleCount") ?? 0,
                PrimaryMaster = (bool?)body.Attribute("primaryMaster") ?? false
            };
        }

        /// <summary>Writes a HART disconnect request.</summary>
        public override string CreateDisconnectRequestXml(DisconnectRequest request)
        {
            return Document(new XElement(SchemaNs + "DisconnectRequest",
                new XAttribute("communicationReference", request.CommunicationReference),
                new XAttribute("abortPendingTransactions", request.AbortPendingTransactions)));
        }

        /// <summary>Reads a HART disconnect request.</summary>
        public override DisconnectRequest CreateDisconnectRequestFromXml(string xml)
        {
            XElement body = Body(xml);
            return new HartDisconnectRequest(ReadCommunicationReference(body))
            {
                AbortPendingTransactions = (bool?)body.Attribute("abortPendingTransactions") ?? false
            };
        }

        /// <summary>Writes a HART disconnect response.</summary>
        public override string CreateDisconnectResponseXml(DisconnectResponse response)
        {
            return Document(new XElement(SchemaNs + "DisconnectResponse", new XAttribute("communicationReference", response.CommunicationReference)));
        }

        /// <summary>Reads a HART disconnect response.</summary>
        public override DisconnectResponse CreateDisconnectResponseFromXml(string xml)
        {
            return new HartDisconnectResponse { CommunicationReference = ReadCommunicationReference(Body(xml)) };
        }

        /// <summary>Writes a HART command for a connection.</summary>
        public override string CreateTransactionRequestXml(TransactionRequest request, Guid communicationReference)
        {
            HartTransactionRequest hart = (HartTransactionRequest)request;
            return Document(new XElement(SchemaNs + "TransactionRequest",
                new XAttribute("communicationReference", communicationReference),
                new XAttribute("commandNumber", hart.CommandNumber),
                Data(SchemaNs, hart.CommunicationData)));
        }

        /// <summary>Reads a HART command.</summary>
        public override TransactionRequest CreateTransactionRequestFromXml(string xml)
        {
            XElement body = Body(xml);
            return new HartTransactionRequest(ReadByte(body, "commandNumber"))
            {
                CommunicationReference = ReadCommunicationReference(body),
                CommunicationData = ReadData(SchemaNs, body)
            };
        }

        /// <summary>Writes the answer to a HART command.</summary>
        public override string CreateTransactionResponseXml(TransactionResponse response)
        {
            HartTransactionResponse hart = (HartTransactionResponse)response;
            HartStatus status = hart.Status;
            return Document(new XElement(SchemaNs + "TransactionResponse",
                new XAttribute("communicationReference", hart.CommunicationReference),
                new XAttribute("commandNumber", hart.CommandNumber),
                new XAttribute("burstFrame", hart.BurstFrame),
                status == null ? null : new XElement(SchemaNs + "Status",
                    new XAttribute("communicationStatus", status.CommunicationStatus),
                    new XAttribute("commandStatus", status.CommandStatus),
                    new XAttribute("deviceStatus", status.DeviceStatus)),
                Data(SchemaNs, hart.CommunicationData)));
        }

        /// <summary>Reads the answer to a HART command.</summary>
        public override TransactionResponse CreateTransactionResponseFromXml(string xml)
        {
            XElement body = Body(xml);
            XElement status = body.Element(SchemaNs + "Status");
            return new HartTransactionResponse
            {
                CommunicationReference = ReadCommunicationReference(body),
                CommandNumber = ReadByte(body, "commandNumber"),
                BurstFrame = (bool?)body.Attribute("burstFrame") ?? false,
                Status = status == null ? null : new HartStatus
                {
                    CommunicationStatus = ReadByte(status, "communicationStatus"),
                    CommandStatus = ReadByte(status, "commandStatus"),
                    DeviceStatus = ReadByte(status, "deviceStatus")
                },
                CommunicationData = ReadData(SchemaNs, body)
            };
        }

        /// <summary>Creates the empty answer to a HART command.</summary>
        public override TransactionResponse CreateEmptyTransactionResponse(TransactionRequest request)
        {
            return new HartTransactionResponse();
        }

        /// <summary>
        /// Writes a connect body: the communication reference first, then the device's tags and mode, the long address
        /// and always a ShortAddress element (without its address attribute when there is no address).
        /// </summary>
        private XElement Connect(string name, Guid? communicationReference, HartDeviceAddress address, int preambleCount, bool primaryMaster, string longName)
        {
            XElement body = new XElement(SchemaNs + name,
                communicationReference == null ? null : new XAttribute("communicationReference", communicationReference.Value),
                new XAttribute("preambleCount", preambleCount),
                new XAttribute("primaryMaster", primaryMaster));
            XElement shortAddress = new XElement(SchemaNs + "ShortAddress");
            if (address != null)
            {
                HartLongAddress longAddress = address.LongAddress;
                body.Add(address.ShortTag == null ? null : new XAttribute(FdtNs + "tag", address.ShortTag),
                    address.LongTag == null ? null : new XAttribute("longTag", address.LongTag),
                    new XAttribute("addressingMode", address.AddressingMode),
                    longAddress == null ? null : new XElement(SchemaNs + longName,
                        new XAttribute("manufacturerId", longAddress.Address1),
                        new XAttribute("deviceTypeId", longAddress.Address2),
                        new XAttribute("address1", longAddress.Address3),
                        new XAttribute("address2", longAddress.Address4),
                        new XAttribute("address3", longAddress.Address5)));
                shortAddress.Add(new XAttribute("address", address.ShortAddress));
            }
            body.Add(shortAddress);
            return body;
        }

        /// <summary>
        /// Reads the device address of a connect body (LongAddress or LongAdress), or null when it has none.
        /// </summary>
        private HartDeviceAddress ReadAddress(XElement body)
        {
            XAttribute shortAddress = body.Elements(SchemaNs + "ShortAddress").Attributes("address").FirstOrDefault();
            XElement longAddress = body.Element(SchemaNs + "LongAddress") ?? body.Element(SchemaNs + "LongAdress");
            if (shortAddress == null && longAddress == null)
            {
                return null;
            }
            string mode = (string)body.Attribute("addressingMode");
            return new HartDeviceAddress((byte)((int?)shortAddress ?? 0),
                (string)body.Attribute(FdtNs + "tag"),
                (string)body.Attribute("longTag"),
                mode == null ? HartDeviceAddress.AddressingModeSelection.P2P : (HartDeviceAddress.AddressingModeSelection)Enum.Parse(typeof(HartDeviceAddress.AddressingModeSelection), mode),
                longAddress == null ? null : new HartLongAddress(ReadByte(longAddress, "manufacturerId"), ReadByte(longAddress, "deviceTypeId"),
                    ReadByte(longAddress, "address1"), ReadByte(longAddress, "address2"), ReadByte(longAddress, "address3")));
        }
    }

    /// <summary>
    /// Values of FDT 1.2 documents that the HART and PROFIBUS transformers read and write alike.
    /// </summary>
    internal static class Fdt1Values
    {
        /// <summary>Writes bytes as space-separated numbers, or null for null.</summary>
        public static string Text(byte[] data)
        {
            return data == null ? null : string.Join(" ", data);
        }

        /// <summary>Reads bytes written as space-separated numbers, or null for null.</summary>
        public static byte[] Bytes(string text)
        {
            return text == null ? null : text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse).ToArray();
        }

        /// <summary>Writes data bytes as a CommunicationData element, or nothing for null.</summary>
        public static XElement Data(XNamespace ns, byte[] data)
        {
            return data == null ? null : new XElement(ns + "CommunicationData", new XAttribute("byteArray", Text(data)));
        }

        /// <summary>Reads the data bytes of a body, or null when it has none.</summary>
        public static byte[] ReadData(XNamespace ns, XElement body)
        {
            return Bytes((string)body.Elements(ns + "CommunicationData").Attributes("byteArray").FirstOrDefault());
        }

        /// <summary>Returns the first protocol id, empty when there is none.</summary>
        public static Guid FirstProtocol(List<Guid> protocolIds)
        {
            return protocolIds != null && protocolIds.Count > 0 ? protocolIds[0] : Guid.Empty;
        }

        /// <summary>Reads a DTM system tag, empty when it is no GUID.</summary>
        public static Guid SystemTag(string dtmSystemTag)
        {
            Guid tag;
            Guid.TryParse(dtmSystemTag, out tag);
            return tag;
        }

        /// <summary>Reads a byte attribute, 0 when missing.</summary>
        public static byte ReadByte(XElement element, string name)
        {
            return (byte)((int?)element.Attribute(name) ?? 0);
        }

        /// <summary>Reads the communication reference of a body, empty when missing.</summary>
        public static Guid ReadCommunicationReference(XElement body)
        {
            return (Guid?)body.Attribute("communicationReference") ?? Guid.Empty;
        }
    }
}
