using System;
using System.Collections.Generic;
using System.Linq;
using FA.FdtFacilitation.ProxyManagement;
using FA.FdtImpl.Services;
using Fdt.Dtm;
using Logging;
using FA.DataTypes.HelperClasses;

namespace FA.FdtFacilitation
{
    /// <summary>
    /// This class is used to Facilitate FdtServiceProvider to get services of a particular FDT Implementation(FDT1 or FDT2)
    /// </summary>
    public class FdtFacilitator : IFdtSPLocator, IProxyCreator, IBLInstanceInfoHelper
    {
        #region private members

        /// <summary>
        /// Locator for  FdtServiceProvider
        /// </summary>
        private FdtSPLocator mFdtSPLocator;

        /// <summary>
        /// Holds information of all Bl Instances
        /// </summary>
        private BLInstanceInfoDirectory mBLInstanceInfoDirectory;

        /// <summary>
        /// Holds information of topological availability of instances
        /// </summary>
        private TopologyManager mTopologyManager;// holds information of communcation topology of instances
        #endregion

        /// <summary>
        /// Owns the channel and DTM proxies; every proxy member of this class forwards to it
        /// unchanged.
        /// </summary>
        private ProxyManager mProxyManager;
        #region Constructor
        /// <summary>
        /// All four helpers are created here and only the finalizer clears them.
        /// GetServiceProviderBLKey and GetDBKeyFromDatasetKey are the only members that check the
        /// directory for null; every other member assumes it is set.
        /// </summary>
        public FdtFacilitator()
        {
            mFdtSPLocator = new FdtSPLocator();
            mBLInstanceInfoDirectory = new BLInstanceInfoDirectory();
            mTopologyManager = new TopologyManager();
            mProxyManager = new ProxyManager();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// The finalizer only drops references and calls Uninitialize on no provider, so FDT 1.x
        /// providers are shut down by RemoveFdtServiceProvider or KillAllFdt1ImplService, not here.
        /// </summary>
        ~FdtFacilitator()
        {
            mFdtSPLocator = null;
            mBLInstanceInfoDirectory = null;
            mTopologyManager = null;
            mProxyManager = null;
        }
        #endregion

        #region FDT Service Provider Locator

        /// <summary>
        /// This method sets the FDT Service Provider 
        /// </summary>
        /// <param name="version">FDT Version to be set</param>
        /// <param name="fdtServiceProvider">FdtServiceProvider to be attached</param>
        public void SetFdtServiceProvider(FAFdtVersion version, IFdtServiceProvider fdtServiceProvider)
        {
            // Stored under version.ToString() in the same key space as BLKeys. That text is what
            // GetServiceProviderBLKey returns for FDT 2.0 instances, so this one entry serves all
            // of them. A key that is already registered keeps its first provider.
            mFdtSPLocator.AttachFdtServiceProvider(version, fdtServiceProvider);
        }

        /// <summary>
        /// This method sets the FDT Service Provider 
        /// </summary>
        /// <param name="BLKey">blkey for the DTM instance</param>
        /// <param name="fdtServiceProvider">FdtServiceProvider to be attached</param>
        public void SetFdtServiceProvider(string BLKey, IFdtServiceProvider fdtServiceProvider)
        {
            // A second attach for the same BLKey is ignored; remove the old provider first to
            // replace it.
            mFdtSPLocator.AttachFdtServiceProvider(BLKey, fdtServiceProvider);
        }

        /// <summary>
        /// Create the channel proxy
        /// </summary>
        /// <param name="blKey">The session id</param>
        /// <param name="channelDeviceTag">The channel object tag</param>
        /// <param name="mode">Proxy mode</param>
        /// <param name="commChannel">Comm Channel</param>
        /// <param name="protocol">FA protocol</param>
        /// <returns>IProxy object</returns>
        public IProxy CreateChannelProxy(string BLKey, string channelDeviceTag,
            ProxyMode mode, object commChannel, ProtocolInfo protocol)
        {
            return this.mProxyManager.CreateChannelProxy(BLKey, channelDeviceTag, mode,
                commChannel, protocol);
        }

        /// <summary>
        ///  Create the DTM proxy
        /// </summary>
        /// <param name="BLKey">The session id</param>
        /// <param name="uniqueDeviceTag">The channel object tag</param>
        /// <param name="mode">Proxy mode</param>
        /// <param name="dtm">Dtm instance</param>
        /// <returns></returns>
        public IProxy CreateDtmProxy(string BLKey, string uniqueDeviceTag,
            ProxyMode mode, object dtm)
        {
            return this.mProxyManager.CreateDtmProxy(BLKey, uniqueDeviceTag, mode, dtm);
        }

        /// <summary>
        /// Get channel proxy for the device
        /// </summary>
        /// <param name="BLKey">The device reference</param>
        /// <returns>The IProxy instance</returns>
        public IProxy GetChannelProxy(string BLKey)
        {
            return this.mProxyManager.GetChannelProxy(BLKey);
        }

        /// <summary>
        /// Get device proxy for the device
        /// </summary>
        /// <param name="BLKey">The device reference</param>
        /// <returns>The IProxy instance</returns>
        public IProxy GetDtmProxy(string BLKey)
        {
            return this.mProxyManager.GetDtmProxy(BLKey);
        }

        /// <summary>
        /// Remove the channel proxy
        /// </summary>
        /// <param name="BLKey">Device reference</param>
        public void RemoveChannelProxy(string BLKey)
        {
            this.mProxyManager.RemoveChannelProxy(BLKey);
        }

        /// <summary>
        /// Remove the device proxy
        /// </summary>
        /// <param name="BLKey">Device reference</param>
        public void RemoveDtmProxy(string BLKey)
        {
            this.mProxyManager.RemoveDtmProxy(BLKey);
        }

        /// <summary>
        /// Gets the FDT Service Provider
        /// </summary>
        /// <param name="sessionId">SessionID of DTM Instance</param>
        /// <param name="uniqueDeviceTag">Unique device tag of DTM Instance</param>
        /// <returns>IFdtServiceProvider Object requested</returns>
        public IFdtServiceProvider GetFdtServiceProvider(Guid sessionId, string uniqueDeviceTag)
        {
            // Builds the same BLKey as GenerateBLKey, so the lookup below applies, including its
            // fallback.
            string strBLKey = mBLInstanceInfoDirectory.GenerateBLKey(sessionId, uniqueDeviceTag);
            return GetFdtServiceProvider(strBLKey);
        }

        /// <summary>
        /// Gets the FDT Service Provider based on BLKey 
        /// </summary>
        /// <param name="blkey">BL Key in the aggregated form corresponding to DTM Instance</param>
        /// <returns>IFdtServiceProvider Object requested</returns>
        public IFdtServiceProvider GetFdtServiceProvider(string BLKey)
        {
            // Lookup order: first the provider registered under this exact BLKey, then the one
            // under the key GetServiceProviderBLKey maps it to (the version text for FDT 2.0, the
            // parent gateway's BLKey for an FDT 1.x device DTM). Returns null if neither is
            // registered; the second miss is only logged.
            IFdtServiceProvider serviceProvider = null;
            serviceProvider = mFdtSPLocator.GetFdtServiceProvider(BLKey);
            // DTM is not alive, use the gateway BLKey if exist
            if (serviceProvider == null)
            {
                Logger.LogInternalMessage(InternalLogCategory.DebugInfo, string.Format("serviceProvider is null for BLKey:{0}", BLKey), "FdtFacilitator", "GetFdtServiceProvider()");
                string blKeyToUse = GetServiceProviderBLKey(BLKey);
                serviceProvider = mFdtSPLocator.GetFdtServiceProvider(blKeyToUse);
                if (serviceProvider == null)
                {
                    Logger.LogInternalMessage(InternalLogCategory.DebugInfo, string.Format("serviceProvider is null for blKeytoUse:{0}", blKeyToUse), "FdtFacilitator", "GetFdtServiceProvider()");
                }
            }
            return serviceProvider;
        }

        /// <summary>
        /// Gets the FDT Service Provider
        /// </summary>
        /// <param name="fdtVersion">FDT Version requested</param>
        /// <returns>IFdtServiceProvider Object requested</returns>
        public IFdtServiceProvider GetFdtServiceProvider(FAFdtVersion fdtVersion)
        {
            return mFdtSPLocator.GetFdtServiceProvider(fdtVersion);
        }

        /// <summary>
        /// Gets the parent FDT Service Provider
        /// </summary>
        /// <param name="childBLKey">Child BL Key in the aggregated form corresponding to DTM Instance</param>
        /// <returns>IFdtServiceProvider Object requested</returns>
        public IFdtServiceProvider GetParentFdtServiceProvider(string childBLKey)
        {
            // Only the first parent link is used; a null or empty list gives null.
            List<CommTopologyInfo> links = this.GetParentInfo(childBLKey);
            CommTopologyInfo firstLink = links == null ? null : links.FirstOrDefault();
            if (firstLink == null)
            {
                return null;
            }
            string parentBLKey = firstLink.BLKey;
            // The parent key goes through the same fallback as any other key. A parent with no
            // provider of its own therefore resolves to its gateway or version provider.
            return GetFdtServiceProvider(parentBLKey);
        }


        /// <summary>
        /// This method removes an FDT Service Provider
        /// </summary>
        /// <param name="blKey">BLKey corresponding to FdtServiceProvider to be removed</param>
        /// <returns>If removed, returns true, else returns false</returns>
        public bool RemoveFdtServiceProvider(string blKey)
        {
            string serverBLKey = GetServiceProviderBLKey(blKey);
            // Only an entry under exactly this key is removed. A fallback provider (gateway or FDT
            // 2.0 version entry) stays registered, so removing a child instance does not touch the
            // provider it borrowed.
            IFdtServiceProvider serviceProvider = mFdtSPLocator.GetFdtServiceProvider(blKey);
            if (serviceProvider != null)
            {
                // uninitialize FDT1.0 serviceProvider - others not applicable
                BLInstanceInfo bInfo = this.mBLInstanceInfoDirectory.GetBLInstanceInfo(blKey);
                // Without BL info or catalog info the FDT version is unknown, so the entry is
                // removed anyway; the locator's removal still calls Uninitialize, on a background
                // delegate.
                if (bInfo == null)
                {
                    //fact: fdt service provider is created in fdt facilitator by fdtservice locator. while removing, we need to remove it from here.
                    //As on first go we are not aware bl info is available or not, we will try to remove from locator then checking bl info.
                    return mFdtSPLocator.RemoveFdtServiceProvider(blKey);
                }
                if (bInfo.CatalogInfo == null)
                {
                    return mFdtSPLocator.RemoveFdtServiceProvider(blKey);
                }
                // For FDT 1.0, Uninitialize runs here synchronously, and the locator's removal
                // then invokes it again asynchronously with exceptions discarded; the provider
                // must tolerate the second call.
                if (bInfo.CatalogInfo.FdtVersion == FAFdtVersion.FDT10)
                {
                    try
                    {
                        serviceProvider.Uninitialize();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.Error,
                            string.Format("FDT1ImplService for BLKey={0} is already killed. Message={1}",
                                blKey, ex.Message),
                                "FdtFacilitator",
                                "KillAllFdt1ImplService()");
                    }
                    return mFdtSPLocator.RemoveFdtServiceProvider(blKey);
                }
            }
            // False both when nothing is registered under blKey and when catalog info names any
            // version other than FDT 1.0; in the latter case the provider stays registered and
            // running.
            return false;
        }

