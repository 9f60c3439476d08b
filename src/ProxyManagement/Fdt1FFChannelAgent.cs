/*
 * Shares FMS connections to Foundation Fieldbus virtual field devices among the several DTM
 * sessions that use one FDT 1.x channel. TransactionRequest sorts each frame by its content:
 * initiate requests are pooled per VFD tag, so the device sees only the first one and later
 * callers wait for it or get its cached answer. Abort requests reach the device only when the last
 * session on that VFD leaves, and every other frame goes to the base agent. The shared state is
 * vfdConnectInfos, keyed by VFD tag, and it is emptied by ClearConnectionInfo and
 * OnCommunicationAborted. Device replies come back through each request handler's ResponseReceived
 * event into OnFmsInitiateResponse or OnFmsAbortResponse, which update the entry and pass the
 * reply on through OnTransactionResponseReceived.
 */
using System.Collections.Generic;
using FA.DataTypes.HelperClasses;
using Logging;
using System.Linq;

namespace FA.FdtFacilitation.ProxyManagement
{
    using vfd = System.String;

    /// <summary>Channel Agent for FF channel DTM</summary>
    internal class Fdt1FFChannelAgent : Fdt1MultiClientChannelAgent
    {
        /// <summary>
        /// Maps a VFD tag, read from the vfdTag element of an initiate frame, to that VFD's shared
        /// connection state. Code locks on the dictionary itself whenever it adds, removes, clears
        /// or looks up entries.
        /// </summary>
        private Dictionary<vfd, VfdConnectInfo> vfdConnectInfos;

        /// <summary>
        /// Holds the state of one VFD. A new entry is Disconnected, becomes Connecting when an
        /// initiate is sent, and becomes Connected when the response carries a communication
        /// reference. It becomes Disconnecting when the real abort is sent and is deleted when the
        /// abort response arrives.
        /// </summary>
        private class VfdConnectInfo
        {
            public string Vfd { get; private set; }
            /// <summary>
            /// Set from the successful initiate response; abort requests find their VFD by
            /// comparing this value with their own reference, ignoring case.
            /// </summary>
            public string FmsCommunicationReference { get; set; }
            /// <summary>
            /// Sessions that have asked for this VFD, with no duplicates. Its count decides whether
            /// an abort goes to the device or is answered locally.
            /// </summary>
            public List<string> ConnectedBLKeys { get; set; }
            /// <summary>
            /// Initiate requests still waiting for the device's answer. OnFmsInitiateResponse
            /// answers all of them and then empties the list.
            /// </summary>
            public List<string> InvokeIds { get; set; }
            /// <summary>
            /// The first successful initiate response, replayed to sessions that ask for the VFD
            /// while it is Connected.
            /// </summary>
            public string FmsInitiateResponse { get; set; }
            public DeviceState VfdDeviceStatus { get; set; }

            public VfdConnectInfo(string vfd)
            {
                Vfd = vfd;
                VfdDeviceStatus = DeviceState.Disconnected;
                InvokeIds = new List<string>();
                ConnectedBLKeys = new List<string>();
            }
        }

        public Fdt1FFChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol)
            : base(uniqueDeviceTag, commChannel, protocol)
        {
            this.vfdConnectInfos = new Dictionary<vfd, VfdConnectInfo>();
        }

