/*
 * Forwards IFdtCommunication calls to an FDT 1.2 communication object and writes a trace entry at
 * the start and end of each call. When the configuration flag read in the constructor is off,
 * ConnectRequest hands the caller's callback straight to the channel, and the response handlers
 * here never run. When it is on, the caller's IFdtCommunicationEvents callback is registered in
 * the global interface table under a single cookie, and the shared Fdt1CommunicationEvents object
 * is passed to the channel instead. The private handlers then fetch the callback back by that
 * cookie to forward connect, transaction, disconnect and abort notifications. Four registered
 * flags record which handler subscriptions are live, so each is added at most once per session and
 * UnregisterEvents removes only those. A disconnect response or an abort ends the session by
 * removing every subscription and revoking the cookie, so the next ConnectRequest starts fresh.
 */
using System;
using Jigfdt.Fdt100;
using FA.FrameCommon.Utility;
using Welbetor.Fa.Config.Utility;
using Logging;


namespace FA.FdtFacilitation.ProxyManagement
{
    ///<summary>
    /// <para>
    /// This class will provide proxy layer implementation for IFdtCommunication which will forward requests
    /// to the communication channel i.e. FDT1.2 implemented objects.
    /// </para>
    ///</summary>
    public class Fdt1ToFdt1ChannelProxy : Fdt1ChannelProxy
	{
		#region Fields
		/// <summary>
		/// Protocol Information
		/// </summary>
		protected ProtocolInfo mProtocolInfo;
        /// <summary>
        /// Communication Event Handler
        /// </summary>
		protected Fdt1CommunicationEvents mCommunicationEventsHandler;
        /// <summary>
        /// To enable handling of communication events. 
        /// </summary>
		protected bool mEnableCommunicationResponse; 
        /// <summary>
        /// Id of this proxy.
        /// </summary>
		protected Guid mProxyGuid;
        /// <summary>
        /// Cookie of the DTM's communication events in the interface table.
        /// </summary>
		protected uint mIFdtCommunicationEventsGITCookie;
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="toBeProxied">
		///     Object to be proxied.
		/// </param>
		/// <param name="blKey">
		///     Business Logic Key
		/// </param>
		/// <param name="protocolInfo">
		///     Protocol Information
		/// </param>
		public Fdt1ToFdt1ChannelProxy(object toBeProxied, string blKey, ProtocolInfo protocolInfo)
			: base(toBeProxied, blKey)
		{
            mProxyGuid = Guid.NewGuid();
            // This one handler object is what the channel receives as its callback when forwarding
            // is on. It lives as long as the proxy, so every subscription made on it has to be
            // matched by the registered flags and removed in UnregisterEvents.
            mCommunicationEventsHandler = new Fdt1CommunicationEvents();
			// Zero means no caller callback is held in the table. ConnectRequest tests it before
			// revoking, and the disconnect and abort handlers reset it to zero after revoking, so
			// the value keeps that meaning.
			mIFdtCommunicationEventsGITCookie = 0;	
        
            mEnableCommunicationResponse = false;
            // This is used for unregistering events. Initially all events are still to be registered, hence the values are set to false.
            mConnectEventRegistered = false;
            mDisconnectEventRegistered = false;
            mTransactionEventRegistered = false;
            mAbortEventRegistered = false;
            // TryParse overwrites the flag that was set just above. Any string that does not parse
            // as a boolean leaves it false, so forwarding is enabled only when the key yields a
            // true value.
            Boolean.TryParse(ConfigUtility.GetInstance()
               .BLFrameServerConfigUtility
                .GetValueFromKey("ChannelProxyEnableFDT1CommunicationResponse", "false"),
                out mEnableCommunicationResponse);
        }

