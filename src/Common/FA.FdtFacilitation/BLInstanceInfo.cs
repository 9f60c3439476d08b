using FA.DataTypes.HelperClasses;

namespace FA.FdtFacilitation
{
    /// <summary>
    /// FDT generation of a DTM; the names are used as keys.
    /// </summary>
    public enum FAFdtVersion
    {
        FDT10,
        FDT20
    }

    /// <summary>
    /// How a business-logic instance reaches its device.
    /// </summary>
    public enum ConnectionType
    {
        Local,
        Remote
    }

    /// <summary>
    /// What the catalog says of a business-logic instance.
    /// </summary>
    public class BLCatalogInfo
    {
        /// <summary>FDT generation of the DTM.</summary>
        public FAFdtVersion FdtVersion { get; set; }

        /// <summary>Key of the catalog item.</summary>
        public string CatalogItemKey { get; set; }

        /// <summary>Type of the DTM instance.</summary>
        public Fdt.Dtm.TypeInfo InstanceTypeInfo { get; set; }

        /// <summary>Category of the DTM.</summary>
        public DtmCategory DtmCategory { get; set; }
    }

    /// <summary>
    /// Configuration of a business-logic instance.
    /// </summary>
    public class BLInstanceConfig
    {
        /// <summary>How the instance reaches its device.</summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>Key of the instance in the database.</summary>
        public string DBKey { get; set; }
    }

    /// <summary>
    /// Where the data of a business-logic instance are kept.
    /// </summary>
    public class BLPersistentDataInfo
    {
        /// <summary>Key of the instance's dataset.</summary>
        public string DatasetKey { get; set; }
    }

    /// <summary>
    /// A business-logic instance: a DTM of a device in a session.
    /// </summary>
    public class BLInstanceInfo
    {
        /// <summary>Key of the instance.</summary>
        public string BLKey { get; set; }

        /// <summary>Session of the instance.</summary>
        public System.Guid SessionId { get; set; }

        /// <summary>Tag of the device.</summary>
        public string UniqueDeviceTag { get; set; }

        /// <summary>Label shown for the instance.</summary>
        public string SystemGuiLabel { get; set; }

        /// <summary>What the catalog says of the instance.</summary>
        public BLCatalogInfo CatalogInfo { get; set; }

        /// <summary>Configuration of the instance.</summary>
        public BLInstanceConfig InstanceConfig { get; set; }

        /// <summary>Where the instance's data are kept.</summary>
        public BLPersistentDataInfo PersistentDataInfo { get; set; }
    }

    /// <summary>
    /// The parent link of a business-logic instance: the parent's key and channel.
    /// </summary>
    public class CommTopologyInfo
    {
        /// <summary>
        /// Creates the link.
        /// </summary>
        public CommTopologyInfo(string blKey, string channelId)
        {
            BLKey = blKey;
            ChannelId = channelId;
        }

        /// <summary>Key of the parent.</summary>
        public string BLKey { get; private set; }

        /// <summary>Channel of the parent.</summary>
        public string ChannelId { get; private set; }
    }
}