        /// <summary>
        /// This method is to End the FDT1 service Implementation
        /// </summary>
        public void KillAllFdt1ImplService()
        {
            // Uninitializes FDT 1.x providers without removing them from the locator, so later
            // lookups can still return a provider that has been shut down.
            Logger.LogInternalMessage(InternalLogCategory.DebugInfo,
                                "Killing all alive Fdt1ImplService",
                                "FdtFacilitator",
                                "KillAllFdt1ImplService()");

            IFdtServiceProvider serviceProvider;
            // ServiceProviderMapKeys returns a copy, so the map may change during this loop
            // without breaking the enumeration.
            foreach (string blKey in this.mFdtSPLocator.ServiceProviderMapKeys)
            {
                // Keys that resolve to the FDT 2.0 version text are skipped. The entry attached by
                // version has no BL info under its key, so its key is returned unchanged and it is
                // skipped as well.
                serviceProvider = this.mFdtSPLocator.GetFdtServiceProvider(blKey);
                // uninitialize FDT1.0 serviceProvider - others not applicable
                if (serviceProvider == null || GetServiceProviderBLKey(blKey) == FAFdtVersion.FDT20.ToString())
                {
                    continue;
                }
                // A failure is logged and the loop continues, so one provider that is already gone
                // does not stop the rest.
                try
                {
                    serviceProvider.Uninitialize();
                }
                catch (Exception ex)
                {
                    Logger.LogInternalMessage(InternalLogCategory.Error,
                        string.Format("FDT1ImplService for BLKey={0} is already killed. Message={1}",
                            blKey, ex.Message),
                            "FdtFacilitator",
                            "KillAllFdt1ImplService()");
                }
            }
        }

