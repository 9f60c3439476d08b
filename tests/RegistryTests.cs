using System;
using FA.FdtFacilitation;
using Hosts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FA.FdtFacilitation.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void ProviderFoundByBLKeyOrVersion()
        {
            FdtFacilitator facilitator = new FdtFacilitator();
            FdtServiceProvider fdt2 = new FdtServiceProvider();
            facilitator.SetFdtServiceProvider(FAFdtVersion.FDT20, fdt2);
            Assert.Same(fdt2, facilitator.GetFdtServiceProvider(FAFdtVersion.FDT20));
        }
    }
}