        /// <summary>
        /// Returns false at once when the channel itself is not Connected. Routing uses plain
        /// substring tests on the frame, and the initiate test comes first, so a frame holding both
        /// markers takes the initiate path. That path always reports true.
        /// </summary>
        public override bool TransactionRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            var transactionStatus = true;
            if (this.deviceState != DeviceState.Connected)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, "Device is not connected",
                    CLASS_NAME, "TransactionRequest()");
                return false;
            }

            if (fieldbusFrame.Contains("<FmsInitiateRequest"))
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "Processing FmsInitiateRequest", CLASS_NAME, "TransactionRequest()");
                this.ProcessFmsInitiateRequest(blKey, invokeId, fieldbusFrame);
            }
            else if (fieldbusFrame.Contains("<FmsAbortRequest"))
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "Processing FmsAbortRequest", CLASS_NAME, "TransactionRequest()");
                transactionStatus = this.ProcessFmsAbortRequest(blKey, invokeId, fieldbusFrame);
            }
            else
            {
                transactionStatus = base.TransactionRequest(blKey, invokeId, fieldbusFrame);
            }
            // Runs after every request that passed the connection check, whichever path it took.
            this.ResetTimer();
            return transactionStatus;
        }

        /// <summary>
        /// Also drops every VFD entry, so the next initiate for any tag starts again from a new
        /// Disconnected entry.
        /// </summary>
        protected override void ClearConnectionInfo()
        {
            base.ClearConnectionInfo();

            // clear existing vfd connections info
            lock (this.vfdConnectInfos)
            {
                this.vfdConnectInfos.Clear();
            }
        }

        private void ProcessFmsInitiateRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("Function started: blkey:{0} invokeId:{1}", blKey, invokeId),
                CLASS_NAME, "ProcessFmsInitiateRequest()");
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("fieldbusFrame:{0}", fieldbusFrame), CLASS_NAME, "ProcessFmsInitiateRequest()");

            this.ValidateCommChannelObject();

            var vfdTag = GetTagValueFromXml(fieldbusFrame, "vfdTag", string.Empty);
            var vfdConnectInfo = this.GetVfdConnectInfo(vfdTag);
            if (vfdConnectInfo == null)
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "New VFD connection.", CLASS_NAME, "ProcessFmsInitiateRequest()");
                vfdConnectInfo = new VfdConnectInfo(vfdTag);
                this.AddVfdConnectInfo(vfdTag, vfdConnectInfo);
            }

            // The session and invoke id are recorded before the state is checked. A request that
            // arrives while the VFD is Connecting is therefore parked and answered later by
            // OnFmsInitiateResponse.
            lock (vfdConnectInfo.ConnectedBLKeys)
            {
                if (!vfdConnectInfo.ConnectedBLKeys.Contains(blKey))
                {
                    vfdConnectInfo.ConnectedBLKeys.Add(blKey);
                }
            }

            lock (vfdConnectInfo.InvokeIds)
            {
                if (!vfdConnectInfo.InvokeIds.Contains(invokeId))
                {
                    vfdConnectInfo.InvokeIds.Add(invokeId);
                }
            }

            // Example: session A asks for tag T, so an entry is created, A and id1 are recorded,
            // the request is sent and T is Connecting. Session B asks for T while T is Connecting:
            // B and id2 are recorded but nothing is sent, and the one response answers both id1
            // and id2. Session C asks after T is Connected and gets the cached response at once.
            if (vfdConnectInfo.VfdDeviceStatus == DeviceState.Disconnected ||
                vfdConnectInfo.VfdDeviceStatus == DeviceState.Disconnecting)
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    string.Format("Processing new FMS Initiate request. vfdTag:{0}", vfdTag),
                    CLASS_NAME, "ProcessFmsInitiateRequest()");
                var transactionRequest = new Fdt1TransactionRequestHandler(blKey, this.UniqueDeviceTag,
                    this.GetCommChannel(), invokeId, fieldbusFrame, this.protocolId);
                // The handler captures only the tag and looks the entry up again when the reply
                // comes. If the entry was cleared in the meantime, the reply is dropped.
                transactionRequest.ResponseReceived +=
                    delegate(string key, string id, string response)
                    {
                        this.OnFmsInitiateResponse(vfdTag, key, id, response);
                    };
                // OnFmsInitiateResponse acts only while the state is Connecting, so the state is
                // set before the request is handed over. A reply delivered during ProcessRequest
                // is then still accepted.
                vfdConnectInfo.VfdDeviceStatus = DeviceState.Connecting;
                this.mRequestManager.ProcessRequest(transactionRequest);
            }
            else if (vfdConnectInfo.VfdDeviceStatus == DeviceState.Connected)
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "FMS Initiate has been connected.", CLASS_NAME, "ProcessFmsInitiateRequest()");
                // send back the existing fms initiate response
                this.OnTransactionResponseReceived(blKey, invokeId, vfdConnectInfo.FmsInitiateResponse);

                // The id added above has already been answered from the cache, so it is taken out
                // again and the list keeps only unanswered requests.
                lock (vfdConnectInfo.InvokeIds)
                {
                    if (vfdConnectInfo.InvokeIds.Contains(invokeId))
                    {
                        vfdConnectInfo.InvokeIds.Remove(invokeId);
                    }
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                "Function ended", CLASS_NAME, "ProcessFmsInitiateRequest()");
        }

        /// <summary>
        /// Returns false when the frame has no communication reference, when no VFD has that
        /// reference, when this session is not among the VFD's sessions, or when the VFD is neither
        /// Connected nor Connecting.
        /// </summary>
        private bool ProcessFmsAbortRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            var transactionStatus = true;

            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("Function started: blkey:{0} invokeId:{1}", blKey, invokeId),
                CLASS_NAME, "ProcessFmsAbortRequest()");
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("fieldbusFrame:{0}", fieldbusFrame), CLASS_NAME, "ProcessFmsAbortRequest()");

            this.ValidateCommChannelObject();

            var fmsCommRef = GetTagValueFromXml(fieldbusFrame, "fftypes:communicationReference", string.Empty);
            if (string.IsNullOrEmpty(fmsCommRef))
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "Invalid fms communication reference",
                    CLASS_NAME, "ProcessFmsAbortRequest()");
                transactionStatus = false;
            }
            else
            {
                VfdConnectInfo vfdConnectInfo = null;
                lock (this.vfdConnectInfos)
                {
                    try
                    {
                        // When nothing matches, FirstOrDefault on the dictionary gives a default
                        // pair whose Value is null, so the result is null.
                        vfdConnectInfo = this.vfdConnectInfos.FirstOrDefault(kp => string.Equals(kp.Value.FmsCommunicationReference,
                            fmsCommRef, System.StringComparison.InvariantCultureIgnoreCase)).Value;
                    }
                    catch
                    {
                        // The vfd connect info is not created or already removed
                    }
                }

                if (vfdConnectInfo == null ||
                    !vfdConnectInfo.ConnectedBLKeys.Contains(blKey)) // Session not found in vfd connection
                {
                    Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                        string.Format("fms connection not found: commRef:{0} blKey:{1}", fmsCommRef, blKey),
                        CLASS_NAME, "ProcessFmsAbortRequest()");
                    transactionStatus = false;
                }
                else
                {
                    Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                        string.Format("Process FMS abort"),
                        CLASS_NAME, "ProcessFmsAbortRequest()");

                    if (vfdConnectInfo.VfdDeviceStatus == DeviceState.Connected ||
                        vfdConnectInfo.VfdDeviceStatus == DeviceState.Connecting)
                    {
                        // Example: sessions A and B share tag T. When A aborts, the count is 2, so
                        // A gets a locally built FmsAbort response and is removed while the device
                        // link stays up. When B aborts later, the count is 1, so the real abort is
                        // sent and T becomes Disconnecting.
                        if (vfdConnectInfo.ConnectedBLKeys.Count > 1)
                        {
                            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                                "Other sessions are still connected.",
                                CLASS_NAME, "ProcessFmsAbortRequest()");
                            this.OnTransactionResponseReceived(blKey, invokeId, this.GenerateFmsAbortResponse(fmsCommRef));

                            lock (vfdConnectInfo.ConnectedBLKeys)
                            {
                                // remove the session from the connected ble key
                                if (vfdConnectInfo.ConnectedBLKeys.Contains(blKey))
                                {
                                    vfdConnectInfo.ConnectedBLKeys.Remove(blKey);
                                }
                            }
                        }
                        else
                        {
                            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                                "Processing new FMS abort request.",
                                CLASS_NAME, "ProcessFmsAbortRequest()");
                            var transactionRequest = new Fdt1TransactionRequestHandler(blKey, this.UniqueDeviceTag,
                                this.GetCommChannel(), invokeId, fieldbusFrame, this.protocolId);
                            transactionRequest.ResponseReceived +=
                                delegate(string key, string id, string response)
                                {
                                    this.OnFmsAbortResponse(vfdConnectInfo.Vfd,
                                        key, id, response);
                                };
                            this.mRequestManager.ProcessRequest(transactionRequest);
                            // ProcessFmsInitiateRequest treats Disconnecting like Disconnected, so
                            // a new initiate for this tag sends a fresh request to the device.
                            vfdConnectInfo.VfdDeviceStatus = DeviceState.Disconnecting;
                        }
                    }
                    else
                    {
                        Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                            string.Format("fms connection is not connected: commRef:{0} blKey:{1}", fmsCommRef, blKey),
                            CLASS_NAME, "ProcessFmsAbortRequest()");
                        transactionStatus = false;
                    }
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
               "Function ended", CLASS_NAME, "ProcessFmsAbortRequest()");
            return transactionStatus;
        }

        /// <summary>
        /// Builds a standard FmsAbort response that echoes the given communication reference. It
        /// answers a session that leaves a VFD which other sessions still use.
        /// </summary>
        private string GenerateFmsAbortResponse(string fmsCommRef)
        {
            return string.Format(
                "<?xml version=\"1.0\"?>\r\n                                    <FDT xmlns=\"x-schema:FdtFFH1CommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" \r\n                                    xmlns:fftypes=\"x-schema:FdtFFDataTypesSchema.xml\" xmlns:fms=\"x-schema:FdtFFFmsSchema.xml\">\r\n                                    <fms:FmsStandardResponse fftypes:communicationReference=\"{0}\" fms:responseType=\"FmsAbort\">\r\n                                    </fms:FmsStandardResponse>\t\t\r\n                                    </FDT>",
                fmsCommRef);
        }

        /// <summary>
        /// Success is judged only by whether the response holds a non-empty communicationReference.
        /// On failure the VFD's session list is emptied and the state goes back to Disconnected, so
        /// the next initiate tries again. In both cases the raw response goes to every pending
        /// invoke id.
        /// </summary>
        private void OnFmsInitiateResponse(string vfdTag, string blkey, string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("Function started: invokeId:{0}; vfdTag:{1}; blKey:{2}", invokeId, vfdTag, blkey),
                CLASS_NAME, "OnFmsInitiateResponse()");
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("response:{0}", response), CLASS_NAME, "OnFmsInitiateResponse()");

            var vfdConnectInfo = this.GetVfdConnectInfo(vfdTag);
            // A reply is ignored when its entry is gone or no longer Connecting, for example after
            // the map was cleared by an abort or a connection reset.
            if (vfdConnectInfo != null &&
                vfdConnectInfo.VfdDeviceStatus == DeviceState.Connecting)
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "Send fms initiate response", CLASS_NAME, "OnFmsInitiateResponse()");
                var commRef = GetTagValueFromXml(response, "fftypes:communicationReference", string.Empty);
                if (!string.IsNullOrEmpty(commRef))
                {
                    Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                           "FmsInitiate successful", CLASS_NAME, "OnFmsInitiateResponse()");
                    vfdConnectInfo.FmsInitiateResponse = response;
                    vfdConnectInfo.VfdDeviceStatus = DeviceState.Connected;
                    vfdConnectInfo.FmsCommunicationReference = commRef;
                }
                else
                {
                    Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                         "FmsInitiate unsuccessful", CLASS_NAME, "OnFmsInitiateResponse()");
                    vfdConnectInfo.FmsInitiateResponse = string.Empty;
                    vfdConnectInfo.VfdDeviceStatus = DeviceState.Disconnected;
                    vfdConnectInfo.FmsCommunicationReference = string.Empty;

                    lock (vfdConnectInfo.ConnectedBLKeys)
                    {
                        vfdConnectInfo.ConnectedBLKeys.Clear();
                    }
                }

                // send back the fms initiate response and all pending invoke id
                lock (vfdConnectInfo.InvokeIds)
                {
                    foreach (var id in vfdConnectInfo.InvokeIds)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                            string.Format("Sending fms initiate response invokeId:{0}", id),
                            CLASS_NAME, "OnFmsInitiateResponse()");
                        // Every pending id is answered under the BL key of the request that
                        // actually went to the device.
                        this.OnTransactionResponseReceived(blkey, id, response);
                    }

                    vfdConnectInfo.InvokeIds.Clear();
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                "Function ended", CLASS_NAME, "OnFmsInitiateResponse()");
        }

        /// <summary>
        /// Passes the device's reply to the session that sent the abort and deletes the entry, so a
        /// later initiate for the tag builds a new one.
        /// </summary>
        private void OnFmsAbortResponse(string vfdTag, string blkey, string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("Function started: invokeId:{0}; vfdTag:{1}; blKey:{2}", invokeId, vfdTag, blkey),
                CLASS_NAME, "OnFmsAbortResponse()");
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("response:{0}", response), CLASS_NAME, "OnFmsAbortResponse()");

            var vfdConnectInfo = this.GetVfdConnectInfo(vfdTag);
            if (vfdConnectInfo != null)
            {
                //send back the response
                this.OnTransactionResponseReceived(blkey, invokeId, response);
                this.RemoveVfdConnectInfo(vfdTag);
            }
            else
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                    "FMS connect info not found", CLASS_NAME, "OnFmsAbortResponse()");
            }
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                "Function ended", CLASS_NAME, "OnFmsAbortResponse()");
        }

        #region Connection Helpers
        /// <summary>
        /// Dictionary.Add throws on a key that is already present. Its only caller reaches it after
        /// GetVfdConnectInfo found no entry for the tag.
        /// </summary>
        private void AddVfdConnectInfo(string tag, VfdConnectInfo connectInfo)
        {
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("Adding fms connection info: tag = {0}", tag), CLASS_NAME, "AddVfdConnectInfo()");

            // remove the device connection first if already exist
            this.RemoveDeviceConnectInfo(tag);

            lock (this.vfdConnectInfos)
            {
                // add the device connection
                this.vfdConnectInfos.Add(tag, connectInfo);
            }
        }

        private void RemoveVfdConnectInfo(string tag)
        {
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                string.Format("Removing fms connection info: tag = {0}", tag),
                CLASS_NAME, "RemoveVfdConnectInfo()");
            if (this.vfdConnectInfos.ContainsKey(tag))
            {
                lock (this.vfdConnectInfos)
                {
                    // remove the connection info
                    this.vfdConnectInfos.Remove(tag);
                }
            }
        }

        /// <summary>
        /// Returns null when the tag has no entry. TryGetValue throws ArgumentNullException for a
        /// null tag.
        /// </summary>
        private VfdConnectInfo GetVfdConnectInfo(string tag)
        {
            VfdConnectInfo connectInfo = null;
            lock (this.vfdConnectInfos)
            {
                this.vfdConnectInfos.TryGetValue(tag, out connectInfo);
            }

            return connectInfo;
        }

        #endregion

        /// <summary>
        /// Uses the channel-level communicationReference held by the base agent, not the reference
        /// of any single VFD.
        /// </summary>
        protected override string GenerateFdtDisconnectResponse()
        {
            return string.Format(
                "<?xml version=\"1.0\"?>\r\n                                    <FDT xmlns=\"x-schema:FdtFFH1CommunicationSchema.xml\"  xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"\r\n                                            xmlns:fftypes=\"x-schema:FdtFFDataTypesSchema.xml\">\r\n                                    <DisconnectResponse fftypes:communicationReference=\"{0}\">\r\n                                    </DisconnectResponse>\t\t\r\n                                    </FDT>",
                this.communicationReference);
        }

        protected override string GenerateAbortRequest(string commRef)
        {
            return string.Format(
                @"<FDT xmlns="""" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"" xmlns:fftypes=""x-schema:FdtFFDataTypesSchema.xml""><Abort fftypes:communicationReference=""{0}""/></FDT>",
                commRef);
        }

        /// <summary>
        /// Additionally clear vfd connect infos
        /// </summary>
        protected override void OnCommunicationAborted(string communicationReference)
        {
            base.OnCommunicationAborted(communicationReference);

            // connection aborted, clear the info for good
            lock (this.vfdConnectInfos)
            {
                this.vfdConnectInfos.Clear();
            }
        }

        /// <summary>
        /// FMS-specific error elements are detected by substring match; any other response is left
        /// to the base agent to judge.
        /// </summary>
        protected override bool HasTransactionError(string response)
        {
            bool hasError = false;
            if (response.Contains("fms:FmsServiceError") ||
                response.Contains("fms:FmsInitiateError"))
            {
                hasError = true;
            }
            else
            {
                hasError = base.HasTransactionError(response);
            }
            return hasError;
        }
    }
}
