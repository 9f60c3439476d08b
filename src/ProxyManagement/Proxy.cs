/*
 * Holds the wrapped object that derived proxies cast to their agent type before each call.
 */
namespace FA.FdtFacilitation.ProxyManagement
{
    public abstract class Proxy : ReferenceHandler, IProxy
    {
        protected object mProxiedObject;

        protected Proxy(object toBeProxied)
        {
            mProxiedObject = toBeProxied;
        }
    }
}
