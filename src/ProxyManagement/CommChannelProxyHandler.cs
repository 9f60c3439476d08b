/*
 * Creates communication channel proxies and keeps one shared channel agent per unique device tag,
 * so proxies created for the same device can wrap the same agent. CreateProxy looks up the agent
 * with GetChannelAgent, which adds a reference when it finds one. If there is no agent, the mode
 * decides which agent type to build, and AddChannelAgent registers it and adds its first
 * reference. RemoveChannelAgent is the counterpart: it releases one reference and unregisters and
 * disposes the agent once CanRelease allows it. All access to the map happens under a lock on the
 * map itself.
 */
using FA;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Welbetor.Fa.Config.Utility;

namespace FA.FdtFacilitation.ProxyManagement
{
    class CommChannelProxyHandler : ProxyFactoryCreator
    {
        #region Fields
        /// <summary>
        /// Keyed by unique device tag; every method that touches it takes lock(mCommAgentMap).
        /// </summary>
        private Dictionary<string, ChannelAgent> mCommAgentMap;
        private string CLASS_NAME;
        #endregion

        #region Constructors
        public CommChannelProxyHandler()
            : base()
        {
            mCommAgentMap = new Dictionary<string, ChannelAgent>();
            CLASS_NAME = this.GetType().FullName;
        }
        #endregion

        /// <summary>
        /// In every mode except Fdt1ToFdt1, the returned proxy wraps the tag's agent and the call
        /// leaves one reference on it. That reference comes from GetChannelAgent for an existing
        /// agent or from AddChannelAgent for a new one, and RemoveChannelAgent is what releases it.
        /// </summary>
        public override IProxy CreateProxy(string BLKey,string uniqueDeviceTag, ProxyMode mode, object toBeProxied, FA.ProtocolInfo protocol)
        {
            ChannelProxy proxy = null;

            // The lookup runs before the switch, so an agent already registered for this tag is
            // reused whatever mode or protocol is passed now.
            ChannelAgent channelAgent = GetChannelAgent(uniqueDeviceTag);
            switch (mode)
            {
                case ProxyMode.Fdt1ToFdt1:
                    // Wraps toBeProxied directly; this mode neither creates nor registers an
                    // agent.
                    proxy = new Fdt1ToFdt1ChannelProxy(toBeProxied,BLKey, protocol);
                    break;
                    
                case ProxyMode.Fdt1ToRSCFrameProxy:
                    if (channelAgent == null)
                    {
                        channelAgent = new RemoteChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                        AddChannelAgent(uniqueDeviceTag, channelAgent);
                    }
        
                    proxy = new Fdt1ToRemoteChannelProxy(channelAgent, BLKey, protocol);
                    break;
                case ProxyMode.Fdt2ToFdt2:
                    if (channelAgent == null)
                    {
                        channelAgent = new Fdt2ChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                        AddChannelAgent(uniqueDeviceTag, channelAgent);
                    }

                    proxy = new Fdt2ChannelProxy(channelAgent,BLKey);
                    break;
                case ProxyMode.Fdt2ToFdt1:
                    if (channelAgent == null)
                    {
                        // Fdt2 callers reaching an FDT1 channel get an agent chosen from the
                        // protocol's generic name.
                        channelAgent = this.SelectFdt1ChannelAgent(protocol, uniqueDeviceTag, toBeProxied);
                        AddChannelAgent(uniqueDeviceTag, channelAgent);
                    }

                    proxy = new Fdt2ToFdt1ChannelProxy(channelAgent,BLKey);
                    break;
                case ProxyMode.FAToFdt1Frame:
                    if (channelAgent == null)
                    {
                        channelAgent = this.SelectFdt1ChannelAgent(protocol, uniqueDeviceTag, toBeProxied);
                        AddChannelAgent(uniqueDeviceTag, channelAgent);
                    }

                    proxy = new FAToFdt1ChannelProxy(channelAgent,BLKey);
                    break;
                case ProxyMode.FAToFdt2Frame:
                    if (channelAgent == null)
                    {
                        channelAgent = new Fdt2ChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                        AddChannelAgent(uniqueDeviceTag, channelAgent);
                    }

                    proxy = new FAToFdt2ChannelProxy(channelAgent, BLKey);
                    break;
                case ProxyMode.FAToRSCFrame:
                    if (channelAgent == null)
                    {
                        // Remote frame requests share the Fdt2ChannelAgent type with the FDT2
                        // modes.
                        channelAgent = new Fdt2ChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                        AddChannelAgent(uniqueDeviceTag, channelAgent);
                    }

                    proxy = new FAToRemoteBLFrameProxy(channelAgent,BLKey);
                    break;
                // Before throwing, RemoveChannelAgent releases the reference GetChannelAgent took
                // for an existing agent, so an unsupported mode leaves the count as it was; for an
                // unknown tag the removal does nothing.
                default:

                    //No Proxy created, so remove from list, if already exists
                    RemoveChannelAgent(uniqueDeviceTag);

                    throw new Exception("ProxyMode is not supported by Communication Channel Proxy creator");

            }

            return proxy;
        }//CreateProxy

