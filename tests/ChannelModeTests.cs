/*
 * Drives each channel proxy mode that FdtFacilitator creates against a simulated HART device and
 * checks that connect, transactions and disconnect reach the device and come back. The helpers
 * build HART requests as FDT 1.2 documents through mXml and read answers back into a
 * "command:data" text; because the device echoes the request's command and data, each expected
 * answer can be written down from the request. Where answers come back on other threads, results
 * are compared sorted or waited for with a time limit instead of relying on arrival order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FA.FdtFacilitation.ProxyManagement;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.Network.Hart;
using Fdt.Transformers;
using Hosts;
using Jigfdt.Fdt100;
using Xunit;

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// Each channel proxy mode, created by FdtFacilitator, carrying connect, transactions and disconnect to a simulated
    /// HART device and back.
    /// </summary>
    public class ChannelModeTests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so every test gets its own
        /// facilitator and its own proxy keys.
        /// </summary>
        private readonly FdtFacilitator mFacilitator = new FdtFacilitator();

        /// <summary>
        /// Writes and reads the FDT 1.2 HART documents that the FDT 1.2 paths carry, so tests can
        /// build requests and decode answers without going through the proxies.
        /// </summary>
        private readonly HartCommunicationSchemaTransformer mXml = new HartCommunicationSchemaTransformer();

        private static HartConnectRequest HartConnect()
        {
            // Short address 3, tag PT-1 and a long address starting with 38; the device copies
            // these into its answer, which is why later checks expect 3, PT-1 and 38.
            return new HartConnectRequest(Devices.Hart, Guid.NewGuid(), new HartDeviceAddress(3, "PT-1", "Pressure 1", HartDeviceAddress.AddressingModeSelection.STANDARD, new HartLongAddress(38, 10, 1, 2, 3)));
        }

        private static FAHartConnectRequest FAHartConnect()
        {
            // Unlike HartConnect this carries no long address, only the short address 3 and the
            // tag PT-1.
            return new FAHartConnectRequest
            {
                ProtocolId = Devices.Hart,
                BusProtocolId = Devices.Hart,
                DtmSystemTag = Guid.NewGuid(),
                Address = new FAHartDeviceAddress(3, "PT-1", "Pressure 1", FAHartDeviceAddress.FAAddressingModeSelection.STANDARD, null)
            };
        }

        /// <summary>
        /// An empty progress callback, passed where a test wants the path with a callback; other
        /// calls pass null to cover the path without one.
        /// </summary>
        private static void NoProgress<T>(ProgressInfo<T> progress, object asyncState)
        {
        }

        private IProxy Create(string blKey, ProxyMode mode, object channel)
        {
            // Every proxy made here reports device tag PT-1 and the HART protocol; only the BL
            // key, the mode and the channel object vary.
            return mFacilitator.CreateChannelProxy(blKey, "PT-1", mode, channel, Devices.Protocol(Devices.Hart));
        }

        /// <summary>Connects an FDT 1.2 DTM and returns the communication reference the device gave.</summary>
        private Guid Fdt1Connect(IFdtCommunication proxy, Fdt1Dtm dtm)
        {
            // The answer arrives as a callback on the DTM, so the reference is read afterwards by
            // Fdt1Connected.
            proxy.ConnectRequest(dtm, "c", Devices.Hart.ToString(), mXml.CreateConnectRequestXml(HartConnect()));
            return Fdt1Connected(dtm);
        }

        /// <summary>Reads the connect answer of an FDT 1.2 DTM and returns the communication reference the device gave.</summary>
        private Guid Fdt1Connected(Fdt1Dtm dtm)
        {
            // NextCallback gives the callback name, the invoke id and the document; the invoke id
            // must be the c sent with the connect request.
            string[] connected = dtm.NextCallback();
            Assert.Equal(new[] { "OnConnectResponse", "c" }, connected.Take(2));
            HartConnectResponse response = (HartConnectResponse)mXml.CreateConnectResponseFromXml(connected[2]);
            Assert.Equal(3, response.Address.ShortAddress);
            return response.CommunicationReference;
        }

        private string Fdt1Transaction(Guid reference, byte command)
        {
            // The data is the command byte followed by 7, so command 13 comes back from Answer as
            // 13:13,7.
            return mXml.CreateTransactionRequestXml(new HartTransactionRequest(command) { CommunicationData = new byte[] { command, 7 } }, reference);
        }

        /// <summary>Reads the command number and data of an FDT 1.2 transaction answer.</summary>
        private string Answer(string response)
        {
            HartTransactionResponse answer = (HartTransactionResponse)mXml.CreateTransactionResponseFromXml(response);
            // Joins the command number and the data bytes, so command 2 with data {2, 7} becomes
            // 2:2,7.
            return answer.CommandNumber + ":" + string.Join(",", answer.CommunicationData);
        }

        /// <summary>
        /// In Fdt1ToFdt1 mode the DTM's FDT 1.2 documents go to the FDT 1.2 channel, and each
        /// answer shows up as a callback on the DTM.
        /// </summary>
        [Fact]
        public void Fdt1ToFdt1ForwardsTheDtmRequestsToTheChannel()
        {
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            IFdtCommunication proxy = (IFdtCommunication)Create("K1", ProxyMode.Fdt1ToFdt1, channel);
            Fdt1Dtm dtm = new Fdt1Dtm();

            Guid reference = Fdt1Connect(proxy, dtm);
            proxy.TransactionRequest("t1", Fdt1Transaction(reference, 13));
            Assert.Equal("13:13,7", Answer(dtm.NextCallback()[2]));
            // The two transactions are grouped between SequenceBegin and SequenceEnd and released
            // by SequenceStart; their answers are compared sorted, so arrival order does not
            // matter.
            proxy.SequenceBegin(string.Empty);
            proxy.TransactionRequest("s1", Fdt1Transaction(reference, 1));
            proxy.TransactionRequest("s2", Fdt1Transaction(reference, 2));
            proxy.SequenceEnd(string.Empty);
            proxy.SequenceStart(string.Empty);
            Assert.Equal(new[] { "s1 1:1,7", "s2 2:2,7" }, new[] { dtm.NextCallback(), dtm.NextCallback() }.Select(c => c[1] + " " + Answer(c[2])).OrderBy(c => c));
            // The protocol id appears upper-cased because the device's protocol document writes
            // the GUID that way.
            Assert.Contains(Devices.Hart.ToString().ToUpper(), proxy.GetSupportedProtocols());
            proxy.DisconnectRequest("d", mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference)));
            Assert.Equal("OnDisconnectResponse", dtm.NextCallback()[0]);

            // A fresh connection is opened so that Abort has a live reference; after the abort
            // document the device no longer holds it.
            reference = Fdt1Connect(proxy, dtm);
            proxy.Abort(string.Format("<FDT><Abort communicationReference=\"{0}\"/></FDT>", reference));
            Assert.False(channel.Device.IsOpen(reference));
        }

        [Fact]
        public void Fdt1ToRemoteServicesCarriesConnectSequenceAndDisconnect()
        {
            RemoteCommunicationServices services = new RemoteCommunicationServices(Devices.HartDevice("PT-1"));
            // The remote services object is the channel here; it answers each request from a
            // delegate handed to Async.Later, not inside the call.
            IFdtCommunication proxy = (IFdtCommunication)Create("K1", ProxyMode.Fdt1ToRSCFrameProxy, services);
            Fdt1Dtm dtm = new Fdt1Dtm();

            // a second device behind the same services connects and disconnects while the first does
            IFdtCommunication other = (IFdtCommunication)mFacilitator.CreateChannelProxy("K2", "PT-2", ProxyMode.Fdt1ToRSCFrameProxy, services, Devices.Protocol(Devices.Hart));
            Fdt1Dtm otherDtm = new Fdt1Dtm();
            // The first connect's answer is left unread until the second device has fully
            // connected, so the two connections overlap on the shared services.
            proxy.ConnectRequest(dtm, "c", Devices.Hart.ToString(), mXml.CreateConnectRequestXml(HartConnect()));
            Guid otherReference = Fdt1Connect(other, otherDtm);
            Guid reference = Fdt1Connected(dtm);
            proxy.SequenceBegin(string.Empty);
            proxy.TransactionRequest("s1", Fdt1Transaction(reference, 1));
            proxy.TransactionRequest("s2", Fdt1Transaction(reference, 2));
            proxy.SequenceEnd(string.Empty);
            proxy.SequenceStart(string.Empty);
            Assert.Equal(new[] { "s1 1:1,7", "s2 2:2,7" }, new[] { dtm.NextCallback(), dtm.NextCallback() }.Select(c => c[1] + " " + Answer(c[2])).OrderBy(c => c));
            // Both disconnects are sent before either answer is read; each DTM must still get its
            // own OnDisconnectResponse under invoke id d.
            proxy.DisconnectRequest("d", mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference)));
            other.DisconnectRequest("d", mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(otherReference)));
            Assert.Equal(new[] { "OnDisconnectResponse", "d" }, dtm.NextCallback().Take(2));
            Assert.Equal(new[] { "OnDisconnectResponse", "d" }, otherDtm.NextCallback().Take(2));
            // Both references are closed on the device, so each disconnect reached it under its
            // own reference.
            Assert.False(services.Device.IsOpen(reference));
            Assert.False(services.Device.IsOpen(otherReference));
        }

        /// <summary>
        /// Besides connect and transactions, this mode is also checked for scan, subscription and
        /// cancellation, which the other mode tests do not cover.
        /// </summary>
        [Fact]
        public void Fdt2ToFdt2CarriesConnectTransactionsScanSubscribeCancelAndDisconnect()
        {
            Fdt2Channel channel = new Fdt2Channel(Devices.HartDevice("PT-1"));
            ICommunicationChannelProxy proxy = (ICommunicationChannelProxy)Create("K1", ProxyMode.Fdt2ToFdt2, channel);

            // The tag PT-1 in the answer is the one HartConnect put into the request, echoed back
            // by the device.
            HartConnectResponse connected = (HartConnectResponse)proxy.EndConnect(proxy.BeginConnect(HartConnect(), null, null, null, null));
            Assert.Equal("PT-1", connected.Address.ShortTag);
            FdtList<TransactionResponse> answers = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new FdtList<TransactionRequest>
            {
                new HartTransactionRequest(1) { Id = "a", CommunicationData = new byte[] { 9 } },
                new HartTransactionRequest(48) { Id = "b" }
            }, connected.CommunicationReference, null, null, null));
            // Answers are compared in request order here, not sorted.
            Assert.Equal(new[] { "a1", "b48" }, answers.Select(a => a.Id + ((HartTransactionResponse)a).CommandNumber));
            Assert.Equal(new byte[] { 9 }, ((HartTransactionResponse)answers[0]).CommunicationData);

            // Scanning yields exactly one device, the channel's own PT-1.
            Assert.Equal("PT-1", proxy.EndScanRequest(proxy.BeginScanRequest(new ScanRequest { ProtocolId = Devices.Hart }, null, null, null)).Single().Tag);
            SubscribeResponse delivered = null;
            SubscribeResponse subscribed = proxy.EndSubscriptionInitialization(proxy.BeginSubscriptionInitialization(new SubscribeRequest { CommunicationReference = connected.CommunicationReference }, null, (subscription, state) => delivered = subscription, null, null));
            // The subscription callback must receive the very object that
            // EndSubscriptionInitialization returns.
            Assert.Same(subscribed, delivered);
            proxy.EndSubscriptionTermination(proxy.BeginSubscriptionTermination(new UnsubscribeRequest { SubscriptionReference = subscribed.SubscriptionReference }, null, null, null));
            Assert.Equal(Devices.Hart, proxy.SupportedProtocols.Single().ProtocolId);

            // A request cancelled before it is ended makes EndCommunicationRequest throw
            // FdtOperationCancelledException instead of returning answers.
            IAsyncResult cancelled = proxy.BeginCommunicationRequest(new FdtList<TransactionRequest> { new HartTransactionRequest(3) }, connected.CommunicationReference, null, null, null);
            proxy.CancelCommunicationRequest(cancelled);
            Assert.Throws<FdtOperationCancelledException>(() => proxy.EndCommunicationRequest(cancelled));
            // A disconnect after the cancellation still closes the connection on the device.
            proxy.EndDisconnect(proxy.BeginDisconnect(new HartDisconnectRequest(connected.CommunicationReference), null, null, null));
            Assert.False(channel.Device.IsOpen(connected.CommunicationReference));
        }

        [Fact]
        public void Fdt2ToFdt1TurnsFdt2RequestsIntoFdt1Documents()
        {
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            ICommunicationChannelProxy proxy = (ICommunicationChannelProxy)Create("K1", ProxyMode.Fdt2ToFdt1, channel);

            // The FDT 2.0 request travels as an FDT 1.2 document to the channel and back; the long
            // address byte 38 coming back shows the address survives both conversions.
            HartConnectResponse connected = (HartConnectResponse)proxy.EndConnect(proxy.BeginConnect(HartConnect(), null, null, null, null));
            Assert.Equal(38, connected.Address.LongAddress.Address1);
            FdtList<TransactionResponse> answers = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new FdtList<TransactionRequest>
            {
                new HartTransactionRequest(1) { Id = "a", CommunicationData = new byte[] { 9 } },
                new HartTransactionRequest(48) { Id = "b" }
            }, connected.CommunicationReference, NoProgress, null, null));
            Assert.Equal(new[] { "a1", "b48" }, answers.Select(a => a.Id + ((HartTransactionResponse)a).CommandNumber).OrderBy(a => a));
            // an empty list, and a list sent without a progress callback, are answered too
            foreach (FdtList<TransactionRequest> requests in new[] { new FdtList<TransactionRequest>(), new FdtList<TransactionRequest> { new HartTransactionRequest(3) { Id = "c" }, new HartTransactionRequest(48) { Id = "d" } } })
            {
                // Without a progress callback only the wait handle shows completion, so it is
                // waited on for at most 5000 ms and a failure names the list size instead of
                // hanging.
                IAsyncResult sent = proxy.BeginCommunicationRequest(requests, connected.CommunicationReference, null, null, null);
                Assert.True(sent.AsyncWaitHandle.WaitOne(5000), requests.Count + " requests never answered");
                // The empty list must give an empty answer list; for c and d the answer ids are
                // sorted to match the request order.
                Assert.Equal(requests.Select(r => r.Id), proxy.EndCommunicationRequest(sent).Select(a => a.Id).OrderBy(a => a));
            }
            // The only protocol reported is the HART one the device declares.
            Assert.Equal(Devices.Hart, proxy.SupportedProtocols.Single().ProtocolId);
            proxy.EndDisconnect(proxy.BeginDisconnect(new HartDisconnectRequest(connected.CommunicationReference), null, null, null));
            Assert.False(channel.Device.IsOpen(connected.CommunicationReference));
        }

        /// <summary>Connect, two transactions and disconnect with typed FA HART requests.</summary>
        private void FATypedRequests(IFACommunicationChannelProxy proxy, SimulatedDevice device)
        {
            IAsyncResult connect = proxy.BeginConnect(FAHartConnect(), null, null, null, "connect");
            // The state object given to BeginConnect must come back as the AsyncState of the
            // result.
            Assert.Equal("connect", connect.AsyncState);
            FAHartConnectResponse connected = (FAHartConnectResponse)proxy.EndConnect(connect);
            Assert.Equal("PT-1", connected.Address.ShortTag);
            List<FATransactionResponse> answers = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAHartTransactionRequest { Id = "a", CommandNumber = 1, CommunicationData = new byte[] { 9 }, CommunicationReference = connected.CommunicationReference },
                new FAHartTransactionRequest { Id = "b", CommandNumber = 48, CommunicationReference = connected.CommunicationReference }
            }, connected.CommunicationReference, NoProgress, null, null));
            Assert.Equal(new[] { "a1", "b48" }, answers.Select(a => a.Id + ((FAHartTransactionResponse)a).CommandNumber).OrderBy(a => a));
            Assert.Equal(new byte[] { 9 }, answers.Cast<FAHartTransactionResponse>().Single(a => a.Id == "a").CommunicationData);
            // Sent with no progress callback, so the answers alone must complete the request,
            // which is checked with a 10000 ms wait.
            IAsyncResult unwatched = proxy.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAHartTransactionRequest { Id = "c", CommandNumber = 3, CommunicationReference = connected.CommunicationReference },
                new FAHartTransactionRequest { Id = "d", CommandNumber = 13, CommunicationReference = connected.CommunicationReference }
            }, connected.CommunicationReference, null, null, null);
            Assert.True(unwatched.AsyncWaitHandle.WaitOne(10000), "the answers did not end a request sent without a progress callback");
            Assert.Equal(new[] { "c3", "d13" }, proxy.EndCommunicationRequest(unwatched).Select(a => a.Id + ((FAHartTransactionResponse)a).CommandNumber).OrderBy(a => a));
            Assert.Equal(Devices.Hart, proxy.SupportedProtocols.Single().ProtocolId);
            IAsyncResult disconnect = proxy.BeginDisconnect(new FAHartDisconnectRequest { CommunicationReference = connected.CommunicationReference }, null, null, "disconnect");
            Assert.Equal("disconnect", disconnect.AsyncState);
            proxy.EndDisconnect(disconnect);
            Assert.False(device.IsOpen(connected.CommunicationReference));
        }

        [Fact]
        public void FAToFdt1CarriesTypedFARequests()
        {
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            // The proxy and the device it should reach are passed together, so FATypedRequests can
            // check the device after the disconnect.
            FATypedRequests((IFACommunicationChannelProxy)Create("K1", ProxyMode.FAToFdt1Frame, channel), channel.Device);
        }

        [Fact]
        public void FAToFdt2CarriesTypedFARequests()
        {
            Fdt2Channel channel = new Fdt2Channel(Devices.HartDevice("PT-1"));
            FATypedRequests((IFACommunicationChannelProxy)Create("K1", ProxyMode.FAToFdt2Frame, channel), channel.Device);
        }

        [Fact]
        public void FAToRemoteBLFrameCarriesPassThroughRequests()
        {
            Fdt2Channel channel = new Fdt2Channel(Devices.HartDevice("PT-1"));
            // In FAToRSCFrame mode the proxy takes pass-through requests whose payload is an FDT
            // 1.2 document, here in front of an FDT 2.0 channel.
            IFACommunicationChannelProxy proxy = (IFACommunicationChannelProxy)Create("K1", ProxyMode.FAToRSCFrame, channel);

            IAsyncResult connect = proxy.BeginConnect(new FAFdtPassThroughConnectRequest(Devices.Hart, Guid.NewGuid(), mXml.CreateConnectRequestXml(HartConnect())), null, null, null, "connect");
            Assert.Equal("connect", connect.AsyncState);
            FAFdtPassThroughConnectResponse connected = (FAFdtPassThroughConnectResponse)proxy.EndConnect(connect);
            // The reference is read from the FDT 1.2 answer document and must equal the response's
            // CommunicationReference property.
            Guid reference = mXml.CreateConnectResponseFromXml(connected.Response).CommunicationReference;
            Assert.Equal(reference, connected.CommunicationReference);
            List<FATransactionResponse> answers = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAFdtPassThroughTransactionRequest(Fdt1Transaction(reference, 1), "a"),
                new FAFdtPassThroughTransactionRequest(Fdt1Transaction(reference, 2), "b")
            }, reference, null, null, null));
            // Answer ids a and b and the echoed command data are checked in request order.
            Assert.Equal(new[] { "a 1:1,7", "b 2:2,7" }, answers.Cast<FAFdtPassThroughTransactionResponse>().Select(a => a.Id + " " + Answer(a.Response)));
            IAsyncResult disconnect = proxy.BeginDisconnect(new FAFdtPassThroughDisconnectRequest(mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference))), null, null, "disconnect");
            Assert.Equal("disconnect", disconnect.AsyncState);
            proxy.EndDisconnect(disconnect);
            Assert.False(channel.Device.IsOpen(reference));
        }

        [Fact]
        public void BLKeysOnOneFdt1DeviceShareItsConnection()
        {
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            // Two BL keys in Fdt2ToFdt1 mode on the same channel object.
            ICommunicationChannelProxy first = (ICommunicationChannelProxy)Create("K1", ProxyMode.Fdt2ToFdt1, channel);
            ICommunicationChannelProxy second = (ICommunicationChannelProxy)Create("K2", ProxyMode.Fdt2ToFdt1, channel);

            Guid reference = first.EndConnect(first.BeginConnect(HartConnect(), null, null, null, null)).CommunicationReference;
            // The second connect gets the first one's reference and the device counts a single
            // connect, so the second proxy opened no new connection.
            Assert.Equal(reference, second.EndConnect(second.BeginConnect(HartConnect(), null, null, null, null)).CommunicationReference);
            Assert.Equal(1, channel.Device.ConnectCount);
            foreach (ICommunicationChannelProxy proxy in new[] { first, second })
            {
                // Both proxies can send transactions on the shared reference, and the device
                // echoes command 3 to each.
                FdtList<TransactionResponse> answers = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new FdtList<TransactionRequest> { new HartTransactionRequest(3) { Id = "x" } }, reference, NoProgress, null, null));
                Assert.Equal(3, ((HartTransactionResponse)answers.Single()).CommandNumber);
            }
            first.EndDisconnect(first.BeginDisconnect(new HartDisconnectRequest(reference), null, null, null));
            // After the first proxy disconnects, the device has counted no disconnect; only the
            // second proxy's disconnect reaches it.
            Assert.Equal(0, channel.Device.DisconnectCount);
            second.EndDisconnect(second.BeginDisconnect(new HartDisconnectRequest(reference), null, null, null));
            Assert.Equal(1, channel.Device.DisconnectCount);
        }
    }
}
