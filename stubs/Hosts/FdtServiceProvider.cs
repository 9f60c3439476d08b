// Stand-in for an FDT service provider that the frame hands in (an FDT 1.2 implementation service or the FDT 2.0 one):
// it only records that it was shut down.
using System.Threading;
using FA.FdtImpl.Services;

namespace Hosts
{
    /// <summary>
    /// An FDT service provider that records its shutdown.
    /// </summary>
    public class FdtServiceProvider : IFdtServiceProvider
    {
        /// <summary>Set when the provider is shut down.</summary>
        public readonly ManualResetEvent Uninitialized = new ManualResetEvent(false);

        /// <summary>Shuts the provider down.</summary>
        public void Uninitialize()
        {
            Uninitialized.Set();
        }
    }
}
