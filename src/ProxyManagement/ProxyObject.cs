/*
 * Names which kind of proxied object an operation targets.
 */
namespace FA.FdtFacilitation.ProxyManagement
{
    internal enum ProxyObject
    {
        DTM,
        COMMUNICATION_CHANNEL
    }
}
