/*
 * Checks two rule paths of FdtFacilitator: which channel objects and proxy modes it refuses, and
 * how the FDT 2.0 channel agent reports a standby timeout under a PRM configuration. The second
 * test changes the process-wide BLFrameServer configuration and puts both values back in a finally
 * block.
 */
using System;
using FA.FdtFacilitation.ProxyManagement;
using Fdt.Communication;
using Hosts;
using Welbetor.Fa.Config.Utility;
using Xunit;

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// The error paths of the proxy factories and the standby timer of the FDT 2.0 agent.
    /// </summary>
    public class AgentRuleTests
    {
        private readonly FdtFacilitator mFacilitator = new FdtFacilitator();

        [Fact]
        public void WrongChannelObjectsAndModesAreRefused()
        {
            // A mismatched channel object in Fdt2ToFdt2 mode still yields a proxy; the refusal
            // only shows when the proxy is first used, here through SupportedProtocols.
            ICommunicationChannelProxy fdt2 = (ICommunicationChannelProxy)mFacilitator.CreateChannelProxy("K1", "PT-1", ProxyMode.Fdt2ToFdt2, new Fdt1Channel(Devices.HartDevice("PT-1")), Devices.Protocol(Devices.Hart));
            Assert.Equal("Unknown object to be proxied.", Assert.Throws<Exception>(() => fdt2.SupportedProtocols).Message);
            Assert.Throws<Exception>(() => mFacilitator.CreateChannelProxy("K2", "PT-2", ProxyMode.FAToFdt1Frame, new Fdt2Channel(Devices.HartDevice("PT-2")), Devices.Protocol(Devices.Hart)));
            // A refused creation registers nothing, so looking up the key K2 afterwards gives
            // null.
            Assert.Null(mFacilitator.GetChannelProxy("K2"));
            Assert.Throws<Exception>(() => mFacilitator.CreateChannelProxy("K3", "PT-3", ProxyMode.Fdt2_00_00ds1, new Fdt2Channel(Devices.HartDevice("PT-3")), Devices.Protocol(Devices.Hart)));
            Assert.Throws<Exception>(() => mFacilitator.CreateDtmProxy("K4", "PT-4", ProxyMode.Fdt2ToFdt2, new Fdt1Dtm()));
        }

        [Fact]
        public void Fdt2AgentReportsItsStandbyTimeoutUnderPrm()
        {
            // the FA proxies hear an agent's timeout without failing when the frame gave them no handler
            foreach (ProxyMode mode in new[] { ProxyMode.FAToFdt1Frame, ProxyMode.FAToFdt2Frame, ProxyMode.FAToRSCFrame })
            {
                SimulatedDevice device = Devices.HartDevice("PT-" + mode);
                // Only the FDT 1.2 frame mode gets an FDT 1.2 channel; the loop passes if the
                // timeout call below throws nothing while no handler is set.
                IProxy unhandled = mFacilitator.CreateChannelProxy(device.Tag, device.Tag, mode, mode == ProxyMode.FAToFdt1Frame ? (object)new Fdt1Channel(device) : new Fdt2Channel(device), Devices.Protocol(Devices.Hart));
                ((ChannelAgent)Devices.AgentOf(unhandled)).AgentConnectionTimeoutElapsed(device.Tag);
            }

            IFACommunicationChannelProxy proxy = (IFACommunicationChannelProxy)mFacilitator.CreateChannelProxy("K1", "PT-1", ProxyMode.FAToFdt2Frame, new Fdt2Channel(Devices.HartDevice("PT-1")), Devices.Protocol(Devices.Hart));
            object timedOut = null;
            ((ChannelProxy)proxy).CommChannelProxyTimeout = tag => timedOut = tag;
            // The settings object is shared by the whole process, so the values changed here must
            // be restored for other tests, which the finally block does.
            ConfigSectionUtility settings = ConfigUtility.GetInstance().BLFrameServerConfigUtility;
            try
            {
                // A zero standby time alone brings no timeout while IsPRMConfiguration is not yet
                // true; the null is checked right after the connect ends.
                settings.Values["MaxPRMStandbyTime"] = "0";
                proxy.EndConnect(proxy.BeginConnect(new FAHartConnectRequest { ProtocolId = Devices.Hart, BusProtocolId = Devices.Hart }, null, null, null, null));
                Assert.Null(timedOut);
                settings.Values["IsPRMConfiguration"] = "true";
                proxy.EndConnect(proxy.BeginConnect(new FAHartConnectRequest { ProtocolId = Devices.Hart, BusProtocolId = Devices.Hart }, null, null, null, null));
                // Under PRM the timeout is reported after EndConnect returns, so the check polls
                // until the handler has received the tag PT-1.
                Assert.True(Devices.Eventually(() => "PT-1".Equals(timedOut)));
            }
            finally
            {
                settings.Values["MaxPRMStandbyTime"] = "2880";
                settings.Values["IsPRMConfiguration"] = "false";
            }
        }
    }
}
