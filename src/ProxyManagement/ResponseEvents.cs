/*
 * Callback signatures that deliver a string response tagged with its invokeId.
 */
namespace FA.FdtFacilitation.ProxyManagement
{
    public delegate void ResponseEvent(string invokeId, string response);
    internal delegate void Fdt1ResponseEvent(string blkey, string invokeId, string response);
}
