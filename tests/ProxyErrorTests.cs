/*
 * xUnit tests that push channel proxies from FdtFacilitator through failure cases and check where
 * each failure shows up: as an error inside a response, as an exception from End or Begin, or as
 * an abort or error callback. Each test wraps a simulated device in a channel object (Fdt1Channel,
 * Fdt2Channel or RemoteCommunicationServices) and asks the facilitator for a proxy in one
 * ProxyMode. It then connects by pairing Begin and End calls and provokes the error with unknown
 * references, unreadable documents, silent devices, dropped connections or a cancel. Two tests
 * lower the shared ProxyRequestTimeOut configuration value and put it back in a finally block,
 * because that value is process-wide and other tests read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using FA.FdtFacilitation.ProxyManagement;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.Network.Hart;
using Fdt.Transformers;
using Hosts;
using Jigfdt.Fdt100;
using Welbetor.Fa.Config.Utility;
using Xunit;

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// The error paths of the FA, FDT 2.0-over-FDT 1.2 and remote proxies (device errors, failed connects, aborts,
    /// cancels) and ISA100 through FAToFdt2Frame, created by FdtFacilitator.
    /// </summary>
    public class ProxyErrorTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for every test method, so each test gets its own
        /// facilitator and no proxy is carried over between tests.
        /// </summary>
        private readonly FdtFacilitator mFacilitator = new FdtFacilitator();

        /// <summary>
        /// Builds the XML request documents the tests send and parses the connect, error and
        /// response documents that come back, for pass-through and FDT 1.2 callbacks alike.
        /// </summary>
        private readonly HartCommunicationSchemaTransformer mXml = new HartCommunicationSchemaTransformer();

        /// <summary>
        /// Passes the tag for both of the first two arguments and casts the proxy to the interface
        /// the mode should give; a wrong T fails the test here with InvalidCastException.
        /// </summary>
        private T Create<T>(string tag, ProxyMode mode, object channel, Guid protocol)
        {
            return (T)mFacilitator.CreateChannelProxy(tag, tag, mode, channel, Devices.Protocol(protocol));
        }

        private static FAHartConnectRequest FAHartConnect(string tag)
        {
            // Both protocol ids are always HART, even when the proxy was made for PROFIBUS or
            // Modbus; the tests that expect a refused connect depend on that mismatch.
            return new FAHartConnectRequest { ProtocolId = Devices.Hart, BusProtocolId = Devices.Hart, Address = new FAHartDeviceAddress(3, tag, tag, FAHartDeviceAddress.FAAddressingModeSelection.STANDARD, null) };
        }

        /// <summary>A pass-through connect whose document the device cannot read.</summary>
        private static FAFdtPassThroughConnectRequest Unreadable()
        {
            // The payload is plain text, not XML, and each call uses a new Guid, so no two
            // connects share an id.
            return new FAFdtPassThroughConnectRequest(Devices.Hart, Guid.NewGuid(), "no document");
        }

        /// <summary>
        /// A no-op progress callback for BeginCommunicationRequest calls that need one but ignore
        /// progress.
        /// </summary>
        private static void NoProgress<T>(ProgressInfo<T> progress, object asyncState)
        {
        }

        private static void InvalidReference(CommunicationError error, Guid reference)
        {
            Assert.Equal(CommunicationErrors.InvalidCommunicationReference, error.Error);
            // The descriptor must match exactly, including the Guid in its default hyphenated
            // format.
            Assert.Equal("Unknown communication reference " + reference, error.ErrorDescriptor);
        }

        /// <summary>Checks the name and invoke id of a DTM callback and reads the error document it carries.</summary>
        private CommunicationError ErrorCallback(Fdt1Dtm dtm, string name, string invokeId)
        {
            // Callbacks arrive as string arrays: name, invoke id and, at index 2, the XML
            // document.
            string[] callback = dtm.NextCallback();
            Assert.Equal(new[] { name, invokeId }, callback.Take(2));
            // Checks the response type first, so a success document fails here with a clear
            // assertion instead of inside the error parser.
            Assert.Equal(FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Error, mXml.GetTypeOfTransactionResponse(callback[2]));
            return mXml.CreateCommunicationErrorFromXml(callback[2]);
        }

        [Fact]
        public void DeviceErrorDocumentsBecomeTheErrorInformationOfTheRequestsResponse()
        {
            // A reference the device never issued, so any request that carries it takes the
            // invalid-reference path.
            Guid unknown = Guid.NewGuid();
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            IFACommunicationChannelProxy fa = Create<IFACommunicationChannelProxy>("PT-1", ProxyMode.FAToFdt1Frame, channel, Devices.Hart);
            Guid reference = fa.EndConnect(fa.BeginConnect(FAHartConnect("PT-1"), null, null, null, null)).CommunicationReference;
            // The batch mixes one request on the live reference with one on the unknown reference;
            // each request's own reference decides its answer, so "a" succeeds and "b" comes back
            // as an error response instead of failing the batch.
            List<FATransactionResponse> answers = fa.EndCommunicationRequest(fa.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAHartTransactionRequest { Id = "a", CommandNumber = 1, CommunicationReference = reference },
                new FAHartTransactionRequest { Id = "b", CommandNumber = 2, CommunicationReference = unknown }
            }, reference, NoProgress, null, null));
            // Answers are looked up by Id, so their order is not part of what is checked.
            Assert.Null(Assert.IsType<FAHartTransactionResponse>(answers.Single(a => a.Id == "a")).ErrorInformation);
            InvalidReference(Assert.IsType<FACommunicationError>(Assert.IsType<FAErrorTransactionResponse>(answers.Single(a => a.Id == "b")).ErrorInformation), unknown);

            // an answer that cannot be read ends its request with an error response of its own
            Fdt1Channel silent = new Fdt1Channel(Devices.HartDevice("PT-3"));
            IFACommunicationChannelProxy fa3 = Create<IFACommunicationChannelProxy>("PT-3", ProxyMode.FAToFdt1Frame, silent, Devices.Hart);
            Guid reference3 = fa3.EndConnect(fa3.BeginConnect(FAHartConnect("PT-3"), null, null, null, null)).CommunicationReference;
            // Answering is switched off only after the connect has succeeded, so the handler below
            // receives its answer only through the direct OnResponseReceived call.
            silent.Answering = false;
            // The handler is built by hand on the agent behind the proxy, which lets the test give
            // it a response document directly.
            FAProxyTransactionRequestHandler handler = new FAProxyTransactionRequestHandler("PT-3", new List<FATransactionRequest> { new FAHartTransactionRequest { Id = "c", CommandNumber = 1, CommunicationReference = reference3 } },
                NoProgress, (Fdt1ChannelAgent)Devices.AgentOf((IProxy)fa3));
            handler.Begin(null, null);
            // A non-XML answer for "c" must still finish the request: End returns one response
            // whose error is Undefined and whose label is the tag given to the handler.
            handler.OnResponseReceived("c", "no document");
            FATransactionResponse unread = ((List<FATransactionResponse>)handler.End()).Single();
            Assert.Equal("c", unread.Id);
            Assert.Equal(new object[] { CommunicationErrors.Undefined, "PT-3" }, new object[] { unread.ErrorInformation.Error, unread.ErrorInformation.DtmSystemGuiLabel });

            Fdt1Channel channel2 = new Fdt1Channel(Devices.HartDevice("PT-2"));
            // Fdt2ToFdt1 gives the FDT 2.0 proxy interface over an FDT 1.2 channel.
            ICommunicationChannelProxy fdt2 = Create<ICommunicationChannelProxy>("PT-2", ProxyMode.Fdt2ToFdt1, channel2, Devices.Hart);
            fdt2.EndConnect(fdt2.BeginConnect(new HartConnectRequest(Devices.Hart, Guid.NewGuid(), new HartDeviceAddress(3, "PT-2", "PT-2", HartDeviceAddress.AddressingModeSelection.STANDARD, null)), null, null, null, null));
            // Here the batch reference itself is unknown, and the error still comes back inside
            // the single response rather than as an exception.
            TransactionResponse answer = fdt2.EndCommunicationRequest(fdt2.BeginCommunicationRequest(new FdtList<TransactionRequest> { new HartTransactionRequest(1) { Id = "x" } }, unknown, NoProgress, null, null)).Single();
            Assert.Equal("x", Assert.IsType<HartTransactionResponse>(answer).Id);
            InvalidReference(answer.ErrorInformation, unknown);

            // once the device has dropped the connection the agent refuses requests: each ends with an error response,
            // and an empty list ends at once
            channel.AbortConnections();
            channel2.AbortConnections();
            // The dropped connection is seen asynchronously, so IsConnected is polled until both
            // proxies report it.
            Assert.True(Devices.Eventually(() => !((ChannelProxy)fa).IsConnected() && !((ChannelProxy)fdt2).IsConnected()));
            // All three requests start before any is awaited, and all must finish within 5000 ms.
            IAsyncResult[] refused =
            {
                fa.BeginCommunicationRequest(new List<FATransactionRequest> { new FAHartTransactionRequest { Id = "d", CommandNumber = 1, CommunicationReference = reference } }, reference, NoProgress, null, null),
                fa.BeginCommunicationRequest(new List<FATransactionRequest>(), reference, NoProgress, null, null),
                fdt2.BeginCommunicationRequest(new FdtList<TransactionRequest> { new HartTransactionRequest(1) { Id = "y" } }, unknown, NoProgress, null, null)
            };
            Assert.True(WaitHandle.WaitAll(refused.Select(r => r.AsyncWaitHandle).ToArray(), 5000), "a request never ended");
            Assert.NotNull(fa.EndCommunicationRequest(refused[0]).Single().ErrorInformation);
            Assert.Empty(fa.EndCommunicationRequest(refused[1]));
            // Before the drop the same unknown reference gave InvalidCommunicationReference; now
            // InternalError comes back, so the refusal happens before any reference lookup.
            Assert.Equal(CommunicationErrors.InternalError, fdt2.EndCommunicationRequest(refused[2]).Single().ErrorInformation.Error);
        }

        [Fact]
        public void FailedPassThroughConnectsReachTheFrame()
        {
            // FAToFdt1Frame fails with the device's error document, which holds no communication reference, and leaves the
            // agent disconnected: the next connect is sent
            Fdt1Channel fdt1 = new Fdt1Channel(Devices.HartDevice("PT-1"));
            IFACommunicationChannelProxy fa1 = Create<IFACommunicationChannelProxy>("PT-1", ProxyMode.FAToFdt1Frame, fdt1, Devices.Hart);
            // The inner message carries the device's error document behind a text prefix.
            // Substring from "<?xml" removes the prefix; if the marker is missing, IndexOf returns
            // -1 and Substring throws, which fails the test.
            string refused = Assert.Throws<FdtOperationFailedException>(() => fa1.EndConnect(fa1.BeginConnect(Unreadable(), null, null, null, null))).InnerException.Message;
            refused = refused.Substring(refused.IndexOf("<?xml"));
            Assert.Equal(FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Error, mXml.GetTypeOfTransactionResponse(refused));
            // A readable connect right after the failure must reach the device within 10 s, so the
            // failed connect did not leave the agent blocked.
            IAsyncResult connect = fa1.BeginConnect(FAHartConnect("PT-1"), null, null, null, null);
            Assert.True(connect.AsyncWaitHandle.WaitOne(10000), "the second connect was not sent");
            // IsOpen checks on the device side that the returned reference is a live connection.
            Assert.True(fdt1.Device.IsOpen(fa1.EndConnect(connect).CommunicationReference));

            // FAToFdt2Frame reads the document itself and refuses it; FAToRSCFrame throws the remote frame's failure
            IFACommunicationChannelProxy fa2 = Create<IFACommunicationChannelProxy>("PT-2", ProxyMode.FAToFdt2Frame, new Fdt2Channel(Devices.HartDevice("PT-2")), Devices.Hart);
            // This mode fails synchronously inside BeginConnect, with the XML parse error wrapped
            // in FAException.
            Assert.IsType<XmlException>(Assert.Throws<FAException>(() => fa2.BeginConnect(Unreadable(), null, null, null, null)).InnerException);
            IFACommunicationChannelProxy remote = Create<IFACommunicationChannelProxy>("PT-3", ProxyMode.FAToRSCFrame, new Fdt2Channel(Devices.HartDevice("PT-3")), Devices.Hart);
            // The remote frame's exception message equals the descriptor of the error document
            // captured from the FDT 1.2 device above for the same unreadable request.
            Assert.Equal(mXml.CreateCommunicationErrorFromXml(refused).ErrorDescriptor,
                Assert.Throws<FdtOperationFailedException>(() => remote.EndConnect(remote.BeginConnect(Unreadable(), null, null, null, null))).Message);
        }

        [Fact]
        public void FailedTypedConnectsAndDisconnectsOverFdt1ChannelsReachTheCaller()
        {
            // a silent device: the connect ends with the timeout the request queue reports, also through Fdt2ToFdt1, where
            // the timeout document holds no communication reference
            ConfigSectionUtility settings = ConfigUtility.GetInstance().BLFrameServerConfigUtility;
            // Saves the current value, or "60000" if the key is absent, so it can be restored.
            string timeout = settings.GetValueFromKey("ProxyRequestTimeOut", "60000");
            IFACommunicationChannelProxy silent = Create<IFACommunicationChannelProxy>("PT-1", ProxyMode.FAToFdt1Frame, new Fdt1Channel(Devices.HartDevice("PT-1")) { Answering = false }, Devices.Hart);
            ICommunicationChannelProxy silentFdt2 = Create<ICommunicationChannelProxy>("PT-4", ProxyMode.Fdt2ToFdt1, new Fdt1Channel(Devices.HartDevice("PT-4")) { Answering = false }, Devices.Hart);
            try
            {
                // Set after the proxies exist and before the connects; 400 ms keeps the two
                // timeouts short.
                settings.Values["ProxyRequestTimeOut"] = "400";
                Assert.Equal("Request has timed-out.", Assert.Throws<FdtOperationFailedException>(() => silent.EndConnect(silent.BeginConnect(FAHartConnect("PT-1"), null, null, null, null))).InnerException.Message);
                // Over Fdt2ToFdt1 the timeout text is embedded in a longer message, so only
                // Contains is checked.
                Assert.Contains("Request has timed-out.", Assert.Throws<FdtOperationFailedException>(() => silentFdt2.EndConnect(silentFdt2.BeginConnect(
                    new HartConnectRequest(Devices.Hart, Guid.NewGuid(), new HartDeviceAddress(3, "PT-4", "PT-4", HartDeviceAddress.AddressingModeSelection.STANDARD, null)), null, null, null, null))).InnerException.Message);
            }
            finally
            {
                // Restored in finally so later tests see the original timeout even when an
                // assertion above fails.
                settings.Values["ProxyRequestTimeOut"] = timeout;
            }

            // a HART connect cannot be written for a PROFIBUS device: nothing is sent
            IFACommunicationChannelProxy profibus = Create<IFACommunicationChannelProxy>("FT-2", ProxyMode.FAToFdt1Frame,
                new Fdt1Channel(new SimulatedDevice("FT-2", Devices.Profibus, "PROFIBUS", new ProfibusDpv1CommunicationSchemaTransformer())), Devices.Profibus);
            // The typed HART connect is rejected with this exact message for the PROFIBUS channel.
            Assert.Equal("Null reference: Connect request type not supported.",
                Assert.Throws<FdtOperationFailedException>(() => profibus.EndConnect(profibus.BeginConnect(FAHartConnect("FT-2"), null, null, null, null))).InnerException.Message);

            // a protocol without an FDT 2.0 transformer: the answers to typed requests cannot be read
            IFACommunicationChannelProxy modbus = Create<IFACommunicationChannelProxy>("MB-3", ProxyMode.FAToFdt1Frame, new Fdt1Channel(Devices.HartDevice("MB-3")), Devices.Modbus);
            Assert.Throws<FdtOperationFailedException>(() => modbus.EndConnect(modbus.BeginConnect(FAHartConnect("MB-3"), null, null, null, null)));
            // A pass-through connect carrying a HART connect document succeeds where the typed one
            // failed, and it provides a reference for the disconnect below.
            Guid reference = modbus.EndConnect(modbus.BeginConnect(new FAFdtPassThroughConnectRequest(Devices.Modbus, Guid.NewGuid(), mXml.CreateConnectRequestXml(new HartConnectRequest(Devices.Hart, Guid.NewGuid(), null))), null, null, null, null)).CommunicationReference;
            IAsyncResult disconnect = modbus.BeginDisconnect(new FAHartDisconnectRequest { CommunicationReference = reference }, null, null, null);
            // The typed disconnect must complete within 10 s, but its End then throws, because its
            // answer cannot be read.
            Assert.True(disconnect.AsyncWaitHandle.WaitOne(10000), "the disconnect never ended");
            Assert.Throws<FdtOperationFailedException>(() => modbus.EndDisconnect(disconnect));
        }

        [Fact]
        public void DeviceAbortsReachTheFramesAbortCallback()
        {
            Fdt1Channel fdt1 = new Fdt1Channel(Devices.HartDevice("PT-1"));
            Fdt2Channel fdt2 = new Fdt2Channel(Devices.HartDevice("PT-2"));
            IFACommunicationChannelProxy fa1 = Create<IFACommunicationChannelProxy>("PT-1", ProxyMode.FAToFdt1Frame, fdt1, Devices.Hart);
            IFACommunicationChannelProxy fa2 = Create<IFACommunicationChannelProxy>("PT-2", ProxyMode.FAToFdt2Frame, fdt2, Devices.Hart);
            FAAbortMessage aborted1 = null, aborted2 = null;
            // The third argument is the abort callback; each lambda stores the message in a local
            // so the test can inspect it later.
            Guid reference1 = fa1.EndConnect(fa1.BeginConnect(FAHartConnect("PT-1"), null, message => aborted1 = message, null, null)).CommunicationReference;
            Guid reference2 = fa2.EndConnect(fa2.BeginConnect(FAHartConnect("PT-2"), null, message => aborted2 = message, null, null)).CommunicationReference;

            fdt1.AbortConnections();
            fdt2.AbortConnections();
            // Aborts are delivered asynchronously, so the test polls until both callbacks have
            // run.
            Assert.True(Devices.Eventually(() => aborted1 != null && aborted2 != null));
            Assert.Equal(reference1, aborted1.CommunicationReference);
            Assert.Equal(reference2, aborted2.CommunicationReference);
            // Only the FAToFdt2Frame abort is checked for details: exactly one entry joining cause
            // and label.
            Assert.Equal("Device aborted PT-2", string.Join(";", aborted2.Details.Select(d => d.Cause + " " + d.DtmSystemGuiLabel)));
        }

        [Fact]
        public void FATransactionCancelledThroughFAToFdt2EndsWithTheCancel()
        {
            IFACommunicationChannelProxy proxy = Create<IFACommunicationChannelProxy>("PT-1", ProxyMode.FAToFdt2Frame, new Fdt2Channel(Devices.HartDevice("PT-1")), Devices.Hart);
            Guid reference = proxy.EndConnect(proxy.BeginConnect(FAHartConnect("PT-1"), null, null, null, null)).CommunicationReference;
            // The request carries no reference of its own and no progress callback; the cancel
            // comes right after Begin.
            IAsyncResult cancelled = proxy.BeginCommunicationRequest(new List<FATransactionRequest> { new FAHartTransactionRequest { Id = "c", CommandNumber = 3 } }, reference, null, null, null);
            proxy.CancelCommunicationRequest(cancelled);
            // A cancelled request ends with FdtOperationCancelledException from End instead of
            // returning responses.
            Assert.Throws<FdtOperationCancelledException>(() => proxy.EndCommunicationRequest(cancelled));
        }

        [Fact]
        public void FAToFdt2CarriesISA100Transactions()
        {
            // An ISA100 device with its own schema transformer, so its documents can be written
            // and read.
            SimulatedDevice device = new SimulatedDevice("TT-1", Devices.Isa, "ISA100", new ISA100CommunicationSchemaTransformer());
            IFACommunicationChannelProxy proxy = Create<IFACommunicationChannelProxy>("TT-1", ProxyMode.FAToFdt2Frame, new Fdt2Channel(device), Devices.Isa);
            Guid reference = Assert.IsType<FAISA100ConnectResponse>(proxy.EndConnect(proxy.BeginConnect(new FAISA100ConnectRequest { ProtocolId = Devices.Isa, NodeId = 5, Tag = "TT-1" }, null, null, null, null))).CommunicationReference;
            // Sends a connect-port request and a read in one batch, both to node 5.
            List<FATransactionResponse> answers = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAISA100ConnectPortRequest { Id = "p", CommunicationReference = reference, NodeId = 5, ShortPort = 7 },
                new FAISA100ReadRequest { Id = "r", CommunicationReference = reference, NodeId = 5, ReadAccessSpecificationVar = new FAISA100ReadAccessSpecificationVar { ObjectId = 2 } }
            }, reference, null, null, null));
            Assert.Equal(2, answers.Count);
            // The port reference from the first answer must be open on the device.
            Assert.True(device.IsOpen(Assert.IsType<FAISA100ConnectPortResponse>(answers[0]).PortCommunicationReference));
            FAISA100ReadResponse read = Assert.IsType<FAISA100ReadResponse>(answers[1]);
            // The read answer carries node 5 and the connect's reference as its port reference,
            // not the port reference from the first answer.
            Assert.Equal(new object[] { "p", "r", 5, reference }, new object[] { answers[0].Id, read.Id, read.NodeId, read.PortCommunicationReference });
        }

        [Fact]
        public void RemoteServiceErrorsReachTheFdt1DtmAsCommunicationErrorDocuments()
        {
            // This mode gives the FDT 1.2 IFdtCommunication interface over the remote services,
            // and it answers through callbacks on the DTM object.
            IFdtCommunication proxy = Create<IFdtCommunication>("PT-1", ProxyMode.Fdt1ToRSCFrameProxy, new RemoteCommunicationServices(Devices.HartDevice("PT-1")), Devices.Hart);
            Fdt1Dtm dtm = new Fdt1Dtm();
            // A non-XML connect is answered with an OnConnectResponse error document for invoke id
            // "c", labelled with the device tag.
            proxy.ConnectRequest(dtm, "c", Devices.Hart.ToString(), "no document");
            Assert.Equal("PT-1", ErrorCallback(dtm, "OnConnectResponse", "c").DtmSystemGuiLabel);

            Guid unknown = Guid.NewGuid();
            proxy.TransactionRequest("t", mXml.CreateTransactionRequestXml(new HartTransactionRequest(1), unknown));
            CommunicationError error = ErrorCallback(dtm, "OnTransactionResponse", "t");
            // The error code comes back as the string "5", with the descriptor naming the unknown
            // reference.
            Assert.Equal(new[] { "PT-1", "5", "Unknown communication reference " + unknown }, new[] { error.DtmSystemGuiLabel, error.ErrorCode, error.ErrorDescriptor });
        }

        [Fact]
        public void RemoteAbortsReachTheFdt1DtmAlsoAfterAnAbortLeftUnanswered()
        {
            RemoteCommunicationServices services = new RemoteCommunicationServices(Devices.HartDevice("PT-1"));
            IFdtCommunication proxy = Create<IFdtCommunication>("PT-1", ProxyMode.Fdt1ToRSCFrameProxy, services, Devices.Hart);
            Fdt1Dtm dtm = new Fdt1Dtm();
            // Connects and reads the reference from the next callback; it assumes that callback is
            // a successful connect response.
            Func<Guid> connect = () =>
            {
                proxy.ConnectRequest(dtm, "c", Devices.Hart.ToString(), mXml.CreateConnectRequestXml(new HartConnectRequest(Devices.Hart, Guid.NewGuid(), null)));
                return mXml.CreateConnectResponseFromXml(dtm.NextCallback()[2]).CommunicationReference;
            };
            // This timeout lives in a different configuration section from the one used in the
            // silent-device test.
            ConfigSectionUtility settings = ConfigUtility.GetInstance().CommonConfigUtility;
            string timeout = settings.GetValueFromKey("ProxyRequestTimeOut", "5000");

            // the device has dropped the connection: the abort's disconnect is refused, its answer never comes
            Guid reference = connect();
            // Dropping all device connections means the disconnect sent by the abort below is
            // refused and gets no answer.
            services.Device.AbortAll();
            try
            {
                // 300 ms lets the unanswered disconnect time out quickly.
                settings.Values["ProxyRequestTimeOut"] = "300";
                proxy.Abort(mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference)));
            }
            finally
            {
                settings.Values["ProxyRequestTimeOut"] = timeout;
            }
            // Even with no answer from the device, the DTM still receives an OnDisconnectResponse.
            Assert.Equal("OnDisconnectResponse", dtm.NextCallback()[0]);

            // the services report the abort of the next connection through the callback the agent gave them
            reference = connect();
            object agent = Devices.AgentOf((IProxy)proxy);
            // Reflection calls the agent's private OnAbortCallback, the path the services use to
            // report an abort; if that method is renamed, GetMethod returns null and Invoke throws
            // NullReferenceException.
            agent.GetType().GetMethod("OnAbortCallback", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(agent, new object[] { new FAAbortMessage(reference, null) });
            // The DTM must get OnAbort with the new connection's reference as its second element,
            // even after the earlier abort that got no answer.
            Assert.Equal(new[] { "OnAbort", reference.ToString() }, dtm.NextCallback().Take(2));
        }
    }
}