        #endregion

        #region Topology Manager's methods
        /// <summary>
        /// This method adds the instance FDT communication info in the topology
        /// </summary>
        /// <param name="parentBLKey">parent device tag</param>
        /// <param name="parentChannelId">parent channel id</param>
        /// <param name="childBLKey">Unique instance id</param>
        public void AddToTopology(String parentBLKey, String parentChannelId, String childBLKey)
        {
            mTopologyManager.Add(parentBLKey, parentChannelId, childBLKey);
        }

        /// <summary>
        /// This method removes the instance communication info from the topology along with its children and the channel alive information and ChannelChildDict
        /// </summary>
        /// <param name="blockKey">parent device channel id</param>
        public void RemoveFromTopology(String childBLKey)
        {
            mTopologyManager.Remove(childBLKey);
        }

        /// <summary>
        /// This method gets the list of parent/client links of DTM Instance
        /// </summary>
        /// <param name="strBLKey">BL Key in the aggregated form corresponding to DTM Instance</param>
        /// <returns>List of BLKeys as parent/client links corresponding to strBLKey</returns>
        public List<CommTopologyInfo> GetParentInfo(String childBLKey)
        {
            return mTopologyManager.GetParentInfo(childBLKey);
        }

        /// <summary>
        /// This method gets the list of sibling links of DTM Instance
        /// </summary>
        /// <param name="strBLKey">BL Key in the aggregated form corresponding to DTM Instance</param>
        /// <returns>List of BLKeys as sibling links corresponding to strBLKey</returns>
        public List<String> GetSiblingsInfo(String BLKey)
        {
            return mTopologyManager.GetSiblingsInfo(BLKey);
        }

