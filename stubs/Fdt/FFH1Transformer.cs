// Stand-in for the FDT 2.0 FF H1 schema transformer (namespace Fdt.Transformers): FF H1 requests and responses as
// documents of the FDT 1.2 FF H1 communication schema.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Fdt.Communication;
using Lannovex.Fdt.Communication.FFH1;
using Lannovex.Fdt.Datatypes.FFH1;

namespace Fdt.Transformers
{
    /// <summary>
    /// Turns FF H1 communication objects into FDT 1.2 FF H1 documents and back. The body element is named after the
    /// class without its FFH1 prefix (FMS answers and errors in the fms namespace, all else in the default one); simple
    /// members are camel-case attributes, other members child elements named after the member, lists hold one element
    /// per item. The connection's reference is the first attribute, communicationReference; an FMS connection's
    /// reference is fftypes:communicationReference.
    /// </summary>
    public class FFH1CommunicationSchemaTransformer : FdtCommunicationSchemaTransformer
    {
        private static readonly XNamespace mFfTypesNs = "x-schema:FdtFFDataTypesSchema.xml";
        private static readonly XNamespace mFmsNs = "x-schema:FdtFFFmsSchema.xml";
        private static readonly string[] mBaseMembers = { "Id", "CommunicationReference", "ErrorInformation", "ProtocolId", "DtmSystemTag" };

        /// <summary>Namespace of the FDT 1.2 FF H1 communication schema.</summary>
        protected override XNamespace SchemaNs
        {
            get { return "x-schema:FdtFFH1CommunicationSchema.xml"; }
        }

        /// <summary>Writes an FF H1 connect request.</summary>
        public override string CreateConnectRequestXml(ConnectRequest request)
        {
            return Write(request, null);
        }

        /// <summary>Reads an FF H1 connect request, for a DTM and a protocol.</summary>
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

        /// <summary>Writes an FF H1 connect response.</summary>
        public override string CreateConnectResponseXml(ConnectResponse response)
        {
            return Write(response, response.CommunicationReference);
        }

        /// <summary>Reads an FF H1 connect response.</summary>
        public override ConnectResponse CreateConnectResponseFromXml(string xml)
        {
            return (ConnectResponse)Read(xml);
        }

        /// <summary>Writes an FF H1 disconnect request.</summary>
        public override string CreateDisconnectRequestXml(DisconnectRequest request)
        {
            return Write(request, request.CommunicationReference);
        }

        /// <summary>Reads an FF H1 disconnect request.</summary>
        public override DisconnectRequest CreateDisconnectRequestFromXml(string xml)
        {
            return (DisconnectRequest)Read(xml);
        }

        /// <summary>Writes an FF H1 disconnect response.</summary>
        public override string CreateDisconnectResponseXml(DisconnectResponse response)
        {
            return Write(response, response.CommunicationReference);
        }

        /// <summary>Reads an FF H1 disconnect response.</summary>
        public override DisconnectResponse CreateDisconnectResponseFromXml(string xml)
        {
            return (DisconnectResponse)Read(xml);
        }

        /// <summary>Writes an FF H1 transaction request for a connection.</summary>
        public override string CreateTransactionRequestXml(TransactionRequest request, Guid communicationReference)
        {
            return Write(request, communicationReference);
        }

        /// <summary>Reads an FF H1 transaction request.</summary>
        public override TransactionRequest CreateTransactionRequestFromXml(string xml)
        {
            return (TransactionRequest)Read(xml);
        }

        /// <summary>Writes an FF H1 transaction response, or an FMS or SM error.</summary>
        public override string CreateTransactionResponseXml(TransactionResponse response)
        {
            return Write(response, response.CommunicationReference);
        }

        /// <summary>Reads an FF H1 transaction response, or an FMS or SM error.</summary>
        public override TransactionResponse CreateTransactionResponseFromXml(string xml)
        {
            return (TransactionResponse)Read(xml);
        }

        /// <summary>Creates the empty response that answers an FF H1 request.</summary>
        public override TransactionResponse CreateEmptyTransactionResponse(TransactionRequest request)
        {
            if (request is FFH1SmSetPDTagRequest || request is FFH1SmSetAddressRequest)
            {
                return new FFH1SmStandardResponse { smServiceID = request is FFH1SmSetPDTagRequest ? FFH1SmServiceID.SmSetPDTag : FFH1SmServiceID.SmSetAddress };
            }
            if (request is FFH1FmsWriteRequest || request is FFH1FmsAbortRequest)
            {
                return new FFH1FmsStandardResponse { ResponseType = request is FFH1FmsWriteRequest ? FFH1ResponseType.FmsWrite : FFH1ResponseType.FmsAbort };
            }
            return (TransactionResponse)Activator.CreateInstance(ClassOf(request.GetType().Name.Substring(4).Replace("Request", "Response")));
        }

