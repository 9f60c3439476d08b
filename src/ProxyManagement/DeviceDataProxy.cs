using FA.FdtFacilitation.ProxyManagement;
using System;
using System.Reflection;
using Fdt.Dtm.DataAccess;
using Fdt;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Forwards every IDeviceData member to the DeviceData part of the wrapped DTM and relays its
    /// two change events. FdtException passes through unchanged. Any other exception is replaced by
    /// FdtOperationFailedException carrying the calling member's name, so callers only ever see FDT
    /// exceptions.
    /// </summary>
    public class DeviceDataProxy : IDeviceData
    {
        /// <summary>
        /// Null until Initialize runs and again after Uninitialize. A forwarding call in that state
        /// hits a NullReferenceException, which reaches the caller as FdtOperationFailedException.
        /// </summary>
        private Fdt.Dtm.IDtm mDtm;

        /// <summary>
        /// Initializes a new instance of the DeviceDataProxy class
        /// </summary>
        public DeviceDataProxy()
        {
            mDtm = null;
        }

        /// <summary>
        /// Initialize this object to DTMs on start up
        /// </summary>
        /// <param name="dtm">DTM to be wrapped</param>
        public void Initialize(Fdt.Dtm.IDtm dtm)
        {
            // Must be assigned before RegisterEvents, which subscribes through this field.
            mDtm = dtm;

            // Pair each Initialize with Uninitialize. A second Initialize subscribes to the new
            // DTM while the earlier DTM keeps its handlers on this proxy.
            RegisterEvents();
        }

        /// <summary>
        /// Uninitialize this object on shut down
        /// </summary>
        public void Uninitialize()
        {
            // Must run before the field is cleared, because unsubscribing reaches the DTM through
            // mDtm. With mDtm already null the failure would be swallowed and the DTM would keep
            // handlers pointing at this proxy.
            UnregisterEvents();
            mDtm = null;
        }

        /// <summary>
        /// Gets the current status of modification in device during set procedure.
        /// </summary>
        public Fdt.Dtm.DataAccess.ModificationInDevice ModifiedInDevice
        {
            get
            {
                // In a property getter GetCurrentMethod().Name yields the accessor name, so the
                // wrapped exception reports "get_ModifiedInDevice", not "ModifiedInDevice".
                try
                {
                    return mDtm.DeviceData.ModifiedInDevice;
                }
                catch (Fdt.FdtException)
                {
                    // A bare throw keeps the DTM's exception type and stack trace.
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
        /// Raised when the modified in device state of this object has been changed.
        /// </summary>
        public event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;

        /// <summary>
        /// Call back ModifiedInDeviceChanged event handler
        /// </summary>
        /// <param name="dtmSystemTag">System tag of the DTM</param>
        /// <param name="modifiedInDevice">New modified in device state</param>
        public void OnModifiedInDeviceChanged(Guid dtmSystemTag, Boolean modifiedInDevice)
        {
            // Raising an event with no subscribers would throw NullReferenceException, so the
            // notification is dropped when nobody listens. Handlers run synchronously on the
            // raising thread, and their exceptions propagate back to the raiser, normally the DTM.
            if (ModifiedInDeviceChanged == null)
            {
                return;
            }
            ModifiedInDeviceChanged(dtmSystemTag, modifiedInDevice);
        }

        /// <summary>
        /// Start asynchronous retrieval of accessible data of the device.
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
                // callback and asyncState go to the DTM unchanged, so the DTM invokes the
                // callback. The returned IAsyncResult is the DTM's own object, and End and Cancel
                // hand it back as is.
                return mDtm.DeviceData.BeginGetDataInfo(progress, callback, asyncState);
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
        /// Start asynchronous process of reading device data.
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
                // readRequests is passed without any check here, so null or empty lists are
                // handled by whatever the DTM does with them.
                return mDtm.DeviceData.BeginRead(readRequests, progress, callback, asyncState);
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
        /// Start asynchronous process of sending device data.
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
                return mDtm.DeviceData.BeginWrite(writeRequests, progress, callback, asyncState);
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
        /// Abort asynchronous retrieval of accessible data of the device.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginGetDataInfo.
        /// </param>
        public void CancelGetDataInfo(IAsyncResult asyncResult)
        {
            try
            {
                // The handle is not validated here. It must come from BeginGetDataInfo on the same
                // DTM.
                mDtm.DeviceData.CancelGetDataInfo(asyncResult);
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
        /// Abort asynchronous process of read device data.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginRead.
        /// </param>
        public void CancelRead(IAsyncResult asyncResult)
        {
            try
            {
                mDtm.DeviceData.CancelRead(asyncResult);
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
        /// Abort asynchronous process of send device data.
        /// </summary>
        /// <param name="asyncResult">
        /// IAsyncResult Interface returned when calling BeginWrite.
        /// </param>
        public void CancelWrite(IAsyncResult asyncResult)
        {
            try
            {
                mDtm.DeviceData.CancelWrite(asyncResult);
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
        /// Gets the content and/or display image of accessible data of a device. 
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
                // Whether End blocks until completion is up to the DTM. This wrapper adds no wait
                // or timeout.
                return mDtm.DeviceData.EndGetDataInfo(asyncResult);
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
        /// Gets the result of running the concrete read operation of a device.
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
                return mDtm.DeviceData.EndRead(asyncResult);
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
        /// Get the results that execute the concrete write operation of the device.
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
                return mDtm.DeviceData.EndWrite(asyncResult);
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
        /// Each subscription has its own try block, so a failure on the first does not stop the
        /// second. Failures are discarded, and the matching event on this proxy then never fires.
        /// </summary>
        private void RegisterEvents()
        {
            try
            {
                mDtm.DeviceData.DataInfoChanged += new Fdt.Dtm.DataAccess.DataInfoChangedEventHandler(DeviceData_DataInfoChanged);
            }
            catch
            {
            }

            try
            {
                mDtm.DeviceData.ModifiedInDeviceChanged += new ModifiedInDeviceChangedEventHandler(DeviceData_ModifiedInDeviceChanged);
            }
            catch
            {
            }
        }

        private void UnregisterEvents()
        {
            try
            {
                // A new delegate removes the one added in RegisterEvents because delegates compare
                // equal by target and method. Removing a handler that was never added does
                // nothing.
                mDtm.DeviceData.DataInfoChanged -= new Fdt.Dtm.DataAccess.DataInfoChangedEventHandler(DeviceData_DataInfoChanged);
            }
            catch
            {
            }

            try
            {
                mDtm.DeviceData.ModifiedInDeviceChanged -= new ModifiedInDeviceChangedEventHandler(DeviceData_ModifiedInDeviceChanged);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Routed through the public On method so the no-subscriber check applies. The system tag
        /// is forwarded unchanged.
        /// </summary>
        private void DeviceData_ModifiedInDeviceChanged(Guid dtmSystemTag, Boolean modifiedInDevice)
        {
            OnModifiedInDeviceChanged(dtmSystemTag, modifiedInDevice);
        }

        private void DeviceData_DataInfoChanged(System.Guid dtmSystemTag, FdtList<IdReference> changedAccessbileData)
        {
            OnDataInfoChanged(dtmSystemTag, changedAccessbileData);
        }
    }
}