        /// <summary>
        /// This method gets the list of child links of DTM Instance
        /// </summary>
        /// <param name="strBLKey">BL Key in the aggregated form corresponding to DTM Instance</param>
        /// <returns>List of BLKeys as child links corresponding to strBLKey</returns>
        public List<String> GetChildrenInfo(String parentBLKey)
        {
            return mTopologyManager.GetChildrenInfo(parentBLKey);
        }

        /// <summary>
        /// This method gets the list of child links of DTM Instance
        /// </summary>
        /// <param name="parentBLKey">parent BL Key in the aggregated form</param>
        /// <param name="parentChannelId">channel id on the parent block</param>
        /// <returns></returns>
        public List<String> GetChildrenInfo(String parentBLKey, string parentChannelId)
        {
            return mTopologyManager.GetChildrenInfo(parentBLKey, parentChannelId);
        }

        #endregion

        #region BLInstanceInfoDirectory's methods

        public string GenerateBLKey(Guid sessionId, string uniqueDeviceTag)
        {
            return mBLInstanceInfoDirectory.GenerateBLKey(sessionId, uniqueDeviceTag);
        }

        /// <summary>
        /// This method gets the service provider blkey
        /// </summary>
        /// <param name="BLKey">DTM blkey</param>
        /// <returns>service provider blkey</returns>
        public string GetServiceProviderBLKey(string BLKey)
        {
            // it may be during constructor of bl info directory when there is no fdt version null ref exception occurs. For safety sake, we will return the same blkey and in server it will throw error, instead of breaking.
            if (mBLInstanceInfoDirectory == null)
            {
                return BLKey;
            }
            // Mapping rules: no instance info or no catalog info gives the key unchanged, and FDT
            // 2.0 gives the version text. A gateway gives its own key. Any other FDT 1.x DTM gives
            // the BLKey of its first direct parent that is a gateway, or else its own key.
            BLInstanceInfo blockInstanceInfo = mBLInstanceInfoDirectory.GetBLInstanceInfo(BLKey);
            if (blockInstanceInfo == null)
            {
                /* TKT # 0045420 fieldnet specific.*/
                //BLInstanceInfo is not null even though we didn't call initialize in DTM till now (InitializeBasic() in impl which stores this BLInfo)
                //So, BLInfo is null for fieldnet DTMs is because, they initialize BLInstanceInfo's while client requests the blockinstance info.
                //OnEmsStart also called after that, so fieldnet sends proper query with proper session and blkey.
                //So, returning BLKey and ignoring the exception.
                //ideally, OnEmsStart shouldn't be called before dtm initialisation
                return BLKey;
            }
            if (blockInstanceInfo.CatalogInfo == null)
            {
                return BLKey;
            }
            if (blockInstanceInfo.CatalogInfo.FdtVersion == FAFdtVersion.FDT20)
            {
                return FAFdtVersion.FDT20.ToString();
            }

            // Only direct parents are checked. Example: device D on gateway G maps to G's key.
            // Device D on communication DTM C on G maps to D's own key, because C is not a
            // gateway.
            string returnedBLKey = BLKey;
            // FDT1.2 gateway used for FDT1.2 device DTM
            if (blockInstanceInfo.CatalogInfo.DtmCategory != DtmCategory.Gateway)
            {
                List<CommTopologyInfo> links = mTopologyManager.GetParentInfo(BLKey);
                // An instance with no topology entry keeps its own key.
                if (links == null)
                {
                    return BLKey;
                }
                foreach (CommTopologyInfo link in links)
                {
                    BLInstanceInfo parentInstanceInfo = mBLInstanceInfoDirectory.GetBLInstanceInfo(link.BLKey);
                    if (parentInstanceInfo != null &&
                        parentInstanceInfo.CatalogInfo != null &&
                        parentInstanceInfo.CatalogInfo.DtmCategory == DtmCategory.Gateway)
                    {
                        // The key is taken from the parent's instance info rather than from the
                        // link.
                        returnedBLKey = parentInstanceInfo.BLKey;
                        break;
                    }
                }
            }
            return returnedBLKey;
        }

