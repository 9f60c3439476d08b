/*
 * Drives the channel proxies created by FdtFacilitator against simulated FDT 1.2 channels, and at
 * times drives RequestManager and the request handlers directly. Several tests change values in
 * the shared BL frame server settings and restore them in finally blocks, because the settings are
 * process-wide and other tests read them. Every asynchronous call is awaited through its wait
 * handle with a 5 second bound, so a lost answer fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using FA.FdtFacilitation.ProxyManagement;
using FA.FrameCommon.Utility;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Transformers;
using Hosts;
using Jigfdt.Fdt100;
using Lannovex.Fdt.Communication.FFH1;
using Lannovex.Fdt.Communication.ISA100;
using Lannovex.Fdt.Datatypes.FFH1;
using Welbetor.Fa.Config.Utility;
using Xunit;

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// The rules of the FDT 1.2 request queue, the FF and ISA100 agents' shared VFDs and ports, and the response relay of
    /// Fdt1ToFdt1, through the channel proxies FdtFacilitator creates.
    /// </summary>
    public class Fdt1RuleTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own facilitator.
        /// </summary>
        private readonly FdtFacilitator mFacilitator = new FdtFacilitator();

        /// <summary>
        /// Writes and reads every HART document used here. The FF and ISA100 tests use the device's
        /// own transformer instead.
        /// </summary>
        private readonly HartCommunicationSchemaTransformer mXml = new HartCommunicationSchemaTransformer();

        /// <summary>
        /// Process-wide settings: any value changed through this must be put back.
        /// </summary>
        private readonly ConfigSectionUtility mSettings = ConfigUtility.GetInstance().BLFrameServerConfigUtility;

        private T Create<T>(string blKey, ProxyMode mode, Fdt1Channel channel, Guid protocol)
        {
            // The device's tag becomes the proxy's tag. The mode decides which proxy interface
            // comes back, and a T that does not match throws InvalidCastException.
            return (T)mFacilitator.CreateChannelProxy(blKey, channel.Device.Tag, mode, channel, Devices.Protocol(protocol));
        }

        /// <summary>Two BLKeys of FDT 2.0 clients connected to one FDT 1.2 device; returns the shared reference.</summary>
        private ICommunicationChannelProxy[] Clients(Fdt1Channel channel, Guid protocol, Func<ConnectRequest> connect, out Guid reference)
        {
            ICommunicationChannelProxy[] clients = { Create<ICommunicationChannelProxy>("K1", ProxyMode.Fdt2ToFdt1, channel, protocol), Create<ICommunicationChannelProxy>("K2", ProxyMode.Fdt2ToFdt1, channel, protocol) };
            // ToArray forces both clients to connect before index 0 is read, because Select is
            // lazy. The FF and ISA100 tests then use K1's reference for both sessions.
            reference = clients.Select(c => c.EndConnect(Done(c.BeginConnect(connect(), null, null, null, null))).CommunicationReference).ToArray()[0];
            return clients;
        }

        private static IAsyncResult Done(IAsyncResult sent)
        {
            // Bounds every wait at 5 seconds and fails with "no answer" instead of blocking.
            Assert.True(sent.AsyncWaitHandle.WaitOne(5000), "no answer");
            return sent;
        }

        private Guid Connect(IFACommunicationChannelProxy proxy)
        {
            // Pass-through HART connect with a null address. Returns the reference found in the
            // answer.
            return proxy.EndConnect(Done(proxy.BeginConnect(new FAFdtPassThroughConnectRequest(Devices.Hart, Guid.NewGuid(), mXml.CreateConnectRequestXml(new HartConnectRequest(Devices.Hart, Guid.NewGuid(), null))), null, null, null, null))).CommunicationReference;
        }

        private IAsyncResult Send(IFACommunicationChannelProxy proxy, Guid reference, string id)
        {
            // Every request is HART command 1 with data byte 7, so a real answer can be recognised
            // by that byte.
            string frame = mXml.CreateTransactionRequestXml(new HartTransactionRequest(1) { CommunicationData = new byte[] { 7 } }, reference);
            return proxy.BeginCommunicationRequest(new List<FATransactionRequest> { new FAFdtPassThroughTransactionRequest(frame, id) }, reference, null, null, null);
        }

        private static string Answer(IFACommunicationChannelProxy proxy, IAsyncResult sent)
        {
            // Expects exactly one pass-through response and returns its FDT 1.2 document. For an
            // aborted or timed-out request, this document carries a communicationError attribute.
            return ((FAFdtPassThroughTransactionResponse)proxy.EndCommunicationRequest(Done(sent)).Single()).Response;
        }

        private static TransactionResponse Transact(ICommunicationChannelProxy proxy, Guid reference, TransactionRequest request)
        {
            return proxy.EndCommunicationRequest(Done(proxy.BeginCommunicationRequest(new FdtList<TransactionRequest> { request }, reference, null, null, null))).Single();
        }

        [Fact]
        public void QueueSendsOneRequestAtATimeAndEndsUnansweredAndCancelledOnes()
        {
            // a protocol without a generic name gets the plain FDT 1.2 agent: each BLKey connects on its own
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            IFACommunicationChannelProxy k1 = Create<IFACommunicationChannelProxy>("K1", ProxyMode.FAToFdt1Frame, channel, Guid.Empty);
            IFACommunicationChannelProxy k2 = Create<IFACommunicationChannelProxy>("K2", ProxyMode.FAToFdt1Frame, channel, Guid.Empty);
            // Saves the current timeout, so the finally block can restore it and the 400 ms value
            // does not leak into other tests.
            string timeout = mSettings.GetValueFromKey("ProxyRequestTimeOut", "60000");
            try
            {
                mSettings.Values["ProxyRequestTimeOut"] = "400";
                Guid r1 = Connect(k1), r2 = Connect(k2);
                // With the device silent, c, b and e are queued in that order on one channel.
                channel.Answering = false;
                Stopwatch watch = Stopwatch.StartNew();
                IAsyncResult c = Send(k2, r2, "c"), b = Send(k1, r1, "b"), e = Send(k2, r2, "e");
                // Disconnecting K1 aborts its pending b at once, which is why b is already
                // complete when the next assertion runs.
                k1.BeginDisconnect(new FAFdtPassThroughDisconnectRequest(mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(r1))), null, null, null);
                Assert.True(b.IsCompleted);
                Assert.Contains("communicationError=\"abort\"", Answer(k1, b));
                Assert.Contains("communicationError=\"timeout\"", Answer(k2, c));
                Assert.Contains("communicationError=\"timeout\"", Answer(k2, e));
                // The 380 ms floor leaves 20 ms of timer slack below the 400 ms timeout.
                Assert.True(watch.ElapsedMilliseconds >= 380, "e was sent before c timed out: " + watch.ElapsedMilliseconds);
                // Once the device answers again, a new request d on K2 must succeed, so the
                // timeouts left the queue usable.
                channel.Answering = true;
                HartTransactionResponse answer = (HartTransactionResponse)mXml.CreateTransactionResponseFromXml(Answer(k2, Send(k2, r2, "d")));
                Assert.Equal(new byte[] { 7 }, answer.CommunicationData);
            }
            finally
            {
                mSettings.Values["ProxyRequestTimeOut"] = timeout;
            }
        }

        [Fact]
        public void PausedQueueKeepsEveryKeysRequestsAndACancelAnswersOnce()
        {
            // as the ISA100 agent does when it reconnects: the queue is paused, K1's requests move to the new reference
            SimulatedDevice device = Devices.HartDevice("PT-1");
            Fdt1Channel channel = new Fdt1Channel(device);
            // Opens three references on the device directly and aborts the first, so only
            // references[1] and references[2] stay open.
            Guid[] references = Enumerable.Range(0, 3).Select(i => device.Connect(new HartConnectRequest(Devices.Hart, Guid.NewGuid(), null)).CommunicationReference).ToArray();
            device.Abort(references[0]);
            // Builds transaction handlers directly, without proxies, so the test controls when the
            // manager runs them.
            Func<string, Guid, string, Fdt1RequestHandler> request = (blKey, reference, id) => new Fdt1TransactionRequestHandler(blKey, "PT-1", channel, id,
                mXml.CreateTransactionRequestXml(new HartTransactionRequest(1) { CommunicationData = new byte[] { 7 } }, reference), Devices.Hart.ToString());
            Fdt1RequestHandler[] requests = { request("K1", references[0], "a"), request("K2", references[2], "b") };
            RequestManager manager = new RequestManager();
            string timeout = mSettings.GetValueFromKey("ProxyRequestTimeOut", "60000");
            try
            {
                // Pausing before queueing means nothing may go out. The 500 ms wait shows that,
                // and leaves time to move K1's request off the aborted reference.
                manager.SetProcessThreadToPaused(true);
                Array.ForEach(requests, manager.ProcessRequest);
                Assert.False(requests[0].AsyncWaitHandle.WaitOne(500), "sent while paused");
                // Moves only K1's requests from references[0] to references[1]. K2's request stays
                // on references[2].
                manager.ReplaceRequestCommRef("K1", references[0].ToString(), references[1].ToString());
                manager.SetProcessThreadToPaused(false);
                for (int i = 0; i < 2; i++)
                {
                    // Request i is expected to be answered on references[i + 1]: a on the
                    // replacement reference 1, b on its own reference 2.
                    Assert.True(requests[i].AsyncWaitHandle.WaitOne(5000), "no answer to " + requests[i].InvokeId);
                    Assert.Equal(references[i + 1], mXml.CreateTransactionResponseFromXml(requests[i].Response).CommunicationReference);
                }

                // a request cancelled while the device is silent ends with the abort alone, not with a later timeout too
                mSettings.Values["ProxyRequestTimeOut"] = "2000";
                channel.Answering = false;
                Fdt1RequestHandler silent = request("K1", references[1], "c");
                int answers = 0;
                // Counts every ResponseReceived event. The abort is the first, and a timeout
                // firing after 2000 ms would be a second.
                silent.ResponseReceived += (k, id, response) => Interlocked.Increment(ref answers);
                silent.Execute();
                silent.HandleCancel();
                Assert.Contains("communicationError=\"abort\"", silent.Response);
                // Eventually polls for up to about 5 seconds, well past the 2000 ms timeout, so a
                // late second answer would be seen.
                Assert.False(Devices.Eventually(() => answers > 1), "answered twice: " + silent.Response);
            }
            finally
            {
                mSettings.Values["ProxyRequestTimeOut"] = timeout;
                // Disposes the manager in the finally block, so it is disposed even when an
                // assertion fails.
                manager.Dispose();
            }
        }

        [Fact]
        public void FFAgentSendsOneFmsInitiatePerVfd()
        {
            SimulatedDevice device = new SimulatedDevice("FF-1", Devices.FF, "FF H1", new FFH1CommunicationSchemaTransformer());
            Fdt1Channel channel = new Fdt1Channel(device);
            Guid reference;
            ICommunicationChannelProxy[] clients = Clients(channel, Devices.FF, () => new FFH1ConnectRequest { ProtocolId = Devices.FF }, out reference);

            // the second client asks for a VFD already open: the agent answers at once with the first answer
            string[] fms = clients.Concat(clients).Select((c, i) => ((FFH1FmsInitiateResponse)Transact(c, reference, new FFH1FmsInitiateRequest { VfdTag = new FFH1VfdTag(i < 2 ? "VFD-1" : "VFD-2") })).FmsCommunicationReference).ToArray();
            // clients.Concat(clients) sends four initiates in the order K1, K2, K1, K2. Index i
            // below 2 asks for VFD-1 and the rest ask for VFD-2, so fms[0] and fms[1] share one
            // FMS reference, and fms[2] and fms[3] share another.
            Assert.True(device.IsOpen(new Guid(fms[0])));
            Assert.Equal(fms[0], fms[1]);
            Assert.True(device.IsOpen(new Guid(fms[2])));
            Assert.NotEqual(fms[0], fms[2]);
            Assert.Equal(fms[2], fms[3]);

            // both sessions leave VFD-1; while VFD-3 is being opened in its place, a session leaving VFD-2 is answered at once
            Assert.Equal(new[] { fms[0], fms[0] }, clients.Select(c => ((FFH1FmsStandardResponse)Transact(c, reference, new FFH1FmsAbortRequest { FmsCommunicationReference = fms[0] })).FmsCommunicationReference));
            // With the device silent, the VFD-3 initiate stays pending. Transact on the VFD-2
            // abort would fail after 5 seconds if that abort waited behind it.
            channel.Answering = false;
            clients[1].BeginCommunicationRequest(new FdtList<TransactionRequest> { new FFH1FmsInitiateRequest { VfdTag = new FFH1VfdTag("VFD-3") } }, reference, null, null, null);
            Assert.Equal(fms[2], ((FFH1FmsStandardResponse)Transact(clients[0], reference, new FFH1FmsAbortRequest { FmsCommunicationReference = fms[2] })).FmsCommunicationReference);

            // the abort of an FMS connection the agent does not hold is refused
            string unknown = device.Transformer.CreateTransactionRequestXml(new FFH1FmsAbortRequest { FmsCommunicationReference = Guid.NewGuid().ToString() }, reference);
            // The agent's TransactionRequest returns false for the abort of an unknown FMS
            // reference.
            Assert.False(((Fdt1ChannelAgent)Devices.AgentOf((IProxy)clients[0])).TransactionRequest("K1", "u", unknown));
        }

        [Fact]
        public void IsaAgentKeepsOnePortPerDevice()
        {
            SimulatedDevice device = new SimulatedDevice("IS-1", Devices.Isa, "ISA100", new ISA100CommunicationSchemaTransformer());
            Guid reference;
            ICommunicationChannelProxy[] clients = Clients(new Fdt1Channel(device), Devices.Isa, () => new ISA100ConnectRequest { ProtocolId = Devices.Isa }, out reference);

            // Both sessions open port 5 and must get the same port reference.
            Guid[] ports = clients.Select(c => ((ISA100ConnectPortResponse)Transact(c, reference, new ISA100ConnectPortRequest { ShortPort = 5 })).PortCommunicationReference).ToArray();
            Assert.Equal(ports[0], ports[1]);
            Assert.True(device.IsOpen(ports[0]));
            // The first session's disconnect answers with the port reference, but the port stays
            // open while the other session still holds it. Only the second disconnect closes it on
            // the device.
            Assert.Equal(ports[0], ((ISA100DisconnectPortResponse)Transact(clients[0], reference, new ISA100DisconnectPortRequest { PortCommunicationReference = ports[0] })).PortCommunicationReference);
            Assert.True(device.IsOpen(ports[0]));
            Transact(clients[1], reference, new ISA100DisconnectPortRequest { PortCommunicationReference = ports[0] });
            Assert.False(device.IsOpen(ports[0]));
            // A further disconnect of the now closed port is refused by the agent.
            string closed = device.Transformer.CreateTransactionRequestXml(new ISA100DisconnectPortRequest { PortCommunicationReference = ports[0] }, reference);
            Assert.False(((Fdt1ChannelAgent)Devices.AgentOf((IProxy)clients[1])).TransactionRequest("K2", "u", closed));
        }

        [Fact]
        public void IsaAgentReconnectsForALowerBurstAndKeepsTheClientsReferences()
        {
            SimulatedDevice device = new SimulatedDevice("IS-1", Devices.Isa, "ISA100", new ISA100CommunicationSchemaTransformer());
            Fdt1Channel channel = new Fdt1Channel(device);
            ICommunicationChannelProxy first = Create<ICommunicationChannelProxy>("K1", ProxyMode.Fdt2ToFdt1, channel, Devices.Isa), second = Create<ICommunicationChannelProxy>("K2", ProxyMode.Fdt2ToFdt1, channel, Devices.Isa);
            // K1 connects with burst 10 and then opens port 5 on that connection.
            Guid reference = first.EndConnect(Done(first.BeginConnect(new ISA100ConnectRequest { ProtocolId = Devices.Isa, Burst = 10 }, null, null, null, null))).CommunicationReference;
            Guid port = ((ISA100ConnectPortResponse)Transact(first, reference, new ISA100ConnectPortRequest { ShortPort = 5 })).PortCommunicationReference;

            // a session asking for a lower burst than the first connect makes the agent connect again, under the same reference
            Assert.Equal(reference, second.EndConnect(Done(second.BeginConnect(new ISA100ConnectRequest { ProtocolId = Devices.Isa, Burst = 5 }, null, null, null, null))).CommunicationReference);
            // ConnectCount 2 shows the device was connected a second time, and the reference the
            // clients hold is no longer open on the device.
            Assert.Equal(2, device.ConnectCount);
            Assert.False(device.IsOpen(reference));

            // the queue runs again, the new connection opens new ports, and the port opened before keeps its reference
            Assert.True(device.IsOpen(((ISA100ConnectPortResponse)Transact(first, reference, new ISA100ConnectPortRequest { ShortPort = 6 })).PortCommunicationReference));
            // Asking for port 5 again returns the port reference given before the reconnect, and
            // disconnecting that port echoes the same reference.
            Assert.Equal(port, ((ISA100ConnectPortResponse)Transact(second, reference, new ISA100ConnectPortRequest { ShortPort = 5 })).PortCommunicationReference);
            Assert.Equal(port, ((ISA100DisconnectPortResponse)Transact(first, reference, new ISA100DisconnectPortRequest { PortCommunicationReference = port })).PortCommunicationReference);
        }

        [Fact]
        public void Fdt1ToFdt1RelaysTheDeviceAnswersAndAbortsToTheDtm()
        {
            // Two separate HART channels, each with its own proxy and key, K0 and K1.
            Fdt1Channel[] channels = { new Fdt1Channel(Devices.HartDevice("PT-1")), new Fdt1Channel(Devices.HartDevice("PT-2")) };
            IFdtCommunication[] proxies;
            string relay = mSettings.GetValueFromKey("ChannelProxyEnableFDT1CommunicationResponse", "false");
            try
            {
                // The relay setting is on only while the proxies are created, and is restored
                // before any call is made through them.
                mSettings.Values["ChannelProxyEnableFDT1CommunicationResponse"] = "true";
                proxies = channels.Select((c, i) => Create<IFdtCommunication>("K" + i, ProxyMode.Fdt1ToFdt1, c, Devices.Hart)).ToArray();
            }
            finally
            {
                mSettings.Values["ChannelProxyEnableFDT1CommunicationResponse"] = relay;
            }
            Fdt1Dtm dtm = new Fdt1Dtm();
            Guid iid = Guid.Empty;
            // Reads the cookie stored in mIFdtCommunicationEventsGITCookie and asks the global
            // interface table for the object behind it. iid is passed by reference as that call
            // requires.
            Func<IFdtCommunication, object> registered = proxy => GlobarInterfaceTableUtility.GetInterfaceFromGlobal((uint)typeof(Fdt1ToFdt1ChannelProxy).GetField("mIFdtCommunicationEventsGITCookie", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy), ref iid);
            Func<IFdtCommunication, Guid> connect = proxy =>
            {
                // Sends a connect with invoke id c. The DTM's next callback must be
                // OnConnectResponse for c, with the response XML at index 2.
                proxy.ConnectRequest(dtm, "c", Devices.Hart.ToString(), mXml.CreateConnectRequestXml(new HartConnectRequest(Devices.Hart, Guid.NewGuid(), null)));
                string[] connected = dtm.NextCallback();
                Assert.Equal(new[] { "OnConnectResponse", "c" }, connected.Take(2));
                return mXml.CreateConnectResponseFromXml(connected[2]).CommunicationReference;
            };

            // the DTM is kept in the interface table while connected, and the answers come through the proxy's events
            Guid reference = connect(proxies[0]);
            Assert.Same(dtm, registered(proxies[0]));
            // Sends HART command 13 with invoke id t, and the relayed answer must carry the same
            // command number.
            proxies[0].TransactionRequest("t", mXml.CreateTransactionRequestXml(new HartTransactionRequest(13) { CommunicationData = new byte[] { 7 } }, reference));
            string[] answered = dtm.NextCallback();
            Assert.Equal(new[] { "OnTransactionResponse", "t" }, answered.Take(2));
            Assert.Equal(13, ((HartTransactionResponse)mXml.CreateTransactionResponseFromXml(answered[2])).CommandNumber);
            proxies[0].DisconnectRequest("d", mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference)));
            Assert.Equal(new[] { "OnDisconnectResponse", "d" }, dtm.NextCallback().Take(2));
            // Removal from the interface table after the disconnect is polled, because it need not
            // have happened when OnDisconnectResponse arrives.
            Assert.True(Devices.Eventually(() => registered(proxies[0]) == null));

            // a second listener of the proxy's aborts hears them too
            reference = connect(proxies[1]);
            string[] heard = new string[1];
            ((Fdt1CommunicationEvents)typeof(Fdt1ToFdt1ChannelProxy).GetField("mCommunicationEventsHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxies[1])).Aborted += r => heard[0] = r;
            // Aborting the second channel's connections must reach both the DTM, as OnAbort with
            // the reference, and the extra handler.
            channels[1].AbortConnections();
            Assert.Equal(new[] { "OnAbort", reference.ToString() }, dtm.NextCallback().Take(2));
            Assert.True(Devices.Eventually(() => heard[0] == reference.ToString()));
        }
    }
}
