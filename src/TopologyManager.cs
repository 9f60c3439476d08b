namespace FA.FdtFacilitation
{
    using System.Collections.Generic;

    /// <summary>
    /// Contains the topology information and handling structure for
    /// BRAIN, managing destination devices, routers and uplinks.
    /// </summary>
    public class TopologyManager
    {
        /// <summary>
        /// Dictionary containing keys and a list of node information. The
        /// key is the child's BL key, and the node information is the parent
        /// hierarchical information. It can have multiple parents since most
        /// of the devices are multi-clients.
        /// </summary>
        private Dictionary<string, List<CommTopologyInfo>> mCommTopologyDictionary = new Dictionary<string, List<CommTopologyInfo>>();

        /// <summary>
        /// Adds a child node to the topology hierarchy under its parent.
        /// </summary>
        /// <param name="parentBLKey">BL key of the parent of the device</param>
        /// <param name="parentChannelId">channel id of the parent that connects the device to it</param>
        /// <param name="childBLKey">BL key of the device</param>
        public void Add(string parentBLKey, string parentChannelId, string childBLKey)
        {
            List<CommTopologyInfo> commTopologyInfoList = null;
            CommTopologyInfo commTopologyInfo = BuildNode(parentBLKey, parentChannelId);

            // Every read and write locks the dictionary itself, so the lists it holds are also
            // only touched under this lock.
            lock (mCommTopologyDictionary)
            {
                if (mCommTopologyDictionary.TryGetValue(childBLKey, out commTopologyInfoList))
                {
                    // An existing list is emptied and refilled rather than appended to, so a child
                    // keeps exactly one parent entry. Adding it under parent B after parent A
                    // drops A. The list object stays the same, which is why GetParentInfo hands
                    // out copies.
                    commTopologyInfoList.Clear();
                    commTopologyInfoList.Add(commTopologyInfo);
                }
                else
                {
                    commTopologyInfoList = new List<CommTopologyInfo>();
                    commTopologyInfoList.Add(commTopologyInfo);
                    mCommTopologyDictionary.Add(childBLKey, commTopologyInfoList);
                }
            }
        }

        /// <summary>
        /// Gets the children node id of the given parent node id.
        /// </summary>
        /// <param name="parentBLKey">parent devices BL key</param>
        /// <returns>List of children devices BL key</returns>
        public List<string> GetChildrenInfo(string parentBLKey)
        {
            List<string> keysFound = new List<string>();

            lock (mCommTopologyDictionary)
            {
                // Full scan of every child entry. Returns an empty list, never null, when no entry
                // names this parent.
                foreach (KeyValuePair<string, List<CommTopologyInfo>> pair in mCommTopologyDictionary)
                {
                    foreach (CommTopologyInfo commTopologyInfo in pair.Value)
                    {
                        if (commTopologyInfo.BLKey == parentBLKey)
                        {
                            keysFound.Add(pair.Key);
                        }
                    }
                }
            }

            return keysFound;
        }

        /// <summary>
        /// Gets the children node id based on its parent's BL key and channel id.
        /// </summary>
        /// <param name="parentBLKey">parent's BL key</param>
        /// <param name="parentChannelId">parent's channel id</param>
        /// <returns>list of BL keys</returns>
        public List<string> GetChildrenInfo(string parentBLKey, string parentChannelId)
        {
            List<string> keysFound = new List<string>();

            lock (mCommTopologyDictionary)
            {
                foreach (KeyValuePair<string, List<CommTopologyInfo>> pair in mCommTopologyDictionary)
                {
                    foreach (CommTopologyInfo commTopologyInfo in pair.Value)
                    {
                        // A child counts only when both the parent's BL key and channel id match,
                        // so children on other channels of the same parent are left out.
                        if (commTopologyInfo.BLKey == parentBLKey &&
                            commTopologyInfo.ChannelId == parentChannelId)
                        {
                            keysFound.Add(pair.Key);
                        }
                    }
                }
            }

            return keysFound;
        }

        /// <summary>
        /// Gets the siblings of a given device based on its BL key.
        /// </summary>
        /// <param name="BLKey">strin BL key</param>
        /// <returns>list of sibling BL keys</returns>
        public List<string> GetSiblingsInfo(string BLKey)
        {
            List<string> siblingsFound = new List<string>();
            lock (mCommTopologyDictionary)
            {
                // GetParentInfo takes the same lock again; .NET monitors are reentrant, so this
                // nested lock on the same thread does not block.
                List<CommTopologyInfo> parentInfo = GetParentInfo(BLKey);

                // GetParentInfo gives null for an unknown device, so a device not in the topology
                // gets an empty list.
                if (parentInfo != null && parentInfo.Count > 0)
                {
                    foreach (KeyValuePair<string, List<CommTopologyInfo>> pair in mCommTopologyDictionary)
                    {
                        // For each parent, check if they have the same parent BL key
                        // Add devices that have the same parent BL key as siblings
                        foreach (CommTopologyInfo commTopologyInfo in pair.Value)
                        {
                            // Only the first parent entry is used and channels are ignored, so
                            // every child of that parent counts, the device itself included until
                            // it is removed below.
                            if (commTopologyInfo.BLKey == parentInfo[0].BLKey)
                            {
                                siblingsFound.Add(pair.Key);
                            }
                        }
                    }

                    // remove the given BLKey
                    siblingsFound.Remove(BLKey);
                }
            }

            return siblingsFound;
        }

        /// <summary>
        /// Gets the parent node of the given device.
        /// </summary>
        /// <param name="childBLKey">children BL key</param>
        /// <returns>Node information of the parent</returns>
        public List<CommTopologyInfo> GetParentInfo(string childBLKey)
        {
            List<CommTopologyInfo> commTopologyInfoList = new List<CommTopologyInfo>();

            lock (mCommTopologyDictionary)
            {
                // When the key is missing, TryGetValue sets the out variable to null, so the empty
                // list made above is dropped and null is returned.
                if (mCommTopologyDictionary.TryGetValue(childBLKey, out commTopologyInfoList))
                {
                    // a copy, as Add replaces the parent list's content
                    commTopologyInfoList = new List<CommTopologyInfo>(commTopologyInfoList);
                }
            }

            return commTopologyInfoList;
        }

        /// <summary>
        /// Removes node information from hierarchy.
        /// </summary>
        /// <param name="childBLKey">children BL key</param>
        public void Remove(string childBLKey)
        {
            List<CommTopologyInfo> commTopologyInfoList = null;

            lock (mCommTopologyDictionary)
            {
                if (mCommTopologyDictionary.TryGetValue(childBLKey, out commTopologyInfoList))
                {
                    // Only the child's own entry goes. Entries of its children still name it as
                    // parent, so GetChildrenInfo keeps returning them. An unknown key does
                    // nothing.
                    mCommTopologyDictionary.Remove(childBLKey);
                }
            }
        }

        /// <summary>
        /// Builds a node information.
        /// </summary>
        /// <param name="parentBLKey">parent tag</param>
        /// <param name="parentChannelId">parent channel id use for connecting devices</param>
        /// <returns>Node information</returns>
        private CommTopologyInfo BuildNode(string parentBLKey, string parentChannelId)
        {
            return new CommTopologyInfo(parentBLKey, parentChannelId);
        }
    }
}
