// Stand-in for the FDT 2.0 schema transformer of the ISA100 annex: writes the FDT 1.2 ISA100 documents from the
// FDT 2.0 ISA100 objects (Lannovex.Fdt.Communication.ISA100) and reads them back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Fdt.Communication;
using Lannovex.Fdt.Communication.ISA100;

namespace Fdt.Transformers
{
    /// <summary>
    /// Turns the ISA100 objects into FDT 1.2 documents and back. The body element is named after the object's class
    /// without the ISA100 prefix (ConnectPortRequest, ReadResponse...); the connection's reference is its first
    /// attribute, isa100types:communicationReference; every other property is an isa100types attribute (camel case),
    /// every object property an isa100types child element, the error an fdt:CommunicationError child. Empty
    /// references are left out, so a failed connect (port) response carries none.
    /// </summary>
    public class ISA100CommunicationSchemaTransformer : FdtCommunicationSchemaTransformer
    {
        private static readonly XNamespace mTypesNs = "x-schema:FdtISA100DataTypesSchema.xml";

        /// <summary>Creates the transformer.</summary>
        public ISA100CommunicationSchemaTransformer()
        {
        }

        /// <summary>Namespace of the ISA100 communication schema.</summary>
        protected override XNamespace SchemaNs
        {
            get { return "x-schema:FdtISA100CommunicationSchema.xml"; }
        }

        /// <summary>Writes a connect request as an FDT 1.2 document (protocol and DTM system tag go separately).</summary>
        public override string CreateConnectRequestXml(ConnectRequest request)
        {
            return Write(request, Guid.Empty);
        }

        /// <summary>Reads a connect request from an FDT 1.2 document.</summary>
        public override ConnectRequest CreateConnectRequestFromXml(string xml, string parameters, string dtmSystemTag, List<Guid> protocolIds)
        {
            ConnectRequest request = (ConnectRequest)Read(xml);
            Guid tag;
            if (Guid.TryParse(dtmSystemTag, out tag))
            {
                request.DtmSystemTag = tag;
            }
            if (protocolIds != null && protocolIds.Count > 0)
            {
                request.ProtocolId = protocolIds[0];
            }
            return request;
        }

        /// <summary>Writes a connect response as an FDT 1.2 document.</summary>
        public override string CreateConnectResponseXml(ConnectResponse response)
        {
            return Write(response, response.CommunicationReference);
        }

        /// <summary>Reads a connect response from an FDT 1.2 document.</summary>
        public override ConnectResponse CreateConnectResponseFromXml(string xml)
        {
            return (ConnectResponse)Read(xml);
        }

        /// <summary>Writes a disconnect request as an FDT 1.2 document.</summary>
        public override string CreateDisconnectRequestXml(DisconnectRequest request)
        {
            return Write(request, request.CommunicationReference);
        }

        /// <summary>Reads a disconnect request from an FDT 1.2 document.</summary>
        public override DisconnectRequest CreateDisconnectRequestFromXml(string xml)
        {
            return (DisconnectRequest)Read(xml);
        }

        /// <summary>Writes a disconnect response as an FDT 1.2 document.</summary>
        public override string CreateDisconnectResponseXml(DisconnectResponse response)
        {
            return Write(response, response.CommunicationReference);
        }

        /// <summary>Reads a disconnect response from an FDT 1.2 document.</summary>
        public override DisconnectResponse CreateDisconnectResponseFromXml(string xml)
        {
            return (DisconnectResponse)Read(xml);
        }

        /// <summary>Writes a transaction request for a connection as an FDT 1.2 document.</summary>
        public override string CreateTransactionRequestXml(TransactionRequest request, Guid communicationReference)
        {
            return Write(request, communicationReference);
        }

        /// <summary>Reads a transaction request from an FDT 1.2 document.</summary>
        public override TransactionRequest CreateTransactionRequestFromXml(string xml)
        {
            return (TransactionRequest)Read(xml);
        }

