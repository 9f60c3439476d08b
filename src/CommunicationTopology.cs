using System.Collections.Generic;
using FA.CommonUtil;

namespace FA.FdtFacilitation
{
	/// <summary>
	/// Keeps track of the hierarchy of channels that can be used to communicate with a
	/// given Business Logic.
	/// </summary>
	/// <remarks>
	/// Example: A comm tool like the field communicator may be connected to a Business 
	/// Logic instance (let’s call “A”) over the device HART communication channel (“DeviceHARTCommChannel”).
	/// The frame “A” is present in the FrameSpace object. So the FA module can send back topology
	/// information to the frame when the device HART communication channel is opened.
	/// 
	/// Typically subsystem frames will directly request for topology information from its parents
	/// as part of executing the ConnectRequest operation. The “direct” means that it goes over
	/// the actual communication channel that was successfully connected. This allows the parent frame
	/// to refer to a channel dictionary and return only information about channels that subsystem
	/// frames may be aware of.
	/// 
	/// Fieldbus plugin frames will not respond to a GetTopoloogy request. This means that there will
	/// be an incomplete hierarchical information stored in the topology class. Let’s look at 
	/// an example to understand this.
	/// 
	/// Let’s say a HART modem HMT1 is connected as a subsystem over a serial port COM1. A device
	/// logic instance (let’s call “B”) gets connected to HMT1. So the topology is “B” –> “HMT1” –> “COM1”
	/// 
	/// Suppose another device logic instance (let’s call “C”) gets connected over the same serial 
	/// port COM1. Now the topology is “C” –> “HMT1” –> “COM1”.
	/// 
	/// So with the above two entries there is no information about the topology from “B” to “COM1”.
	/// Configurator might be able to show an improper list of channels that can be used for performing
	/// an operation on “B”.
	/// </remarks>
	internal class CommunicationTopology
	{
		/// <summary>
		/// BLKey of the business logic.
		/// </summary>
		private string mParentBLKey;
		/// <summary>
		/// Channel id for this business logic.
		/// </summary>
		private string mParentChannelId;

		/// <summary>
		/// Adds the business logic key and its parent channel id to the topology tree.
		/// </summary>
		/// <param name="parentBLKey">BLKey of the business logic or communication channel frame</param>
		/// <param name="parentChannelId">id for the communication channel used by the child business logic</param>
		/// <param name="childBLKey">BLKey of the child business logic frame</param>
		public void Add(string parentBLKey, string parentChannelId, string childBLKey)
		{
			// Only one parent pair is held, and each call overwrites the previous one whatever
			// childBLKey is given. After adding B under HMT1 and then C under COM1, every child
			// resolves to COM1.
			mParentBLKey = parentBLKey;
			// Until the first Add both fields stay null, so a lookup made before then yields an
			// entry holding null key and channel.
			mParentChannelId = parentChannelId;			
		}
		public void Remove(string childBLKey)
		{
			
		}

		/// <summary>
		/// Gets the parent information of the business logic (or protocol frame) referred by
		/// the BLKey.
		/// </summary>
		/// <param name="childBLKey">BLKey of the business logic (or protocol frame)</param>
		/// <returns></returns>
		public List<CommTopologyInfo> GetParentInfo(string childBLKey)
		{			
			// The list always holds exactly one entry, built from the last pair added, and is
			// never empty. The lookup key does not select the entry.
			return new List<CommTopologyInfo>(
				new CommTopologyInfo[] {
					new CommTopologyInfo(mParentBLKey, mParentChannelId)});

		}
	}
}
