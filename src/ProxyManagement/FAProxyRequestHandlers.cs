/*
 * Turns lists of transaction requests and single connect requests into calls on an FDT 1.x channel
 * agent, and completes a cancellable async result when the agent's response events arrive. Unless
 * there is nothing to send, each handler subscribes to the agent's response event before sending,
 * matches incoming responses by invoke id, and unsubscribes once it has what it waits for or when
 * sending fails. Requests that are not already pass-through types are converted to protocol XML by
 * a conversion helper chosen from the channel's protocol id, and the same helper turns the
 * returned XML back into typed responses. Execute must run before responses can be matched, since
 * it sets up the subscription and the ids being waited on.
 */
using FA.CommonUtil;
using Fdt;
using Fdt.Communication;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Sends each request of a list as a separate transaction and gathers one response per request.
    /// The async result completes once the number of gathered responses reaches the number of
    /// requests, and progress is reported for each response before that.
    /// </summary>
    class FAProxyTransactionRequestHandler : CancellableProxyRequestHandler
    {
        /// <summary>
        /// Optional; when null, no progress is reported. When set, it receives a percentage and a
        /// copy of the responses gathered so far.
        /// </summary>
        protected ProgressCallback<List<FATransactionResponse>> mProgressCallback;
        /// <summary>
        /// The list being served. It starts as the caller's list and is replaced by a list of
        /// pass-through requests when Execute converts it. OnResponseReceived and
        /// AddTransactionResponse both read it, so its count is the completion target.
        /// </summary>
        protected List<FATransactionRequest> mRequest;
        /// <summary>
        /// Shared by the send loop and the response event handler; it is also the lock object in
        /// AddTransactionResponse.
        /// </summary>
        protected List<FATransactionResponse> mResponse;
        /// <summary>
        /// Set by Cancel and read only in the send loop of Execute, so requests already sent still
        /// wait for their responses.
        /// </summary>
        protected bool mIsCancelled;
        /// <summary>
        /// Created only when Execute converts the requests; OnResponseReceived uses it only when
        /// mIsConvertedRequest is true.
        /// </summary>
        private CommServiceTypeConversionHelper mConversionHelper;
        /// <summary>
        /// Tells OnResponseReceived whether to turn the returned XML back into typed responses or
        /// hand it on as pass-through responses.
        /// </summary>
        private bool mIsConvertedRequest;

        /// <summary>
        /// Only stores the arguments; no conversion or subscription happens until Execute.
        /// </summary>
        public FAProxyTransactionRequestHandler (string blKey, List<FATransactionRequest> request, ProgressCallback<List<FATransactionResponse>> progress, Fdt1ChannelAgent channelAgent)
            : base(blKey, channelAgent)
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("FAProxyTransactionRequestHandler Constructor"),
                                      "FAProxyTransactionRequestHandler", "FAProxyTransactionRequestHandler()");

            mRequest = request;
            mProgressCallback = progress;
            mIsCancelled = false;
        }

        /// <summary>
        /// Converts the requests if needed, then sends them one by one. A failure of a single
        /// request becomes an error response in the result list. A failure outside the per-request
        /// handling fails the whole async result and drops the event subscription.
        /// </summary>
        public override void Execute()
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyTransactionRequestHandler", "Execute()");

            // A null list fails the operation at once; an empty list is handled below by
            // completing with an empty result.
            if (mRequest == null)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("Transaction request is null."),
                    "FAProxyTransactionRequestHandler", "Execute()");
                HandleException(new FdtOperationFailedException("Null reference: Transaction request"));

                return;
            }


            try
            {
                // The list is reused if Execute runs again, so it is cleared to keep old responses
                // from counting toward completion.
                if (mResponse == null)
                {
                    mResponse = new List<FATransactionResponse>();
                }
                mResponse.Clear();
                // With nothing to send and nothing to wait for, the result completes with the
                // empty list before any subscription is made.
                if (mRequest.Count == 0)
                {
                    (mAsyncResult as CancellableAsyncResult<object>).Complete(mResponse);
                    return;
                }

                try
                {
                    // The subscription comes before any request is sent, so no response can arrive
                    // unobserved. A subscription failure is only logged and sending continues; in
                    // that case this handler does not receive the response events.
                    Fdt1ChannelAgent.TransactionResponseReceived += new ResponseEvent(OnResponseReceived);
                }
                catch (Exception e)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Normal,
                                              string.Format("Event subscription error: {0} on {1}:{2} -- {3}",
                                                            e.GetType().Name, e.Source, e.TargetSite, e.Message),
                                              "FAProxyTransactionRequestHandler", "Execute()");
                }

                //convert data type to pplain text
                mIsConvertedRequest = false;

                // Conversion happens only when the list holds no pass-through request at all. A
                // single pass-through entry among others leaves the whole list unconverted, and
                // the remaining entries are then answered in the loop below with a data type
                // mismatch error.
                if (mRequest.Find(a => a is FAFdtPassThroughTransactionRequest) == null)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Diagnostic, "Converting FATransactionRequests to PassThrough", "FAProxyTransactionRequestHandler",
                        "Execute()");

                    mConversionHelper = new CommServiceTypeConversionHelper();
                    // Selects the transformer for the protocol of the channel the agent serves.
                    // The call's return value is not kept; the helper's Transformer property is
                    // what the loop and OnResponseReceived use.
                    mConversionHelper.GetTransformer(new Guid(Fdt1ChannelAgent.ProtocolInfo.ProtocolId));
                    mIsConvertedRequest = true;
                    List<FATransactionRequest> convertedRequest = new List<FATransactionRequest>();

                    foreach (var requestEntry in mRequest)
                    {
                        // Each request becomes an FDT object and then protocol XML addressed by
                        // its communication reference. That XML becomes the fieldbus frame of a
                        // pass-through request, which keeps the original's reference and device
                        // tag.
                        var fdtRequest = mConversionHelper.ConvertTransactionRequestToFdt(requestEntry);
                        var xmlRequest = mConversionHelper.Transformer.CreateTransactionRequestXml(fdtRequest,
                                                                                                       requestEntry.
                                                                                                           CommunicationReference);

                        FAFdtPassThroughTransactionRequest newTransactionRequest = new FAFdtPassThroughTransactionRequest(xmlRequest, requestEntry.Id);
                        newTransactionRequest.CommunicationReference = requestEntry.CommunicationReference;
                        newTransactionRequest.UniqueDeviceTag = requestEntry.UniqueDeviceTag;

                        // Responses are matched to requests by id, so a request without one gets a
                        // new GUID. The GUID is written to the original entry as well as to the
                        // converted one.
                        if (requestEntry.Id == null)
                        {
                            Logger.LogInternalMessage(Logging.InternalLogCategory.Diagnostic,
                                string.Format("Request ID is NULL. Assigning new value", "Fdt2ProxyTransactionRequestHandler", "Execute()"), "", "");
                            requestEntry.Id = Guid.NewGuid().ToString();
                        }
                        newTransactionRequest.Id = requestEntry.Id;

                        convertedRequest.Add(newTransactionRequest);
                    }

                    // Clears the list object the constructor received, which is the caller's list,
                    // before the field switches to the converted list.
                    mRequest.Clear();
                    mRequest = convertedRequest;

                }

                // Every entry accounts for one response. Locally built error responses are added
                // here, and sent requests are counted when their response event arrives.
                foreach (FATransactionRequest request in mRequest)
                {

                    FATransactionResponse response = null;
                    FAFdtPassThroughTransactionRequest fdtpassthroughRequest = request as FAFdtPassThroughTransactionRequest;
                    // After Cancel, every request not yet sent is answered locally with a
                    // cancelled error instead of being sent.
                    if (mIsCancelled)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Diagnostic,
                                                  string.Format("Transaction request is cancelled.", "Fdt2ProxyTransactionRequestHandler", "Execute()"), "", "");

                        response = new FAFdtPassThroughTransactionResponse { Id = request.Id };

                        response.ErrorInformation = new FACommunicationError(FACommunicationErrors.CommunicationCancelled, Fdt1ChannelAgent.UniqueDeviceTag)
                        {
                            ErrorDescriptor = string.Format("Transaction request is cancelled.")
                        };
                        AddTransactionResponse(response);
                    }
                    else if (fdtpassthroughRequest == null)
                    {
                        // Only reached for an unconverted list that mixes pass-through and other
                        // request types.
                        Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("Transaction request is not FAFdtPassThroughTransactionRequest."),
                                                  "FAProxyTransactionRequestHandler", "Execute()");

                        response = new FAFdtPassThroughTransactionResponse { Id = request.Id };
                        response.ErrorInformation = new FACommunicationError(FACommunicationErrors.CommunicationDataTypeMismatch, Fdt1ChannelAgent.UniqueDeviceTag)
                        {
                            ErrorDescriptor = "Not supported request type."
                        };

                        AddTransactionResponse(response);
                    }
                    else
                    {
                        Logger.LogInternalMessage(Logging.InternalLogCategory.Diagnostic,
                            string.Format("Sending transaction request. RequestId: {0}; FieldbusFrame: {1}",
                                fdtpassthroughRequest.Id,
                                fdtpassthroughRequest.FieldbusFrame),
                            "FAProxyTransactionRequestHandler", "Execute()");
                        try
                        {
                            // The agent receives the handler's key, the request id (which comes
                            // back as the invoke id of the response event) and the XML frame. A
                            // false return is turned into an exception, so both a refusal and a
                            // thrown error end in the same error response.
                            if (!Fdt1ChannelAgent.TransactionRequest(mBLKey, fdtpassthroughRequest.Id,
                                                                fdtpassthroughRequest.FieldbusFrame))
                            {
                                throw new FdtOperationFailedException("The channel agent refused the transaction request.");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Normal,
                                                      string.Format(
                                                          "Communication channel throws an exception while sending transaction request.: {0} on {1}:{2} -- {3}",
                                                          e.GetType().Name, e.Source, e.TargetSite, e.Message),
                                                      "FAProxyTransactionRequestHandler", "Execute()");
                            // The failed request still gets a response, so the completion count
                            // can reach the request count.
                            response = new FAFdtPassThroughTransactionResponse { Id = request.Id };
                            response.ErrorInformation = new FACommunicationError(FACommunicationErrors.Undefined, Fdt1ChannelAgent.UniqueDeviceTag)
                            {
                                ErrorDescriptor =
                                    string.Format(
                                        "Communication channel throws an exception while sending transaction request. Exception: {0}",
                                        e.Message)
                            };
                            AddTransactionResponse(response);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal,
                        string.Format(
                            "Communication channel throws an exception while sending transaction request.: {0} on {1}:{2} -- {3}",
                            e.GetType().Name, e.Source, e.TargetSite, e.Message), "FAProxyTransactionRequestHandler", "Execute()");
                HandleException(new FdtOperationFailedException("Communication channel throws an exception while sending transaction request.", e));
                // Only this outer path drops the subscription directly; the normal path drops it
                // in AddTransactionResponse once all responses are in. Removing a new delegate
                // works because delegates for the same method and target compare equal.
                Fdt1ChannelAgent.TransactionResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
            finally
            {
                Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function ended"),
                                          "FAProxyTransactionRequestHandler", "Execute()");
            }
        }

        /// <summary>
        /// Only sets the flag. It neither stops requests already sent nor completes the async
        /// result itself.
        /// </summary>
        public override void Cancel()
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyTransactionRequestHandler", "Cancel()");

            mIsCancelled = true;

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function ended"),
                                      "FAProxyTransactionRequestHandler", "Cancel()");
        }

        /// <summary>
        /// Called by the channel agent's transaction response event. It builds one response from
        /// the XML and adds it through AddTransactionResponse, which decides whether the operation
        /// is complete.
        /// </summary>
        public void OnResponseReceived(string invokeId, string response)
        {
            // The event is shared with other handlers, so a response whose invoke id matches no
            // request in this list is ignored. For a converted list, the ids come from the
            // original entries or from the GUIDs assigned in Execute.
            if(mRequest.Exists(r => r.Id == invokeId) == false)
            {
                return;
            }

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyTransactionRequestHandler", "OnResponseReceived()");

            if (mResponse == null)
            {
                mResponse = new List<FATransactionResponse>();
            }
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Response XML received: {0}", response),
                "Fdt2ProxyTransactionRequestHandler", "OnResponseReceived()");

            FATransactionResponse transactionResponse = null;
            // Converted requests get typed responses, built by the same helper that produced the
            // request XML.
            if (mIsConvertedRequest)
            {
                try
                {
                    Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Transforming FATransactionResponse to protocol specific response"), "FAProxyTransactionRequestHandler",
                        "OnResponseReceived()");

                    // An error is detected by a plain substring test on the XML. When the test
                    // matches, the XML is parsed as a communication error and wrapped in an error
                    // response instead of a transaction response.
                    if (response.Contains("fdt:CommunicationError"))
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Has transaction communication error"), "FAProxyTransactionRequestHandler", "OnResponseReceived()");
                        
                        var commError = mConversionHelper.Transformer.CreateCommunicationErrorFromXml(response);
                        
                        Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Before ConvertCommunicationErrorToCS"), "FAProxyTransactionRequestHandler",
                                                  "OnResponseReceived()");
                        var faCommunicationError = mConversionHelper.ConvertCommunicationErrorToCS(commError);

                        
                        Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("After ConvertCommunicationErrorToCS"), "FAProxyTransactionRequestHandler",
                                                  "OnResponseReceived()");

                        transactionResponse = new FAErrorTransactionResponse(faCommunicationError);

                        Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("After Constructing transactionResponse"), "FAProxyTransactionRequestHandler",
                                                  "OnResponseReceived()");
                    }
                    else
                    {
                        var fdtResponse = mConversionHelper.Transformer.CreateTransactionResponseFromXml(response);
                        transactionResponse = mConversionHelper.ConvertTransactionResponseToCS(fdtResponse, null);
                    }
                    // The id is set from the invoke id so callers can pair the response with the
                    // request they sent.
                    transactionResponse.Id = invokeId;
                }
                catch (Exception e)
                {
                    // A response that cannot be transformed still yields an error response
                    // carrying the exception message, so it counts toward completion like any
                    // other.
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Normal, string.Format("Response transformation error: {0} on {1}:{2} -- {3}", e.GetType().Name, e.Source, e.TargetSite, e.Message),
                        "Fdt2ProxyTransactionRequestHandler", "OnResponseReceived()");
                    transactionResponse = new FAErrorTransactionResponse(new FACommunicationError(FACommunicationErrors.Undefined, Fdt1ChannelAgent.UniqueDeviceTag)
                    {
                        ErrorDescriptor = string.Format("Response transformation error: {0}", e.Message)
                    });
                    transactionResponse.Id = invokeId;
                }
            }
            else
            {
                // Pass-through requests get the raw response XML back with the invoke id attached.
                transactionResponse = new FAFdtPassThroughTransactionResponse( response, invokeId);
            }

            AddTransactionResponse(transactionResponse);

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function ended"),
                                      "FAProxyTransactionRequestHandler", "OnResponseReceived()");
        }

        /// <summary>
        /// Adds one response under a lock, since responses can come from the event thread while
        /// Execute is still adding local error responses. When the count reaches the request count,
        /// it unsubscribes and completes the async result with the whole list; otherwise it reports
        /// progress.
        /// </summary>
        private void AddTransactionResponse(FATransactionResponse response)
        {
            lock (mResponse)
            {
                mResponse.Add(response);

                // With three requests, the third added response completes the operation.
                if(mResponse.Count >= mRequest.Count)
                {
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Diagnostic, string.Format("Inside mResponse.Count: {0} >= mRequest.Count: {1}", mResponse.Count, mRequest.Count), "Fdt2ProxyTransactionRequestHandler",
                        "AddTransactionResponse()");

                    try
                    {
                        // Unsubscribing here stops further events for this handler once all
                        // responses are in.
                        Fdt1ChannelAgent.TransactionResponseReceived -= new ResponseEvent(OnResponseReceived);
                    }
                    catch (Exception e)
                    {
                        Logger.LogInternalMessage(Logging.InternalLogCategory.Normal, 
                            string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}",
                            e.GetType().Name, 
                            e.Source, 
                            e.TargetSite, 
                            e.Message),
                            "Fdt2ProxyTransactionRequestHandler", "AddTransactionResponse()");
                    }

                    foreach (var listEntry in mResponse)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("response.type is {0}", listEntry.GetType()), "Fdt2ProxyTransactionRequestHandler",
                        "AddTransactionResponse()");
                    }

                    (mAsyncResult as CancellableAsyncResult<object>).Complete(mResponse);

                    Logger.LogInternalMessage(Logging.InternalLogCategory.Normal,
                        string.Format("after (mAsyncResult as CancellableAsyncResult<object>).Complete(mResponse);"), 
                        "Fdt2ProxyTransactionRequestHandler", "AddTransactionResponse()");
                }
                else
                {
                    //progress % to send = (Number of responses/ total number of responses)*100
                    int progressPercentage = ((mResponse.Count * 100) / mRequest.Count);
                    // The percentage uses integer division. With 3 requests, 1 response gives 100
                    // / 3 = 33 and 2 responses give 200 / 3 = 66. The value 100 is never reported
                    // here, because the last response takes the completion branch instead.
                    Logger.LogInternalMessage(Logging.InternalLogCategory.Diagnostic, string.Format("Sending progress callback: Percentage: {0}", progressPercentage), "Fdt2ProxyTransactionRequestHandler",
                        "AddTransactionResponse()");

                    // The callback gets a copy of the list, so responses added later do not change
                    // what it receives.
                    var progressInfo = new ProgressInfo<List<FATransactionResponse>>(progressPercentage, new List<FATransactionResponse>(mResponse));
                    if (mProgressCallback != null)
                    {
                        // Invoked asynchronously through the delegate's BeginInvoke, so this
                        // method does not wait for the callback while holding the lock.
                        mProgressCallback.BeginInvoke(progressInfo, null, null, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends one connect request through the channel agent. It completes the async result with the
    /// connect response whose invoke id matches the one generated in Execute, and that response
    /// must carry a non-empty communication reference.
    /// </summary>
    class FAProxyConnectRequestHandler : CancellableProxyRequestHandler
    {
        /// <summary>
        /// Holds a pass-through request after construction, or null when conversion failed; Execute
        /// treats null as an unsupported request.
        /// </summary>
        protected FAFdtPassThroughConnectRequest mRequest;
        protected ProgressCallback mProgressCallback;
        private CommServiceTypeConversionHelper mConversionHelper;

        /// <summary>
        /// A fresh GUID is generated for each Execute. OnResponseReceived accepts only the response
        /// with this id, and Cancel passes it to the agent.
        /// </summary>
        protected string mInvokeId;

        /// <summary>
        /// Set in the constructor; it decides whether OnResponseReceived parses the response XML
        /// into typed objects or wraps it raw.
        /// </summary>
        private bool mIsConvertedRequest;

        public FAProxyConnectRequestHandler(string blKey, FAConnectRequest request, ProgressCallback progress, Fdt1ChannelAgent channelAgent)
            : base(blKey, channelAgent)
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("FAProxyConnectRequestHandler Constructor"),
                                      "FAProxyConnectRequestHandler", "FAProxyConnectRequestHandler()");

            // Pass-through requests are used as they are. Any other connect request is converted
            // here in the constructor, so the conversion helper exists only in that case.
            if (request is FAFdtPassThroughConnectRequest)
            {
                Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("inside (mRequest is FAFdtPassThroughConnectRequest)"),
                                      "FAProxyConnectRequestHandler", "FAProxyConnectRequestHandler()");
                mRequest = request as FAFdtPassThroughConnectRequest;
                mIsConvertedRequest = false;
            }
            else
            {
                mConversionHelper = new CommServiceTypeConversionHelper();
                mConversionHelper.GetTransformer(new Guid(Fdt1ChannelAgent.ProtocolInfo.ProtocolId));

                Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Request is not FAFdtPassThroughConnectRequest"),
                                          "FAProxyConnectRequestHandler", "FAProxyConnectRequestHandler()");
                mRequest = ConvertToPassThroughConnectRequest(request);
                mIsConvertedRequest = true;
            }

            mProgressCallback = progress;
        }

        /// <summary>
        /// Builds a pass-through request whose frame is the protocol connect XML for the given
        /// request. Any exception is logged and yields null.
        /// </summary>
        private FAFdtPassThroughConnectRequest ConvertToPassThroughConnectRequest(FAConnectRequest request)
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyConnectRequestHandler", "ConvertToPassThroughConnectRequest()");

            FAFdtPassThroughConnectRequest result = null;

            try
            {
                result = new FAFdtPassThroughConnectRequest();

                var fdtConnectRequest = mConversionHelper.ConvertConnectRequestToFdt(request);


                Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("fdtConnectRequest: request was converted"),
                                          "FAProxyConnectRequestHandler", "ConvertToPassThroughConnectRequest()");

                String xmlRequest = String.Empty;

                // If the converted request or the transformer is missing, the frame stays an empty
                // string and the request is still built.
                if (fdtConnectRequest != null && mConversionHelper.Transformer != null)
                {
                    xmlRequest = mConversionHelper.Transformer.CreateConnectRequestXml(fdtConnectRequest);
                }
                    // The tag and protocol id are copied from the original request whether or not
                    // the XML was produced.
                    result.DtmSystemTag = request.DtmSystemTag;
                    result.FieldbusFrame = xmlRequest;
                    result.ProtocolId = request.ProtocolId;
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal,
                    string.Format("Error converting FAConnectRequest to PassThrough request: {0} on {1}:{2} -- {3} -- {4}",
                        e.GetType().Name,
                        e.Source,
                        e.TargetSite,
                        e.Message,
                        e.InnerException != null ? e.InnerException.Message : string.Empty), "FAProxyConnectRequestHandler", "ConvertToPassThroughConnectRequest()");
                result = null;
            }

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function Ended"),
                                      "FAProxyConnectRequestHandler", "ConvertToPassThroughConnectRequest()");

            return result;
        }

        /// <summary>
        /// Subscribes to connect responses, sends the request and returns. Completion happens later
        /// in OnResponseReceived, or at once through HandleException when sending fails.
        /// </summary>
        public override void Execute()
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyConnectRequestHandler", "Execute()");

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("FAProxyConnectRequestHandler Execute"),
                                      "FAProxyConnectRequestHandler", "FAProxyConnectRequestHandler()");

            bool isConnectRequested = false;

            // If the async result already holds an exception, nothing is sent.
            if ((mAsyncResult as AsyncResult).Exception != null)
            {
                return;
            }

            if (mRequest == null)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("Null reference: Connect request type not supported."),
                    "FAProxyConnectRequestHandler", "Execute()");
                HandleException(new FdtOperationFailedException("Null reference: Connect request type not supported."));

                return;
            }

            try
            {
                try
                {
                    // Subscribing first means the matching response cannot arrive before the
                    // handler listens; a failure here is only logged.
                    Fdt1ChannelAgent.ConnectResponseReceived += new ResponseEvent(OnResponseReceived);
                }
                catch (Exception e)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("Event subscription error: {0} on {1}:{2} -- {3}",
                        e.GetType().Name, e.Source, e.TargetSite, e.Message), "FAProxyConnectRequestHandler", "Execute()");
                }

                mInvokeId = Guid.NewGuid().ToString();

                // The protocol id is sent as lower-case text along with the XML frame. The return
                // value says whether the agent accepted the request.
                isConnectRequested = Fdt1ChannelAgent.ConnectRequest(mBLKey,
                                          mInvokeId,
                                          mRequest.ProtocolId.ToString().ToLower(),
                                          mRequest.FieldbusFrame);
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal,
                        string.Format("Communication channel throws an exception while sending connect request: {0} on {1}:{2} -- {3}",
                        e.GetType().Name, e.Source, e.TargetSite, e.Message),
                           "FAProxyConnectRequestHandler", "Execute()");

                // An exception while subscribing or sending fails the operation and removes the
                // subscription, so no later response reaches this handler.
                HandleException(new FdtOperationFailedException("Communication channel throws an exception while sending connect request.", e));
                Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
                return;
            }
            // A refused request fails the operation the same way. This path has no return, so it
            // then falls through to the final log.
            if(!isConnectRequested)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal,
                    string.Format("Sending connect request failed: Request: {0}", mRequest.FieldbusFrame),
                       "FAProxyConnectRequestHandler", "Execute()");
                HandleException(new FdtOperationFailedException("Sending connect request failed."));
                Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
            }

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function ended"),
                                      "FAProxyConnectRequestHandler", "Execute()");
        }

        /// <summary>
        /// Asks the agent to cancel the pending request, drops the subscription and fails the async
        /// result with a cancellation exception. If Execute has not run, mInvokeId is still null
        /// when it is passed to the agent.
        /// </summary>
        public override void Cancel()
        {
            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyConnectRequestHandler", "Cancel()");

            Fdt1ChannelAgent.CancelRequest(mInvokeId);

            try
            {
                Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}",
                    e.GetType().Name, e.Source, e.TargetSite, e.Message), "FAProxyConnectRequestHandler", "Cancel()");
            }

            HandleException(new FdtOperationCancelledException("Connect request is cancelled."));

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function ended"),
                                      "FAProxyConnectRequestHandler", "Cancel()");
        }

        /// <summary>
        /// Handles the connect response event. Only the response with this handler's invoke id is
        /// processed, and the handler unsubscribes at once so only that one response is accepted.
        /// </summary>
        public void OnResponseReceived(string invokeId, string response)
        {
            if (mInvokeId != invokeId)
            {
                return;
            }

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function started"),
                                      "FAProxyConnectRequestHandler", "OnResponseReceived()");

            try
            {
                Fdt1ChannelAgent.ConnectResponseReceived -= new ResponseEvent(OnResponseReceived);
            }
            catch(Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.Normal,
                        string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}",
                        e.GetType().Name, e.Source, e.TargetSite, e.Message),
                            "FAProxyConnectRequestHandler", "OnResponseReceived()");
            }

            FAConnectResponse serverResponse = null;
            if (mIsConvertedRequest)
            {
                Logger.LogInternalMessage(InternalLogCategory.Diagnostic,
                    string.Format("mIsConvertedRequest: {0}", invokeId),
                    "FAProxyConnectRequestHandler", "OnResponseReceived()");

                Logger.LogInternalMessage(InternalLogCategory.Diagnostic,
                    string.Format("Converting xml connect response to FAConnectResponse"),
                               "FAProxyConnectRequestHandler", "OnResponseReceived()");

                Logger.LogInternalMessage(InternalLogCategory.Diagnostic,
                    string.Format("Connect Response to process: {0}", response),
                               "FAProxyConnectRequestHandler", "OnResponseReceived()");

                try
                {
                    // A communication error is recognised by a substring test and fails the
                    // operation, using the error's descriptor as the message.
                    if (response.Contains("fdt:CommunicationError"))
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Has communication error", response), "FAProxyConnectRequestHandler", "OnResponseReceived()");

                        var commError = mConversionHelper.Transformer.CreateCommunicationErrorFromXml(response);
                        var faCommunicationError = mConversionHelper.ConvertCommunicationErrorToCS(commError);

                        // This ends the operation through HandleException; the async result is not
                        // completed with a response.
                        HandleException(new FdtOperationFailedException(faCommunicationError.ErrorDescriptor));

                        return;
                    }

                    Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Proper response received:  {0}", response), "FAProxyConnectRequestHandler", "OnResponseReceived()");

                    var fdtConnectResponse = mConversionHelper.Transformer.CreateConnectResponseFromXml(response);

                    // The communication reference is then read separately from the raw XML.
                    serverResponse = mConversionHelper.ConvertConnectResponseToCS(fdtConnectResponse, null);
                    serverResponse.CommunicationReference = GetCommRefFromXml(response);
                }
                catch (Exception e)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Normal, string.Format("Error processing response:  {0}", e.Message), "FAProxyConnectRequestHandler", "OnResponseReceived()");
                    HandleException(new FdtOperationFailedException(string.Format("Error processing connect response: {0}", response), e));
                    return;
                }
            }
            else
            {
                Logger.LogInternalMessage(InternalLogCategory.Diagnostic,
                    string.Format("not mIsConvertedRequest: {0}", invokeId),
                    "FAProxyConnectRequestHandler", "OnResponseReceived()");
                // Pass-through requests receive the raw XML wrapped in a pass-through response,
                // with the reference read from the same XML.
                serverResponse = new FAFdtPassThroughConnectResponse (response);
                serverResponse.CommunicationReference = GetCommRefFromXml(response);
            }

            // A response without a communication reference is treated as a failure even when it
            // parsed. Only a non-empty reference completes the async result with the response.
            if (serverResponse.CommunicationReference == Guid.Empty)
            {
                HandleException(new FdtOperationFailedException(string.Format("Error processing connect response: {0}", response)));
                return;
            }

            (mAsyncResult as CancellableAsyncResult<object>).Complete(serverResponse);

            Logger.LogInternalMessage(InternalLogCategory.Diagnostic, string.Format("Function ended"),
                                      "FAProxyConnectRequestHandler", "OnResponseReceived()");
        }
    }
}
