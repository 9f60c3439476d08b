using FA.FdtFacilitation.ProxyManagement;
using System;
using System.Reflection;
using System.Diagnostics;
using Fdt.Dtm.DataAccess;
using Fdt;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Forwards every IInstanceData member to the InstanceData part of the wrapped DTM and relays
    /// its three change events. FdtException passes through unchanged. Any other exception becomes
    /// FdtOperationFailedException named after the calling member, so callers see only FDT
    /// exception types.
    /// </summary>
    public class InstanceDataProxy : IInstanceData
    {
        /// <summary>
        /// Null before Initialize and after Uninitialize. Calls made in that state fail with a
        /// NullReferenceException, which surfaces as FdtOperationFailedException.
        /// </summary>
        private Fdt.Dtm.IDtm mDtm;

        /// <summary>
        /// Initializes a new instance of the InstanceDataProxy class
        /// </summary>
        public InstanceDataProxy()
        {
            mDtm = null;
        }

        /// <summary>
        /// Initialize this object to DTMs on start up
        /// </summary>
        /// <param name="dtm">DTM to be wrapped</param>
        public void Initialize(Fdt.Dtm.IDtm dtm)
        {
            // Assigned first because RegisterEvents subscribes through this field.
            mDtm = dtm;

            // Calling Initialize again without Uninitialize leaves the previous DTM's three
            // subscriptions attached to this proxy.
            RegisterEvents();
        }

        /// <summary>
        /// Uninitialize this object on shut down
        /// </summary>
        public void Uninitialize()
        {
            // Unsubscribing goes through mDtm, so it must happen while the field is still set.
            // Reversed, the NullReferenceException would be swallowed and the DTM would keep
            // calling this proxy.
            UnregisterEvents();
            mDtm = null;
        }

        /// <summary>
        /// Raised when the accessible data value of this object has been changed.
        /// </summary>
        public event DataInfoChangedEventHandler DataValueChanged;

        /// <summary>
        /// Call back DataValueChanged event handler
        /// </summary>
        /// <param name="dtmSystemTag">System tag of the DTM</param>
        /// <param name="changedAccessbileData">References to the changed accessible data</param>
        public void OnDataValueChanged(System.Guid dtmSystemTag, FdtList<IdReference> changedAccessbileData)
        {
            // Without this check, raising with no subscribers throws NullReferenceException.
            // Subscriber exceptions are not caught and propagate back to the DTM that raised the
            // change.
            if (DataValueChanged == null)
            {
                return;
            }
            DataValueChanged(dtmSystemTag, changedAccessbileData);
        }

        /// <summary>
        /// Gets the current status of modification in DTM during set procedure.
        /// </summary>
        public Fdt.Dtm.DataAccess.ModificationInDtm ModifiedInDtm
        {
            get
            {
                // The exception name here is the accessor name "get_ModifiedInDtm", since
                // GetCurrentMethod runs inside the getter.
                try
                {
                    return mDtm.InstanceData.ModifiedInDtm;
                }
                catch (Fdt.FdtException)
                {
                    // A bare throw preserves the original FDT exception type and stack trace.
                    throw;
                }
                catch
                {
                    // unexpected exception
                    throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Raised when the modified in dtm state of this object has been changed.
        /// </summary>
        public event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;

        /// <summary>
        /// Call back ModifiedInDtmChanged event handler
        /// </summary>
        /// <param name="dtmSystemTag">System tag of the DTM</param>
        /// <param name="modifiedInDtm">New modified in DTM state</param>
        public void OnModifiedInDtmChanged(Guid dtmSystemTag, Boolean modifiedInDtm)
        {
            // A change with no listeners is dropped silently. A handler added later does not learn
            // the current state, so read ModifiedInDtm for that.
            if (ModifiedInDtmChanged == null)
            {
                return;
            }
            ModifiedInDtmChanged(dtmSystemTag, modifiedInDtm);
        }

        /// <summary>
        /// Start asynchronous retrieval of accessible data of the DTM.
        /// </summary>
        /// <param name="progress">
        /// A progress callback object that has a method to be called by the called DTM and by which progress notification is reported.
        /// </param>
        /// <param name="callback">
        /// AsyncCallback A callback that notifies finishing the process.
        /// </param>
        /// <param name="asyncState">User defined state object that is passed to the callback.</param>
        /// <returns>
        /// IAsyncResult Returns an IAsyncResult object on success.
        /// Throws an exception on error.
        /// </returns>
        public IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, Object asyncState)
        {
            try
            {
                // The DTM receives callback and asyncState as given and invokes the callback
                // itself. The IAsyncResult it returns is handed back unwrapped.
                return mDtm.InstanceData.BeginGetDataInfo(progress, callback, asyncState);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Start asynchronous process of reading DTM data.
        /// </summary>
        /// <param name="readRequests">List of read requests.</param>
        /// <param name="progress">
        /// A progress callback object that has a method to be called by the called DTM and by which progress notification is reported.
        /// </param>
        /// <param name="callback">
        /// AsyncCallback A callback that notifies finishing the process.
        /// </param>
        /// <param name="asyncState">User defined state object that is passed to the callback.</param>
        /// <returns>
        /// IAsyncResult Returns an IAsyncResult object on success.
        /// Throws an exception on error.
        /// </returns>
        public IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, Object asyncState)
        {
            try
            {
                // readRequests is not checked here, so null, empty or duplicate requests are
                // handled by the DTM.
                return mDtm.InstanceData.BeginRead(readRequests, progress, callback, asyncState);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Start asynchronous process of sending DTM data.
        /// </summary>
        /// <param name="writeRequests">List of write requests.</param>
        /// <param name="progress">
        /// A progress callback object that has a method to be called by the called DTM and by which progress notification is reported.
        /// </param>
        /// <param name="callback">
        /// AsyncCallback A callback that notifies finishing the process.
        /// </param>
        /// <param name="asyncState">User defined state object that is passed to the callback.</param>
        /// <returns>
        /// IAsyncResult Returns an IAsyncResult object on success.
        /// Throws an exception on error.
        /// </returns>
        public IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, Object asyncState)
        {
            try
            {
                // writeRequests goes to the DTM untouched. This proxy keeps no copy and tracks no
                // pending writes.
                return mDtm.InstanceData.BeginWrite(writeRequests, progress, callback, asyncState);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Abort asynchronous retrieval of accessible data of the DTM.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginGetDataInfo.
        /// </param>
        public void CancelGetDataInfo(IAsyncResult asyncResult)
        {
            try
            {
                // asyncResult must be the object returned by BeginGetDataInfo on the same DTM. It
                // is passed through without validation.
                mDtm.InstanceData.CancelGetDataInfo(asyncResult);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Abort asynchronous process of read DTM data.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginRead.
        /// </param>
        public void CancelRead(IAsyncResult asyncResult)
        {
            try
            {
                mDtm.InstanceData.CancelRead(asyncResult);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Abort asynchronous process of send DTM data.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginWrite.
        /// </param>
        public void CancelWrite(IAsyncResult asyncResult)
        {
            try
            {
                mDtm.InstanceData.CancelWrite(asyncResult);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Raised when the accessible data information of this object has been changed.
        /// </summary>
        public event DataInfoChangedEventHandler DataInfoChanged;

        /// <summary>
        /// Call back DataInfoChanged event handler
        /// </summary>
        /// <param name="dtmSystemTag">System tag of the DTM</param>
        /// <param name="changedAccessbileData">References to the changed accessible data</param>
        public void OnDataInfoChanged(Guid dtmSystemTag, FdtList<IdReference> changedAccessbileData)
        {
            if (DataInfoChanged == null)
            {
                return;
            }
            DataInfoChanged(dtmSystemTag, changedAccessbileData);
        }

        /// <summary>
        /// Get the content of accessible data of the DTM. 
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginGetDataInfo.
        /// </param>
        /// <returns>
        /// DataInfo Returns a accessible data information on success.
        /// Throws an exception on error.
        /// </returns>
        public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
        {
            try
            {
                // Any blocking until completion is done by the DTM. No wait or timeout is added
                // here.
                return mDtm.InstanceData.EndGetDataInfo(asyncResult);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Gets the result of running the concrete read operation of the DTM.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginRead.
        /// </param>
        /// <returns>
        /// List of read response which indicate the success of each request.
        /// Throws an exception on error.
        /// </returns>
        public FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
        {
            try
            {
                return mDtm.InstanceData.EndRead(asyncResult);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Gets the results that execute the concrete write operation of the DTM.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginWrite.
        /// </param>
        /// <returns>
        /// List of write response for each write request.
        /// Throws an exception on error.
        /// </returns>
        public FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
        {
            try
            {
                return mDtm.InstanceData.EndWrite(asyncResult);
            }
            catch (Fdt.FdtException)
            {
                throw;
            }
            catch
            {
                // unexpected exception
                throw new Fdt.FdtOperationFailedException(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Three independent try blocks, so one failed subscription does not prevent the others.
        /// Failures are discarded, and the corresponding event on this proxy then never fires.
        /// </summary>
        private void RegisterEvents()
        {
            try
            {
                mDtm.InstanceData.DataInfoChanged += new Fdt.Dtm.DataAccess.DataInfoChangedEventHandler(InstanceData_DataInfoChanged);
            }
            catch
            {
            }

            try
            {
                // DataValueChanged shares the DataInfoChangedEventHandler type with
                // DataInfoChanged. Swapping the two handler methods would compile but report value
                // changes as info changes and the reverse.
                mDtm.InstanceData.DataValueChanged += new Fdt.Dtm.DataAccess.DataInfoChangedEventHandler(InstanceData_DataValueChanged);
            }
            catch
            {
            }

            try
            {
                mDtm.InstanceData.ModifiedInDtmChanged += new ModifiedInDtmChangedEventHandler(InstanceData_ModifiedInDtmChanged);
            }
            catch
            {
            }
        }

        private void UnregisterEvents()
        {
            try
            {
                // A freshly built delegate removes the one from RegisterEvents because delegate
                // equality compares target and method. Removing one never added is a no-op.
                mDtm.InstanceData.DataInfoChanged -= new Fdt.Dtm.DataAccess.DataInfoChangedEventHandler(InstanceData_DataInfoChanged);
            }
            catch
            {
            }

            try
            {
                mDtm.InstanceData.DataValueChanged -= new Fdt.Dtm.DataAccess.DataInfoChangedEventHandler(InstanceData_DataValueChanged);
            }
            catch
            {
            }

            try
            {
                mDtm.InstanceData.ModifiedInDtmChanged -= new ModifiedInDtmChangedEventHandler(InstanceData_ModifiedInDtmChanged);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Goes through the public On method to reuse its no-subscriber check. The tag and the
        /// reference list are forwarded unchanged.
        /// </summary>
        private void InstanceData_DataValueChanged(Guid dtmSystemTag, FdtList<IdReference> changedAccessbileData)
        {
            OnDataValueChanged(dtmSystemTag, changedAccessbileData);
        }

        private void InstanceData_DataInfoChanged(Guid dtmSystemTag, FdtList<IdReference> changedAccessbileData)
        {
            OnDataInfoChanged(dtmSystemTag, changedAccessbileData);
        }

        private void InstanceData_ModifiedInDtmChanged(Guid dtmSystemTag, Boolean modifiedInDtm)
        {
            OnModifiedInDtmChanged(dtmSystemTag, modifiedInDtm);
        }
    }
}
