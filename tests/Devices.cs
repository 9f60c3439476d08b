/*
 * Shared test fixtures: fixed protocol ids, a factory for HART simulated devices, the ProtocolInfo
 * the facilitator takes, reflective access to a proxy's agent, and a bounded polling wait for
 * answers delivered on other threads.
 */
using System;
using System.Threading;
using FA.FdtFacilitation.ProxyManagement;
using Fdt.Transformers;
using Hosts;

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// The protocols of the settings and the devices the tests talk to.
    /// </summary>
    internal static class Devices
    {
        public static readonly Guid Hart = new Guid("036D1498-387B-11D4-86E1-00E0987270B9");

        public static readonly Guid Profibus = new Guid("036D1499-387B-11D4-86E1-00E0987270B9");

        public static readonly Guid FF = new Guid("036D1691-387B-11D4-86E1-00E0987270B9");

        public static readonly Guid Isa = new Guid("8C3A1E52-6D4B-4F0E-9A37-1B2C5D6E7F80");

        public static readonly Guid Modbus = new Guid("5F2D8B61-3C7A-4E19-8D42-6A1B2C3D4E5F");

        public static readonly Guid Brain = new Guid("9E4F9043-3E57-4174-BB08-C8C5BA94EA6A");

        public static SimulatedDevice HartDevice(string tag)
        {
            // Each call builds its own HART transformer and device.
            return new SimulatedDevice(tag, Hart, "HART", new HartCommunicationSchemaTransformer());
        }

        public static ProtocolInfo Protocol(Guid protocolId)
        {
            // Sets only ProtocolId, as the Guid's default string form.
            return new ProtocolInfo { ProtocolId = protocolId.ToString() };
        }

        /// <summary>The agent a channel proxy works through.</summary>
        public static object AgentOf(IProxy proxy)
        {
            // Reads the non-public instance field mProxiedObject declared on Proxy. It throws if
            // the proxy is not a Proxy or if Proxy has no such field.
            return typeof(Proxy).GetField("mProxiedObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(proxy);
        }

        /// <summary>Waits until a condition holds, as answers come on other threads.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            // Polls at most 200 times, 25 ms apart, so it gives up after about 5 seconds. The
            // final call returns the condition's value at that point, so false means it never held
            // within that time.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(25);
            }
            return condition();
        }
    }
}
