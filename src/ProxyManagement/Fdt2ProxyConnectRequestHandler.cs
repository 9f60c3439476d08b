/*
 * Runs one FDT 2.0 connect request over an FDT 1.2 channel agent and completes the cancellable
 * async result with the converted response. Execute subscribes to the agent's
 * ConnectResponseReceived event, tags the request with a new GUID invoke id, converts it to FDT
 * 1.2 XML with the transformer and sends it through the agent. OnResponseReceived ignores
 * responses for other invoke ids, unsubscribes, converts the XML back into a ConnectResponse and
 * completes the async result, which End in the base class then returns. Every failure path, and
 * Cancel, reports through HandleException and leaves no subscription behind.
 */
using System;
using Jigfdt.Fdt100;
using FA.CommonUtil;
using FA.FrameCommon;
using FA.FrameCommon.Utility;
using Fdt.Communication;
using Fdt.Transformers;
using FA.ServiceClients;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
	/// <summary>
	/// Class that handles Connect requests to the proxy objects.
	/// </summary>
	class Fdt2ProxyConnectRequestHandler : CancellableProxyRequestHandler
	{
		#region Fields
		/// <summary>
		/// The caller's request is checked for null in Execute rather than in the constructor, so
		/// construction never fails on it.
		/// </summary>
		protected ConnectRequest mRequest;
		protected Fdt.ProgressCallback mProgressCallback;
		/// <summary>
		/// invoke id of ConnectRequest API.
		/// </summary>
		protected string mInvokeId;
		/// <summary>
		/// Converts in both directions: the request to FDT 1.2 XML in Execute, and the response XML
		/// back in OnResponseReceived. A null transformer is reported as a failure in Execute.
		/// </summary>
		protected FdtCommunicationSchemaTransformer mTransformer;
		#endregion

		/// <summary>
		/// Parameterized Constructor.
		/// </summary>
		/// <param name="blKey">
		/// BLKey of the frame.
		/// </param>
		/// <param name="request">
		/// The connect request object that was passed by the caller.
		/// </param>
		/// <param name="progress">
		/// The progress callback object that was passed to the caller.
		/// </param>
		/// <param name="channelAgent">
		/// Channel agent.
		/// </param>
		/// <param name="transformer">
		/// The transformer object that was passed to the caller.
		/// </param>
		public Fdt2ProxyConnectRequestHandler(string blKey, ConnectRequest request, Fdt.ProgressCallback progress, Fdt1ChannelAgent channelAgent, FdtCommunicationSchemaTransformer transformer)
			: base(blKey, channelAgent)
		{
			mRequest = request;
			mProgressCallback = progress;
			mTransformer = transformer;
		}
		#region ProxyRequestHandler members
		/// <summary>
		/// Method that executes the connect request.
		/// </summary>
		public override void Execute()
		{
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started"),
                                      "Fdt2ProxyConnectRequestHandler",
                                      "Execute()");

			string fdt1ConnectRequest = string.Empty;
			bool result = false;

			//CancellableAsyncResult<object>.Complete does an AsyncWaitHandle.Set(). Hence if the result object is set as Cancelled
			//then no point in executing this method.
			if ((mAsyncResult as AsyncResult).Exception != null)
				return;

			// Both null checks run before the subscription is made, so these early exits leave
			// nothing to remove.
			if (mRequest == null)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                         string.Format("Null reference: Connect request type not supported."),
                                         "Fdt2ProxyConnectRequestHandler",
                                         "Execute()");
				HandleException(new Fdt.FdtOperationFailedException("Null reference: Connect request type not supported."));
				return;
			}

			if (mTransformer == null)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                         string.Format("Null reference: FDT transformer is null."),
                                         "Fdt2ProxyConnectRequestHandler",
                                         "Execute()");
				HandleException(new Fdt.FdtOperationFailedException("Null reference: FDT transformer is null."));
				return;
			}
			// The outer try covers the agent's ConnectRequest call. The inner ones let a
			// subscription error be only logged, and let a conversion error be reported with its
			// own message.
			try
			{
				try
				{
					//Subscribe for response events from Fdt1ChannelAgent
					this.Fdt1ChannelAgent.ConnectResponseReceived += new ResponseEvent(OnResponseReceived);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                                              string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                              "Fdt2ProxyConnectRequestHandler",
                                              "Execute()");
				}
				// Each Execute creates a new id. OnResponseReceived compares against it because
				// the agent's event can carry responses that belong to other requests.
				mInvokeId = System.Guid.NewGuid().ToString();
				try
				{
					fdt1ConnectRequest = mTransformer.CreateConnectRequestXml(mRequest);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                                              string.Format("Error converting the connect request to FDT 1.2 request: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                              "Fdt2ProxyConnectRequestHandler",
                                              "Execute()");
					HandleException(new Fdt.FdtOperationFailedException("Error converting the connect request to FDT 1.2 request", ex));
					// The subscription was made before the conversion, so it is removed here on
					// this failure path.
					this.Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
					return;

				}

				// The request is sent under this frame's BLKey, with the protocol id turned into
				// lowercase text.
				result = this.Fdt1ChannelAgent.ConnectRequest(mBLKey, mInvokeId, 
                                                              mRequest.ProtocolId.ToString().ToLower(),//Seems that DA server needs components of protocolId in lower case
                                                              fdt1ConnectRequest);
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                          string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt2ProxyConnectRequestHandler",
                                          "Execute()");
				HandleException(new Fdt.FdtOperationFailedException("Communication channel throws an exception while sending connect request.", ex));
				this.Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
				return;
			}

			// False from the agent is reported as a failure and the subscription is removed. True
			// leaves the handler waiting for OnResponseReceived or Cancel.
			if (result == false)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                          string.Format("Sending connect request failed: Request: {0}", fdt1ConnectRequest),
                                          "Fdt2ProxyConnectRequestHandler",
                                          "Execute()");
				HandleException(new Fdt.FdtOperationFailedException("Sending connect request failed."));
				this.Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
			}

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                      "Fdt2ProxyConnectRequestHandler",
                                      "Execute()");
		}
        /// <summary>
        /// Method to cancel Connect Request
        /// </summary>
		public override void Cancel()
		{
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                     string.Format("Function started"),
                                     "Fdt2ProxyConnectRequestHandler",
                                     "Cancel()");

			// Cancel asks the agent to drop the request using the invoke id that Execute stored,
			// so it targets the request Execute sent.
			this.Fdt1ChannelAgent.CancelRequest(mInvokeId);

			try
			{
				this.Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                          string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt2ProxyConnectRequestHandler",
                                          "Cancel()");
			}
			// The cancelled exception goes through the same HandleException path as a failure.
			HandleException(new Fdt.FdtOperationCancelledException("Connect request is cancelled."));

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                     "Fdt2ProxyConnectRequestHandler",
                                     "Cancel()");
		}
		#endregion

        /// <summary>
        /// Method to handle the response received.
        /// </summary>
        /// <param name="invokeId">invoke Id</param>
        /// <param name="response">response stream</param>
		public void OnResponseReceived(string invokeId, string response)
		{
			// Responses for other invoke ids are ignored without logging, and this handler stays
			// subscribed for its own response.
			if (mInvokeId != invokeId)
				return;

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started"),
                                     "Fdt2ProxyConnectRequestHandler",
                                     "OnResponseReceived()");

			try
			{
				// The handler unsubscribes before converting, so a repeated response with the same
				// id is not processed again.
				this.Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                          string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt2ProxyConnectRequestHandler",
                                          "OnResponseReceived()");
				//log warning but don't propogate
			}	
			ConnectResponse result = null;
			try
			{
                result = mTransformer.CreateConnectResponseFromXml(response);
			}
            catch(Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                         string.Format("Error converting FDT 1.2 response to FDT 2.0 response: Response: {0}, {1} on {2}:{3} -- {4}", response, ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                         "Fdt2ProxyConnectRequestHandler",
                                         "OnResponseReceived()");
                HandleException(new Fdt.FdtOperationFailedException(string.Format("Error converting FDT 1.2 response to FDT 2.0 response: {0}", response), ex));
                return;
            }

            // A response that converts but carries an empty communication reference is treated as
            // a failed connect rather than completed.
            if (result.CommunicationReference == Guid.Empty)
            {
                HandleException(new Fdt.FdtOperationFailedException(string.Format("Error converting FDT 1.2 response to FDT 2.0 response: {0}", response)));
                return;
            }

			(mAsyncResult as CancellableAsyncResult<object>).Complete(result);

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                     string.Format("Function ended"),
                                     "Fdt2ProxyConnectRequestHandler",
                                     "OnResponseReceived()");
		}

	}
}