        /// <summary>
        /// A null protocol gives the plain Fdt1ChannelAgent. Otherwise ProtocolId is turned into a
        /// Guid, the configuration utility maps it to a generic protocol name, and that name is
        /// compared case-insensitively with HART, FF, PROFIBUS, ISA, MODBUS and BRAIN. For example,
        /// a name of "Hart" picks Fdt1HartChannelAgent, and any unlisted name falls back to
        /// Fdt1ChannelAgent.
        /// </summary>
        private Fdt1ChannelAgent SelectFdt1ChannelAgent(FA.ProtocolInfo  protocol, 
                                                                        string uniqueDeviceTag, 
                                                                        object toBeProxied)
        {
             Fdt1ChannelAgent agent = null;
             if (protocol == null)
             {
                 agent = new Fdt1ChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
             }
             else
             { 
                 var genericProtocolName = ConfigUtility.GetInstance().ProtocolConfigUtility.GetGenericProtocolName(new Guid(protocol.ProtocolId));
                 if (genericProtocolName.Equals("HART", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1HartChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
            
                 }
                 else if (genericProtocolName.Equals("FF", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1FFChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                 }
                 else if (genericProtocolName.Equals("PROFIBUS", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1ProfibusChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                 }
                 else if (genericProtocolName.Equals("ISA", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1ISAChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                 }
                 else if (genericProtocolName.Equals("MODBUS", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1ModbusChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                 }
                 else if (genericProtocolName.Equals("BRAIN", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1BrainChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                 }
                 else
                 {
                    agent = new Fdt1ChannelAgent(uniqueDeviceTag, toBeProxied, protocol);
                 }
             }
             return agent;
        }
        
        /// <summary>
        /// Releases one reference. Only when CanRelease then returns true is the agent logged,
        /// removed from the map and disposed, so proxies still holding references keep the same
        /// agent. A tag not in the map is ignored.
        /// </summary>
        public void RemoveChannelAgent(string uniqueDeviceTag)
        {   
            ChannelAgent channelAgent = null;
            lock(mCommAgentMap)
            {
                if(mCommAgentMap.ContainsKey(uniqueDeviceTag))
                {
                    channelAgent = mCommAgentMap[uniqueDeviceTag];
                    channelAgent.ReleaseReference();
                    if (channelAgent.CanRelease())
                    {
                        Logger.LogInternalMessage(InternalLogCategory.General, string.Format("Removing Channel agent for uniqueDeviceTag = {0}", uniqueDeviceTag), CLASS_NAME, "RemoveChannelAgent()");
                        mCommAgentMap.Remove(uniqueDeviceTag);
                        channelAgent.Dispose();
                        channelAgent = null;
                    }
                 }
            }
        }//RemoveChannelAgent

        

        /// <summary>
        /// If the tag is already present, the call is ignored and the given agent gets no
        /// reference; otherwise the agent is stored with one reference added.
        /// </summary>
        protected void AddChannelAgent(string uniqueDeviceTag, ChannelAgent agent)
        {
            lock(mCommAgentMap)
            {
                if (!mCommAgentMap.ContainsKey(uniqueDeviceTag))
                {
                    agent.AddReference();
                    mCommAgentMap.Add(uniqueDeviceTag, agent);
                }
            }
        }


        /// <summary>
        /// Returns null for an unknown tag. A found agent gets its reference added under the same
        /// lock, so RemoveChannelAgent cannot run between the lookup and the count.
        /// </summary>
        protected ChannelAgent GetChannelAgent(string uniqueDeviceTag)
        {
            ChannelAgent agent = null;
            lock (mCommAgentMap)
            {
                mCommAgentMap.TryGetValue(uniqueDeviceTag, out agent);

                if (agent != null)
                {
                    agent.AddReference();
                }
            }
            return agent;
        }
    }//CommChannelProxyHandler
}