        /// <summary>Writes a transaction response as an FDT 1.2 document.</summary>
        public override string CreateTransactionResponseXml(TransactionResponse response)
        {
            return Write(response, response.CommunicationReference);
        }

        /// <summary>Reads a transaction response from an FDT 1.2 document.</summary>
        public override TransactionResponse CreateTransactionResponseFromXml(string xml)
        {
            return (TransactionResponse)Read(xml);
        }

        /// <summary>Creates the empty response that answers a request; the sequence requests get a write response.</summary>
        public override TransactionResponse CreateEmptyTransactionResponse(TransactionRequest request)
        {
            string name = request.GetType().FullName;
            return name.EndsWith("Request") ? (TransactionResponse)Activator.CreateInstance(typeof(ISA100WriteResponse).Assembly.GetType(name.Replace("Request", "Response"))) : new ISA100WriteResponse();
        }

        private string Write(object item, Guid communicationReference)
        {
            XElement body = new XElement(SchemaNs + item.GetType().Name.Substring(6));
            if (communicationReference != Guid.Empty)
            {
                body.Add(new XAttribute(mTypesNs + "communicationReference", communicationReference));
            }
            body.Add(new XAttribute(XNamespace.Xmlns + "isa100types", mTypesNs.NamespaceName));
            return Document(Write(body, item));
        }

        private static XElement Write(XElement element, object item)
        {
            foreach (PropertyInfo property in item.GetType().GetProperties())
            {
                object value = property.GetValue(item, null);
                if (value == null || Guid.Empty.Equals(value) || property.Name == "Id" || property.Name == "CommunicationReference" || property.DeclaringType == typeof(ConnectRequest))
                {
                    continue;
                }
                if (value is CommunicationError)
                {
                    element.Add(ErrorElement(FdtNs + "CommunicationError", (CommunicationError)value));
                }
                else if (value is byte[])
                {
                    element.Add(new XAttribute(mTypesNs + Camel(property.Name), string.Concat(((byte[])value).Select(b => b.ToString("X2")))));
                }
                else if (value is Enum)
                {
                    element.Add(new XAttribute(mTypesNs + Camel(property.Name), Camel(value.ToString())));
                }
                else if (value is string || value.GetType().IsValueType)
                {
                    element.Add(new XAttribute(mTypesNs + Camel(property.Name), value));
                }
                else
                {
                    element.Add(Write(new XElement(mTypesNs + property.Name), value));
                }
            }
            return element;
        }

        private static object Read(string xml)
        {
            XElement body = Body(xml);
            Type type = typeof(ISA100WriteResponse).Assembly.GetType(typeof(ISA100WriteResponse).Namespace + ".ISA100" + body.Name.LocalName);
            return Read(type == typeof(ISA100DisconnectRequest) ? new ISA100DisconnectRequest(Guid.Empty) : Activator.CreateInstance(type), body);
        }

        private static object Read(object item, XElement element)
        {
            foreach (PropertyInfo property in item.GetType().GetProperties())
            {
                Type type = property.PropertyType;
                XAttribute attribute = element.Attribute(mTypesNs + Camel(property.Name));
                XElement child = element.Element(type == typeof(CommunicationError) ? FdtNs + "CommunicationError" : mTypesNs + property.Name);
                if (attribute != null)
                {
                    string text = attribute.Value;
                    property.SetValue(item, type == typeof(Guid) ? new Guid(text)
                        : type.IsEnum ? Enum.Parse(type, text, true)
                        : type == typeof(byte[]) ? Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(2 * i, 2), 16)).ToArray()
                        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture), null);
                }
                else if (child != null)
                {
                    property.SetValue(item, type == typeof(CommunicationError) ? ReadError(child) : Read(Activator.CreateInstance(type), child), null);
                }
            }
            return item;
        }

        private static string Camel(string name)
        {
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