        #region IFdtCommunication Implementation
        /// <summary>
        /// Method to perform abort request
        /// </summary>
        /// <param name="fieldbusFrame">
        /// Fieldbus Frame
        /// </param>
        public override void Abort(string fieldbusFrame)
        {
           
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started : fieldbusFrame = {0}", fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "Abort()");

           
            // Abort is passed straight through, with no SetActive call and no change to
            // subscriptions. With forwarding on, an Aborted event raised on the handler object is
            // handled by OnAbortCallback.
            GetCommObject().Abort(fieldbusFrame);

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                     "Function ended",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "Abort()");            
        }
        /// <summary>
        /// Method to perform connect request.
        /// </summary>
        /// <param name="callBack">
        /// Callback
        /// </param>
        /// <param name="invokeId">
        /// Invoke Id.
        /// </param>
        /// <param name="protocolId">
        /// ProtocolId
        /// </param>
        /// <param name="fieldbusFrame">
        /// fieldbus string
        /// </param>
        /// <returns>
        /// TRUE/FALSE
        /// </returns>
        public override bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame)
        {
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started: InvokeId = {0}; ProtocolId = {1}; FieldbusFrame = {2}", invokeId, protocolId, fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "ConnectRequest()");

            // This initial value never reaches the caller, because both branches below assign the
            // channel's own answer to it.
            bool result = true;            
            // Connect, disconnect and transaction requests call SetActive before forwarding.
            // Abort, the sequence calls and GetSupportedProtocols do not.
            SetActive();
			if (mEnableCommunicationResponse)
			{
				// Only one caller callback is held per proxy. A cookie left by an earlier connect
				// that never got a disconnect response or an abort is revoked here, before the new
				// callback takes its place.
				if (mIFdtCommunicationEventsGITCookie != 0)
					GlobarInterfaceTableUtility.RevokeInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie);
				// Keeping the callback in the table under a cookie lets the response handlers
				// fetch it back when an event is raised, instead of holding the reference in a
				// field.
				mIFdtCommunicationEventsGITCookie = GlobarInterfaceTableUtility.RegisterInterfaceInGlobal(callBack, ref CLSID_IFdtCommunicationEvents);

                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("GIT cookie [{0}] of IFdtCommunicationEvents object", mIFdtCommunicationEventsGITCookie),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "ConnectRequest()");

				// Subscriptions are made before the request is forwarded, so a response raised
				// during or right after the ConnectRequest call already finds a handler. The flag
				// stops the same handler from being added twice over repeated connects, which
				// would forward each response twice.
				if (mConnectEventRegistered == false)
				{
					try
					{
						mCommunicationEventsHandler.ConnectResponseReceived += new ResponseEvent(OnConnectResponseReceived);
					}
					catch (Exception ex)
					{
                        Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "ConnectRequest()");
					}
					// The flag is set whether or not the subscription threw, and UnregisterEvents
					// uses it to decide what to remove.
					mConnectEventRegistered = true;
				}
				// Unlike the connect handler, the transaction handler does not remove itself after
				// a response. It stays subscribed for every transaction until a disconnect
				// response or an abort calls UnregisterEvents.
				if (mTransactionEventRegistered == false)
				{
					try
					{
						mCommunicationEventsHandler.TransactionResponseReceived += new ResponseEvent(OnTransactionResponseReceived);
					}
					catch (Exception ex)
					{
                        Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "TransactionRequest()");
					}
					mTransactionEventRegistered = true;
				}
				// The abort handler is also added at connect time, so an abort raised at any point
				// in the session gets forwarded.
				if (mAbortEventRegistered == false)
				{
					try
					{
						mCommunicationEventsHandler.Aborted += new AbortEvent(OnAbortCallback);
					}
					catch (Exception ex)
					{
                        Logger.LogInternalMessage(InternalLogCategory.Warning,
                                       string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                       "Fdt1ToFdt1ChannelProxy",
                                       "ConnectRequest()");
					}
					mAbortEventRegistered = true;
				}
				// The channel receives the proxy's handler object in place of the caller's
				// callback, so with forwarding on every response passes through the handlers in
				// this class first.
				result = GetCommObject().ConnectRequest(mCommunicationEventsHandler, invokeId, protocolId, fieldbusFrame);
			}
			else
			{
				// Forwarding is off here: the caller's callback goes to the channel unchanged, no
				// cookie is stored and no subscription is made.
				result = GetCommObject().ConnectRequest(callBack, invokeId, protocolId, fieldbusFrame);
			}

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "ConnectRequest()");

            return result;
        }
        /// <summary>
        /// To perform disconnect request
        /// </summary>
        /// <param name="invokeId">
        /// Invoke Id
        /// </param>
        /// <param name="fieldbusFrame">
        /// FieldBus Frame string
        /// </param>
        public override bool DisconnectRequest(string invokeId, string fieldbusFrame)
        {
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started: InvokeId = {0}; FieldbusFrame = {1}", invokeId, fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "DisconnectRequest()");

            bool result = true;
            SetActive();
			// The disconnect handler is subscribed only here, just before the request is sent, so
			// it becomes live only once a disconnect has been asked for. When forwarding is off,
			// nothing is subscribed.
			if (mEnableCommunicationResponse && (mDisconnectEventRegistered == false))
			{
				try
				{
					mCommunicationEventsHandler.DisconnectResponseReceived += new ResponseEvent(OnDisconnectResponseReceived);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                               string.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                               "Fdt1ToFdt1ChannelProxy",
                               "DisconnectRequest()");
				}
				mDisconnectEventRegistered = true;
			}
			// DisconnectRequest takes no callback. With forwarding on, the subscription above
			// waits on the handler object that was given to the channel at connect.
			result = GetCommObject().DisconnectRequest(invokeId, fieldbusFrame);
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "DisconnectRequest()");

            return result;
        }
        /// <summary>
        /// Overrides the base method 
        /// </summary>
        /// <returns>concatenated string of supported protocols by Da Server</returns>
        public override string GetSupportedProtocols()
        {            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started"),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "GetSupportedProtocols()");

            // The protocol string is returned unchanged. This method keeps no state of its own.
            string supportedProtocols = GetCommObject().GetSupportedProtocols();
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended : SupportedProtocol = {0}", supportedProtocols),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "GetSupportedProtocols()");

            return supportedProtocols;
        }
        /// <summary>
        /// Method to perform sequence begin
        /// </summary>
        /// <param name="fieldbusFrame">
        /// FieldBus Frame Id
        /// </param>
        public override bool SequenceBegin(string fieldbusFrame)
        {
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started: FieldbusFrame = {0}", fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "SequenceBegin()");
            
			// The sequence calls touch neither SetActive nor the subscriptions, and each result
			// comes straight from the channel.
			bool result = GetCommObject().SequenceBegin(fieldbusFrame);
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "SequenceBegin()");

            return result;
        }
        /// <summary>
        /// Method to perform sequence end
        /// </summary>
        /// <param name="fieldbusFrame">
        /// Fieldbus Frame Id
        /// </param>
        public override bool SequenceEnd(string fieldbusFrame)
        {
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started: FieldbusFrame = {0}", fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "SequenceEnd()");
            
			// The proxy tracks no sequence state of its own, so pairing the begin, start and end
			// calls is left entirely to the caller and the channel.
			bool result = GetCommObject().SequenceEnd(fieldbusFrame);
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function ended",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "SequenceEnd()");

            return result;
        }
        /// <summary>
        /// Method to perform sequence start
        /// </summary>
        /// <param name="fieldbusFrame">
        /// Fieldbus Frame Id
        /// </param>
        public override bool SequenceStart(string fieldbusFrame)
        {
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started: FieldbusFrame = {0}", fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "SequenceStart()");
            
			bool result = GetCommObject().SequenceStart(fieldbusFrame);
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "SequenceStart()");

            return result;
        }
        /// <summary>
        /// Method to perform transaction request
        /// </summary>
        /// <param name="invokeId">Inovoke Id</param>
        /// <param name="fieldbusFrame">Fieldbus Frame</param>
        public override bool TransactionRequest(string invokeId, string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function started: InvokeId = {0}; FieldbusFrame = {1}", invokeId, fieldbusFrame),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "TransactionRequest()");
            bool result = true;
            SetActive();
			// Nothing is subscribed here. With forwarding on, the transaction response is handled
			// by OnTransactionResponseReceived, which was subscribed at connect.
			result = GetCommObject().TransactionRequest(invokeId, fieldbusFrame);

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Function ended"),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "TransactionRequest()");

            return result;
        }					
		#endregion
       
		#region Callback handlers
		/// <summary>
		/// Handles the Aborted event of the handler object. An abort ends the session, so the steps
		/// run in this order: all subscriptions are removed, the caller's callback is fetched by
		/// cookie, the cookie is revoked and zeroed, and only then is OnAbort called on the caller.
		/// </summary>
		private void OnAbortCallback(string communicationReference)
        {
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                  string.Format("Function started : communicationReference {0}", communicationReference),
                                  "Fdt1ToFdt1ChannelProxy",
                                  "OnAbortCallback()");

			// Unregister event
			UnregisterEvents();

			// Any failure to fetch or call the callback is only logged, so an exception thrown by
			// the caller's OnAbort never reaches whoever raised the event.
			try
			{
				object _communicationEventObj = GlobarInterfaceTableUtility.GetInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);

				// If the fetch does not yield an IFdtCommunicationEvents object, nothing is
				// revoked or invoked and only the cookie value is logged. A fetch that throws is
				// caught below.
				if (_communicationEventObj is IFdtCommunicationEvents)
				{
					// The cookie is revoked and zeroed before OnAbort runs. A ConnectRequest made
					// from inside that callback therefore sees zero and does not revoke the cookie
					// a second time.
					GlobarInterfaceTableUtility.RevokeInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie);
					mIFdtCommunicationEventsGITCookie = 0;

                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                                              string.Format("Invoking OnAbort"),
                                                              "Fdt1ToFdt1ChannelProxy",
                                                              "OnAbortCallback()");


					(_communicationEventObj as IFdtCommunicationEvents).OnAbort(communicationReference);
				}
				else
				{
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie),
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnAbortCallback()");
				}
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                          string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt1ToFdt1ChannelProxy",
                                          "OnAbortCallback()");
			}


            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function ended",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnAbortCallback()");
		}

        /// <summary>
        /// Method to handle Connect Response Received
        /// </summary>
        /// <param name="invokeId">
        /// Invoke Id
        /// </param>
        /// <param name="response">
        /// FieldBus Response stream
        /// </param>
        private void OnConnectResponseReceived(string invokeId, string response)
        {            
            // Forwards the connect response to the caller's callback but keeps the cookie, because
            // later transaction, disconnect and abort notifications still need it.
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function started",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnConnectResponseReceived()");            

            // The whole response text goes into the trace log, so traces carry every connect
            // payload.
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                         string.Format("Connect response: InvokeId = {0}; Response = {1}", invokeId, response),
                                         "Fdt1ToFdt1ChannelProxy",
                                         "OnConnectResponseReceived()");


			try
			{
				object _communicationEventObj = GlobarInterfaceTableUtility.GetInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);

				if (_communicationEventObj is IFdtCommunicationEvents)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              "Invoking OnConnectResponse",
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnConnectResponseReceived()");

					(_communicationEventObj as IFdtCommunicationEvents).OnConnectResponse(invokeId, response);
				}
				else
				{
                    // The cookie did not map to a callback, so this connect response is delivered
                    // to no one and only logged.
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie),
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnConnectResponseReceived()");
				}
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                          string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt1ToFdt1ChannelProxy",
                                          "OnConnectResponseReceived()");
			}

			// After forwarding, the handler removes only its own connect subscription and clears
			// its flag, so the next ConnectRequest subscribes it again. The transaction and abort
			// subscriptions stay in place.
			try
			{
				mCommunicationEventsHandler.ConnectResponseReceived -= new ResponseEvent(OnConnectResponseReceived);
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnConnectResponseReceived()");
			}
			mConnectEventRegistered = false;							
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function ended",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnConnectResponseReceived()");            
        }   

        /// <summary>
        /// Method to handle Disconnect Response from FrameServer
        /// </summary>
        /// <param name="invokeId">
        /// Invoke Id
        /// </param>
        /// <param name="response">
        /// FieldBus Response stream
        /// </param>
		private void OnDisconnectResponseReceived(string invokeId, string response)
		{
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function started",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnDisconnectResponseReceived()");

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Disconnect response: InvokeId = {0}; Response = {1}", invokeId, response),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnDisconnectResponseReceived()");

			// A disconnect response closes the session. Every subscription is removed first, which
			// also stops any further transaction or abort forwarding for this connection.
			UnregisterEvents();

			try
			{
				object _communicationEventObj = GlobarInterfaceTableUtility.GetInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);

				if (_communicationEventObj is IFdtCommunicationEvents)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              "Removing IFdtCommunicationEvents object from GIT",
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnDisconnectResponseReceived()");

					// The cookie is revoked and zeroed before OnDisconnectResponse is invoked, in
					// the same order as in OnAbortCallback, so a reconnect made from within the
					// callback starts from a zero cookie.
					GlobarInterfaceTableUtility.RevokeInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie);
					mIFdtCommunicationEventsGITCookie = 0;

                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              "Invoking OnDisconnectResponse",
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnDisconnectResponseReceived()");

					(_communicationEventObj as IFdtCommunicationEvents).OnDisconnectResponse(invokeId, response);
				}
				else
				{
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie),
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnDisconnectResponseReceived()");
				}
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                          string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt1ToFdt1ChannelProxy",
                                          "OnDisconnectResponseReceived()");
			}
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function ended",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnDisconnectResponseReceived()");            
        }   

        /// <summary>
        /// Method to handle Transaction Response from FrameServer
        /// </summary>
        /// <param name="invokeId">
        /// Invoke Id
        /// </param>
        /// <param name="response">
        /// Fieldbus response stream
        /// </param>
		private void OnTransactionResponseReceived(string invokeId, string response)
		{
            // Forwards every transaction response to the caller's callback. It leaves the
            // subscriptions and the cookie untouched, so it can run any number of times in one
            // connection.
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function started",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnTransactionResponseReceived()");

            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      string.Format("Transaction response: InvokeId = {0}; Response = {1}", invokeId, response),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnTransactionResponseReceived()");


			try
			{
				object _communicationEventObj = GlobarInterfaceTableUtility.GetInterfaceFromGlobal(mIFdtCommunicationEventsGITCookie, ref CLSID_IFdtCommunicationEvents);

				if (_communicationEventObj is IFdtCommunicationEvents)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              "Invoking OnTransactionResponse",
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnTransactionResponseReceived()");

					(_communicationEventObj as IFdtCommunicationEvents).OnTransactionResponse(invokeId, response);
				}
				else
				{
                    Logger.LogInternalMessage(InternalLogCategory.Trace,
                                              string.Format("Error getting IFdtCommunicationEvents object from GIT: mIFdtCommunicationEventsGITCookie = {0}", mIFdtCommunicationEventsGITCookie),
                                              "Fdt1ToFdt1ChannelProxy",
                                              "OnTransactionResponseReceived()");
				}
			}
			catch (Exception ex)
			{
                Logger.LogInternalMessage(InternalLogCategory.Trace,
                                          string.Format("{0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                          "Fdt1ToFdt1ChannelProxy",
                                          "OnTransactionResponseReceived()");
			}
            
            Logger.LogInternalMessage(InternalLogCategory.Trace,
                                      "Function ended",
                                      "Fdt1ToFdt1ChannelProxy",
                                      "OnTransactionResponseReceived()");            
        }
		#endregion

		/// <summary>
		/// Removes exactly the subscriptions whose flags are set and clears each flag. Calling it
		/// twice, or before any connect, changes nothing, and a later ConnectRequest can subscribe
		/// again.
		/// </summary>
		private void UnregisterEvents()
		{
			if (mConnectEventRegistered == true)
			{
				try
				{
					mCommunicationEventsHandler.ConnectResponseReceived -= new ResponseEvent(OnConnectResponseReceived);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "UnregisterEvents()");
				}
				mConnectEventRegistered = false;
			}
			if (mTransactionEventRegistered == true)
			{
				try
				{
					mCommunicationEventsHandler.TransactionResponseReceived -= new ResponseEvent(OnTransactionResponseReceived);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "UnregisterEvents()");
				}
				mTransactionEventRegistered = false;
			}
			if (mDisconnectEventRegistered == true)
			{
				try
				{
					mCommunicationEventsHandler.DisconnectResponseReceived -= new ResponseEvent(OnDisconnectResponseReceived);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "UnregisterEvents()");
				}
				mDisconnectEventRegistered = false;
			}
			// When this runs from OnAbortCallback, it removes the handler that is currently
			// executing. A C# event keeps invoking the delegate list it already took, so that call
			// still finishes normally.
			if (mAbortEventRegistered == true)
			{
				try
				{
					mCommunicationEventsHandler.Aborted -= new AbortEvent(OnAbortCallback);
				}
				catch (Exception ex)
				{
                    Logger.LogInternalMessage(InternalLogCategory.Warning,
                                      string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                      "Fdt1ToFdt1ChannelProxy",
                                      "ConnectRequest()");
				}
				mAbortEventRegistered = false;
			}

		}

		/// <summary>
		/// Every forwarding call reaches the channel through here. If the proxied object held by
		/// the base class does not implement IFdtCommunication, a plain Exception is thrown. The
		/// public methods do not catch it, so the caller gets the exception and the end trace entry
		/// is never written.
		/// </summary>
		private IFdtCommunication GetCommObject()
		{
			if (mProxiedObject is IFdtCommunication)
			{
				return mProxiedObject as IFdtCommunication;
			}
			else
			{
				throw new Exception("Unknown communication agent object.");
			}
		}		
				
	}
}
