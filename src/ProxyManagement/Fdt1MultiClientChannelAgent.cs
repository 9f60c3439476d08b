/*
 * Lets several sessions, each keyed by blKey, share one device connection. ConnectRequest records
 * every session, but only the first one on a disconnected device forwards a real connect to the
 * base class. OnConnectResponseReceived marks the device Connected when a communicationReference
 * is found, caches the response and replays it to every recorded session. Sessions that arrive
 * later while Connected are answered at once from that cache. DisconnectRequest reaches the device
 * only when one session remains; otherwise it removes the session and answers with a locally
 * generated reply. ClearConnectionInfo resets the state, the cache and the session table together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProtocolInfo = FA.ProtocolInfo;

using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    class Fdt1MultiClientChannelAgent : Fdt1ChannelAgent
    {
        /// <summary>
        /// Describes the single shared device connection, separate from the per-session entries.
        /// Connecting means a connect was forwarded to the base class and its response has not yet
        /// been processed.
        /// </summary>
        protected enum DeviceState
        {
            Connected,
            Connecting,
            Disconnected,
            Disconnecting
        }

        /// <summary>
        /// Per-session record that lets one device connect response be answered to each waiting
        /// session under its own invoke id.
        /// </summary>
        protected class DeviceConnectInfo
        {
            public string BLKey { get; private set; }
            public string FdtConnectInvokeId { get; set; }
            public string FdtConnectRequest { get; set; }
            public bool IsCancelled { get; set; }

            public DeviceConnectInfo(string blKey)
            {
                BLKey = blKey;
                IsCancelled = false;
            }
        }

        /// <summary>
        /// Device connect response, replayed to sessions that connect while the state is Connected;
        /// emptied by ClearConnectionInfo.
        /// </summary>
        protected string fdtConnectResponse;
        
        // device state
        protected DeviceState deviceState;
        /// <summary>
        /// Recorded sessions keyed by blKey; its count decides whether a disconnect request goes to
        /// the device or is answered locally.
        /// </summary>
        private Dictionary<string, DeviceConnectInfo> deviceConnectInfos;

        public Fdt1MultiClientChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol)
            : base(uniqueDeviceTag, commChannel,protocol)
        {
            deviceConnectInfos = new Dictionary<string, DeviceConnectInfo>();
            deviceState = DeviceState.Disconnected;
        }

        public override void Abort(string blKey, bool dontSendRequest = false)
        {
            // With a request sent, the base abort is followed by a full reset to Disconnected that
            // drops every session. Without one, only this session's entry goes and deviceState is
            // unchanged.
            if (!dontSendRequest)
            {
                base.Abort(blKey, dontSendRequest);
                ClearConnectionInfo();    
            }

            else
            {
                RemoveDeviceConnectInfo(blKey);
            }
        }

        /// <summary>
        /// This will add the connection info of the session to the device connect info. 
        /// </summary>
        /// <param name="blKey"></param>
        /// <param name="invokeId"></param>
        /// <param name="protocolId"></param>
        /// <param name="fieldbusFrame"></param>
        /// <returns>
        /// Will return true always.
        /// </returns>
        public override bool ConnectRequest(string blKey, string invokeId, string protocolId, string fieldbusFrame)
        {
            const string methodName = "ConnectRequest()";

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Creating new connect info blKey:{0} invokeId:{1}", blKey, invokeId), CLASS_NAME, methodName);

            DeviceConnectInfo connectInfo = new DeviceConnectInfo(blKey) { FdtConnectInvokeId = invokeId, FdtConnectRequest = fieldbusFrame };
            // Replaces any earlier entry for the same blKey, so a repeated connect from one
            // session leaves a single entry.
            AddDeviceConnectInfo(blKey, connectInfo);

            // While Connecting, a further session is only recorded and gets its answer when
            // OnConnectResponseReceived fans out the device response.
            if (deviceState == DeviceState.Disconnected || deviceState == DeviceState.Disconnecting)
            {
                deviceState = DeviceState.Connecting;
                Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("New connection"), CLASS_NAME, methodName);

                base.ConnectRequest(blKey, invokeId, protocolId, fieldbusFrame);
            }

            else if (deviceState == DeviceState.Connected)
            {
                Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Already connected: commRef = {0}", communicationReference), CLASS_NAME, methodName);

                // Calls the base method directly with the cached response, so this class's
                // override and its state changes and fan-out are not rerun.
                base.OnConnectResponseReceived(blKey, invokeId, fdtConnectResponse);
            }

            ResetTimer();

            return true;
        }

        /// <summary>
        /// If only one session is connected to the field device this will send an FDT_Disconnect request.
        /// </summary>
        /// <param name="blKey"></param>
        /// <param name="invokeId"></param>
        /// <param name="fieldbusFrame"></param>
        /// <returns>
        /// If no errors occurred it will always return true
        /// </returns>
        public override bool DisconnectRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            const string methodName = "DisconnectRequest()";

            // Disconnected and Disconnecting both return false without calling the base class.
            bool status = true;

            // will only process if connected
            if (deviceState == DeviceState.Connected || deviceState == DeviceState.Connecting)
            {
                // Example: with sessions A and B recorded, A's disconnect removes only A and
                // answers it locally; B's later disconnect sees a count of 1 and is forwarded to
                // the device.
                if (deviceConnectInfos.Count > 1)
                {
                    Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Other sessions are still connected."), CLASS_NAME, methodName);

                    RemoveDeviceConnectInfo(blKey);
                    base.OnDisconnectResponseReceived(blKey, invokeId, GenerateFdtDisconnectResponse());
                }

                else
                {
                    deviceState = DeviceState.Disconnecting;                

                    Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Disconnecting device connection."), CLASS_NAME, methodName);
                    status = base.DisconnectRequest(blKey, invokeId, fieldbusFrame);
                }
            }

            else
            {
                Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Device is not connected"), CLASS_NAME, methodName);
                status = false;
            }

            return status;
        }

        public override bool TransactionRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            const string methodName = "TransactionRequest()";

            // Connecting counts as not connected here, so a transaction sent before the connect
            // response is processed returns false.
            bool status = true;

            // will only process if connected
            if (deviceState == DeviceState.Connected)
            {
                Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Process transaction request."), CLASS_NAME, methodName);
                status = base.TransactionRequest(blKey, invokeId, fieldbusFrame);
            }

            else
            {
                Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Device is not connected."), CLASS_NAME, methodName);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// This will receive the connect response from the BL server. 
        /// Will update the session status to connected if successful
        /// Will send connect response to all the list of connected sessions. 
        /// </summary>
        /// <param name="blkey"></param>
        /// <param name="invokeId"></param>
        /// <param name="response"></param>
        protected override void OnConnectResponseReceived(string blKey, string invokeId, string response)
        {
            const string methodName = "OnConnectResponseReceived()";
            
            Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Processing connect response"), CLASS_NAME, methodName);

            // The sessions are copied under the lock so the fan-out below iterates a snapshot.
            // Entries removed by ClearConnectionInfo on failure still receive the response.
            List<DeviceConnectInfo> connectInfos;
            lock (deviceConnectInfos)
            {
                connectInfos = new List<DeviceConnectInfo>(deviceConnectInfos.Values);
            }

            //set to connected only if current device status is 'connecting'
            if (deviceState == DeviceState.Connecting)
            {

                // A reference that is already set is kept; otherwise it is read from the response.
                // If it is still empty, the connect counts as failed.
                if (String.IsNullOrEmpty(communicationReference))
                {
                    communicationReference = GetTagValueFromXml(response, "communicationReference");
                }

                if (!String.IsNullOrEmpty(communicationReference))
                {
                    Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Connection successful: communicationReference:{0}", communicationReference), CLASS_NAME, methodName);
                    IsConnected = true;
                    fdtConnectResponse = response;
                    deviceState = DeviceState.Connected;
                }

                else
                {
                    Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Connection unsuccessful"), CLASS_NAME, methodName);
                    // Returns the device to Disconnected and empties the session table; the failed
                    // response is still sent to every session in the snapshot.
                    ClearConnectionInfo();
                }
            }

            // Runs in every state, including a failed connect or a response arriving when not
            // Connecting. Each recorded session thus gets the same response under its own invoke
            // id.
            foreach (DeviceConnectInfo connectInfo in connectInfos)
            {
                Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Sending connect response: invokeId:{0}", connectInfo.FdtConnectInvokeId), CLASS_NAME, methodName);
                base.OnConnectResponseReceived(connectInfo.BLKey, connectInfo.FdtConnectInvokeId, response);
            }
        }

        protected override void ClearConnectionInfo()
        {
            base.ClearConnectionInfo();
            deviceState = DeviceState.Disconnected;
            fdtConnectResponse = string.Empty;

            lock (deviceConnectInfos)
            {
                deviceConnectInfos.Clear();
            }
        }

        /// <summary>
        /// Removing any existing entry first keeps Dictionary.Add from throwing on a duplicate
        /// blKey, so the newest request wins.
        /// </summary>
        protected void AddDeviceConnectInfo(string blkey, DeviceConnectInfo connectInfo)
        {
            const string methodName = "AddDeviceConnectInfo()";

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Adding connection info: blkey = {0}", blkey), CLASS_NAME, methodName);

            // in case blKey was found in dictionary
            RemoveDeviceConnectInfo(blkey);

            lock (deviceConnectInfos)
            {
                deviceConnectInfos.Add(blkey, connectInfo);
            }
        }

        protected void RemoveDeviceConnectInfo(string blkey)
        {
            const string methodName = "AddDeviceConnectInfo()";

            Logger.LogInternalMessage(InternalLogCategory.DEBUG_DETAIL, String.Format("Removing connection info: blkey = {0}", blkey), CLASS_NAME, methodName);

            // An unknown blKey is ignored, so removing a session twice is harmless.
            if (deviceConnectInfos.ContainsKey(blkey))
            {
                lock (deviceConnectInfos)
                {
                    deviceConnectInfos.Remove(blkey);
                }
            }
        }                

        protected DeviceConnectInfo GetDeviceConnectInfo(string blkey)
        {
            DeviceConnectInfo result = null;
            // Returns null when no session is recorded under blkey.
            deviceConnectInfos.TryGetValue(blkey, out result);
            return result;
        }

        protected IEnumerable<string> GetListOfConnectedBLKeys()
        {
            // Returns the dictionary's live key view rather than a copy, listing every recorded
            // session regardless of deviceState.
            return deviceConnectInfos.Keys;
        }
    }
}
