/*
 * Sends one disconnect request through an FDT 1.0 channel agent and completes the pending async
 * result when the matching reply arrives. The constructor turns any disconnect request into a
 * pass-through request. A request of another type is converted into an XML fieldbus frame by a
 * conversion helper, and the handler records that it did so. Execute subscribes to the agent's
 * disconnect-response event, makes a fresh invoke id and sends the frame; on failure it reports
 * through HandleException and drops the subscription. OnResponseReceived filters by invoke id,
 * unsubscribes, and parses the XML reply back only when the request had been converted.
 */
using System;
using Fdt;
using FA;
using FA.CommonUtil;
using Jigfdt.Fdt100;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    class FAProxyDisconnectRequestHandler : ProxyRequestHandler
    {
        /// <summary>
        /// The request that is actually sent. It is null when conversion failed, and Execute then
        /// reports an unsupported request type instead of sending.
        /// </summary>
        protected FAFdtPassThroughDisconnectRequest mRequest;
        protected ProgressCallback mProgressCallback;

        // Helper class to convert CS XML V2 communication services type requests to Fdt Xml V1 communication 
        // services requests.
        private CommServiceTypeConversionHelper mConversionHelper;

        // True if the given request was not a FAFdtPassThroughDisconnectRequest and had to be converted;
        // false if the given request was already a FAFdtPassThroughDisconnectRequest.
        private bool mIsConvertedRequest;
        /// <summary>
        /// Generated anew on each Execute call. OnResponseReceived compares it with the incoming
        /// invoke id, so replies raised on the same agent event for other requests are ignored.
        /// </summary>
        protected String mInvokeId;
        public FAProxyDisconnectRequestHandler(string blKey, FADisconnectRequest request, ProgressCallback progress, Fdt1ChannelAgent channelAgent)
            : base(blKey, channelAgent)
        {
            if (request is FAFdtPassThroughDisconnectRequest)
            {
                this.mRequest = request as FAFdtPassThroughDisconnectRequest;
                mIsConvertedRequest = false;
            }
            else
            {
                mConversionHelper = new CommServiceTypeConversionHelper();
                // Selects the transformer for the agent's protocol id; the conversion and the
                // reply parsing later reach it through mConversionHelper.Transformer.
                mConversionHelper.GetTransformer(new Guid(Fdt1ChannelAgent.ProtocolInfo.ProtocolId));
                Logger.LogInternalMessage(
                    InternalLogCategory.INFO,
                    String.Format("Request is not FAFdtPassThroughDisconnectRequest"),
                    "FAProxyDisconnectRequestHandler",
                    "FAProxyDisconnectRequestHandler()");
                // Set even when conversion fails. In that case mRequest is null and Execute stops
                // before anything is sent, so this flag is never consulted.
                mIsConvertedRequest = true;
                this.mRequest = ConvertToPassThroughDisconnectRequest(request);
            }
            this.mProgressCallback = progress;
        }

        /// <summary>
        /// Converts the request to an FDT DisconnectRequest, serializes it to XML as the fieldbus
        /// frame, and copies AbortPendingTransactions, UniqueDeviceTag and CommunicationReference
        /// unchanged; any exception during this is logged and turns into a null result.
        /// </summary>
        private FAFdtPassThroughDisconnectRequest ConvertToPassThroughDisconnectRequest(FADisconnectRequest request)
        {
            FAFdtPassThroughDisconnectRequest retVal = null;
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAProxyDisconnectRequestHandler",
                "ConvertToPassThroughDisconnectRequest()");

            try
            {
                Fdt.Communication.DisconnectRequest fdtDisconnectRequest = mConversionHelper.ConvertDisconnectRequestToFdt(request);
                retVal = new FAFdtPassThroughDisconnectRequest();

                String xmlRequest = String.Empty;
                // If the converted request or the transformer is null, FieldbusFrame stays
                // String.Empty, yet the request is still returned and later sent with that frame.
                if (fdtDisconnectRequest != null && mConversionHelper.Transformer != null)
                {
                    xmlRequest = mConversionHelper.Transformer.CreateDisconnectRequestXml(fdtDisconnectRequest);
                }
                retVal.AbortPendingTransactions = request.AbortPendingTransactions;
                retVal.FieldbusFrame = xmlRequest;
                retVal.UniqueDeviceTag = request.UniqueDeviceTag;
                retVal.CommunicationReference = request.CommunicationReference;
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.ERROR,
                    String.Format("Error converting FADisconnectRequest to PassThrough request: {0} on {1}:{2} -- {3}",
                    e.GetType().Name, e.Source, e.TargetSite, e.Message),
                    "FAProxyDisconnectRequestHandler",
                    "ConvertToPassThroughDisconnectRequest()");
                // Null tells Execute that conversion failed.
                retVal = null;
            }
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function Ended"),
                "FAProxyDisconnectRequestHandler",
                "ConvertToPassThroughDisconnectRequest()");

            return retVal;
        }

        public override void Execute()
        {
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAProxyDisconnectRequestHandler",
                "Execute()");

            Boolean isDisconnectRequested = false;
            // A missing request fails the async result through HandleException without subscribing
            // or sending anything.
            if (mRequest == null)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.ERROR,
                    String.Format("Null reference: Disconnect request type not supported."),
                    "FAProxyDisconnectRequestHandler",
                    "Execute()");
                HandleException(new FdtOperationFailedException("Null reference: Disconnect request type not supported."));
                return;
            }

            try
            {
                try
                {
                    // Subscribing before the send means a reply raised while DisconnectRequest is
                    // still running is not missed.
                    Fdt1ChannelAgent.DisconnectResponseReceived += new ResponseEvent(OnResponseReceived);
                }
                catch (Exception eventException)
                {
                    // A subscription failure is only logged; the send still goes ahead.
                    Logger.LogInternalMessage(
                        InternalLogCategory.ERROR,
                        String.Format("Event subscription error: {0} on {1}:{2} -- {3}",
                        eventException.GetType().Name, eventException.Source, eventException.TargetSite, eventException.Message),
                        "FAProxyDisconnectRequestHandler",
                        "Execute()");
                }

                mInvokeId = Guid.NewGuid().ToString();
                // The returned flag says whether the agent accepted the request; the actual reply
                // arrives later through OnResponseReceived.
                isDisconnectRequested = Fdt1ChannelAgent.DisconnectRequest(this.mBLKey, mInvokeId, mRequest.FieldbusFrame);
            }
            catch (Exception exception)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.ERROR,
                    String.Format("Communication channel throws an exception while sending disconnect request: {0} on {1}:{2} -- {3}",
                    exception.GetType().Name, exception.Source, exception.TargetSite, exception.Message),
                    "FAProxyDisconnectRequestHandler",
                    "Execute()");
                HandleException(new FdtOperationFailedException("Communication channel throws an exception while sending disconnect request.", exception));
                // Removing a newly built delegate works because delegate equality compares target
                // and method, so this drops the subscription added before the send.
                Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
                return;
            }

            // A false return means no reply is expected, so the async result is failed here and
            // the subscription is released to keep the agent from calling back into this handler.
            if (isDisconnectRequested == false)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.INFO,
                    String.Format("Sending disconnect request failed: Request: {0}", mRequest.FieldbusFrame),
                    "FAProxyDisconnectRequestHandler",
                    "Execute()");
                HandleException(new FdtOperationFailedException("Sending disconnect request failed."));
                Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
        }

        public void OnResponseReceived(string invokeId, string response)
        {
            // The event is raised for every disconnect reply on the agent; only the reply carrying
            // this handler's invoke id is processed.
            if (mInvokeId != invokeId) return;
            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started"),
                "FAProxyDisconnectRequestHandler",
                "OnResponseReceived()");

            try
            {
                // Unsubscribing first keeps a later reply from reaching this handler again after
                // it has completed.
                Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
            catch (Exception exception)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.ERROR,
                    String.Format("Event unsubscription error: {0} on {1}:{2} -- {3}",
                    exception.GetType().Name, exception.Source, exception.TargetSite, exception.Message),
                    "FAProxyDisconnectRequestHandler",
                    "OnResponseReceived()");
            }

            FADisconnectResponse disconnectResponse;
            // Only converted requests expect a reply that must be parsed from XML; pass-through
            // callers receive the raw reply string wrapped as is.
            if (mIsConvertedRequest)
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.INFO,
                    String.Format("Converting xml connect response to FADisconnectResponse"),
                    "FAProxyDisconnectRequestHandler",
                    "OnResponseReceived()");
                try
                {
                    Fdt.Communication.DisconnectResponse fdtDisconnectResponse = mConversionHelper.Transformer.CreateDisconnectResponseFromXml(response);
                    disconnectResponse = mConversionHelper.ConvertDisconnectResponseToCS(fdtDisconnectResponse, null);
                }
                catch (Exception exception)
                {
                    // On a parse or conversion failure the async result is failed instead, and
                    // Complete is never reached.
                    HandleException(new FdtOperationFailedException(String.Format("Error converting disconnect response: {0}", response), exception));
                    return;
                }
            }
            else
            {
                disconnectResponse = new FAFdtPassThroughDisconnectResponse(response);
            }

            (mAsyncResult as AsyncResult<object>).Complete(disconnectResponse);

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function ended"),
                "FAProxyDisconnectRequestHandler",
                "OnResponseReceived()");
        }
    }

}
