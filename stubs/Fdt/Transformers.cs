// Stand-in for the FDT 2.0 schema transformers (namespace Fdt.Transformers): they turn FDT 2.0 communication objects
// into the FDT 1.2 XML documents and back. One subclass per protocol family holds the protocol's documents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Fdt.Communication;

namespace Fdt.Transformers
{
    /// <summary>
    /// Turns FDT 2.0 communication objects into FDT 1.2 XML documents and back.
    /// </summary>
    public abstract class FdtCommunicationSchemaTransformer
    {
        /// <summary>
        /// Namespace of the FDT 1.2 data types (prefix fdt).
        /// </summary>
        protected static readonly XNamespace FdtNs = "x-schema:FDTDataTypesSchema.xml";

        /// <summary>
        /// Kind of an FDT 1.2 transaction answer.
        /// </summary>
        public enum TypeOfTransactionResponse
        {
            Error,
            Response
        }

        private static readonly Dictionary<CommunicationErrors, string> mErrorNames = new Dictionary<CommunicationErrors, string>
        {
            { CommunicationErrors.Undefined, "unknownError" },
            { CommunicationErrors.RequestCanceled, "abort" },
            { CommunicationErrors.RequestTimeOut, "timeout" },
            { CommunicationErrors.DataTypeMismatch, "notSupportedFeature" },
            { CommunicationErrors.InternalError, "dtmSpecific" },
            { CommunicationErrors.InvalidCommunicationReference, "invalidCommunicationReference" },
            { CommunicationErrors.ConnectionFailed, "noConnection" }
        };

        /// <summary>
        /// Namespace of the protocol's communication schema (the default namespace of its documents).
        /// </summary>
        protected abstract XNamespace SchemaNs { get; }

        /// <summary>
        /// Tells whether an FDT 1.2 answer is a communication error.
        /// </summary>
        public TypeOfTransactionResponse GetTypeOfTransactionResponse(string xml)
        {
            return Body(xml).Name == FdtNs + "CommunicationError" ? TypeOfTransactionResponse.Error : TypeOfTransactionResponse.Response;
        }

        /// <summary>
        /// Writes a communication error as an FDT 1.2 document.
        /// </summary>
        public string CreateCommunicationErrorXml(CommunicationError error)
        {
            return Document(ErrorElement(FdtNs + "CommunicationError", error));
        }

        /// <summary>
        /// Reads a communication error from an FDT 1.2 document.
        /// </summary>
        public CommunicationError CreateCommunicationErrorFromXml(string xml)
        {
            return ReadError(Body(xml));
        }

        /// <summary>Writes a connect request as an FDT 1.2 document.</summary>
        public abstract string CreateConnectRequestXml(ConnectRequest request);

        /// <summary>Reads a connect request from an FDT 1.2 document.</summary>
        public abstract ConnectRequest CreateConnectRequestFromXml(string xml, string parameters, string dtmSystemTag, List<Guid> protocolIds);

        /// <summary>Writes a connect response as an FDT 1.2 document.</summary>
        public abstract string CreateConnectResponseXml(ConnectResponse response);

        /// <summary>Reads a connect response from an FDT 1.2 document.</summary>
        public abstract ConnectResponse CreateConnectResponseFromXml(string xml);

        /// <summary>Writes a disconnect request as an FDT 1.2 document.</summary>
        public abstract string CreateDisconnectRequestXml(DisconnectRequest request);

        /// <summary>Reads a disconnect request from an FDT 1.2 document.</summary>
        public abstract DisconnectRequest CreateDisconnectRequestFromXml(string xml);

        /// <summary>Writes a disconnect response as an FDT 1.2 document.</summary>
        public abstract string CreateDisconnectResponseXml(DisconnectResponse response);

        /// <summary>Reads a disconnect response from an FDT 1.2 document.</summary>
        public abstract DisconnectResponse CreateDisconnectResponseFromXml(string xml);

        /// <summary>Writes a transaction request for a connection as an FDT 1.2 document.</summary>
        public abstract string CreateTransactionRequestXml(TransactionRequest request, Guid communicationReference);

        /// <summary>Reads a transaction request from an FDT 1.2 document.</summary>
        public abstract TransactionRequest CreateTransactionRequestFromXml(string xml);

        /// <summary>Writes a transaction response as an FDT 1.2 document.</summary>
        public abstract string CreateTransactionResponseXml(TransactionResponse response);

        /// <summary>Reads a transaction response from an FDT 1.2 document.</summary>
        public abstract TransactionResponse CreateTransactionResponseFromXml(string xml);

        /// <summary>Creates the empty response that answers a request.</summary>
        public abstract TransactionResponse CreateEmptyTransactionResponse(TransactionRequest request);

        /// <summary>
        /// Wraps a body element in the protocol's FDT 1.2 document.
        /// </summary>
        protected string Document(XElement body)
        {
            XElement root = new XElement(SchemaNs + "FDT",
                new XAttribute("xmlns", SchemaNs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "fdt", FdtNs.NamespaceName),
                body);
            return "<?xml version=\"1.0\"?>" + root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Returns the body element of an FDT 1.2 document.
        /// </summary>
        protected static XElement Body(string xml)
        {
            return XDocument.Parse(xml).Root.Elements().First();
        }

        /// <summary>
        /// Writes a communication error as an element of the given name.
        /// </summary>
        protected static XElement ErrorElement(XName name, CommunicationError error)
        {
            XElement element = new XElement(name,
                new XAttribute("communicationError", mErrorNames[error.Error]),
                new XAttribute("tag", error.DtmSystemGuiLabel ?? string.Empty),
                new XAttribute("errorCode", error.ErrorCode ?? string.Empty),
                new XAttribute("descriptor", error.ErrorDescriptor ?? string.Empty));
            if (error.InnerError != null)
            {
                element.Add(ErrorElement(name, error.InnerError));
            }
            return element;
        }

        /// <summary>
        /// Reads a communication error from its element.
        /// </summary>
        protected static CommunicationError ReadError(XElement element)
        {
            string name = (string)element.Attribute("communicationError");
            XElement inner = element.Elements(element.Name).FirstOrDefault();
            return new CommunicationError
            {
                Error = mErrorNames.FirstOrDefault(pair => pair.Value == name).Key,
                DtmSystemGuiLabel = (string)element.Attribute("tag"),
                ErrorCode = (string)element.Attribute("errorCode"),
                ErrorDescriptor = (string)element.Attribute("descriptor"),
                InnerError = inner == null ? null : ReadError(inner)
            };
        }
    }

    /// <summary>
    /// Reads the protocols of an FDT 1.2 DTMProtocols document.
    /// </summary>
    public class BasicDtmProtocolsSchemaTransformer
    {
        private static readonly XNamespace FdtNs = "x-schema:FDTDataTypesSchema.xml";

        /// <summary>
        /// Returns the bus categories of an FDT 1.2 document holding fdt:BusCategory elements.
        /// </summary>
        public FdtList<BusCategory> CreateBusCategoriesFromXml(string xml)
        {
            return new FdtList<BusCategory>(XDocument.Parse(xml).Descendants(FdtNs + "BusCategory").Select(category => new BusCategory(
                new Guid((string)category.Attribute("busCategory")),
                (string)category.Attribute("busCategoryName"),
                category.Elements(FdtNs + "CommunicationTypeEntry").Any(entry => (string)entry.Attribute("communicationType") == "required")
                    ? CommunicationTypes.Required : CommunicationTypes.Supported)));
        }
    }
}
