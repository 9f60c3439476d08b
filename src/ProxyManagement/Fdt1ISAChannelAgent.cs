using FA.CommonUtil;
using FA.ServiceClients;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welbetor.Fa.Config.Utility;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// FDT 1.1 ISA100 Channel Agent
    /// 
    /// Shares the connection and the port connections of an ISA100 device among multiple FDT 1.1 client
    /// sessions.  Only a single port connection is kept for each remote port; connect port and disconnect
    /// port requests are handled by the channel agent and answered locally where possible.
    /// 
    /// When a connect request with a lower burst value is received, the current connection is aborted,
    /// the device is reconnected and all port connections are re-established.  Communication references
    /// are translated between the client sessions and the new connection.
    /// </summary>
    class Fdt1ISAChannelAgent : Fdt1MultiClientChannelAgent
    {
        #region Private Class Members
        /// <summary>
        /// Description of port connections.  The key is the port.
        /// </summary>
        private Dictionary<string, PortConnectInfo> portConnectInfos;

        /// <summary>
        /// Value of the burst property of the last incoming connect request
        /// </summary>
        private int? currentBurst = null;

        /// <summary>
        /// Communication reference of the connection created by a lower-burst reconnect. Clients
        /// keep using the initial communicationReference, so frames are translated in both
        /// directions while this is non-empty. It is cleared by a normal connect response and by
        /// ClearConnectionInfo.
        /// </summary>
        private string newCommRef;

        /// <summary>
        /// Blocking object used to make incoming transactions wait while reconnect is
        /// in progress
        /// </summary>
        ManualResetEvent holdTransactions = new ManualResetEvent(true);
        #endregion

        #region Constructors and Methods
        /// <summary>
        /// Creates a new ISA100 FDT 1.1 channel agent
        /// </summary>
        /// <param name="uniqueDeviceTag">Unique device tag</param>
        /// <param name="commChannel">Communication channel for the device</param>
        /// <param name="protocol">Protocol Info</param>
	    public Fdt1ISAChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol) 
            : base (uniqueDeviceTag, commChannel, protocol)
        { 
            // Port connections are tracked per agent and keyed by shortPort.
            this.portConnectInfos = new Dictionary<string, PortConnectInfo>();
            this.currentBurst = null;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Handles connect requests for ISA100 devices.  If a lower burst value is received, the device
        /// is reconnected; otherwise the request is handled by the base channel agent.
        /// </summary>
        /// <param name="blKey">Unique FBL key.  Should be the requestor unique key.</param>
        /// <param name="invokeId">The request's identifier</param>
        /// <param name="protocolId">The protocol of the device</param>
        /// <param name="fieldbusFrame">The fieldbus physical frame</param>
        /// <returns>True if the request was processed, false otherwise</returns>
        public override bool ConnectRequest(string blKey, string invokeId, string protocolId, string fieldbusFrame)
        {
            bool processed = false;
            // The burst check runs first. If it triggered a reconnect, that reconnect answers the
            // request and the base ConnectRequest is skipped.
            processed = CheckBurstValue(blKey, invokeId, protocolId, fieldbusFrame);

            if(!processed)
            {
                processed = base.ConnectRequest(blKey, invokeId, protocolId, fieldbusFrame);
            }

            return processed;
        }

        /// <summary>
        /// Handles transaction requests for ISA100 devices.  Connect port and disconnect port requests are
        /// processed by the channel agent, other requests are forwarded using the current communication
        /// reference.  The timer is reset after each request.
        /// </summary>
        /// <param name="blKey">Unique FBL key.  Should be the requestor unique key.</param>
        /// <param name="invokeId">The request's identifier</param>
        /// <param name="fieldbusFrame">The fieldbus physical frame</param>
        /// <returns>True if the request was processed, false otherwise</returns>
        public override bool TransactionRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            // Blocks for as long as a reconnect holds the event reset. It is released on reconnect
            // failure or at the end of ReconnectPorts.
            holdTransactions.WaitOne();

            // Starts as true, so the ConnectPortRequest path always reports the request as
            // processed.
            bool processed = true;

            if (deviceState == DeviceState.Connected)
            {
                //replace request commref with API commref
                string commRef = string.Empty;
                // A ConnectPortRequest carries the device communicationReference. All other
                // requests carry a port communication reference.
                if (fieldbusFrame.Contains("<ConnectPortRequest"))
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Processing ConnectPortRequest"), CLASS_NAME, "TransactionRequest()");

                    commRef = GetTagValueFromXml(fieldbusFrame, "isa100types:communicationReference", string.Empty);
                    if (!string.IsNullOrEmpty(this.newCommRef) && !string.IsNullOrEmpty(commRef))
                    {
                        // After a reconnect the client's initial reference is swapped for
                        // newCommRef. String.Replace changes every occurrence of that text in the
                        // frame, not only the attribute.
                        fieldbusFrame = fieldbusFrame.Replace(commRef, newCommRef);
                    }
                    
                    ProcessConnectPortRequest(blKey, invokeId, fieldbusFrame); 
                }
                else
                {
                    commRef = GetTagValueFromXml(fieldbusFrame, "isa100types:portCommunicationReference", string.Empty);

                    // Matches either the initial or the reconnected port reference.
                    PortConnectInfo info = GetPortConnectInfoByPortCommRef(commRef);
                    if (info != null && !string.IsNullOrEmpty(info.NewPortCommRef) && !string.IsNullOrEmpty(commRef))
                    {
                        // NewPortCommRef is set only by a successful ReconnectPorts. Before that,
                        // the client's port reference is already the device's.
                        fieldbusFrame = fieldbusFrame.Replace(commRef, info.NewPortCommRef);
                    }

                    if (fieldbusFrame.Contains("<DisconnectPortRequest"))
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Processing DisconnectPortRequest"), CLASS_NAME, "TransactionRequest()");
                        
                        // Port disconnects are routed through the port bookkeeping so that a port
                        // shared by several sessions is not closed for all of them.
                        processed = ProcessDisconnectPortRequest(blKey, invokeId, fieldbusFrame);
                    }
                    else
                    {
                        processed = base.TransactionRequest(blKey, invokeId, fieldbusFrame);
                    }
                }

                //set new timer since new request was sent to the device
                ResetTimer();
            }
            else
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("Device is not connected"), CLASS_NAME, "TransactionRequest()");
                // Requests made while the device is not Connected are rejected and do not reset
                // the timer.
                processed = false;
            }

            return processed;
        }

        /// <summary>
        /// Handles communication abortion of Transactions for the Channel Agent.  If the aborted communication
        /// reference is the one of the reconnected connection, the initial communication reference is used.
        /// </summary>
        /// <param name="communicationReference">The field protocol Communication Reference</param>
        protected override void OnCommunicationAborted(string communicationReference)
        {
            // The device reports aborts under newCommRef, but the base agent and its clients only
            // know the initial reference. The match is case-insensitive.
            if(!string.IsNullOrEmpty(newCommRef) && communicationReference.Equals(this.newCommRef, StringComparison.InvariantCultureIgnoreCase))
            {
                base.OnCommunicationAborted(this.communicationReference);
            }
            else
            {
                base.OnCommunicationAborted(communicationReference);
            }
        }

        /// <summary>
        /// Called when a connect response has been received from the device.
        /// </summary>
        /// <param name="blKey">Blacklist key</param>
        /// <param name="invokeId">Request invokeId</param>
        /// <param name="response">Request response</param>
        protected override void OnConnectResponseReceived(string blKey, string invokeId, string response)
        {
            // A regular connect response means a fresh connection, so translation to an older
            // reconnect reference stops.
            newCommRef = string.Empty;
            base.OnConnectResponseReceived(blKey, invokeId, response);
        }
        protected override void OnTransactionResponseReceived(string blkey, string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Function started"), CLASS_NAME, "OnTransactionResponseReceived()");

            //If the device was reconnected, replace the port communication reference of the response
            //with the initial communication reference known to the FDT 1.1 client applications.
            string portCommRef = GetTagValueFromXml(response, "isa100types:portCommunicationReference", string.Empty);
            PortConnectInfo info = GetPortConnectInfoByPortCommRef(portCommRef);
            // Only after a reconnect: the device's new port reference is replaced by the initial
            // one the client holds. Every occurrence of the text is replaced.
            if (!string.IsNullOrEmpty(this.newCommRef) && !string.IsNullOrEmpty(portCommRef) && info != null)
            {
                Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Connection was reconnected newCommRef:{0}. replace commRef with the initial commRef:{1}; response:{2}", newCommRef, info.PortCommRef, response), CLASS_NAME, "OnTransactionResponseReceived()");
                response = response.Replace(portCommRef, info.PortCommRef);
            }

            base.OnTransactionResponseReceived(blkey, invokeId, response);

            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Function ended"), CLASS_NAME, "OnTransactionResponseReceived()");
        }


        /// <summary>
        /// Generates a disconnect response, including the FDT Header/footer information
        /// </summary>
        /// <returns>The FDT 1.1 Disconnect Response</returns>
        protected override string GenerateFdtDisconnectResponse()
        {
            string response = "<?xml version=\"1.0\"?>\r\n                                " +
                                "<FDT xmlns=\"x-schema:FdtISA100CommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"\r\n" +
                                "                                        xmlns:isa100types=\"x-schema:FdtISA100DataTypesSchema.xml\">\r\n" +
                                "                                <DisconnectResponse isa100types:communicationReference=\"{0}\">\r\n" +
                                "                                <isa100types:Status isa100types:status=\"ok\" isa100types:statusDetail=\"none\" isa100types:statusCode=\"0\" isa100types:statusDescription=\"\" />\r\n" +
                                "                                </DisconnectResponse>\t\t\r\n" +
                                "                                </FDT>";

            // Always answers with the initial reference, never newCommRef.
            return string.Format(response, this.communicationReference);
        }

        /// <summary>
        /// Clears the connection information
        /// </summary>
        protected override void ClearConnectionInfo()
        {
            base.ClearConnectionInfo();
            // The next connect request only records its burst. No lower-burst reconnect can happen
            // until a burst has been recorded again.
            currentBurst = null;
            newCommRef = string.Empty;

            // Every access to portConnectInfos in this class is done under a lock on the
            // dictionary.
            lock (portConnectInfos)
            {
                portConnectInfos.Clear();
            }
        }

        /// <summary>
        /// Checks whether the transaction response contains any errors
        /// </summary>
        /// <param name="response">Transaction response</param>
        /// <returns>True if it has a error, false otherwise</returns>
        protected override bool HasTransactionError(string response)
        {
            bool hasError = false;

            // A case-sensitive substring test on the ISA100 status attribute. Anything else is
            // left to the base check.
            if (response.Contains("isa100types:status=\"error\""))
            {
                hasError = true;
            }
            else
            {
                hasError = base.HasTransactionError(response);
            }

            return hasError;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Checks the burst value of the incoming connect request.  If the device is connected and the
        /// burst value is lower than the current one, the connection is aborted and the device is
        /// reconnected.  The received burst value becomes the current one.
        /// </summary>
        /// <param name="blKey">Unique FBL key.  Should be the requestor unique key.</param>
        /// <param name="invokeId">The request's identifier</param>
        /// <param name="protocolId">The protocol of the device</param>
        /// <param name="fieldbusFrame">The fieldbus physical frame</param>
        /// <returns>True if the request was processed, false otherwise</returns>
        private bool CheckBurstValue(string blKey, string invokeId, string protocolId, string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started"), CLASS_NAME, "CheckBurstValue()");
            bool processed = false;

            // While Connecting, the burst is neither compared nor recorded.
            if (deviceState != DeviceState.Connecting)
            {
                string burstStr = GetTagValueFromXml(fieldbusFrame, "isa100types:burst", string.Empty);
                int burst = 0;

                // A missing or non-numeric burst leaves currentBurst unchanged.
                if (int.TryParse(burstStr, out burst))
                {
                    // Reconnects only for a strictly lower burst while connected. Example: with
                    // currentBurst 10, a request with 5 reconnects, while 20 just becomes the
                    // current value.
                    if (deviceState == DeviceState.Connected && currentBurst != null && burst < currentBurst)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Lower burst received, initial: {0}, new: {1}", currentBurst, burst), CLASS_NAME, "CheckBurstValue()");
                        // Reset before the abort so new transactions wait instead of using the
                        // connection being torn down.
                        holdTransactions.Reset();

                        //pause the request manager and send an abort
                        mRequestManager.SetProcessThreadToPaused(true);

                        Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Sending abort request to communication channel"), CLASS_NAME, "CheckBurstValue()");
                        // The abort is sent with the initial communicationReference, which is the
                        // connection being replaced.
                        this.GetCommChannel().Abort(blKey, GenerateAbortRequest(communicationReference));

                        //reconnect to the device and replay all connections
                        processed = Reconnect(blKey, invokeId, protocolId, fieldbusFrame);
                    }

                    // Recorded even after a reconnect, so later requests compare against the
                    // lowered value.
                    currentBurst = burst;
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "CheckBurstValue()");

            return processed;
        }

        /// <summary>
        /// Reconnects to the device using the existing protocol
        /// </summary>
        /// <param name="blKey">Unique FBL key.  Should be the requestor unique key.</param>
        /// <param name="invokeId">The request's identifier</param>
        /// <param name="protocolId">The protocol of the device</param>
        /// <param name="fieldbusFrame">The fieldbus physical frame</param>
        /// <returns>True if the connect request was processed, false otherwise</returns>
        private bool Reconnect(string blKey, string invokeId, string protocolId, string fieldbusFrame)
        {
            bool result = true;

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started"), CLASS_NAME, "Reconnect()");

            ValidateCommChannelObject();

            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Creating new connect info blKey:{0} invokeId:{1}", blKey, invokeId), CLASS_NAME, "Reconnect()");

            //create a new connect info
            DeviceConnectInfo info = new DeviceConnectInfo(blKey) { FdtConnectInvokeId = invokeId, FdtConnectRequest = fieldbusFrame };
            // The requesting session gets its own connect info under its blKey, just as a normal
            // connect would.
            AddDeviceConnectInfo(blKey, info);

            //create new connect request transaction and add it to the priority queue
            Fdt1RequestHandler connectRequestHandler = new Fdt1ConnectRequestHandler(blKey,
                                                                                UniqueDeviceTag,
                                                                                GetCommChannel(),
                                                                                invokeId,
                                                                                fieldbusFrame,
                                                                                protocolId);

            connectRequestHandler.ResponseReceived += delegate(string key, string id, string response)
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Connect response received"), CLASS_NAME, "Reconnect()");
                Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("invoke id:{0} response:{1}", invokeId, response), CLASS_NAME, "Reconnect()");

                // An empty reference in the reconnect response means the reconnect failed.
                this.newCommRef = GetTagValueFromXml(response, "isa100types:communicationReference", string.Empty);

                if (string.IsNullOrEmpty(this.newCommRef))
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Reconnect unsuccessful"), CLASS_NAME, "Reconnect()");
                    // On failure, queued requests are cancelled and processing resumes. State is
                    // cleared before the held transactions are released, so they find a cleared
                    // connection.
                    mRequestManager.CancelAllRequests();
                    mRequestManager.SetProcessThreadToPaused(false);

                    lock (portConnectInfos)
                    {
                        this.portConnectInfos.Clear();
                    }

                    this.ClearConnectionInfo();

                    holdTransactions.Set();

                    result = false;
                }
                else
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Reconnect successful: newCommRef:{0}", newCommRef), CLASS_NAME, "Reconnect()");
                    //update the request manager
                    foreach (string connectedBLKey in GetListOfConnectedBLKeys())
                    {
                        // Queued requests of every connected session are moved to the new
                        // reference while processing is still paused.
                        mRequestManager.ReplaceRequestCommRef(connectedBLKey, communicationReference, this.newCommRef);
                    }

                    //try to reconnect all ports
                    this.ReconnectPorts();
                    // Processing resumes only after every port has been replayed. The requester is
                    // then answered through base.OnConnectResponseReceived, not this override, so
                    // newCommRef is not cleared. The response's newCommRef text is swapped for the
                    // initial reference.
                    mRequestManager.SetProcessThreadToPaused(false);

                    //answer the requesting session with the initial communication reference
                    base.OnConnectResponseReceived(key, id, response.Replace(this.newCommRef, communicationReference));
                }

                Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Function started"), CLASS_NAME, "Reconnect()");
            };

            // Priority handling lets the reconnect run ahead of already queued requests.
            mRequestManager.ProcessPriorityRequest(connectRequestHandler);

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "Reconnect()");

            return result;
        }

        /// <summary>
        /// Reconnects all connections after reconnecting to the device
        /// </summary>
        private void ReconnectPorts()
        {
            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started"), CLASS_NAME, "ReconnectPorts()");
            // Failed ports are collected and removed after the loop, because portConnectInfos
            // cannot change while it is being enumerated.
            List<string> disconnectedPorts = new List<string>();

            foreach(PortConnectInfo info in this.portConnectInfos.Values)
            {   
                // Only Connected ports are replayed. Ports in Connecting or Disconnecting are left
                // as they are.
                if(info.PortDeviceStatus == DeviceState.Connected)
                {
                    // A per-port event makes the replay sequential: each port waits for its own
                    // response before the next is sent.
                    AutoResetEvent reconnectPortEvent = new AutoResetEvent(false);

                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Sending connect port for old comm ref: {0}, port: {1}, using new comm ref: {2}", info.PortCommRef, info.Port, this.newCommRef), CLASS_NAME, "ReconnectPorts()");

                    // Sent for the first session on the port. A connected port keeps at least one
                    // key, because the disconnect path removes a key only while more than one
                    // remains. A fresh GUID invoke id keeps this request apart from any client
                    // invoke id.
                    Fdt1RequestHandler connectPortRequestHandler = new Fdt1TransactionRequestHandler(info.ConnectedBLKeys[0],
                                                                        UniqueDeviceTag,
                                                                        GetCommChannel(),
                                                                        Guid.NewGuid().ToString(),
                                                                        GenerateConnectPortRequest(this.newCommRef, info.Port),
                                                                        protocolId);

                    connectPortRequestHandler.ResponseReceived += delegate(string key, string id, string response)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Connect port response received"), CLASS_NAME, "ReconnectPorts()");
                        Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("response:{0}, blkey:{1}", response, key), CLASS_NAME, "ReconnectPorts()");

                        // An empty reference marks the port as lost. It is removed from the table
                        // after the loop.
                        info.NewPortCommRef = GetTagValueFromXml(response, "isa100types:portCommunicationReference", string.Empty);

                        if(string.IsNullOrEmpty(info.NewPortCommRef))
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Reconnect port unsuccessful"), CLASS_NAME, "ReconnectPorts()");
                            info.PortDeviceStatus = DeviceState.Disconnected;
                            disconnectedPorts.Add(info.Port);
                        }
                        else
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Reconnect port successful: portCommRef:{0}", info.NewPortCommRef), CLASS_NAME, "ReconnectPorts()");
                            foreach (string connectedBlKey in info.ConnectedBLKeys)
                            {
                                // Queued requests of each session on this port are moved from the
                                // old port reference to the new one.
                                mRequestManager.ReplaceRequestCommRef(connectedBlKey, info.PortCommRef, info.NewPortCommRef);
                            }
                        }

                        reconnectPortEvent.Set();
                    };

                    mRequestManager.ProcessPriorityRequest(connectPortRequestHandler);

                    //wait for the connect port response
                    int maxTimeOut = int.Parse(ConfigUtility.GetInstance().BLFrameServerConfigUtility.GetValueFromKey("ProxyRequestTimeOut", "80000")) + 200;

                    // The wait is ProxyRequestTimeOut plus 200 ms, for example 80000 + 200 = 80200
                    // ms with the default. int.Parse throws if the configured value is not
                    // numeric.
                    if (!reconnectPortEvent.WaitOne(maxTimeOut))
                    {
                        //timed-out
                        Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Sending connect port timed-out port:{0}", info.Port), CLASS_NAME, "ReconnectPorts()");
                        info.PortDeviceStatus = DeviceState.Disconnected;
                        disconnectedPorts.Add(info.Port);
                    }
                }
            }

            foreach(string port in disconnectedPorts)
            {
                RemovePortConnectInfo(port);
            }

            // Transactions are released only after all ports are replayed or dropped.
            holdTransactions.Set();

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "ReconnectPorts()");
        }

        /// <summary>
        /// Processes incoming connect port requests
        /// </summary>
        /// <param name="blKey">The blacklist key of the request</param>
        /// <param name="invokeId">The request's invoke identifier</param>
        /// <param name="fieldbusFrame">The request's fieldbus frame</param>
        private void ProcessConnectPortRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started: blkey:{0} invokeId:{1}", blKey, invokeId), CLASS_NAME, "ProcessConnectPortRequest()");
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("fieldbusFrame:{0}", fieldbusFrame), CLASS_NAME, "ProcessConnectPortRequest()");

            ValidateCommChannelObject();

            // Ports are keyed by the shortPort attribute, or by an empty string when it is
            // missing.
            string port = GetTagValueFromXml(fieldbusFrame, "isa100types:shortPort", string.Empty);

            PortConnectInfo pInfo = GetPortConnectInfo(port);
            if (pInfo == null)
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("New port connection."), CLASS_NAME, "ProcessConnectPortRequest()");
                pInfo = new PortConnectInfo(port);
                // Only reached when the port has no entry, so the Add in AddPortConnectInfo finds
                // no duplicate key.
                AddPortConnectInfo(port, pInfo);
            }

            //add information to port connect info
            lock (pInfo.ConnectedBLKeys)
            {
                // A session that connects the same port twice is counted once.
                if (!pInfo.ConnectedBLKeys.Contains(blKey))
                {
                    pInfo.ConnectedBLKeys.Add(blKey);
                }
            }

            lock (pInfo.InvokeIds)
            {
                // The invoke id is kept until the device answers, so every waiting request can be
                // answered then.
                if (!pInfo.InvokeIds.Contains(invokeId))
                {
                    pInfo.InvokeIds.Add(invokeId);
                }
            }

            //check the port status
            if ((pInfo.PortDeviceStatus == DeviceState.Disconnected) || (pInfo.PortDeviceStatus == DeviceState.Disconnecting))
            {
                // Disconnected or Disconnecting means the device must be asked again. In
                // Connecting, neither branch runs, and the queued invoke id is answered by the
                // pending response.
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Processing new connect port request. port:{0}", port), CLASS_NAME, "ProcessConnectPortRequest()");

                //send request to device
                Fdt1RequestHandler requestHandler = new Fdt1TransactionRequestHandler(blKey,
                                                                                    UniqueDeviceTag,
                                                                                    GetCommChannel(),
                                                                                    invokeId,
                                                                                    fieldbusFrame,
                                                                                    protocolId);

                requestHandler.ResponseReceived += delegate(string key, string id, string response)
                {
                    OnConnectPortResponse(port, key, id, response);
                };

                // Marking the port Connecting before queuing makes further requests for it wait on
                // this response instead of sending duplicates.
                pInfo.PortDeviceStatus = DeviceState.Connecting;

                mRequestManager.ProcessRequest(requestHandler);
            }
            else if (pInfo.PortDeviceStatus == DeviceState.Connected)
            {
                //return a response directly
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("connect port has been connected."), CLASS_NAME, "ProcessConnectPortRequest()");
                // An already connected port is answered from the cached device response without
                // contacting the device.
                base.OnTransactionResponseReceived(blKey, invokeId, pInfo.ConnectPortResponse);

                lock (pInfo.InvokeIds)
                {
                    if (pInfo.InvokeIds.Contains(invokeId))
                    {
                        // The id was added above but has already been answered, so it is removed
                        // so the next device response does not answer it again.
                        pInfo.InvokeIds.Remove(invokeId);
                    }
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "ProcessConnectPortRequest()");
        }

        /// <summary>
        /// Processes incoming disconnect port request.
        /// </summary>
        /// <param name="blKey">The blacklist key of the request</param>
        /// <param name="invokeId">The request's invoke identifier</param>
        /// <param name="fieldbusFrame">The request's fieldbus frame</param>
        /// <returns>True if the request was processed, false otherwise.</returns>
        private bool ProcessDisconnectPortRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            bool processed = true;
            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started: blkey:{0} invokeId:{1}", blKey, invokeId), CLASS_NAME, "ProcessDisconnectPortRequest()");
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("fieldbusFrame:{0}", fieldbusFrame), CLASS_NAME, "ProcessDisconnectPortRequest()");

            ValidateCommChannelObject();

            string portCommRef = GetTagValueFromXml(fieldbusFrame, "isa100types:portCommunicationReference", string.Empty);

            // A request without a port reference is not processed.
            if (!string.IsNullOrEmpty(portCommRef))
            {
                PortConnectInfo pInfo = GetPortConnectInfoByPortCommRef(portCommRef);
                // Only a session that connected this port may disconnect it.
                if (pInfo != null && pInfo.ConnectedBLKeys.Contains(blKey))
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Process disconnect port", portCommRef, blKey), CLASS_NAME, "ProcessDisconnectPortRequest()");

                    //ensure port is connected or connecting
                    if (pInfo.PortDeviceStatus == DeviceState.Connected ||
                        pInfo.PortDeviceStatus == DeviceState.Connecting)
                    {
                        // While other sessions share the port, this session is answered locally
                        // and dropped, and the device connection stays open.
                        if (pInfo.ConnectedBLKeys.Count > 1)
                        {
                            //do not send the request to the device
                            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Other sessions are still connected."), CLASS_NAME, "ProcessDisconnectPortRequest()");

                            //generate response
                            base.OnTransactionResponseReceived(blKey, invokeId, GenerateDisconnectPortResponse(pInfo.PortCommRef));

                            lock (pInfo.ConnectedBLKeys)
                            {
                                if (pInfo.ConnectedBLKeys.Contains(blKey))
                                {
                                    pInfo.ConnectedBLKeys.Remove(blKey);
                                }
                            }
                        }
                        else
                        {
                            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Processing new disconnect port request."), CLASS_NAME, "ProcessDisconnectPortRequest()");
                            //send request to the device
                            Fdt1RequestHandler requestHandler = new Fdt1TransactionRequestHandler(blKey,
                                                                                                UniqueDeviceTag,
                                                                                                GetCommChannel(),
                                                                                                invokeId,
                                                                                                fieldbusFrame,
                                                                                                protocolId);

                            requestHandler.ResponseReceived += delegate(string key, string id, string response)
                            {
                                // Captures pInfo.Port, so the response is matched by port even if
                                // references change meanwhile.
                                OnDisconnectPortResponse(pInfo.Port, key, id, response);
                            };

                            mRequestManager.ProcessRequest(requestHandler);

                            // The port remains in the table until the device answers.
                            pInfo.PortDeviceStatus = DeviceState.Disconnecting;
                        }
                    }
                    else
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("port connection is not connected: commRef:{0} blKey:{1}", portCommRef, blKey), CLASS_NAME, "ProcessDisconnectPortRequest()");
                        // A port that is disconnected or already disconnecting is not processed
                        // again.
                        processed = false;
                    }
                }
                else
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("port connection not found: commRef:{0} blKey:{1}", portCommRef, blKey), CLASS_NAME, "ProcessDisconnectPortRequest()");
                    processed = false;
                }
            }
            else
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Invalid port communication reference"), CLASS_NAME, "ProcessDisconnectPortRequest()");
                processed = false;
            }

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "ProcessDisconnectPortRequest()");

            return processed;
        }

        /// <summary>
        /// Called when a connect port response has been received from the device
        /// </summary>
        /// <param name="port">The request's port</param>
        /// <param name="blkey">The request's blacklist key</param>
        /// <param name="invokeId">The request's invoke id</param>
        /// <param name="response">The request's response</param>
        private void OnConnectPortResponse(string port, string blkey, string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started: invokeId:{0}; port:{1}; blKey:{2}", invokeId, port, blkey), CLASS_NAME, "OnConnectPortResponse()");
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("response:{0}", response), CLASS_NAME, "OnConnectPortResponse()");

            PortConnectInfo pInfo = GetPortConnectInfo(port);

            // Responses are ignored unless the port still exists and is still Connecting.
            if (pInfo != null && pInfo.PortDeviceStatus == DeviceState.Connecting)
            {
                // A new port connection starts without a reconnect reference.
                pInfo.NewPortCommRef = string.Empty;

                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Send connect port response"), CLASS_NAME, "OnConnectPortResponse()");

                string portCommRef = GetTagValueFromXml(response, "isa100types:portCommunicationReference", string.Empty);
                if (!string.IsNullOrEmpty(portCommRef))
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("ConnectPort successful"), CLASS_NAME, "OnConnectPortResponse()");
                    // Cached so that later connect requests for this port can be answered locally.
                    pInfo.ConnectPortResponse = response;
                    pInfo.PortDeviceStatus = DeviceState.Connected;
                    pInfo.PortCommRef = portCommRef;
                }
                else
                {
                    Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("ConnectPort unsuccessful"), CLASS_NAME, "OnConnectPortResponse()");
                    // On failure the port is reset, so the next connect request goes to the device
                    // again.
                    pInfo.ConnectPortResponse = string.Empty;
                    pInfo.PortDeviceStatus = DeviceState.Disconnected;
                    pInfo.PortCommRef = string.Empty;

                    lock (pInfo.ConnectedBLKeys)
                    {
                        pInfo.ConnectedBLKeys.Clear();
                    }
                }

                lock (pInfo.InvokeIds)
                {
                    foreach (string iId in pInfo.InvokeIds)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Sending connect port response invokeId:{0}", iId), CLASS_NAME, "OnConnectPortResponse()");
                        // Every waiting invoke id receives the same device response, all with the
                        // blkey of the request that reached the device.
                        base.OnTransactionResponseReceived(blkey, iId, response);
                    }
                    pInfo.InvokeIds.Clear();
                }
            }

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "OnConnectPortResponse()");
        }

        /// <summary>
        /// Called when a disconnect port response has been received from the device
        /// </summary>
        /// <param name="port">The request's port</param>
        /// <param name="blkey">The request's blacklist key</param>
        /// <param name="invokeId">The request's invoke id</param>
        /// <param name="response">The request's response</param>
        private void OnDisconnectPortResponse(string port, string blkey, string invokeId, string response)
        {
            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function started: invokeId:{0}; port:{1}; blKey:{2}", invokeId, port, blkey), CLASS_NAME, "OnDisconnectPortResponse()");
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("response:{0}", response), CLASS_NAME, "OnDisconnectPortResponse()");

            PortConnectInfo pInfo = GetPortConnectInfo(port);

            if (pInfo != null)
            {
                // Goes through this class's override, not base, so port-reference translation
                // applies before forwarding.
                OnTransactionResponseReceived(blkey, invokeId, response);

                // The port entry is removed after the response is forwarded.
                RemovePortConnectInfo(port);
            }
            else
            {
                Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("connect port info not found"), CLASS_NAME, "OnDisconnectPortResponse()");
            }

            Logger.LogInternalMessage(InternalLogCategory.Info, string.Format("Function ended"), CLASS_NAME, "OnDisconnectPortResponse()");
        }

        /// <summary>
        /// Generates the ConnectPortRequest
        /// </summary>
        /// <param name="commRef">Device's communication reference</param>
        /// <param name="port">Port of the connection</param>
        /// <returns>The ConnectPortRequest frame</returns>
        private string GenerateConnectPortRequest(string commRef, string port)
        {
            string connectPortRequest = "<?xml version=\"1.0\" ?>\r\n                                " +
                                        "<FDT xmlns=\"x-schema:FdtISA100CommunicationSchema.xml\"\t\r\n" +
                                        "                                    xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"\t\r\n" +
                                        "                                    xmlns:isa100types=\"x-schema:FdtISA100DataTypesSchema.xml\">\t\r\n" +
                                        "                                <ConnectPortRequest isa100types:communicationReference=\"{0}\" \r\n" +
                                        "                                    isa100types:shortPort=\"{1}\"/></FDT>";

            // {0} is the device reference and {1} is the short port.
            return string.Format(connectPortRequest, commRef, port);
        }

        /// <summary>
        /// Generates the DisconnectPortResponse response to send to the FDT 1.1 client
        /// </summary>
        /// <param name="portCommRef">The identifier for the port connection</param>
        /// <returns>The DisconnectPortResponse frame</returns>
        private string GenerateDisconnectPortResponse(string portCommRef)
        {
            string DisconnectPortResponse = "<FDT xmlns=\"x-schema:FdtISA100CommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" xmlns:isa100types=\"x-schema:FdtISA100DataTypesSchema.xml\" >\r\n" +
                                            "\t                                <DisconnectPortResponse isa100types:portCommunicationReference=\"{0}\" >\r\n" +
                                            "\t                                <isa100types:Status isa100types:status=\"ok\" isa100types:statusDetail=\"none\" isa100types:statusCode=\"0\" isa100types:statusDescription=\"\" />\r\n" +
                                            "\t                                </DisconnectPortResponse>\r\n" +
                                            "                                </FDT>";

            // {0} is the initial port reference known to the clients.
            return string.Format(DisconnectPortResponse, portCommRef);
        }
        #endregion

        #region Port Info Management
        /// <summary>
        /// Adds port connection information
        /// </summary>
        /// <param name="port">Device/Connection port</param>
        /// <param name="connectInfo">Connection informtation</param>
        private void AddPortConnectInfo(string port, PortConnectInfo connectInfo)
        {
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Adding port connection info: port = {0}", port), CLASS_NAME, "AddPortConnectInfo()");

            RemoveDeviceConnectInfo(port);

            lock (portConnectInfos)
            {
                // Dictionary.Add throws if the port is already present. Callers add only after
                // GetPortConnectInfo returned null.
                portConnectInfos.Add(port, connectInfo);
            }
        }

        /// <summary>
        /// Removes port connection information
        /// </summary>
        /// <param name="port">Device/Connection port</param>
        private void RemovePortConnectInfo(string port)
        {
            Logger.LogInternalMessage(InternalLogCategory.Debug, string.Format("Removing port connection info: port = {0}", port), CLASS_NAME, "RemovePortConnectInfo()");

            // A port without an entry is ignored.
            if (portConnectInfos.ContainsKey(port))
            {
                lock (portConnectInfos)
                {
                    portConnectInfos.Remove(port);
                }
            }
        }

        /// <summary>
        /// Retrieves the port connection info
        /// </summary>
        /// <param name="port">Device/Connection port</param>
        /// <returns>Port Connection Info</returns>
        private PortConnectInfo GetPortConnectInfo(string port)
        {
            PortConnectInfo pInfo = null;
            lock (portConnectInfos)
            {
                // Returns null when the port has no entry.
                portConnectInfos.TryGetValue(port, out pInfo);
            }
            return pInfo;
        }

        /// <summary>
        /// Retrieves the port connection info based on the PortCommRef, or on the NewPortCommRef after a reconnect
        /// </summary>
        /// <param name="portCommRef">Port Comm Ref</param>
        /// <returns>Port connection information</returns>
        private PortConnectInfo GetPortConnectInfoByPortCommRef(string portCommRef)
        {
            PortConnectInfo pInfo = null;

            lock (portConnectInfos)
            {
                try
                {
                    // When nothing matches, FirstOrDefault yields a default pair whose Value is
                    // null. An empty portCommRef matches a port whose PortCommRef or
                    // NewPortCommRef is empty, so callers test for emptiness separately.
                    pInfo = portConnectInfos.FirstOrDefault(kp => string.Equals(kp.Value.PortCommRef, portCommRef, StringComparison.InvariantCultureIgnoreCase) ||
                                                                   string.Equals(kp.Value.NewPortCommRef, portCommRef, StringComparison.InvariantCultureIgnoreCase)).Value;
                }
                catch { }
            }

            return pInfo;
        }
        #endregion

        #region Port Connect Info
        /// <summary>
        /// Port Connect Info contains the information necessary to support multi-client ISA100 connections
        /// using FDT 1.1 interface
        /// </summary>
        private class PortConnectInfo
        {
            /// <summary>
            /// Device/Connection port 
            /// </summary>
            public string Port { get; private set; }

            /// <summary>
            /// New Port communication reference
            /// </summary>
            public string NewPortCommRef { get; set; }

            /// <summary>
            /// Port communication reference
            /// </summary>
            public string PortCommRef { get; set; }

            /// <summary>
            /// List of black list keys that connected to the port.
            /// </summary>
            public List<string> ConnectedBLKeys { get; set; }

            /// <summary>
            /// Invoke Ids
            /// </summary>
            public List<string> InvokeIds { get; set; }

            /// <summary>
            /// The connect port response
            /// </summary>
            public string ConnectPortResponse { get; set; }

            /// <summary>
            /// The port device status
            /// </summary>
            public DeviceState PortDeviceStatus { get; set; }

            /// <summary>
            /// Initializes a new PortConnectInfo object
            /// </summary>
            /// <param name="port">Port</param>
            public PortConnectInfo(string port)
            {
                this.Port = port;
                // Starts Disconnected, so the first connect request for a port is always sent to
                // the device.
                this.PortDeviceStatus = DeviceState.Disconnected;
                // The lists are created here and are locked individually whenever they are
                // changed.
                ConnectedBLKeys = new List<string>();
                InvokeIds = new List<string>();
            }
        }
        #endregion
    }
}
