// Stand-in for the frame's FDT 1.2 communication channel (IFAFdtCommunication, seen per BLKey, and the FDT 1.2
// IFdtCommunication a DTM uses) in front of a simulated device: it answers every request on another thread, as a
// channel does, with the document the device computes.
using System;
using System.Collections.Generic;
using FA.CommonUtil.Utility;
using FA.FdtFacilitation.ProxyManagement;
using Jigfdt.Fdt100;

namespace Hosts
{
    /// <summary>
    /// An FDT 1.2 channel to a simulated device.
    /// </summary>
    public class Fdt1Channel : IFAFdtCommunication, IFdtCommunication
    {
        private readonly List<string[]> mSequence = new List<string[]>();

        private IFdtCommunicationEvents mCallBack;

        private bool mInSequence;

        /// <summary>
        /// Creates the channel to a device.
        /// </summary>
        public Fdt1Channel(SimulatedDevice device)
        {
            Device = device;
            Answering = true;
        }

        /// <summary>Answers to connect requests.</summary>
        public event ResponseEvent ConnectResponseReceived;

        /// <summary>Answers to disconnect requests.</summary>
        public event ResponseEvent DisconnectResponseReceived;

        /// <summary>Answers to transaction requests.</summary>
        public event ResponseEvent TransactionResponseReceived;

        /// <summary>Raised for each connection the device aborts.</summary>
        public event AbortEvent Aborted;

        /// <summary>The device behind the channel.</summary>
        public SimulatedDevice Device { get; private set; }

        /// <summary>Number of agents listening for the channel's aborts.</summary>
        public int AbortSubscribers
        {
            get { return Aborted == null ? 0 : Aborted.GetInvocationList().Length; }
        }

        /// <summary>False while the device is silent: requests are taken but never answered.</summary>
        public bool Answering { get; set; }

        /// <summary>Sends an FDT 1.2 ConnectRequest for a BLKey.</summary>
        public bool ConnectRequest(string blKey, string invokeId, string protocolId, string fieldbusFrame)
        {
            Answer(() => ConnectResponseReceived, invokeId, () => Device.ConnectXml(fieldbusFrame));
            return true;
        }

        /// <summary>Sends an FDT 1.2 DisconnectRequest for a BLKey.</summary>
        public bool DisconnectRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            return DisconnectRequest(invokeId, fieldbusFrame);
        }

        /// <summary>Sends an FDT 1.2 TransactionRequest for a BLKey.</summary>
        public bool TransactionRequest(string blKey, string invokeId, string fieldbusFrame)
        {
            return TransactionRequest(invokeId, fieldbusFrame);
        }

        /// <summary>Returns the protocols of the channel for a BLKey.</summary>
        public string GetSupportedProtocols(string blKey)
        {
            return GetSupportedProtocols();
        }

        /// <summary>Aborts a connection of a BLKey.</summary>
        public void Abort(string blKey, string fieldbusFrame)
        {
            Abort(fieldbusFrame);
        }

        /// <summary>The connection is given up: the device drops its connections.</summary>
        public void TriggerConnectionAborted()
        {
            AbortConnections();
        }

        /// <summary>Sends an FDT 1.2 ConnectRequest; the answers go to the callback.</summary>
        public bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame)
        {
            mCallBack = callBack;
            Answer(() => callBack.OnConnectResponse, invokeId, () => Device.ConnectXml(fieldbusFrame));
            return true;
        }

        /// <summary>Sends an FDT 1.2 DisconnectRequest.</summary>
        public bool DisconnectRequest(string invokeId, string fieldbusFrame)
        {
            Answer(() => mCallBack != null ? new ResponseEvent(mCallBack.OnDisconnectResponse) : DisconnectResponseReceived, invokeId, () => Device.DisconnectXml(fieldbusFrame));
            return true;
        }

        /// <summary>Sends an FDT 1.2 TransactionRequest, or keeps it for the sequence being defined.</summary>
        public bool TransactionRequest(string invokeId, string fieldbusFrame)
        {
            lock (mSequence)
            {
                if (mInSequence)
                {
                    mSequence.Add(new[] { invokeId, fieldbusFrame });
                    return true;
                }
            }
            Answer(() => mCallBack != null ? new ResponseEvent(mCallBack.OnTransactionResponse) : TransactionResponseReceived, invokeId, () => Device.TransactXml(fieldbusFrame));
            return true;
        }

        /// <summary>Returns the FDT 1.2 DTMProtocols document of the channel.</summary>
        public string GetSupportedProtocols()
        {
            return Device.SupportedProtocolsXml();
        }

        /// <summary>Aborts the connection named in the frame.</summary>
        public void Abort(string fieldbusFrame)
        {
            Device.Abort(new Guid(StringUtility.GetCommunicationReferenceFromXml(fieldbusFrame)));
        }

        /// <summary>Starts the definition of a sequence of transactions.</summary>
        public bool SequenceBegin(string fieldbusFrame)
        {
            lock (mSequence)
            {
                mInSequence = true;
            }
            return true;
        }

        /// <summary>Ends the definition of a sequence of transactions.</summary>
        public bool SequenceEnd(string fieldbusFrame)
        {
            lock (mSequence)
            {
                mInSequence = false;
            }
            return true;
        }

        /// <summary>Sends the transactions of the sequence defined.</summary>
        public bool SequenceStart(string fieldbusFrame)
        {
            lock (mSequence)
            {
                foreach (string[] transaction in mSequence)
                {
                    TransactionRequest(transaction[0], transaction[1]);
                }
                mSequence.Clear();
            }
            return true;
        }

        /// <summary>
        /// The device drops its connections (as when it is unplugged); each abort is reported.
        /// </summary>
        public void AbortConnections()
        {
            foreach (Guid reference in Device.AbortAll())
            {
                string communicationReference = reference.ToString();
                Async.Later(() =>
                {
                    if (Aborted != null)
                    {
                        Aborted(communicationReference);
                    }
                    if (mCallBack != null)
                    {
                        mCallBack.OnAbort(communicationReference);
                    }
                });
            }
        }

        private void Answer(Func<ResponseEvent> receiver, string invokeId, Func<string> answer)
        {
            if (Answering)
            {
                Async.Later(() =>
                {
                    ResponseEvent target = receiver();
                    if (target != null)
                    {
                        target(invokeId, answer());
                    }
                });
            }
        }
    }
}
