namespace FA.FdtFacilitation.ProxyManagement
{
    using System;

    /// <summary>
    /// Proxy factory creator for DTM Proxy classes
    /// </summary>
    internal class DtmProxyCreator : ProxyFactoryCreator
    {
        public DtmProxyCreator()
        {
        }

        /// <summary>
        /// Creates the proxy depending on the mode.
        /// </summary>
        /// <param name="BLKey">BL Key</param>
        /// <param name="uniqueDeviceTag">Unique Device Tag</param>
        /// <param name="mode">FDT version mode</param>
        /// <param name="toBeProxied">datatype of the instance</param>
        /// <param name="protocol">Protocol Info</param>
        /// <returns>IProxy interface</returns>
        public override IProxy CreateProxy(string BLKey, string uniqueDeviceTag, ProxyMode mode, Object toBeProxied, ProtocolInfo protocol)
        {
            IProxy proxy = null;

            // Only these two FDT modes are handled. Any other ProxyMode throws, so this method
            // never returns null. Of the parameters, only toBeProxied reaches the proxy
            // constructor.
            switch (mode)
            {
                case ProxyMode.Fdt1_00_04:
                    proxy = new Fdt1DtmProxy(toBeProxied);
                    break;
                case ProxyMode.Fdt2_00_00ds1:
                    proxy = new Fdt2DtmProxy(toBeProxied);
                    break;
                default:
                    throw new Exception("ProxyMode is not supported by DTM Proxy creator");
            }

            return proxy;
        }
    }
}
