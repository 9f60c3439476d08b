using System;
using System.Collections.Generic;
using Fdt.Transformers;
using Welbetor.Fa.Config.Utility;
using Welbetor.Transformer;

namespace FA.FrameCommon.Utility
{
    /// <summary>
    /// The table of interfaces shared between threads, by cookie. Without COM a managed reference is valid on
    /// every thread, so the table holds the references themselves.
    /// </summary>
    public static class GlobarInterfaceTableUtility
    {
        private static readonly Dictionary<uint, object> mInterfaces = new Dictionary<uint, object>();

        private static uint mLastCookie;

        /// <summary>
        /// Registers an interface and returns its new, non-zero cookie.
        /// </summary>
        public static uint RegisterInterfaceInGlobal(object itf, ref Guid iid)
        {
            lock (mInterfaces)
            {
                mInterfaces.Add(++mLastCookie, itf);
                return mLastCookie;
            }
        }

        /// <summary>
        /// Returns the interface registered under a cookie, or null.
        /// </summary>
        public static object GetInterfaceFromGlobal(uint cookie, ref Guid iid)
        {
            object itf;
            lock (mInterfaces)
            {
                mInterfaces.TryGetValue(cookie, out itf);
            }
            return itf;
        }

        /// <summary>
        /// Removes the interface registered under a cookie.
        /// </summary>
        public static void RevokeInterfaceFromGlobal(uint cookie)
        {
            lock (mInterfaces)
            {
                mInterfaces.Remove(cookie);
            }
        }
    }

    /// <summary>
    /// Gives the schema transformers of a protocol, found through the protocol table of the settings.
    /// </summary>
    public static class TransformerUtility
    {
        /// <summary>
        /// Returns the FDT 1.2 XML transformer of a protocol, or null when there is none.
        /// </summary>
        public static FdtCommunicationSchemaTransformer GetCommunicationSchemaTransformer(Guid protocolId)
        {
            switch (ConfigUtility.GetInstance().ProtocolConfigUtility.GetGenericProtocolName(protocolId).ToUpperInvariant())
            {
                case "HART":
                    return new HartCommunicationSchemaTransformer();
                case "PROFIBUS":
                    return new ProfibusDpv1CommunicationSchemaTransformer();
                case "FF":
                    return new FFH1CommunicationSchemaTransformer();
                case "ISA":
                    return new ISA100CommunicationSchemaTransformer();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the FDT transformer of the DTMProtocols document of a protocol that FDT 2.0 knows, or null.
        /// </summary>
        public static BasicDtmProtocolsSchemaTransformer GetBasicDtmProtocolsSchemaTransformer(Guid protocolId)
        {
            return GetCommunicationSchemaTransformer(protocolId) == null ? null : new BasicDtmProtocolsSchemaTransformer();
        }

        /// <summary>
        /// Returns the frame's transformer of the DTMProtocols document, for any protocol.
        /// </summary>
        public static FABasicDtmProtocolsSchemaTransformer GetFABasicDtmProtocolsSchemaTransformer(Guid protocolId)
        {
            return new FABasicDtmProtocolsSchemaTransformer();
        }
    }
}
