/*
 * Checks FdtFacilitator's registries from the outside: the BL instance directory, the
 * communication topology, FDT service-provider lookup with its fallbacks, and DTM and channel
 * proxies. Most tests first register records through Add and then read them back through the
 * facilitator's getters. xUnit builds a new class instance for each test, so every test starts
 * with its own empty facilitator and session id. The assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Collections.Generic;
using FA.DataTypes.HelperClasses;
using FA.FdtFacilitation.ProxyManagement;
using Fdt.Dtm;
using Fdt.Dtm.DataAccess;
using Hosts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// The registry of service providers, the directory, the topology and the DTM proxies, through FdtFacilitator.
    /// </summary>
    public class RegistryTests
    {
        /// <summary>
        /// A new facilitator for each test, so registrations never leak from one test into another.
        /// </summary>
        private readonly FdtFacilitator mFacilitator = new FdtFacilitator();

        /// <summary>
        /// All records made by Add share this session, which is why the session lookup in the
        /// directory test counts exactly two.
        /// </summary>
        private readonly Guid mSession = Guid.NewGuid();

        /// <summary>
        /// Registers a BL instance record and returns its key, so tests can get keys without
        /// repeating the setup. Each derived field is the tag plus a fixed suffix (for "PT-1":
        /// "PT-1-item", "PT-1-type", "PT-1-db", "PT-1-DS"), and the directory test asserts against
        /// these values.
        /// </summary>
        private string Add(string tag, FAFdtVersion version, DtmCategory category)
        {
            // The facilitator builds the key, so the record's BLKey is the same value that the
            // later lookups use.
            string blKey = mFacilitator.GenerateBLKey(mSession, tag);
            mFacilitator.AddBLInstanceInfo(new BLInstanceInfo
            {
                BLKey = blKey,
                SessionId = mSession,
                UniqueDeviceTag = tag,
                SystemGuiLabel = tag + " label",
                CatalogInfo = new BLCatalogInfo { FdtVersion = version, DtmCategory = category, CatalogItemKey = tag + "-item", InstanceTypeInfo = new TypeInfo { Name = tag + "-type" } },
                InstanceConfig = new BLInstanceConfig { ConnectionType = ConnectionType.Remote, DBKey = tag + "-db" },
                PersistentDataInfo = new BLPersistentDataInfo { DatasetKey = tag + "-DS" }
            });
            return blKey;
        }

        [Fact]
        public void ProvidersAreFoundByKeyWithGatewayAndFdt2Fallbacks()
        {
            string gateway = Add("GW-1", FAFdtVersion.FDT10, DtmCategory.Gateway);
            string device = Add("PT-1", FAFdtVersion.FDT10, DtmCategory.Device);
            string fdt2Device = Add("FT-2", FAFdtVersion.FDT20, DtmCategory.Device);
            string other = Add("PT-9", FAFdtVersion.FDT10, DtmCategory.Device);
            mFacilitator.AddToTopology(gateway, "CH0", device);
            FdtServiceProvider gatewayProvider = new FdtServiceProvider();
            FdtServiceProvider fdt2Provider = new FdtServiceProvider();
            FdtServiceProvider otherProvider = new FdtServiceProvider();
            mFacilitator.SetFdtServiceProvider(gateway, gatewayProvider);
            // A second registration for the same gateway key does not replace the first: the
            // asserts below still expect gatewayProvider.
            mFacilitator.SetFdtServiceProvider(gateway, new FdtServiceProvider());
            mFacilitator.SetFdtServiceProvider(FAFdtVersion.FDT20, fdt2Provider);
            mFacilitator.SetFdtServiceProvider(other, otherProvider);

            // The device has no provider of its own, so the lookup climbs the topology to its
            // gateway parent on CH0.
            Assert.Same(gatewayProvider, mFacilitator.GetFdtServiceProvider(device));
            Assert.Same(gatewayProvider, mFacilitator.GetFdtServiceProvider(mSession, "PT-1"));
            Assert.Same(gatewayProvider, mFacilitator.GetParentFdtServiceProvider(device));
            // "other" has its own provider but no parent in the topology, so the parent lookup
            // gives null rather than its own provider.
            Assert.Null(mFacilitator.GetParentFdtServiceProvider(other));
            // The FDT 2.0 device has no keyed provider and falls back to the provider set for its
            // FDT version.
            Assert.Same(fdt2Provider, mFacilitator.GetFdtServiceProvider(fdt2Device));
            Assert.Same(fdt2Provider, mFacilitator.GetFdtServiceProvider(FAFdtVersion.FDT20));

            // Removal signals the provider's Uninitialized handle. The wait allows up to five
            // seconds because the signal may come later than the call.
            Assert.True(mFacilitator.RemoveFdtServiceProvider(gateway));
            Assert.True(gatewayProvider.Uninitialized.WaitOne(5000));
            Assert.Null(mFacilitator.GetFdtServiceProvider(device));
            // Only a keyed registration can be removed, so this returns false even though the
            // version fallback still resolves for this device.
            Assert.False(mFacilitator.RemoveFdtServiceProvider(fdt2Device));

            // WaitOne(0) only tests whether the handle is already signalled: the FDT1 provider
            // must be shut down, and the version-wide FDT 2.0 provider must be left alone.
            mFacilitator.KillAllFdt1ImplService();
            Assert.True(otherProvider.Uninitialized.WaitOne(0));
            Assert.False(fdt2Provider.Uninitialized.WaitOne(0));
        }

        [Fact]
        public void DirectoryFindsInstancesByKeySessionTagAndDataset()
        {
            string blKey = Add("PT-1", FAFdtVersion.FDT10, DtmCategory.Device);
            Add("PT-2", FAFdtVersion.FDT10, DtmCategory.Device);

            // The key is the session GUID in lower case, then '!', then the tag.
            Assert.Equal(mSession.ToString().ToLower() + "!PT-1", blKey);
            Assert.Equal("PT-1", mFacilitator.GetBLInstanceInfo(blKey).UniqueDeviceTag);
            Assert.Equal(mSession, mFacilitator.GetSessionId(blKey));
            Assert.Equal("PT-1", mFacilitator.GetUniqueDeviceTag(blKey));
            Assert.Equal(ConnectionType.Remote, mFacilitator.GetConnectionType(blKey));
            Assert.Equal("PT-1-item", mFacilitator.GetCatalogItemKey(blKey));
            Assert.Equal("PT-1-type", mFacilitator.GetTypeInfo(blKey).Name);
            Assert.Equal(2, mFacilitator.GetBLInstanceInfosFromSessionId(mSession).Count);
            Assert.Single(mFacilitator.GetBLInstanceInfosFromUniqueDeviceTag("PT-2"));
            // The dataset key is matched without regard to case: "pt-1-ds" finds the record stored
            // as "PT-1-DS".
            Assert.Equal("PT-1-db", mFacilitator.GetDBKeyFromDatasetKey("pt-1-ds"));
            Assert.Equal("PT-1", mFacilitator.GetUniqueDeviceTagFromDatasetKey("PT-1-DS"));
            mFacilitator.UpdateSystemGuiLabel(blKey, "Pressure");
            Assert.Equal("Pressure", mFacilitator.GetSystemGuiLabel(blKey));

            mFacilitator.RemoveBLInstanceInfo(blKey);
            Assert.Null(mFacilitator.GetBLInstanceInfo(blKey));
            // Once the record is removed, these getters throw a plain Exception (Assert.Throws
            // needs the exact type), whereas GetBLInstanceInfo gives null.
            Assert.Throws<Exception>(() => mFacilitator.GetUniqueDeviceTag(blKey));
            Assert.Throws<Exception>(() => mFacilitator.GetSessionId(blKey));
            // A missing dataset gives an empty string, not null.
            Assert.Equal(string.Empty, mFacilitator.GetDBKeyFromDatasetKey("PT-1-DS"));
            // With no record left, the key comes back unchanged.
            Assert.Equal(blKey, mFacilitator.GetServiceProviderBLKey(blKey));
        }

        [Fact]
        public void TopologyGivesParentChildrenPerChannelAndSiblings()
        {
            mFacilitator.AddToTopology("GW", "CH0", "A");
            mFacilitator.AddToTopology("GW", "CH1", "B");
            mFacilitator.AddToTopology("GW", "CH0", "C");

            CommTopologyInfo parent = mFacilitator.GetParentInfo("A")[0];
            Assert.Equal(new[] { "GW", "CH0" }, new[] { parent.BLKey, parent.ChannelId });
            // Children come back in insertion order across all channels, so C follows B even
            // though C sits on CH0.
            Assert.Equal(new[] { "A", "B", "C" }, mFacilitator.GetChildrenInfo("GW"));
            Assert.Equal(new[] { "A", "C" }, mFacilitator.GetChildrenInfo("GW", "CH0"));
            // Siblings span every channel of the shared parent: B on CH1 and C on CH0.
            Assert.Equal(new[] { "B", "C" }, mFacilitator.GetSiblingsInfo("A"));

            // Adding C under GW2 moves it away from GW, so after A is removed only B is left under
            // GW and B has no siblings.
            mFacilitator.AddToTopology("GW2", "CH0", "C");
            mFacilitator.RemoveFromTopology("A");
            // A node with no parent gives null, not an empty list.
            Assert.Null(mFacilitator.GetParentInfo("A"));
            Assert.Equal(new[] { "B" }, mFacilitator.GetChildrenInfo("GW"));
            Assert.Empty(mFacilitator.GetSiblingsInfo("B"));
        }

        [Fact]
        public void Fdt1DtmIsKeptInTheTableWhileReferenced()
        {
            Fdt1Dtm dtm = new Fdt1Dtm();
            Fdt1DtmProxy proxy = (Fdt1DtmProxy)mFacilitator.CreateDtmProxy("K1", "PT-1", ProxyMode.Fdt1_00_04, dtm);

            Assert.Same(dtm, proxy.GetDtm());
            Assert.Same(proxy, mFacilitator.GetDtmProxy("K1"));
            // Removing the proxy does not drop its DTM while a reference is still held. The table
            // entry is checked only after ReleaseReference.
            mFacilitator.RemoveDtmProxy("K1");
            Assert.Same(dtm, proxy.GetDtm());
            proxy.ReleaseReference();
            Assert.Null(proxy.GetDtm());
            Assert.Null(mFacilitator.GetDtmProxy("K1"));
        }

        [Fact]
        public void Fdt2DtmProxyForwardsDataAndEvents()
        {
            Fdt2Dtm dtm = new Fdt2Dtm("Flow 1", "FlowType", new Dictionary<string, object> { { "PV", 4.2 } }, new Dictionary<string, object> { { "Unit", "kg/h" } });
            Fdt2DtmProxy proxy = (Fdt2DtmProxy)mFacilitator.CreateDtmProxy("K2", "FT-1", ProxyMode.Fdt2_00_00ds1, dtm);
            List<string> changed = new List<string>();
            proxy.InstanceData.DataValueChanged += (tag, ids) => changed.Add(ids[0].Id);

            Assert.Equal("Flow 1", proxy.DtmSystemGuiLabel);
            Assert.Equal("FlowType", proxy.DtmType.Name);
            IDeviceData deviceData = proxy.DeviceData;
            // Reads go through the asynchronous Begin/End pair. The result list is indexed in
            // request order, so [0] is PV.
            Assert.Equal(4.2, deviceData.EndRead(deviceData.BeginRead(new Fdt.FdtList<ReadRequest> { new ReadRequest { Id = "PV" } }, null, null, null))[0].Value);
            IInstanceData instanceData = proxy.InstanceData;
            instanceData.EndWrite(instanceData.BeginWrite(new Fdt.FdtList<WriteRequest> { new WriteRequest { Id = "Unit", Value = "t/h" } }, null, null, null));
            Assert.Equal("t/h", instanceData.EndRead(instanceData.BeginRead(new Fdt.FdtList<ReadRequest> { new ReadRequest { Id = "Unit" } }, null, null, null))[0].Value);
            // The write raised DataValueChanged once, carrying the written id, and marked the
            // instance data as modified.
            Assert.Equal(new[] { "Unit" }, changed);
            Assert.Equal(ModificationInDtm.Modified, instanceData.ModifiedInDtm);
            // This proxy throws on Comparison rather than returning a value.
            Assert.Throws<Fdt.FdtException>(() => proxy.Comparison);

            proxy.Dispose();
            // After Dispose, a write made straight on the DTM no longer reaches the proxy's
            // subscribers, so the list still holds one entry.
            dtm.InstanceData.EndWrite(dtm.InstanceData.BeginWrite(new Fdt.FdtList<WriteRequest> { new WriteRequest { Id = "Unit", Value = "kg/h" } }, null, null, null));
            Assert.Equal(new[] { "Unit" }, changed);
        }

        [Fact]
        public void ChannelProxiesShareOneAgentPerDeviceTagUntilTheLastIsRemoved()
        {
            Fdt1Channel channel = new Fdt1Channel(Devices.HartDevice("PT-1"));
            IProxy first = mFacilitator.CreateChannelProxy("K1", "GW-CH0", ProxyMode.FAToFdt1Frame, channel, Devices.Protocol(Devices.Hart));

            // Creating again under an existing key returns the registered proxy instead of
            // building a new one.
            Assert.Same(first, mFacilitator.CreateChannelProxy("K1", "GW-CH0", ProxyMode.FAToFdt1Frame, channel, Devices.Protocol(Devices.Hart)));
            IProxy second = mFacilitator.CreateChannelProxy("K2", "GW-CH0", ProxyMode.FAToFdt1Frame, channel, Devices.Protocol(Devices.Hart));
            // A second key on the same channel reuses one agent, so the channel sees one abort
            // subscription, not two.
            Assert.Same(Devices.AgentOf(first), Devices.AgentOf(second));
            Assert.Equal(1, channel.AbortSubscribers);

            mFacilitator.RemoveChannelProxy("K1");
            Assert.Null(mFacilitator.GetChannelProxy("K1"));
            // The subscription lasts until the last proxy using the agent is removed.
            Assert.Equal(1, channel.AbortSubscribers);
            mFacilitator.RemoveChannelProxy("K2");
            Assert.Equal(0, channel.AbortSubscribers);

            IProxy idle = mFacilitator.CreateChannelProxy("K3", "GW-CH0", ProxyMode.FAToFdt1Frame, channel, Devices.Protocol(Devices.Hart));
            // Calls the private timeout handler through reflection. The idle proxy must then
            // unregister itself and leave no subscription behind.
            typeof(ChannelProxy).GetMethod("HandleActiveTimeout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(idle, null);
            Assert.Null(mFacilitator.GetChannelProxy("K3"));
            Assert.Equal(0, channel.AbortSubscribers);
        }

        [Fact]
        public void Fdt1AgentIsChosenByTheProtocolTable()
        {
            // Each known protocol GUID maps to its own agent type, and a random GUID must get the
            // generic Fdt1ChannelAgent.
            Dictionary<Guid, string> agents = new Dictionary<Guid, string>
            {
                { Devices.Hart, "Fdt1HartChannelAgent" },
                { Devices.Profibus, "Fdt1ProfibusChannelAgent" },
                { Devices.FF, "Fdt1FFChannelAgent" },
                { Devices.Isa, "Fdt1ISAChannelAgent" },
                { Devices.Modbus, "Fdt1ModbusChannelAgent" },
                { Devices.Brain, "Fdt1BrainChannelAgent" },
                { Guid.NewGuid(), "Fdt1ChannelAgent" }
            };
            foreach (KeyValuePair<Guid, string> agent in agents)
            {
                // The agent name serves as both key and channel id, so each iteration makes a new
                // registration. The device is HART every time, so only the protocol argument can
                // choose the agent.
                IProxy proxy = mFacilitator.CreateChannelProxy(agent.Value, agent.Value, ProxyMode.Fdt2ToFdt1, new Fdt1Channel(Devices.HartDevice("PT-1")), Devices.Protocol(agent.Key));
                Assert.Equal(agent.Value, Devices.AgentOf(proxy).GetType().Name);
            }
        }
    }
}
