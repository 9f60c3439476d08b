// Stand-in for the remote communication services the frame hands in (FA.ServiceClients.ICommunicationServices), in
// front of a simulated device: pass-through requests carry FDT 1.2 documents; the device's answer comes back on another
// thread, wrapped in the matching pass-through response, for the device tag and invoke id of the request (of each
// transaction of a list); an error document comes back on ErrorResponseReceived.
using System;
using System.Collections.Generic;
using FA;
using FA.ServiceClients;
using Fdt.Communication;
using Fdt.Transformers;

namespace Hosts
{
    /// <summary>
    /// Remote communication services to a simulated device.
    /// </summary>
    public class RemoteCommunicationServices : ICommunicationServices
    {
        /// <summary>
        /// Creates the services in front of a device.
        /// </summary>
        public RemoteCommunicationServices(SimulatedDevice device)
        {
            Device = device;
        }

        /// <summary>Answers to connect requests.</summary>
        public event ConnectResponseEvent ConnectResponseReceived;

        /// <summary>Answers to disconnect requests.</summary>
        public event DisconnectResponseEvent DisconnectResponseReceived;

        /// <summary>Answers to transaction requests.</summary>
        public event TransactionResponseEvent TransactionResponseReceived;

        /// <summary>Errors answering requests.</summary>
        public event ErrorResponseEvent ErrorResponseReceived;

        /// <summary>The device behind the services.</summary>
        public SimulatedDevice Device { get; private set; }

        /// <summary>Sends a pass-through connect request.</summary>
        public bool ConnectRequest(string uniqueDeviceTag, string invokeId, FAConnectRequest request, FAAbortCallback abortCallback)
        {
            string frame = ((FAFdtPassThroughConnectRequest)request).FieldbusFrame;
            Async.Later(() =>
            {
                string answer = Device.ConnectXml(frame);
                if (!IsError(uniqueDeviceTag, invokeId, answer, ErrorReceivedFrom.Connect) && ConnectResponseReceived != null)
                {
                    ConnectResponseReceived(uniqueDeviceTag, invokeId, new FAFdtPassThroughConnectResponse(answer) { CommunicationReference = Device.Transformer.CreateConnectResponseFromXml(answer).CommunicationReference });
                }
            });
            return true;
        }

        /// <summary>Sends a pass-through disconnect request.</summary>
        public bool DisconnectRequest(string uniqueDeviceTag, string invokeId, FADisconnectRequest request)
        {
            string frame = ((FAFdtPassThroughDisconnectRequest)request).FieldbusFrame;
            Async.Later(() =>
            {
                string answer = Device.DisconnectXml(frame);
                if (!IsError(uniqueDeviceTag, invokeId, answer, ErrorReceivedFrom.Disconnect) && DisconnectResponseReceived != null)
                {
                    DisconnectResponseReceived(uniqueDeviceTag, invokeId, new FAFdtPassThroughDisconnectResponse(answer));
                }
            });
            return true;
        }

        /// <summary>Sends pass-through transaction requests on a connection; each is answered on its own, under its id.</summary>
        public bool TransactionRequest(string uniqueDeviceTag, string invokeId, List<TransactionRequest> requests, Guid communicationReference)
        {
            TransactionRequest[] transactions = requests.ToArray();
            Async.Later(() =>
            {
                foreach (TransactionRequest transaction in transactions)
                {
                    string answer = Device.TransactXml(((FAFdtPassThroughTransactionRequest)transaction).FieldbusFrame);
                    if (!IsError(uniqueDeviceTag, transaction.Id, answer, ErrorReceivedFrom.Transaction) && TransactionResponseReceived != null)
                    {
                        TransactionResponseReceived(uniqueDeviceTag, transaction.Id, new List<TransactionResponse> { new FAFdtPassThroughTransactionResponse(answer, transaction.Id) });
                    }
                }
            });
            return true;
        }

        /// <summary>Returns the protocol of the device.</summary>
        public List<FABusCategory> GetSupportedProtocols(string uniqueDeviceTag)
        {
            return new List<FABusCategory> { new FABusCategory(Device.ProtocolId, Device.ProtocolName, FABusCategory.FACategoryType.Required) };
        }

        /// <summary>Aborts a connection.</summary>
        public void Abort(string uniqueDeviceTag, FAAbortRequest request)
        {
            Device.Abort(new Guid(request.CommunicationReference));
        }

        private bool IsError(string uniqueDeviceTag, string invokeId, string answer, ErrorReceivedFrom receivedFrom)
        {
            if (Device.Transformer.GetTypeOfTransactionResponse(answer) != FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Error)
            {
                return false;
            }
            CommunicationError error = Device.Transformer.CreateCommunicationErrorFromXml(answer);
            if (ErrorResponseReceived != null)
            {
                ErrorResponseReceived(uniqueDeviceTag, invokeId, new FAOperationStatusInfo { Error = new FAOperationError { ErrorCode = (int)error.Error, Description = error.ErrorDescriptor } }, receivedFrom);
            }
            return true;
        }
    }
}
