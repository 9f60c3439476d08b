// Stand-in for a field device on a bus (the frame's channels lead to it): a loopback device that opens connections
// and ports, answers each transaction with the request's own command or index and data, and reads and writes the
// FDT 1.2 documents of its protocol through the schema transformer of stubs/Fdt.
using System;
using System.Collections.Generic;
using System.Reflection;
using Fdt.Communication;
using Fdt.Transformers;
using Lannovex.Fdt.Communication.FFH1;
using Lannovex.Fdt.Communication.ISA100;

namespace Hosts
{
    /// <summary>
    /// A simulated loopback field device.
    /// </summary>
    public class SimulatedDevice
    {
        private readonly HashSet<Guid> mReferences = new HashSet<Guid>();

        /// <summary>
        /// Creates the device of a protocol.
        /// </summary>
        public SimulatedDevice(string tag, Guid protocolId, string protocolName, FdtCommunicationSchemaTransformer transformer)
        {
            Tag = tag;
            ProtocolId = protocolId;
            ProtocolName = protocolName;
            Transformer = transformer;
        }

        /// <summary>Tag of the device.</summary>
        public string Tag { get; private set; }

        /// <summary>Id of the device's protocol.</summary>
        public Guid ProtocolId { get; private set; }

        /// <summary>Name of the device's protocol.</summary>
        public string ProtocolName { get; private set; }

        /// <summary>The FDT 1.2 documents of the device's protocol.</summary>
        public FdtCommunicationSchemaTransformer Transformer { get; private set; }

        /// <summary>Number of connect requests the device has answered.</summary>
        public int ConnectCount { get; private set; }

        /// <summary>Number of disconnect requests the device has answered.</summary>
        public int DisconnectCount { get; private set; }

        /// <summary>
        /// Opens a connection; the response carries the request's addresses and a new reference.
        /// </summary>
        public ConnectResponse Connect(ConnectRequest request)
        {
            ConnectResponse response = (ConnectResponse)Answer(request, "ConnectRequest", "ConnectResponse");
            response.CommunicationReference = Open();
            ConnectCount++;
            return response;
        }

        /// <summary>
        /// Closes a connection.
        /// </summary>
        public DisconnectResponse Disconnect(DisconnectRequest request)
        {
            Close(request.CommunicationReference);
            DisconnectCount++;
            return (DisconnectResponse)Answer(request, "DisconnectRequest", "DisconnectResponse");
        }

        /// <summary>
        /// Answers a transaction on a connection with the request's values; an FMS initiate or a port connect opens a new
        /// reference.
        /// </summary>
        public TransactionResponse Transact(TransactionRequest request, Guid communicationReference)
        {
            TransactionResponse response = Transformer.CreateEmptyTransactionResponse(request);
            Copy(request, response);
            response.CommunicationReference = communicationReference;
            if (!IsOpen(communicationReference))
            {
                response.ErrorInformation = new CommunicationError
                {
                    Error = CommunicationErrors.InvalidCommunicationReference,
                    ErrorDescriptor = "Unknown communication reference " + communicationReference,
                    DtmSystemGuiLabel = ProtocolName
                };
            }
            else if (response is FFH1FmsInitiateResponse)
            {
                ((FFH1FmsInitiateResponse)response).FmsCommunicationReference = Open().ToString();
            }
            else if (response is ISA100ConnectPortResponse)
            {
                ((ISA100ConnectPortResponse)response).PortCommunicationReference = Open();
            }
            else if (request is ISA100DisconnectPortRequest)
            {
                Close(((ISA100DisconnectPortRequest)request).PortCommunicationReference);
            }
            return response;
        }

        /// <summary>
        /// Closes a connection the frame aborts.
        /// </summary>
        public void Abort(Guid communicationReference)
        {
            lock (mReferences)
            {
                mReferences.Remove(communicationReference);
            }
        }

        /// <summary>
        /// The device drops all its connections and ports (as when it is unplugged) and returns their references.
        /// </summary>
        public List<Guid> AbortAll()
        {
            lock (mReferences)
            {
                List<Guid> references = new List<Guid>(mReferences);
                mReferences.Clear();
                return references;
            }
        }

        /// <summary>
        /// Answers an FDT 1.2 ConnectRequest document.
        /// </summary>
        public string ConnectXml(string request)
        {
            return AnswerXml(() => Transformer.CreateConnectResponseXml(Connect(Transformer.CreateConnectRequestFromXml(request, string.Empty, Guid.Empty.ToString(), new List<Guid> { ProtocolId }))));
        }

        /// <summary>
        /// Answers an FDT 1.2 DisconnectRequest document.
        /// </summary>
        public string DisconnectXml(string request)
        {
            return AnswerXml(() => Transformer.CreateDisconnectResponseXml(Disconnect(Transformer.CreateDisconnectRequestFromXml(request))));
        }

        /// <summary>
        /// Answers an FDT 1.2 TransactionRequest document.
        /// </summary>
        public string TransactXml(string request)
        {
            return AnswerXml(() =>
            {
                TransactionRequest transaction = Transformer.CreateTransactionRequestFromXml(request);
                TransactionResponse response = Transact(transaction, transaction.CommunicationReference);
                return response.ErrorInformation != null ? Transformer.CreateCommunicationErrorXml(response.ErrorInformation) : Transformer.CreateTransactionResponseXml(response);
            });
        }

        /// <summary>
        /// Returns the FDT 1.2 DTMProtocols document of the device's protocol.
        /// </summary>
        public string SupportedProtocolsXml()
        {
            return string.Format("<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:DTMProtocolsSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"><fdt:BusCategories><fdt:BusCategory busCategory=\"{0}\" busCategoryName=\"{1}\"><fdt:CommunicationTypeEntry communicationType=\"required\"/></fdt:BusCategory></fdt:BusCategories></FDT>",
                ProtocolId.ToString().ToUpper(), ProtocolName);
        }

        private string AnswerXml(Func<string> answer)
        {
            try
            {
                return answer();
            }
            catch (Exception e)
            {
                return Transformer.CreateCommunicationErrorXml(new CommunicationError
                {
                    Error = e is InvalidOperationException ? CommunicationErrors.InvalidCommunicationReference : CommunicationErrors.Undefined,
                    ErrorDescriptor = e.Message,
                    DtmSystemGuiLabel = ProtocolName
                });
            }
        }

        private Guid Open()
        {
            Guid reference = Guid.NewGuid();
            lock (mReferences)
            {
                mReferences.Add(reference);
            }
            return reference;
        }

        /// <summary>
        /// Tells whether a connection or port is open.
        /// </summary>
        public bool IsOpen(Guid reference)
        {
            lock (mReferences)
            {
                return mReferences.Contains(reference);
            }
        }

        private void Close(Guid reference)
        {
            lock (mReferences)
            {
                if (!mReferences.Remove(reference))
                {
                    throw new InvalidOperationException("Unknown communication reference " + reference);
                }
            }
        }

        private static object Answer(object request, string requestName, string responseName)
        {
            Type type = request.GetType();
            object response = Activator.CreateInstance(type.Assembly.GetType(type.FullName.Replace(requestName, responseName)));
            Copy(request, response);
            return response;
        }

        private static void Copy(object from, object to)
        {
            foreach (PropertyInfo source in from.GetType().GetProperties())
            {
                PropertyInfo target = to.GetType().GetProperty(source.Name);
                if (target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(source.PropertyType))
                {
                    target.SetValue(to, source.GetValue(from));
                }
            }
        }
    }
}
