/*
 * Abstract factory whose subclasses wrap an object in an IProxy.
 */
namespace FA.FdtFacilitation.ProxyManagement
{
    internal abstract class ProxyFactoryCreator
    {
        public abstract IProxy CreateProxy(string BLKey, string uniqueDeviceTag, ProxyMode mode, object toBeProxied, ProtocolInfo protocol);
    }
}
