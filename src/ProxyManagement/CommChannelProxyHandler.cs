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

        public override IProxy CreateProxy(string BLKey,string uniqueDeviceTag, ProxyMode mode, object toBeProxeid, FA.ProtocolInfo protocol)
        {
            ChannelProxy Proxy = null;

            ChannelAgent NewChannelAgent = GetChannelAgent(uniqueDeviceTag);
            switch (mode)
            {
                case ProxyMode.Fdt1ToFdt1:
                    Proxy = new Fdt1ToFdt1ChannelProxy(toBeProxeid,BLKey, protocol);
                    break;
                    
                case ProxyMode.Fdt1ToRSCFrameProxy:
                    if (NewChannelAgent == null)
                    {
                        NewChannelAgent = new RemoteChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                        AddChannelAgent(uniqueDeviceTag, NewChannelAgent);
                    }
        
                    Proxy = new Fdt1ToRemoteChannelProxy(NewChannelAgent, BLKey, protocol);
                    break;
                case ProxyMode.Fdt2ToFdt2:
                    if (NewChannelAgent == null)
                    {
                        NewChannelAgent = new Fdt2ChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                        AddChannelAgent(uniqueDeviceTag, NewChannelAgent);
                    }

                    Proxy = new Fdt2ChannelProxy(NewChannelAgent,BLKey);
                    break;
                case ProxyMode.Fdt2ToFdt1:
                    if (NewChannelAgent == null)
                    {
                        NewChannelAgent = this.SelectFdt1ChannelAgent(protocol, uniqueDeviceTag, toBeProxeid);
                        AddChannelAgent(uniqueDeviceTag, NewChannelAgent);
                    }

                    Proxy = new Fdt2ToFdt1ChannelProxy(NewChannelAgent,BLKey);
                    break;
                case ProxyMode.FAToFdt1Frame:
                    if (NewChannelAgent == null)
                    {
                        NewChannelAgent = this.SelectFdt1ChannelAgent(protocol, uniqueDeviceTag, toBeProxeid);
                        AddChannelAgent(uniqueDeviceTag, NewChannelAgent);
                    }

                    Proxy = new FAToFdt1ChannelProxy(NewChannelAgent,BLKey);
                    break;
                case ProxyMode.FAToFdt2Frame:
                    if (NewChannelAgent == null)
                    {
                        NewChannelAgent = new Fdt2ChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                        AddChannelAgent(uniqueDeviceTag, NewChannelAgent);
                    }

                    Proxy = new FAToFdt2ChannelProxy(NewChannelAgent, BLKey);
                    break;
                case ProxyMode.FAToRSCFrame:
                    if (NewChannelAgent == null)
                    {
                        NewChannelAgent = new Fdt2ChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                        AddChannelAgent(uniqueDeviceTag, NewChannelAgent);
                    }

                    Proxy = new FAToRemoteBLFrameProxy(NewChannelAgent,BLKey);
                    break;
                default:

                    //No Proxy created, so remove from list, if already exists
                    RemoveChannelAgent(uniqueDeviceTag);

                    throw new Exception("ProxyMode is not supported by Communication Channel Proxy creator");

            }

            return Proxy;
        }//CreateProxy

        private Fdt1ChannelAgent SelectFdt1ChannelAgent(FA.ProtocolInfo  protocol, 
                                                                        string uniqueDeviceTag, 
                                                                        object toBeProxeid)
        {
             Fdt1ChannelAgent agent = null;
             if (protocol == null)
             {
                 agent = new Fdt1ChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
             }
             else
             { 
                 var genericProtocolName = ConfigUtility.GetInstance().ProtocolConfigUtility.GetGenericProtocolName(new Guid(protocol.ProtocolId));
                 if (genericProtocolName.Equals("HART", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1HartChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
            
                 }
                 else if (genericProtocolName.Equals("FF", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1FFChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                 }
                 else if (genericProtocolName.Equals("PROFIBUS", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1ProfibusChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                 }
                 else if (genericProtocolName.Equals("ISA", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1ISAChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                 }
                 else if (genericProtocolName.Equals("MODBUS", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1ModbusChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                 }
                 else if (genericProtocolName.Equals("BRAIN", StringComparison.InvariantCultureIgnoreCase))
                 {
                    agent = new Fdt1BrainChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                 }
                 else
                 {
                    agent = new Fdt1ChannelAgent(uniqueDeviceTag, toBeProxeid, protocol);
                 }
             }
             return agent;
        }
        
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
