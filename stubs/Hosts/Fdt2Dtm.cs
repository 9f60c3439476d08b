// Stand-in for an FDT 2.0 DTM that the frame hands in: its labels, type, device data and instance data are held in
// memory; the other DTM interfaces are not simulated (null).
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.DataAccess;

namespace Hosts
{
    /// <summary>
    /// An FDT 2.0 DTM with its data in memory.
    /// </summary>
    public class Fdt2Dtm : IDtm
    {
        /// <summary>Creates the DTM with its label, type name, device values and instance values.</summary>
        public Fdt2Dtm(string label, string typeName, IDictionary<string, object> deviceValues, IDictionary<string, object> instanceValues)
        {
            DtmSystemGuiLabel = label;
            DtmSystemTag = Guid.NewGuid();
            ActiveType = new TypeInfo { Name = typeName };
            DeviceData = new Fdt2DataStore(DtmSystemTag, deviceValues);
            InstanceData = new Fdt2DataStore(DtmSystemTag, instanceValues);
        }

        /// <summary>Label of the DTM.</summary>
        public string DtmSystemGuiLabel { get; private set; }

        /// <summary>System tag of the DTM.</summary>
        public Guid DtmSystemTag { get; private set; }

        /// <summary>Type of the DTM.</summary>
        public TypeInfo ActiveType { get; private set; }

        /// <summary>The values of the device.</summary>
        public IDeviceData DeviceData { get; private set; }

        /// <summary>The values of the instance.</summary>
        public IInstanceData InstanceData { get; private set; }

        /// <summary>Not simulated.</summary>
        public IComparison Comparison { get { return null; } }

        /// <summary>Not simulated.</summary>
        public IHardwareInformation HardwareInformation { get { return null; } }

        /// <summary>Not simulated.</summary>
        public Fdt.Dtm.Network.INetworkData NetworkData { get { return null; } }

        /// <summary>Not simulated.</summary>
        public Fdt.Dtm.IO.IProcessData ProcessData { get { return null; } }

        /// <summary>Not simulated.</summary>
        public IReporting Reporting { get { return null; } }

        /// <summary>Not simulated.</summary>
        public IPorts Ports { get { return null; } }

        /// <summary>Not simulated.</summary>
        public IDtmMessaging DtmMessaging { get { return null; } }

        /// <summary>Not simulated.</summary>
        public object GetDtmRoleAccess(Guid roleId)
        {
            return null;
        }
    }

    /// <summary>
    /// Named values of a DTM, read and written in memory; a write raises the changed events.
    /// </summary>
    public class Fdt2DataStore : IDeviceData, IInstanceData
    {
        private readonly Guid mDtmSystemTag;

        private readonly Dictionary<string, object> mValues;

        private bool mModified;

        /// <summary>Creates the store of a DTM with its values.</summary>
        public Fdt2DataStore(Guid dtmSystemTag, IDictionary<string, object> values)
        {
            mDtmSystemTag = dtmSystemTag;
            mValues = new Dictionary<string, object>(values);
        }

        /// <summary>Raised when a write modifies the values.</summary>
        public event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;

        /// <summary>Raised when a write modifies the values.</summary>
        public event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;

        /// <summary>Never raised: the set of values does not change.</summary>
        public event DataInfoChangedEventHandler DataInfoChanged;

        /// <summary>Raised with the ids a write changed.</summary>
        public event DataInfoChangedEventHandler DataValueChanged;

        /// <summary>Whether a write modified the values.</summary>
        public ModificationInDevice ModifiedInDevice { get { return mModified ? ModificationInDevice.Modified : ModificationInDevice.NotModified; } }

        /// <summary>Whether a write modified the values.</summary>
        public ModificationInDtm ModifiedInDtm { get { return mModified ? ModificationInDtm.Modified : ModificationInDtm.NotModified; } }

        /// <summary>Starts reading the ids of the values.</summary>
        public IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => new DataInfo { Ids = new FdtList<string>(mValues.Keys) }, callback, asyncState);
        }

        /// <summary>Starts reading values.</summary>
        public IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => new FdtList<ResponseInfo>(readRequests.Select(request => new ResponseInfo { Id = request.Id, Value = mValues[request.Id] })), callback, asyncState);
        }

        /// <summary>Starts writing values.</summary>
        public IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() =>
            {
                foreach (WriteRequest request in writeRequests)
                {
                    mValues[request.Id] = request.Value;
                }
                mModified = true;
                FdtList<IdReference> changed = new FdtList<IdReference>(writeRequests.Select(request => new IdReference(request.Id)));
                if (DataValueChanged != null)
                {
                    DataValueChanged(mDtmSystemTag, changed);
                }
                if (ModifiedInDeviceChanged != null)
                {
                    ModifiedInDeviceChanged(mDtmSystemTag, true);
                }
                if (ModifiedInDtmChanged != null)
                {
                    ModifiedInDtmChanged(mDtmSystemTag, true);
                }
                return new FdtList<ResponseInfo>(writeRequests.Select(request => new ResponseInfo { Id = request.Id, Value = request.Value }));
            }, callback, asyncState);
        }

        /// <summary>Cancels reading the ids.</summary>
        public void CancelGetDataInfo(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        /// <summary>Cancels a read.</summary>
        public void CancelRead(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        /// <summary>Cancels a write.</summary>
        public void CancelWrite(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        /// <summary>Returns the ids of the values.</summary>
        public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
        {
            return Async.End<DataInfo>(asyncResult);
        }

        /// <summary>Returns the values read.</summary>
        public FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
        {
            return Async.End<FdtList<ResponseInfo>>(asyncResult);
        }

        /// <summary>Returns the values written.</summary>
        public FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
        {
            return Async.End<FdtList<ResponseInfo>>(asyncResult);
        }
    }
}