        private string Write(object value, Guid? communicationReference)
        {
            string name = value.GetType().Name.Substring(4);
            XElement body = Write((name.StartsWith("Fms") && !name.EndsWith("Request") ? mFmsNs : SchemaNs) + name, value,
                communicationReference == null ? null : new XAttribute("communicationReference", communicationReference.Value),
                new XAttribute(XNamespace.Xmlns + "fftypes", mFfTypesNs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "fms", mFmsNs.NamespaceName));
            TransactionResponse response = value as TransactionResponse;
            if (response != null && response.ErrorInformation != null)
            {
                body.Add(ErrorElement(FdtNs + "CommunicationError", response.ErrorInformation));
            }
            return Document(body);
        }

        private XElement Write(XName name, object value, params object[] head)
        {
            XElement element = new XElement(name, head);
            foreach (PropertyInfo property in Members(value.GetType()))
            {
                object member = property.GetValue(value, null);
                if (member == null)
                {
                    continue;
                }
                if (IsSimple(property.PropertyType))
                {
                    byte[] bytes = member as byte[];
                    element.Add(new XAttribute(AttributeName(property),
                        bytes != null ? BitConverter.ToString(bytes).Replace("-", string.Empty) :
                        member is bool ? ((bool)member ? "true" : "false") : Convert.ToString(member, CultureInfo.InvariantCulture)));
                }
                else
                {
                    IList list = member as IList;
                    element.Add(list == null ? Write(SchemaNs + property.Name, member) :
                        new XElement(SchemaNs + property.Name, list.Cast<object>().Select(item => Write(SchemaNs + item.GetType().Name.Substring(4), item))));
                }
            }
            return element;
        }

        private object Read(string xml)
        {
            XElement body = Body(xml);
            object value = Read(body, ClassOf(body.Name.LocalName));
            Guid reference;
            PropertyInfo property = value.GetType().GetProperty("CommunicationReference");
            if (property != null && Guid.TryParse((string)body.Attribute("communicationReference") ?? (string)body.Attribute(mFfTypesNs + "communicationReference"), out reference))
            {
                property.SetValue(value, reference, null);
            }
            XElement error = body.Element(FdtNs + "CommunicationError");
            if (error != null)
            {
                ((TransactionResponse)value).ErrorInformation = ReadError(error);
            }
            return value;
        }

        private object Read(XElement element, Type type)
        {
            object value = Activator.CreateInstance(type, true);
            foreach (PropertyInfo property in Members(type))
            {
                Type memberType = property.PropertyType;
                if (IsSimple(memberType))
                {
                    string text = (string)element.Attribute(AttributeName(property));
                    if (text != null)
                    {
                        property.SetValue(value,
                            memberType == typeof(byte[]) ? Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray() :
                            memberType.IsEnum ? Enum.Parse(memberType, text) : Convert.ChangeType(text, memberType, CultureInfo.InvariantCulture), null);
                    }
                    continue;
                }
                XElement child = element.Element(SchemaNs + property.Name);
                if (child != null && typeof(IList).IsAssignableFrom(memberType))
                {
                    IList list = (IList)Activator.CreateInstance(memberType);
                    foreach (XElement item in child.Elements())
                    {
                        list.Add(Read(item, memberType.GetGenericArguments()[0]));
                    }
                    property.SetValue(value, list, null);
                }
                else if (child != null)
                {
                    property.SetValue(value, Read(child, memberType), null);
                }
            }
            return value;
        }

        private static Type ClassOf(string name)
        {
            return typeof(FFH1ConnectRequest).Assembly.GetType(typeof(FFH1ConnectRequest).Namespace + ".FFH1" + name, true);
        }

        private static IEnumerable<PropertyInfo> Members(Type type)
        {
            return type.GetProperties().Where(property => property.GetSetMethod() != null && !mBaseMembers.Contains(property.Name));
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(byte[]);
        }

        private static XName AttributeName(PropertyInfo property)
        {
            string name = property.Name;
            if (name == "FmsCommunicationReference")
            {
                return mFfTypesNs + "communicationReference";
            }
            if (name == "ResponseType")
            {
                return mFmsNs + "responseType";
            }
            int upper = 0;
            while (upper < name.Length && char.IsUpper(name[upper]))
            {
                upper++;
            }
            int lower = upper > 1 && upper < name.Length ? upper - 1 : upper;
            return name.Substring(0, lower).ToLowerInvariant() + name.Substring(lower);
        }
    }
}
