/*
 * Sends a list of transaction requests through the channel agent as FDT 1.2 XML strings and
 * gathers the FDT 2.0 responses as they arrive. Execute subscribes to the channel agent's
 * TransactionResponseReceived event, converts each request and sends it under a new invoke id
 * stored in mSentRequest. OnResponseReceived uses that invoke id to find the original request,
 * converts the reply and passes it to AddTransactionResponse. Requests that are cancelled, fail to
 * convert or fail to send get a locally built error response instead, so every request still adds
 * one entry. AddTransactionResponse reports progress and completes the async result once the
 * number of responses reaches the number of requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FA.CommonUtil;

using Fdt;
using Fdt.Communication;
using Fdt.Transformers;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Handles one batch of transactions per Execute call; the async result is completed from
    /// whichever thread adds the last response.
    /// </summary>
    internal class Fdt2ProxyTransactionRequestHandler : CancellableProxyRequestHandler
    {
        protected ProgressCallback<FdtList<TransactionResponse>> mProgressCallback;
        protected FdtList<TransactionRequest> mRequest;
        /// <summary>
        /// Maps each invoke id to the request sent under it; Execute adds entries and
        /// OnResponseReceived removes them, both under a lock on this dictionary.
        /// </summary>
        protected Dictionary<String, TransactionRequest> mSentRequest;
        protected Guid mCommunicationReference;
        /// <summary>
        /// Collected responses, kept across Execute calls and cleared at the start of each; every
        /// addition goes through AddTransactionResponse under a lock on this list.
        /// </summary>
        protected FdtList<TransactionResponse> mResponse;
        protected FdtCommunicationSchemaTransformer mTransformer;

        /// <summary>
        /// Read only at the top of each loop pass in Execute, so requests already sent keep waiting
        /// for their replies after Cancel.
        /// </summary>
        protected bool mIsCancelled;

        public Fdt2ProxyTransactionRequestHandler(String blKey, FdtList<TransactionRequest> request, ProgressCallback<FdtList<TransactionResponse>> progress,
                                                    Guid communicationReference, Fdt1ChannelAgent channelAgent, FdtCommunicationSchemaTransformer transformer)
            : base(blKey, channelAgent)
        {
            this.mRequest = request;
            this.mCommunicationReference = communicationReference;
            this.mProgressCallback = progress;
            this.mTransformer = transformer;
            mSentRequest = new Dictionary<string, TransactionRequest>();
            this.mIsCancelled = false;
        }

        public override void Execute()
        {
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, "Function started", "Fdt2ProxyTransactionRequestHandler", "Execute()");
            // A null request list fails the operation before any event subscription is made.
            if (mRequest == null)
            {
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, "Transaction request is null.", "Fdt2ProxyTransactionRequestHandler", "Execute()");
                HandleException(new FdtOperationFailedException("Null reference: Transaction request"));
                return;
            }
            try
            {
                // The list is reused rather than replaced, so it is emptied before this run's
                // responses are counted.
                if (mResponse == null)
                {
                    mResponse = new FdtList<TransactionResponse>();
                }
                mResponse.Clear();
                // An empty request list completes at once with an empty response list, without
                // subscribing to the response event.
                if (mRequest.Count == 0)
                {
                    (mAsyncResult as CancellableAsyncResult<Object>).Complete(mResponse);
                    return;
                }
                try
                {
                    // The subscription is made before anything is sent, so a reply raised while
                    // TransactionRequest is still running can be handled; a failed subscription is
                    // only logged and sending continues.
                    Fdt1ChannelAgent.TransactionResponseReceived += OnResponseReceived;
                }
                catch (Exception ex)
                {
                    Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Event subscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source,
                            ex.TargetSite, ex.Message), "Fdt2ProxyTransactionRequestHandler", "Execute()");
                }
                foreach (TransactionRequest request in mRequest)
                {
                    TransactionResponse response = null;
                    String requestString = String.Empty;
                    // A cancelled request still gets a response carrying RequestCanceled and the
                    // request's Id, so the response count can reach the request count and the
                    // async result completes.
                    if (mIsCancelled)
                    {
                        Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, String.Format("Transaction request is cancelled.", "Fdt2ProxyTransactionRequestHandler", "Execute()"), "", "");
                        CommunicationError commError = GenerateCommunicationError(CommunicationErrors.RequestCanceled, "Transaction request is cancelled.");

                        // The placeholder response is created from the request's runtime type, and
                        // Id ties it back to the request it answers.
                        response = CommServiceTypeConversionHelper.CreateTransactionResponse(request.GetType());
                        response.Id = request.Id;
                        response.ErrorInformation = commError;
                        AddTransactionResponse(response);
                    }
                    else
                    {
                        try
                        {
                            // Turns the request into the FDT 1.2 XML string sent to the channel,
                            // stamped with this handler's communication reference.
                            requestString = mTransformer.CreateTransactionRequestXml(request, mCommunicationReference);
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Error converting the transaction request to FDT 1.2 request: {0} on {1}:{2} -- {3}", ex.GetType().Name,
                                ex.Source, ex.TargetSite, ex.Message), "Fdt2ProxyConnectRequestHandler", "Execute()");
                            // A request that cannot be converted is never sent: it gets an
                            // InternalError response and continue moves on to the next request.
                            CommunicationError commError = GenerateCommunicationError(CommunicationErrors.InternalError, "Error converting the transaction request to FDT 1.2 request.");

                            response = CommServiceTypeConversionHelper.CreateTransactionResponse(request.GetType());
                            response.Id = request.Id;
                            response.ErrorInformation = commError;
                            AddTransactionResponse(response);
                            continue;
                        }

                        Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, String.Format("Sending transaction request. RequestId: {0}; FieldbusFrame: {1}", request.Id,
                                                           requestString), "Fdt2ProxyTransactionRequestHandler", "Execute()");
                        // Each send gets its own new Guid string, which the channel agent passes
                        // back with the reply so OnResponseReceived can match it.
                        String invokeId = Guid.NewGuid().ToString();
                        try
                        {
                            // The request is stored before sending so that a reply arriving before
                            // TransactionRequest returns still finds its entry.
                            lock (mSentRequest)
                            {
                                if (!mSentRequest.ContainsKey(invokeId))
                                {
                                    mSentRequest.Add(invokeId, request);
                                }
                            }
                            // A false return is turned into an exception so that refusals and
                            // thrown errors both end in the same InternalError response below.
                            if (!Fdt1ChannelAgent.TransactionRequest(mBLKey, invokeId, requestString))
                            {
                                throw new FdtOperationFailedException("The channel agent refused the transaction request.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Communication channel throws an exception while sending transaction request.: {0} on {1}:{2} -- {3}",
                                                                ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt2ProxyTransactionRequestHandler", "Execute()");

                            // The error description carries the exception message; a failed send
                            // is answered locally and the loop carries on with the next request.
                            CommunicationError commError = GenerateCommunicationError(CommunicationErrors.InternalError, String.Format("Communication channel throws an exception while sending transaction request. Exception: {0}",
                                                                                                                    ex.Message));

                            response = CommServiceTypeConversionHelper.CreateTransactionResponse(request.GetType());
                            response.Id = request.Id;
                            response.ErrorInformation = commError;
                            AddTransactionResponse(response);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled inside the loop fails the whole operation and removes
                // the event subscription so no more replies are handled.
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Communication channel throws an exception while sending transaction request.: {0} on {1}:{2} -- {3}",
                                                                                                                ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                                                                                                "Fdt2ProxyTransactionRequestHandler", "Execute()");
                HandleException(new FdtOperationFailedException("Communication channel throws an exception while sending transaction request.", ex));
                Fdt1ChannelAgent.TransactionResponseReceived -= OnResponseReceived;
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns for an empty list and for
                // failures.
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, "Function ended", "Fdt2ProxyTransactionRequestHandler", "Execute()");
            }
        }

        public override void Cancel()
        {
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, "Function started", "Fdt2ProxyTransactionRequestHandler", "Cancel()");

            // Only sets the flag; Execute checks it before each request, and nothing sent earlier
            // is recalled.
            mIsCancelled = true;

            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, "Function ended", "Fdt2ProxyTransactionRequestHandler", "Cancel()");
        }

        /// <summary>
        /// Event handler that may run on the channel agent's thread, alongside Execute's loop.
        /// </summary>
        public void OnResponseReceived(string invokeId, string response)
        {
            //  Get the sent request based on invokeId
            TransactionRequest sentRequest = null;
            lock (mSentRequest)
            {
                // Invoke ids not in the dictionary are ignored, which includes ids this handler
                // never sent and replies whose entry was already removed.
                if (!mSentRequest.TryGetValue(invokeId, out sentRequest))
                {
                    return;
                }
                // Removing the entry means a second reply with the same invoke id is dropped
                // rather than counted twice.
                mSentRequest.Remove(invokeId);
            }
            
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, "Function started", "Fdt2ProxyTransactionRequestHandler", "OnResponseReceived()");
            if (mResponse == null)
            {
                mResponse = new FdtList<TransactionResponse>();
            }
            TransactionResponse transactResponse = null;

            // The transformer decides from the XML whether the reply is an error or a normal
            // result.
            if (FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Error == mTransformer.GetTypeOfTransactionResponse(response))
            {
                try
                {
                    // An error reply becomes an empty response of the kind matching the sent
                    // request, carrying the parsed CommunicationError, the communication reference
                    // and the request's Id.
                    CommunicationError commError = mTransformer.CreateCommunicationErrorFromXml(response);
                    transactResponse = mTransformer.CreateEmptyTransactionResponse(sentRequest);
                    transactResponse.CommunicationReference = mCommunicationReference;
                    transactResponse.ErrorInformation = commError;
                    transactResponse.Id = sentRequest.Id;
                }
                catch (Exception ex)
                {
                    Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Error converting FDT 1.2 response to FDT 2.0 response: Response: {0}, {1} on {2}:{3} -- {4}", response,
                                                                                                                        ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt2ProxyTransactionRequestHandler", "OnResponseReceived()");
                    // A reply that cannot be converted fails the whole operation; no response is
                    // added, and the subscription is removed so later replies are not handled.
                    HandleException(new FdtOperationFailedException(String.Format("Error converting Fdt 1.2 response to FDT 2.0 response: {0}", response), ex));
                    Fdt1ChannelAgent.TransactionResponseReceived -= OnResponseReceived;
                    return;
                }
            }
            else
            {
                try
                {
                    // The converted response's Id is overwritten with the sent request's Id,
                    // because matching is done through the invoke id.
                    transactResponse = mTransformer.CreateTransactionResponseFromXml(response);
                    transactResponse.Id = sentRequest.Id;
                }
                catch (Exception ex)
                {
                    Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Error converting FDT 1.2 response to FDT 2.0 response: Response: {0}, {1} on {2}:{3} -- {4}", response,
                                                                                                                    ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message),
                                                                                                                    "Fdt2ProxyTransactionRequestHandler", "OnResponseReceived()");
                    HandleException(new FdtOperationFailedException(String.Format("Error converting Fdt 1.2 response to FDT 2.0 response: {0}", response), ex));
                    Fdt1ChannelAgent.TransactionResponseReceived -= OnResponseReceived;
                    return;
                }
            }

            AddTransactionResponse(transactResponse);
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, "Function ended", "Fdt2ProxyTransactionRequestHandler", "OnResponseReceived()");
        }

        /// <summary>
        /// Adds one response and then either completes or reports progress. With 4 requests, the
        /// third response reports 3 * 100 / 4 = 75 and the fourth completes the result, so progress
        /// never reports 100.
        /// </summary>
        private void AddTransactionResponse(TransactionResponse response)
        {
            // Locking the list serializes responses built in Execute with replies handled on the
            // event thread, so the count check sees every addition.
            lock (mResponse)
            {
                mResponse.Add(response);
                // Uses >= rather than ==, so the result is also completed if more responses than
                // requests are added.
                if (mResponse.Count >= mRequest.Count)
                {
                    try
                    {
                        // Unsubscribing before completing stops later replies from reaching this
                        // handler once the batch is done.
                        Fdt1ChannelAgent.TransactionResponseReceived -= OnResponseReceived;
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Exception, String.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, 
                                                                ex.TargetSite, ex.Message), "Fdt2ProxyTransactionRequestHandler", "AddTransactionResponse()");
                    }

                    (mAsyncResult as CancellableAsyncResult<Object>).Complete(mResponse);
                    return;
                }
                // Integer division truncates, so 1 response of 3 requests reports 33.
                int percentage = mResponse.Count * 100 / mRequest.Count;
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, String.Format("Sending progress callback: Percentage: {0}",
                                                                                                            percentage), "Fdt2ProxyTransactionRequestHandler", "AddTransactionResponse()");
                // The progress info gets a new FdtList built from the current responses rather
                // than mResponse itself.
                ProgressInfo<FdtList<TransactionResponse>> info = new ProgressInfo<FdtList<TransactionResponse>>(percentage, new FdtList<TransactionResponse>(mResponse));
                if (this.mProgressCallback != null)
                {
                    // The callback is started through BeginInvoke with no completion callback, so
                    // this method does not wait for it while holding the lock.
                    this.mProgressCallback.BeginInvoke(info, null, null, null);
                }
            }
        }

        /// <summary>
        /// Builds the CommunicationError used for locally generated responses, labelled with the
        /// channel agent's UniqueDeviceTag.
        /// </summary>
        private CommunicationError GenerateCommunicationError(CommunicationErrors errType, string defaultDesc)
        {
            CommunicationError commError = new CommunicationError();
            commError.Error = errType;
            commError.ErrorDescriptor = defaultDesc;
            commError.DtmSystemGuiLabel = Fdt1ChannelAgent.UniqueDeviceTag;

            return commError;
        }
    }
}