        public void AddBLInstanceInfo(BLInstanceInfo instanceInfo)
        {
            mBLInstanceInfoDirectory.AddBLInstanceInfo(instanceInfo);
        }

        public void RemoveBLInstanceInfo(string strBLKey)
        {
            mBLInstanceInfoDirectory.RemoveBLInstanceInfo(strBLKey);
        }

        public BLInstanceInfo GetBLInstanceInfo(string strBLKey)
        {
            return mBLInstanceInfoDirectory.GetBLInstanceInfo(strBLKey);
        }

        public Guid GetSessionId(string BLKey)
        {
            return mBLInstanceInfoDirectory.GetSessionId(BLKey);
        }

        public string GetUniqueDeviceTag(string BLKey)
        {
            return mBLInstanceInfoDirectory.GetUniqueDeviceTag(BLKey);
        }

        public ConnectionType GetConnectionType(string strBLKey)
        {
            return mBLInstanceInfoDirectory.GetConnectionType(strBLKey);
        }

        public List<BLInstanceInfo> GetBLInstanceInfosFromSessionId(Guid SessionId)
        {
            return mBLInstanceInfoDirectory.GetBLInstanceInfosFromSessionId(SessionId);
        }

        public List<BLInstanceInfo> GetBLInstanceInfosFromUniqueDeviceTag(string udt)
        {
            return mBLInstanceInfoDirectory.GetBLInstanceInfosFromUniqueDeviceTag(udt);
        }

        public string GetCatalogItemKey(string strBLKey)
        {
            return mBLInstanceInfoDirectory.GetCatalogItemKey(strBLKey);
        }

        public string GetSystemGuiLabel(string strBLKey)
        {
            return mBLInstanceInfoDirectory.GetSystemGuiLabel(strBLKey);
        }

        public TypeInfo GetTypeInfo(string strBLKey)
        {
            return mBLInstanceInfoDirectory.GetTypeInfo(strBLKey);
        }

        public void UpdateSystemGuiLabel(string strBLKey, string systemGuiLabel)
        {
            mBLInstanceInfoDirectory.UpdateSystemGuiLabel(strBLKey, systemGuiLabel);
        }

        public string GetDBKeyFromDatasetKey(string datasetKey)
        {
            string dbKey = string.Empty;
            // Returns an empty string instead of throwing when the directory is gone, as it is
            // once the finalizer has run.
            if (mBLInstanceInfoDirectory != null)
            {
                dbKey = mBLInstanceInfoDirectory.GetDBKeyFromDatasetKey(datasetKey);
            }
            return dbKey;
        }
        public string GetUniqueDeviceTagFromDatasetKey(string datasetKey)
        {
            return mBLInstanceInfoDirectory.GetUniqueDeviceTagFromDatasetKey(datasetKey);
        }
        #endregion
    }//End of class
}//End of namespace
