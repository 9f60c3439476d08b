/*
 * Turns FDT 1.x communication callbacks into .NET events. Abort notifications fan out
 * asynchronously to each subscriber. Connect, disconnect and transaction responses are raised
 * synchronously with their invoke id and response text, between a start log entry and an end log
 * entry.
 */
using System;

using Jigfdt.Fdt100;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    public class Fdt1CommunicationEvents : IFdtCommunicationEvents
    {
        private const string CLASS_NAME = "Fdt1CommunicationEvents";

        #region IFdtCommunicationEvents Members

        public event AbortEvent Aborted;
        public event ResponseEvent ConnectResponseReceived;
        public event ResponseEvent DisconnectResponseReceived;
        public event ResponseEvent TransactionResponseReceived;

        /// <summary>
        /// Each subscriber is started separately with BeginInvoke, so this method returns without
        /// waiting and a slow handler does not hold up the others. EndInvoke is never called, so
        /// exceptions thrown by handlers do not reach the caller.
        /// </summary>
        public void OnAbort(string communicationReference)
        {
            if (Aborted != null)
            {
                foreach (AbortEvent aborted in Aborted.GetInvocationList())
                {
                    aborted.BeginInvoke(communicationReference, null, null);
                }
            }
        }

        /// <summary>
        /// Handlers run on the caller's thread in subscription order; an exception from one of them
        /// stops the later handlers and skips the end log.
        /// </summary>
        public void OnConnectResponse(string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.General, String.Format("Function started: InvokeId = {0}; Response = {1}", invokeId, response), CLASS_NAME, "OnConnectResponse()");
            if (ConnectResponseReceived != null)
            {
                ConnectResponseReceived(invokeId, response);
            }
            Logger.LogInternalMessage(InternalLogCategory.General, "Function ended", CLASS_NAME, "OnConnectResponse()");
        }

        public void OnDisconnectResponse(string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.General, String.Format("Function started: InvokeId = {0}; Response = {1}", invokeId, response), CLASS_NAME, "OnDisconnectResponse()");
            if (DisconnectResponseReceived != null)
            {
                DisconnectResponseReceived(invokeId, response);
            }
            Logger.LogInternalMessage(InternalLogCategory.General, "Function ended", CLASS_NAME, "OnDisconnectResponse()");
        }
        public void OnTransactionResponse(string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.General, String.Format("Function started: InvokeId = {0}; Response = {1}", invokeId, response), CLASS_NAME, "OnTransactionResponse()");
            if (TransactionResponseReceived != null)
            {
                TransactionResponseReceived(invokeId, response);
            }
            Logger.LogInternalMessage(InternalLogCategory.General, "Function ended", CLASS_NAME, "OnTransactionResponse()");
        }
        #endregion

    }
}
