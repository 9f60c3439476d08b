/*
 * Sends one transaction request over the FDT communication channel and completes when the
 * transaction response with the same invoke id comes back or the send fails. Execute starts the
 * request timer, subscribes OnResponseReceived to TransactionResponseReceived and calls
 * TransactionRequest. Whichever path finishes then detaches, stops the timer, stores Response,
 * raises the completion handler and signals mWaitHandle. GetRequestTimeout allows half the
 * inherited timeout.
 */
using System;
using FA.CommonUtil.Utility;

namespace FA.FdtFacilitation.ProxyManagement
{
    internal class Fdt1TransactionRequestHandler : Fdt1RequestHandler
    {
        public Fdt1TransactionRequestHandler(string blKey, string uniqueDeviceTag, IFAFdtCommunication fdt1CommChannel, string invokeId, string request, string protocolId)
                    : base(blKey, uniqueDeviceTag, fdt1CommChannel, invokeId, request, protocolId)
        {
        }

        public override void Execute()
        {
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Function started"), CLASS_NAME, "Execute()");
            // A cancelled request exits with no timer started, no subscription and no signal.
            if (IsCancelTriggered)
            {
                return;
            }

            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Sending transaction request. RequestId: {0}; FieldbusFrame: {1}", InvokeId, Request), CLASS_NAME, "Execute()");
            InitRequestTimer();
            try
            {
                // Subscribing first lets a response raised during or right after
                // TransactionRequest reach this handler. A subscription error is logged and the
                // send still happens.
                Fdt1CommChannel.TransactionResponseReceived += new ResponseEvent(OnResponseReceived);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), CLASS_NAME, "Execute()");
            }

            // Left false if TransactionRequest throws, so both an exception and a false result
            // lead into the failure branch.
            bool blnSendRequestResult = false;
            try
            {
                blnSendRequestResult = Fdt1CommChannel.TransactionRequest(BLKey, InvokeId, Request);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), CLASS_NAME, "Execute()");
                // The exception message set here is preserved by the ?? below.
                Response = GenerateCommunicationError(Fdt1RequestHandler.CommErrType.unknownError, ex.Message);
            }
            if (!blnSendRequestResult)
            {
                try
                {
                    // A new delegate for the same method and instance equals the subscribed one,
                    // so this removes it.
                    Fdt1CommChannel.TransactionResponseReceived -= new ResponseEvent(OnResponseReceived);
                }
                catch (Exception ex)
                {
                    Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), CLASS_NAME, "OnResponseReceived()");
                }

                UninitRequestTimer();
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Sending transaction request failed."), CLASS_NAME, "Execute()");
                // Example: after an exception Response already holds that error and is kept. After
                // a false return it is null and the generic transaction-failure error is used.
                Response = Response ?? GenerateCommunicationError(Fdt1RequestHandler.CommErrType.unknownError, "Sending transaction request failed.");
                OnResponseReceivedEventHandler();
                // Signalled only after Response and the completion handler are done.
                mWaitHandle.Set();
            }

            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Function ended"), CLASS_NAME, "Execute()");
        }

        public override void OnResponseReceived(string invokeId, string response)
        {
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Response received with \nRequestInvokeId : {0} \nInvokeId : {1} \nResponse : {2}", InvokeId, invokeId, response), CLASS_NAME, "OnResponseReceived()");
            // All subscribed handlers see every transaction response, so one with a different
            // invoke id (case ignored) is skipped here.
            if (!StringUtility.IsEqualStringNoCase(InvokeId, invokeId))
            {
                return;
            }

            try
            {
                Fdt1CommChannel.TransactionResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), CLASS_NAME, "OnResponseReceived()");
            }

            // Timer stop, storing the response and signalling follow the same order as the
            // send-failure path.
            UninitRequestTimer();
            Response = response;
            OnResponseReceivedEventHandler();
            mWaitHandle.Set();
        }
        protected override int GetRequestTimeout()
        {
            int intTimeout = base.GetRequestTimeout();
            // Integer division halves the inherited timeout, e.g. 7 becomes 3.
            return intTimeout / 2;
        }

        protected override void UnsubsribeResponseEvent()
        {
            try
            {
                // Detaches from TransactionResponseReceived. A failure is logged, not thrown.
                Fdt1CommChannel.TransactionResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), CLASS_NAME, "UnsubsribeResponseEvent()");
            }
        }
    }
}
