using System;
using System.Collections.Generic;
using System.IO;

namespace Welbetor.Fa.Config.Utility
{
    /// <summary>
    /// The library's settings, read once from FA.FdtFacilitation.settings in the application folder, where the build copies it.
    /// </summary>
    public class ConfigUtility
    {
        private const string SETTINGS_FILE = "FA.FdtFacilitation.settings";

        private static readonly object mLock = new object();

        private static ConfigUtility mInstance;

        private ConfigUtility()
        {
            BLFrameServerConfigUtility = new ConfigSectionUtility();
            CommonConfigUtility = new ConfigSectionUtility();
            ProtocolConfigUtility = new ProtocolConfigUtility();
            Dictionary<string, ConfigSectionUtility> sections = new Dictionary<string, ConfigSectionUtility>(StringComparer.InvariantCultureIgnoreCase)
            {
                { "BLFrameServer", BLFrameServerConfigUtility },
                { "Common", CommonConfigUtility },
                { "Protocols", ProtocolConfigUtility }
            };

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTINGS_FILE);
            ConfigSectionUtility section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int separator = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    sections.TryGetValue(line.Trim('[', ']'), out section);
                }
                else if (section != null && separator > 0 && !line.StartsWith(";"))
                {
                    section.Values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Returns the settings, reading them on first use.
        /// </summary>
        public static ConfigUtility GetInstance()
        {
            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new ConfigUtility();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Settings of the BL frame server.
        /// </summary>
        public ConfigSectionUtility BLFrameServerConfigUtility { get; private set; }

        /// <summary>
        /// Settings common to all parts.
        /// </summary>
        public ConfigSectionUtility CommonConfigUtility { get; private set; }

        /// <summary>
        /// The protocol table.
        /// </summary>
        public ProtocolConfigUtility ProtocolConfigUtility { get; private set; }
    }

    /// <summary>
    /// The keys and values of one settings section.
    /// </summary>
    public class ConfigSectionUtility
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Returns the value of a key, or the default value when the key is absent.
        /// </summary>
        public string GetValueFromKey(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// The protocol table: protocol ids and their generic names.
    /// </summary>
    public class ProtocolConfigUtility : ConfigSectionUtility
    {
        /// <summary>
        /// Returns the generic name of a protocol (HART, FF, PROFIBUS, ISA, MODBUS, BRAIN), or an empty string.
        /// </summary>
        public string GetGenericProtocolName(Guid protocolId)
        {
            return GetValueFromKey(protocolId.ToString().ToUpperInvariant(), string.Empty);
        }
    }
}
