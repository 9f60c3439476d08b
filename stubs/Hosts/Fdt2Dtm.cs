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
    public class Fdt2Dtm : IDtm
    {
        public Fdt2Dtm(string label, string typeName, IDictionary<string, object> deviceValues, IDictionary<string, object> instanceValues)
        {
            DtmSystemGuiLabel = label;
            DtmSystemTag = Guid.NewGuid();
            ActiveType = new TypeInfo { Name = typeName };
            DeviceData = new Fdt2DataStore(DtmSystemTag, deviceValues);
            InstanceData = new Fdt2DataStore(DtmSystemTag, instanceValues);
        }

        public string DtmSystemGuiLabel { get; private set; }

        public Guid DtmSystemTag { get; private set; }

        public TypeInfo ActiveType { get; private set; }

        public IDeviceData DeviceData { get; private set; }

        public IInstanceData InstanceData { get; private set; }

        public IComparison Comparison { get { return null; } }

        public IHardwareInformation HardwareInformation { get { return null; } }

        public Fdt.Dtm.Network.INetworkData NetworkData { get { return null; } }

        public Fdt.Dtm.IO.IProcessData ProcessData { get { return null; } }

        public IReporting Reporting { get { return null; } }

        public IPorts Ports { get { return null; } }

        public IDtmMessaging DtmMessaging { get { return null; } }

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

        public Fdt2DataStore(Guid dtmSystemTag, IDictionary<string, object> values)
        {
            mDtmSystemTag = dtmSystemTag;
            mValues = new Dictionary<string, object>(values);
        }

        public event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;

        public event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;

        public event DataInfoChangedEventHandler DataInfoChanged;

        public event DataInfoChangedEventHandler DataValueChanged;

        public ModificationInDevice ModifiedInDevice { get { return mModified ? ModificationInDevice.Modified : ModificationInDevice.NotModified; } }

        public ModificationInDtm ModifiedInDtm { get { return mModified ? ModificationInDtm.Modified : ModificationInDtm.NotModified; } }

        public IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => new DataInfo { Ids = new FdtList<string>(mValues.Keys) }, callback, asyncState);
        }

        public IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => new FdtList<ResponseInfo>(readRequests.Select(request => new ResponseInfo { Id = request.Id, Value = mValues[request.Id] })), callback, asyncState);
        }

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

        public void CancelGetDataInfo(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        public void CancelRead(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        public void CancelWrite(IAsyncResult asyncResult)
        {
            Async.Cancel(asyncResult);
        }

        public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
        {
            return Async.End<DataInfo>(asyncResult);
        }

        public FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
        {
            return Async.End<FdtList<ResponseInfo>>(asyncResult);
        }

        public FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
        {
            return Async.End<FdtList<ResponseInfo>>(asyncResult);
        }
    }
}
