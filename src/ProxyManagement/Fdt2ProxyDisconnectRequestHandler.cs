/*
 * Sends a disconnect on behalf of an FDT 2.0 caller over an FDT 1.2 channel and completes the
 * caller's async result with the reply. Execute checks its inputs, subscribes OnResponseReceived
 * to the agent's DisconnectResponseReceived event, tags the request with a new invoke id, converts
 * the request to FDT 1.2 XML through the transformer and sends it with the BL key.
 * OnResponseReceived picks out the reply carrying that invoke id, unsubscribes, converts the XML
 * back into a DisconnectResponse and completes mAsyncResult. Failures are passed to
 * HandleException as FdtOperationFailedException instead of being thrown to the caller.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Transformers;
using FA.CommonUtil;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    internal class Fdt2ProxyDisconnectRequestHandler : 
        ProxyRequestHandler
    {
        private const string ClassName = "Fdt2ProxyDisconnectRequestHandler";

        /// <summary>
        /// The FDT 2.0 request to convert; a null value makes Execute fail at once.
        /// </summary>
        protected DisconnectRequest mRequest;
		protected ProgressCallback mProgressCallback;
		/// <summary>
		/// Set by Execute to a new GUID string and compared in OnResponseReceived to pick out this
		/// handler's reply.
		/// </summary>
		protected String mInvokeId;
		/// <summary>
		/// Converts the request into FDT 1.2 XML and the reply back into FDT 2.0; a null value
		/// makes Execute fail before anything is sent.
		/// </summary>
		protected FdtCommunicationSchemaTransformer mTransformer;

        public Fdt2ProxyDisconnectRequestHandler(
			String blKey,
			DisconnectRequest request,
			ProgressCallback progress,
			Fdt1ChannelAgent channelAgent,
			FdtCommunicationSchemaTransformer transformer) :
			base(blKey, channelAgent)
		{
            this.mRequest = request;
			this.mProgressCallback = progress;
			this.mTransformer = transformer;
		}
        
        public override void Execute()
        {
			Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Info,
				string.Format("Function started"),
				ClassName, "Execute()");

            bool bDisconnectSendResult = false;
			string sRequest = String.Empty;

			if (null == mRequest)
			{
				Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
					string.Format("Null reference: Disconnect request type not supported."),
					ClassName, "Execute()");

				HandleException(new FdtOperationFailedException("Null reference: Disconnect request type not supported."));

				return;
			}

			if (null == mTransformer)
			{
				Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
					string.Format("Null reference: FDT transformer is null."),
					ClassName, "Execute()");

				HandleException(new FdtOperationFailedException("Null reference: FDT transformer is null."));

				return;
			}

			try
			{
				try
				{
					// The subscription is made before the request is sent, so a reply raised
					// during DisconnectRequest can still reach this handler. If subscribing fails,
					// the error is only logged and sending goes on.
					Fdt1ChannelAgent.DisconnectResponseReceived += new ResponseEvent(OnResponseReceived);
				}
				catch (Exception ex)
				{
					Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
						string.Format("Event subscription error: {0} on {1}:{2} -- {3}",
						ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
						ClassName, "Execute()");
				}

				// A new GUID on every call keeps this request's reply apart from replies to other
				// requests raised on the same event.
				mInvokeId = Guid.NewGuid().ToString();
				
				try
				{                    
                    // Convert fdt 2.0 request to fdt 1.2 request.
                    sRequest = mTransformer.CreateDisconnectRequestXml(mRequest);
				}
                catch (Exception ex)
                {
					Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
						string.Format("Error converting the disconnect request to FDT 1.2 request: {0} on {1}:{2} -- {3}",
						ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
						ClassName, "Execute()");

					HandleException(new FdtOperationFailedException("Error converting the disconnect request to FDT 1.2 request", ex));
					// A new delegate built from the same instance and method is equal to the
					// subscribed one, so this removes the earlier subscription.
					Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
					return;
                }

				// A false return means the agent did not send the request; a thrown exception is
				// caught by the outer handler.
				bDisconnectSendResult = Fdt1ChannelAgent.DisconnectRequest(mBLKey, mInvokeId, sRequest);
            }
            catch (Exception ex)
			{
				Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
					string.Format("Communication channel throws an exception while sending disconnect request: {0} on {1}:{2} -- {3}",
					ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
					ClassName, "Execute()");

				HandleException(new FdtOperationFailedException("Communication channel throws an exception while sending disconnect request.", ex));
				Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
				return;
            }

			// When sending fails, no reply can arrive, so the handler unsubscribes. It does not
			// return here and ends with the normal end-of-function log.
			if (false == bDisconnectSendResult)
			{
				Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Info,
					string.Format("Sending disconnect request failed: Request: {0}", sRequest),
					ClassName, "Execute()");

				HandleException(new FdtOperationFailedException("Sending disconnect request failed."));
				Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
			}


			Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Info,
				string.Format("Function ended"),
				ClassName, "Execute()");
        }

		public void OnResponseReceived(String invokeId, String response)
		{
			// Every subscribed handler sees every disconnect reply, so replies carrying another
			// invoke id are ignored and the subscription stays in place.
			if (mInvokeId != invokeId)
			{
				return;
			}

			Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Info,
				string.Format("Function started"),
				ClassName, "OnResponseReceived()");

			try
			{
				// Removing the subscription first means this handler handles at most one reply,
				// even if the conversion below fails.
				Fdt1ChannelAgent.DisconnectResponseReceived -= new ResponseEvent(OnResponseReceived);
			}
			catch (Exception ex)
			{
				Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
					string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}",
					ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
					ClassName, "OnResponseReceived()");
			}

			DisconnectResponse fdt2Response = null;

			try
			{
				// Convert fdt 1.2 response to fdt 2.0 response.
                fdt2Response = mTransformer.CreateDisconnectResponseFromXml(response);
			}
			catch (Exception ex)
			{
				Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Error,
					string.Format("Error converting FDT 1.2 response to FDT 2.0 response: Response: {0}, {1} on {2}:{3} -- {4}",
					response, ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
					ClassName, "OnResponseReceived()");

				// On a conversion failure the error goes to HandleException, and mAsyncResult is
				// not completed with a response.
				HandleException(new FdtOperationFailedException(string.Format("Error converting FDT 1.2 response to FDT 2.0 response: {0}",response),ex));
				return;
			}

			(mAsyncResult as AsyncResult<object>).Complete(fdt2Response);

			Logger.LogInternalMessage(InternalLogCategory.InternalLogCategory_Info,
				string.Format("Function ended"),
				ClassName, "OnResponseReceived()");
		}
	}
}
