/*
 * Plays the frame against simulated channels: two business-logic instances in one session are
 * linked as gateway and device, service providers are registered, and their lookups are printed.
 * Main then builds one DTM proxy per FDT generation and reads PV through the FDT 2.0 DeviceData
 * interface. Run creates each of seven channel proxy modes and hands the first proxy to a helper
 * that connects, sends transactions and disconnects. All helpers share the static facilitator,
 * session and XML transformer. The FDT 1.2 paths exchange XML through mXml, while the FDT 2.0 and
 * frame paths pass each Begin result straight to its End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FA;
using FA.DataTypes.HelperClasses;
using FA.FdtFacilitation;
using FA.FdtFacilitation.ProxyManagement;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Network.Hart;
using Fdt.Transformers;
using Hosts;
using Jigfdt.Fdt100;

namespace Example
{
    /// <summary>
    /// Plays the frame's part: one FdtFacilitator, its providers, instances and topology, a DTM proxy of each FDT
    /// generation, and each channel proxy mode carrying a HART connect, transactions and disconnect to the simulated
    /// devices of stubs/Hosts.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Protocol id of every connect request, ProtocolInfo and simulated device; FDT 1.2 calls
        /// receive it as its string form.
        /// </summary>
        private static readonly Guid HART = new Guid("036D1498-387B-11D4-86E1-00E0987270B9");

        /// <summary>
        /// Turns HART request objects into FDT 1.2 XML and parses the response XML back; RunFdt1
        /// and RunPassThrough use it.
        /// </summary>
        private static readonly HartCommunicationSchemaTransformer mXml = new HartCommunicationSchemaTransformer();

        private static readonly FdtFacilitator mFacilitator = new FdtFacilitator();

        /// <summary>
        /// One session for the whole run, so the BLKey printed for PT-1 in Main comes from the same
        /// inputs as the one made in AddInstance.
        /// </summary>
        private static readonly Guid mSession = Guid.NewGuid();

        private static void Main()
        {
            string gateway = AddInstance("GW-1", DtmCategory.Gateway);
            string device = AddInstance("PT-1", DtmCategory.Device);
            // Links the device under the gateway's channel CH0; GetParentInfo(device)[0] below
            // needs this link to have an element.
            mFacilitator.AddToTopology(gateway, "CH0", device);
            FdtServiceProvider gatewayProvider = new FdtServiceProvider();
            // A provider is registered only for the gateway's BLKey, so the next line prints "its
            // gateway's" only if the device's lookup returns that same object.
            mFacilitator.SetFdtServiceProvider(gateway, gatewayProvider);
            mFacilitator.SetFdtServiceProvider(FAFdtVersion.FDT20, new FdtServiceProvider());
            Console.WriteLine("provider of {0}: {1}", device, mFacilitator.GetFdtServiceProvider(device) == gatewayProvider ? "its gateway's" : "none");
            Console.WriteLine("BLKey of PT-1 in the session: {0}, label {1}", mFacilitator.GenerateBLKey(mSession, "PT-1"), mFacilitator.GetSystemGuiLabel(device));
            Console.WriteLine("parent of PT-1: {0} on {1}; children of GW-1: {2}", mFacilitator.GetParentInfo(device)[0].BLKey, mFacilitator.GetParentInfo(device)[0].ChannelId, string.Join(", ", mFacilitator.GetChildrenInfo(gateway)));

            Fdt1Dtm fdt1Dtm = new Fdt1Dtm();
            // The BLKey here is the literal "DTM1", not a generated key; the cast relies on this
            // mode producing an Fdt1DtmProxy.
            Fdt1DtmProxy fdt1Proxy = (Fdt1DtmProxy)mFacilitator.CreateDtmProxy("DTM1", "PT-1", ProxyMode.Fdt1_00_04, fdt1Dtm);
            // The first dictionary holds PV = 12.5, which the read below prints through
            // DeviceData.
            Fdt2DtmProxy fdt2Proxy = (Fdt2DtmProxy)mFacilitator.CreateDtmProxy("DTM2", "FT-2", ProxyMode.Fdt2_00_00ds1, new Fdt2Dtm("Flow 2", "Flow", new Dictionary<string, object> { { "PV", 12.5 } }, new Dictionary<string, object>()));
            IDeviceData deviceData = fdt2Proxy.DeviceData;
            Console.WriteLine("FDT 1.2 DTM in the table: {0}; FDT 2.0 DTM {1} reads PV = {2}", fdt1Proxy.GetDtm() == fdt1Dtm, fdt2Proxy.DtmSystemGuiLabel,
                deviceData.EndRead(deviceData.BeginRead(new FdtList<ReadRequest> { new ReadRequest { Id = "PV" } }, null, null, null))[0].Value);

            // Each mode gets a fresh SimulatedDevice, so no connection state carries over between
            // modes; each lambda casts the proxy to the interface its mode is expected to give.
            Run(ProxyMode.Fdt1ToFdt1, new Fdt1Channel(HartDevice()), proxy => RunFdt1((IFdtCommunication)proxy));
            Run(ProxyMode.Fdt1ToRSCFrameProxy, new RemoteCommunicationServices(HartDevice()), proxy => RunFdt1((IFdtCommunication)proxy));
            Run(ProxyMode.Fdt2ToFdt2, new Fdt2Channel(HartDevice()), proxy => RunFdt2((ICommunicationChannelProxy)proxy));
            Run(ProxyMode.Fdt2ToFdt1, new Fdt1Channel(HartDevice()), proxy => RunFdt2((ICommunicationChannelProxy)proxy));
            Run(ProxyMode.FAToFdt1Frame, new Fdt1Channel(HartDevice()), proxy => RunFA((IFACommunicationChannelProxy)proxy));
            Run(ProxyMode.FAToFdt2Frame, new Fdt2Channel(HartDevice()), proxy => RunFA((IFACommunicationChannelProxy)proxy));
            Run(ProxyMode.FAToRSCFrame, new Fdt2Channel(HartDevice()), proxy => RunPassThrough((IFACommunicationChannelProxy)proxy));

            // Both DTM proxies are removed before checking whether fdt1Proxy still hands back its
            // DTM.
            mFacilitator.RemoveDtmProxy("DTM1");
            mFacilitator.RemoveDtmProxy("DTM2");
            Console.WriteLine("FDT 1.2 DTM in the table after its removal: {0}", fdt1Proxy.GetDtm() != null);
        }

        private static string AddInstance(string tag, DtmCategory category)
        {
            string blKey = mFacilitator.GenerateBLKey(mSession, tag);
            // Every instance is catalogued as FDT10 whatever its category, and its label is the
            // tag plus " DTM", e.g. "PT-1 DTM".
            mFacilitator.AddBLInstanceInfo(new BLInstanceInfo { BLKey = blKey, SessionId = mSession, UniqueDeviceTag = tag, SystemGuiLabel = tag + " DTM", CatalogInfo = new BLCatalogInfo { FdtVersion = FAFdtVersion.FDT10, DtmCategory = category } });
            return blKey;
        }

        private static SimulatedDevice HartDevice()
        {
            // Every simulated device has tag PT-1, matching the address built in Connect.
            return new SimulatedDevice("PT-1", HART, "HART", new HartCommunicationSchemaTransformer());
        }

        /// <summary>Creates the proxy of a mode for two BLKeys on one channel device, runs the requests of the first, removes both.</summary>
        private static void Run(ProxyMode proxyMode, object channel, Action<IProxy> requests)
        {
            ProtocolInfo hart = new ProtocolInfo { ProtocolId = HART.ToString() };
            // BLKeys come from the mode name, e.g. Fdt2ToFdt2 gives "Fdt2ToFdt2-K1" and
            // "Fdt2ToFdt2-K2"; both proxies share one channel object and tag.
            IProxy proxy = mFacilitator.CreateChannelProxy(proxyMode + "-K1", "GW-1/CH0", proxyMode, channel, hart);
            // The second proxy is never used for requests; it only shows two BLKeys on one channel
            // until both are removed.
            mFacilitator.CreateChannelProxy(proxyMode + "-K2", "GW-1/CH0", proxyMode, channel, hart);
            Console.WriteLine("{0} (the proxy of its BLKey found again: {1})", proxyMode, mFacilitator.GetChannelProxy(proxyMode + "-K1") == proxy);
            requests(proxy);
            mFacilitator.RemoveChannelProxy(proxyMode + "-K1");
            mFacilitator.RemoveChannelProxy(proxyMode + "-K2");
        }

        private static HartConnectRequest Connect()
        {
            // A new Guid per connect; the address is short address 3, tag PT-1, standard
            // addressing.
            return new HartConnectRequest(HART, Guid.NewGuid(), new HartDeviceAddress(3, "PT-1", "Pressure 1", HartDeviceAddress.AddressingModeSelection.STANDARD, null));
        }

        private static string Show(TransactionResponse response)
        {
            HartTransactionResponse hart = response as HartTransactionResponse;
            // A response that is not HART shows its error descriptor; null data prints as empty
            // brackets, and command 13 with data {1, 2} prints "command 13 data [1 2]".
            return hart == null ? "error " + response.ErrorInformation.ErrorDescriptor : string.Format("command {0} data [{1}]", hart.CommandNumber, string.Join(" ", hart.CommunicationData ?? new byte[0]));
        }

        private static void RunFdt1(IFdtCommunication proxy)
        {
            // A fresh DTM receives the callbacks; element 2 of NextCallback holds the response XML
            // and element 0 is printed for the disconnect.
            Fdt1Dtm dtm = new Fdt1Dtm();
            proxy.ConnectRequest(dtm, "1", HART.ToString(), mXml.CreateConnectRequestXml(Connect()));
            // The reference parsed from the connect response is embedded in the transaction and
            // disconnect XML, so the connect must complete first.
            Guid reference = mXml.CreateConnectResponseFromXml(dtm.NextCallback()[2]).CommunicationReference;
            Console.WriteLine("  ConnectRequest short address 3 -> communication reference {0}", reference);
            proxy.TransactionRequest("2", mXml.CreateTransactionRequestXml(new HartTransactionRequest(13) { CommunicationData = new byte[] { 1, 2 } }, reference));
            Console.WriteLine("  TransactionRequest command 13 data [1 2] -> {0}", Show(mXml.CreateTransactionResponseFromXml(dtm.NextCallback()[2])));
            proxy.DisconnectRequest("3", mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference)));
            Console.WriteLine("  DisconnectRequest -> {0}", dtm.NextCallback()[0]);
        }

        private static void RunFdt2(ICommunicationChannelProxy proxy)
        {
            Guid reference = proxy.EndConnect(proxy.BeginConnect(Connect(), null, null, null, null)).CommunicationReference;
            Console.WriteLine("  ConnectRequest short address 3 -> communication reference {0}", reference);
            // Two transactions, ids "a" and "b", share the connection's reference.
            FdtList<TransactionResponse> responses = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new FdtList<TransactionRequest>
            {
                new HartTransactionRequest(13) { Id = "a", CommunicationData = new byte[] { 1, 2 } },
                new HartTransactionRequest(48) { Id = "b" }
            }, reference, (progress, state) => { }, null, null));
            // Sorting by Id keeps the output order fixed whatever order the responses come back
            // in.
            foreach (TransactionResponse response in responses.OrderBy(r => r.Id))
            {
                Console.WriteLine("  TransactionRequest {0} -> {1}", response.Id, Show(response));
            }
            proxy.EndDisconnect(proxy.BeginDisconnect(new HartDisconnectRequest(reference), null, null, null));
            Console.WriteLine("  DisconnectRequest -> done");
        }

        private static void RunFA(IFACommunicationChannelProxy proxy)
        {
            // The concrete response type name is printed to show which connect response the mode
            // produces.
            FAConnectResponse connected = proxy.EndConnect(proxy.BeginConnect(new FAHartConnectRequest { ProtocolId = HART, BusProtocolId = HART, Address = new FAHartDeviceAddress(3, "PT-1", "Pressure 1", FAHartDeviceAddress.FAAddressingModeSelection.STANDARD, null) }, null, null, null, null));
            Console.WriteLine("  FAHartConnectRequest short address 3 -> {0} {1}", connected.GetType().Name, connected.CommunicationReference);
            // Each frame request carries the connection's reference itself as well as the call
            // argument.
            List<FATransactionResponse> responses = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAHartTransactionRequest { Id = "a", CommandNumber = 13, CommunicationData = new byte[] { 1, 2 }, CommunicationReference = connected.CommunicationReference },
                new FAHartTransactionRequest { Id = "b", CommandNumber = 48, CommunicationReference = connected.CommunicationReference }
            }, connected.CommunicationReference, (progress, state) => { }, null, null));
            foreach (FAHartTransactionResponse response in responses.OrderBy(r => r.Id))
            {
                Console.WriteLine("  FAHartTransactionRequest {0} -> command {1} data [{2}]", response.Id, response.CommandNumber, string.Join(" ", response.CommunicationData ?? new byte[0]));
            }
            proxy.EndDisconnect(proxy.BeginDisconnect(new FAHartDisconnectRequest { CommunicationReference = connected.CommunicationReference }, null, null, null));
            Console.WriteLine("  FAHartDisconnectRequest -> done");
        }

        private static void RunPassThrough(IFACommunicationChannelProxy proxy)
        {
            // The FDT 1.2 connect XML is wrapped in a frame pass-through request; the reference
            // comes from the frame response.
            Guid reference = proxy.EndConnect(proxy.BeginConnect(new FAFdtPassThroughConnectRequest(HART, Guid.NewGuid(), mXml.CreateConnectRequestXml(Connect())), null, null, null, null)).CommunicationReference;
            Console.WriteLine("  FDT 1.2 ConnectRequest short address 3 -> communication reference {0}", reference);
            // The transaction XML embeds that reference, and "a" is the request's id.
            List<FATransactionResponse> responses = proxy.EndCommunicationRequest(proxy.BeginCommunicationRequest(new List<FATransactionRequest>
            {
                new FAFdtPassThroughTransactionRequest(mXml.CreateTransactionRequestXml(new HartTransactionRequest(13) { CommunicationData = new byte[] { 1, 2 } }, reference), "a")
            }, reference, null, null, null));
            // The first response is cast to the pass-through type and its Response XML is parsed
            // back with mXml.
            Console.WriteLine("  FDT 1.2 TransactionRequest command 13 data [1 2] -> {0}", Show(mXml.CreateTransactionResponseFromXml(((FAFdtPassThroughTransactionResponse)responses[0]).Response)));
            // The disconnect is also sent as wrapped FDT 1.2 XML for the same reference.
            proxy.EndDisconnect(proxy.BeginDisconnect(new FAFdtPassThroughDisconnectRequest(mXml.CreateDisconnectRequestXml(new HartDisconnectRequest(reference))), null, null, null));
            Console.WriteLine("  FDT 1.2 DisconnectRequest -> done");
        }
    }
}
