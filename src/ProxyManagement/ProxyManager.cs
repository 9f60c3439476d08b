/*
 * Keeps at most one channel proxy and one DTM proxy per key string. Each is created on the first
 * request through a lazily built factory, and the same instance is handed out afterwards. A
 * channel proxy removes itself from the map when it raises DisposeMe. Removal tells the channel
 * factory to drop that proxy's channel agent and then disposes the proxy. DTM proxies are
 * reference counted: storing one adds a reference, each successful GetDtmProxy adds another, and
 * RemoveDtmProxy releases one and drops the map entry. Each map is guarded by a lock on itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    class ProxyManager
    {
        private Dictionary<ProxyObject, ProxyFactoryCreator> mProxyCreatorMap;
        private Dictionary<string, DtmProxy> mDtmProxyMap;
        private Dictionary<string, ChannelProxy> mCommChannelProxyMap;
        
        /// <summary>
        /// Holds the runtime type's full name and is used as the log source.
        /// </summary>
        private string CLASS_NAME;

        public ProxyManager()
        {
            mProxyCreatorMap = new Dictionary<ProxyObject, ProxyFactoryCreator>();
            mDtmProxyMap = new Dictionary<string, DtmProxy>();
            mCommChannelProxyMap = new Dictionary<string, ChannelProxy>();
            CLASS_NAME = this.GetType().FullName;
        }

        /// <summary>
        /// Either Creates or retreves ChannelProxy for BLKey
        /// </summary>
        public IProxy CreateChannelProxy(string BLKey, string channelDeviceTag, ProxyMode mode, object commChannel, ProtocolInfo protocol)
        {

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function started: BLKey = {0}; ProxyMode = {1}", BLKey, mode.ToString()),
                CLASS_NAME,
                System.Reflection.MethodInfo.GetCurrentMethod().Name);

            IProxy retVal;
            // The lock spans lookup, creation and insertion, so concurrent callers with the same
            // key get the same proxy. GetChannelProxy and AddCommChannelProxy lock the same object
            // again, which Monitor allows because its locks are reentrant on one thread.
            lock (mCommChannelProxyMap)
            {
                retVal = GetChannelProxy(BLKey);
                if (retVal == null)
                {
                    retVal = GetProxyCreator(ProxyObject.COMMUNICATION_CHANNEL).CreateProxy(BLKey, channelDeviceTag, mode, commChannel, protocol);
                    AddCommChannelProxy(BLKey, retVal as ChannelProxy);

                    if(retVal is ChannelProxy)
                    {
                        ChannelProxy proxy = retVal  as ChannelProxy;
                        // The lambda captures the key, so the map entry is removed when the proxy
                        // signals DisposeMe. RemoveChannelProxy does nothing if the key is already
                        // gone.
                        proxy.DisposeMe +=(() =>
                        {
                            RemoveChannelProxy(BLKey);
                        });
                    }
                }
            }

            Logger.LogInternalMessage(
                InternalLogCategory.INFO,
                String.Format("Function ended"),
                CLASS_NAME,
                "CreateChannelProxy()");

            return retVal;
        }

        /// <summary>
        /// Either Creates or retreves DtmProxy for BLKey
        /// </summary>
        public IProxy CreateDtmProxy(string BLKey, string uniqueDeviceTag, ProxyMode mode, object dtm)
        {
            IProxy retVal;
            lock (mDtmProxyMap)
            {
                // A hit adds a reference in GetDtmProxy, and a miss adds one in AddDtmProxy. Each
                // CreateDtmProxy call therefore hands out exactly one reference: two calls with
                // the same key leave two references.
                retVal = GetDtmProxy(BLKey);
                if (retVal == null)
                {
                    retVal = GetProxyCreator(ProxyObject.DTM).CreateProxy(BLKey, uniqueDeviceTag, mode, dtm, null);
                    AddDtmProxy(BLKey, retVal as DtmProxy);
                }
            }

            return retVal;
        }

        public IProxy GetChannelProxy(string BLKey)
        {
            ChannelProxy retVal = null;
            lock (mCommChannelProxyMap)
            {
                // Unlike GetDtmProxy, a channel proxy lookup takes no reference.
                mCommChannelProxyMap.TryGetValue(BLKey, out retVal);
            }

            return retVal;
        }

        public IProxy GetDtmProxy(string BLKey)
        {
            DtmProxy retVal = null;
            lock (mDtmProxyMap)
            {
                mDtmProxyMap.TryGetValue(BLKey, out retVal);
            }

            if (retVal != null)
            {
                retVal.AddReference();
            }

            return retVal;
        }

        public void RemoveChannelProxy(string BLKey)
        {
            ChannelProxy removedProxy;
            lock (mCommChannelProxyMap)
            {
                if (mCommChannelProxyMap.ContainsKey(BLKey))
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.INFO,
                        String.Format("Removing Channel proxy for BLKey = {0}", BLKey),
                        CLASS_NAME,
                        "RemoveChannelProxy()");

                    removedProxy = mCommChannelProxyMap[BLKey];
                    mCommChannelProxyMap.Remove(BLKey);
                    (GetProxyCreator(ProxyObject.COMMUNICATION_CHANNEL) as CommChannelProxyHandler).RemoveChannelAgent(removedProxy.GetChannelAgentUniqueTag());
                    removedProxy.Dispose();
                }
            }
        }

        public void RemoveDtmProxy(string BLKey)
        {
            DtmProxy removedProxy;
            lock (mDtmProxyMap)
            {
                if (mDtmProxyMap.ContainsKey(BLKey))
                {
                    removedProxy = mDtmProxyMap[BLKey];
                    // Releases the reference this map took in AddDtmProxy.
                    removedProxy.ReleaseReference();
                    mDtmProxyMap.Remove(BLKey); // Anyway DtmProxy is reference counting. It will be destroyed
                    // along with childs Proxies like ChannelProxy etc. In case proxy is aborted due to aborted connection
                    // this call protects us from re-usinig the same Dtm for other channel.
                }
            }
        }

        /// <summary>
        /// Double-checked lazy creation: the lookup runs under the lock, the factory is built
        /// outside it, and the map is checked again under the lock. If another thread stored a
        /// factory meanwhile, that one is returned and the newly built one is discarded, so one
        /// factory per kind is shared.
        /// </summary>
        private ProxyFactoryCreator GetProxyCreator(ProxyObject proxyObject)
        {
            ProxyFactoryCreator retVal = null;
            lock (mProxyCreatorMap)
            {
                mProxyCreatorMap.TryGetValue(proxyObject, out retVal);
            }
            if(retVal == null) // One time initialization
            {
                switch (proxyObject)
                {
                    case ProxyObject.COMMUNICATION_CHANNEL:
                        retVal = new CommChannelProxyHandler();
                        break;
                    case ProxyObject.DTM:
                        retVal = new DtmProxyCreator();
                        break;
                }
                lock (mProxyCreatorMap)
                {
                    ProxyFactoryCreator stored;
                    if (mProxyCreatorMap.TryGetValue(proxyObject, out stored)) // created meanwhile by another thread
                        retVal = stored;
                    else
                        mProxyCreatorMap.Add(proxyObject, retVal);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adds given DtmProxy for the BLKey if none is present yet
        /// </summary>
        private void AddDtmProxy(string BLKey, DtmProxy proxy)
        {
            lock (mDtmProxyMap)
            {
                if (!mDtmProxyMap.ContainsKey(BLKey))
                {
                    // The reference is taken only when the proxy is actually stored, so a
                    // duplicate key neither stores nor counts.
                    proxy.AddReference();
                    mDtmProxyMap.Add(BLKey, proxy);
                }

            }
        }

        /// <summary>
        /// Adds given ChannelProxy for the BLKey if none is present yet
        /// </summary>
        private void AddCommChannelProxy(string BLKey, ChannelProxy proxy)
        {
            lock (mCommChannelProxyMap)
            {
                // A duplicate key is ignored and the first proxy stays mapped.
                if (!mCommChannelProxyMap.ContainsKey(BLKey))
                {
                    mCommChannelProxyMap.Add(BLKey, proxy);
                }

            }
        }
    }
}
