/*
 * Wraps a DTM object behind the frame-side IDtmProxy contract and its sub-interfaces, forwarding
 * each call to the matching sub-object of the wrapped DTM. Failures are translated: FdtException
 * instances are rethrown with their stack intact, while any other exception becomes either an
 * FdtException with a fixed message (accessors) or an FdtOperationFailedException carrying the
 * calling member's name (operations). Construction casts the object to IDtm, builds the
 * device-data and instance-data proxies, subscribes to the DTM's network and process-data change
 * events, and then initializes both proxies. Those DTM events are re-raised from this object's own
 * events through virtual On methods. Dispose undoes this setup and drops the DTM reference, after
 * which the forwarding members fail.
 */
using System;
using System.Linq;
using Fdt;
using Fdt.Dtm;
using Fdt.Transformers;
using Fdt.Dtm.Network;
using Fdt.Frame;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Implements event dispatch mechanism
    /// </summary>
    public class Fdt2DtmProxy : DtmProxy, Fdt.Frame.IDtmProxy, IDisposable, IComparison, IHardwareInformation, INetworkData, Fdt.Dtm.IO.IProcessData, IReporting, IPorts, IDtmMessaging
    {
        /// <summary>
        /// Typed view of the wrapped DTM that every forwarding member dereferences. It is null when
        /// the constructor argument does not implement IDtm, and it is set to null by Dispose.
        /// </summary>
        private IDtm mDtm;

        /// <summary>
        /// Returned by the DeviceData accessor in place of the DTM's own device-data object. It is
        /// bound to the DTM in Initialize and released in Dispose.
        /// </summary>
        private DeviceDataProxy mDeviceDataProxy;

        /// <summary>
        /// Returned by the InstanceData accessor in place of the DTM's own instance-data object. It
        /// has the same lifetime as the device-data proxy.
        /// </summary>
        private InstanceDataProxy mInstanceDataProxy;

        /// <summary>
        /// Read by the parameterless Dispose and passed on as the guard flag, so only the first
        /// Dispose call does any work.
        /// </summary>
        private bool mIsDisposed;

        /// <summary>
        /// Initalize component
        /// </summary>
        /// <param name="dtm">COM/Source DTM</param>
        public Fdt2DtmProxy(object dtm)
            : base(dtm)
        {
            // The safe cast yields null instead of throwing for a non-IDtm object. The base class
            // still receives the original object unchanged.
            mDtm = dtm as IDtm;

            // Both data proxies must exist before Initialize runs, because Initialize calls
            // Initialize on each of them.
            mDeviceDataProxy = new DeviceDataProxy();

            mInstanceDataProxy = new InstanceDataProxy();

            // Runs event registration and proxy initialization. Because registration swallows its
            // own failures, a DTM that lacks network or process-data support can still be wrapped.
            Initialize();

            // Assigned only after initialization has finished. If Initialize throws, construction
            // is abandoned before this point.
            mIsDisposed = false;
        }

        /// <summary>
        /// Initializing the proxy with COM object
        /// </summary>
        protected virtual void Initialize()
        {
            // Register for all the events
            RegisterEvents();

            // Initialize the proxy with COM object data
            mDeviceDataProxy.Initialize(mDtm);

            // Initialize the proxy with COM object data
            mInstanceDataProxy.Initialize(mDtm);
        }

        /// <summary>
        /// Implements IDtmProxy.GetDtmProxyRoleAccess
        /// </summary>
        public virtual Fdt.Frame.IDtmProxyRoleAccess GetDtmProxyRoleAccess(Guid roleId)
        {
            // The safe cast returns null, rather than throwing, when the DTM's role-access object
            // does not implement the frame-side IDtmProxyRoleAccess interface.
            try
            {
                return this.mDtm.GetDtmRoleAccess(roleId) as Fdt.Frame.IDtmProxyRoleAccess;
            }
            catch (FdtException)
            {
                // A bare throw keeps the DTM's own FdtException and its original stack trace.
                throw;
            }
            catch (Exception)
            {
                // Any other failure, including a null mDtm after Dispose, is replaced by a new
                // FdtException with a fixed message. The original exception is not attached to it.
                throw new FdtException("Failed to get GetRoleAccess.");
            }

        }

        /// <summary>
        /// implements IDispose.Dispose
        /// </summary>
        public void Dispose()
        {
            // Passes the current flag, so once Dispose(bool) has set it to true, later calls
            // return immediately.
            Dispose(mIsDisposed);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="IsDisposed">flag to indicate dispose</param>
        protected virtual void Dispose(bool IsDisposed)
        {
            // protecting against repeated calls
            if (IsDisposed)
                return;

            // Unintialize the proxy
            mDeviceDataProxy.Uninitialize();

            // Unintialize the proxy
            mInstanceDataProxy.Uninitialize();

            // Unregister from the evenets
            UnregisterEvents();

            // Cleared only after UnregisterEvents, because unsubscribing needs the DTM's
            // NetworkData and ProcessData objects.
            mDtm = null;

            // Set last, so a call that throws part-way through leaves the flag false and a later
            // Dispose repeats the whole sequence.
            mIsDisposed = true;
        }

        /// <summary>
        /// Implements IDtmProxy.DtmSystemGuiLabel
        /// </summary>
        public virtual string DtmSystemGuiLabel
        {
            get
            {
                try
                {
                    // Read live from the DTM on every access. Nothing is cached, so a disposed
                    // proxy throws an FdtException here.
                    return mDtm.DtmSystemGuiLabel;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get SystemGuiLabel.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.DtmSystemTag
        /// </summary>
        public virtual Guid DtmSystemTag
        {
            get
            {
                try
                {
                    // The Guid tag is read from the DTM each time. The same pattern of passing
                    // FdtException through and wrapping everything else applies.
                    return mDtm.DtmSystemTag;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new Fdt.FdtException("Failed to get SystemTag.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.DtmType
        /// </summary>
        public virtual TypeInfo DtmType
        {
            get
            {
                try
                {
                    // Exposes the DTM's ActiveType under the proxy's DtmType name.
                    return mDtm.ActiveType;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new Fdt.FdtException("Failed to get DtmType.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.Comparison
        /// </summary>
        public virtual IComparison Comparison
        {
            get
            {
                try
                {
                    // The DTM's comparison object is passed to ValidateObject with the expected
                    // interface type. Any non-FDT exception from this check or from the property
                    // read is reported with the fixed "does not implement" message.
                    FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.Comparison, typeof(IComparison));
                    // Returns this proxy rather than the DTM's object, so comparison calls go
                    // through the forwarding methods below and pick up their exception
                    // translation.
                    return this;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.DeviceData
        /// </summary>
        public virtual Fdt.Dtm.DataAccess.IDeviceData DeviceData
        {
            get
            {
                try
                {
                    // Checks that the DTM exposes a device-data object before handing out the
                    // proxy, even though the proxy was already initialized against the DTM at
                    // construction.
                    FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.DeviceData, typeof(Fdt.Dtm.DataAccess.IDeviceData));

                    // Hands out the long-lived proxy created in the constructor. Every call
                    // returns the same instance.
                    return mDeviceDataProxy;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.HardwareInformation
        /// </summary>
        public virtual IHardwareInformation HardwareInformation
        {
            get
            {
                try
                {
                    // Validated the same way as Comparison. The hardware scan methods below then
                    // reach the DTM's HardwareInformation object on each call.
                    FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.HardwareInformation, typeof(IHardwareInformation));

                    return this;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.InstanceData
        /// </summary>
        public virtual Fdt.Dtm.DataAccess.IInstanceData InstanceData
        {
            get
            {
                try
                {
                    // Mirrors DeviceData: the DTM's instance-data object is checked, but the
                    // pre-built InstanceDataProxy is what callers receive.
                    FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.InstanceData, typeof(Fdt.Dtm.DataAccess.IInstanceData));

                    return mInstanceDataProxy;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.NetworkData
        /// </summary>
        public virtual INetworkData NetworkData
        {
            get
            {
                try
                {
                    // After validation this object is returned as INetworkData, so the events
                    // callers subscribe to are this proxy's re-raised events, not the DTM's.
                    FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.NetworkData, typeof(INetworkData));
                    return this;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.ProcessData
        /// </summary>
        public virtual Fdt.Dtm.IO.IProcessData ProcessData
        {
            get
            {
                try
                {
                    // ProcessData is the only accessor with an explicit null check. A DTM without
                    // process data yields null here instead of an exception.
                    if (mDtm.ProcessData != null)
                    {
                        FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.ProcessData, typeof(Fdt.Dtm.IO.IProcessData));

                        return this;
                    }
                    else
                    {
                        // Callers must handle a null result, unlike the other interface accessors,
                        // which throw in the same situation.
                        return null;
                    }
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.Reporting
        /// </summary>
        public virtual IReporting Reporting
        {
            get
            {
                try
                {
                    FA.CommonUtil.Utility.ObjectUtility.ValidateObject(mDtm.Reporting, typeof(IReporting));
                    // Returned only after validation succeeds. Reports and the report-generation
                    // methods then forward to mDtm.Reporting.
                    return this;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.Ports
        /// </summary>
        public virtual IPorts Ports
        {
            get
            {
                try
                {
                    // Unlike the validated accessors, this returns the DTM's own IPorts object
                    // without any check. Calls made through it bypass this proxy's
                    // BeginGetPortInfo and EndGetPortInfo.
                    return mDtm.Ports;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IDtmProxy.DtmMessaging
        /// </summary>
        public virtual Fdt.Dtm.IDtmMessaging DtmMessaging
        {
            get
            {
                try
                {
                    // Also returns the DTM's own object, unvalidated, so the messaging methods of
                    // this class are reached only when a caller uses the proxy directly as
                    // IDtmMessaging.
                    return mDtm.DtmMessaging;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    throw new FdtException("Failed to get reference. Either Dtm does not implement the interface or reference is null.");
                }
            }
        }

        /// <summary>
        /// Implements IComparison.BeginDeviceDataCompare
        /// </summary>
        public virtual IAsyncResult BeginDeviceDataCompare(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            try
            {
                // The DTM's IAsyncResult is returned untouched. This proxy keeps no record of
                // pending operations, so the End and Cancel calls must pass that same object back.
                return mDtm.Comparison.BeginDeviceDataCompare(progress, callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                // GetCurrentMethod returns the executing method, so the exception is created with
                // the name "BeginDeviceDataCompare". Each forwarding method reports its own name
                // this way.
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IComparison.BeginInstanceDataCompare
        /// </summary>
        public virtual IAsyncResult BeginInstanceDataCompare(Fdt.Frame.Storage.IDataset datasetToCompare, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            try
            {
                // The dataset is passed straight through. Comparing it against instance data is
                // done entirely by the DTM.
                return mDtm.Comparison.BeginInstanceDataCompare(datasetToCompare, progress, callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IComparison.CancelDeviceDataCompare
        /// </summary>
        public virtual void CancelDeviceDataCompare(IAsyncResult asyncResult)
        {
            try
            {
                // Cancellation is delegated with the caller's IAsyncResult. If the DTM rejects a
                // foreign or finished result with a non-FDT exception, that exception is reported
                // as a failed operation.
                mDtm.Comparison.CancelDeviceDataCompare(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IComparison.CancelInstanceDataCompare
        /// </summary>
        public virtual void CancelInstanceDataCompare(IAsyncResult asyncResult)
        {
            try
            {
                mDtm.Comparison.CancelInstanceDataCompare(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IComparison.EndDeviceDataCompare
        /// </summary>
        public virtual Fdt.Dtm.Comparison.ComparisonResult EndDeviceDataCompare(IAsyncResult asyncResult)
        {
            try
            {
                // Completes the comparison started by BeginDeviceDataCompare and returns the DTM's
                // ComparisonResult as is.
                return mDtm.Comparison.EndDeviceDataCompare(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);                
            }
        }

        /// <summary>
        /// Implements IComparison.EndInstanceDataCompare
        /// </summary>
        public virtual Fdt.Dtm.Comparison.ComparisonResult EndInstanceDataCompare(IAsyncResult asyncResult)
        {
            try
            {
                // Counterpart of BeginInstanceDataCompare. The same pass-through and translation
                // rules apply.
                return mDtm.Comparison.EndInstanceDataCompare(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IHardwareInformation.BeginHardwareScan
        /// </summary>
        public virtual IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {            
            try
            {
                // Each call re-reads mDtm.HardwareInformation rather than a cached reference, so a
                // null or missing sub-object shows up as FdtOperationFailedException at call time.
                return mDtm.HardwareInformation.BeginHardwareScan(protocolId, progress, callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IHardwareInformation.CancelHardwareScan
        /// </summary>
        public virtual void CancelHardwareScan(IAsyncResult asyncResult)
        {
            try
            {
                // The cancel request is forwarded unchanged.
                mDtm.HardwareInformation.CancelHardwareScan(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IHardwareInformation.EndHardwareScan
        /// </summary>
        public virtual DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult)
        {
            try
            {
                // Returns the DTM's DeviceScanInfo directly, with no copying or filtering.
                return mDtm.HardwareInformation.EndHardwareScan(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements the INetworkData.AddressInfoChanged
        /// </summary>
        public event Fdt.Dtm.Network.AddressInfoChangedEventHandler AddressInfoChanged;

        /// <summary>
        /// Invokes the AddressInfoChangedEventHandler
        /// </summary>
        /// <param name="dtmSystemTag">Dtm systemTag</param>
        /// <param name="protocolId">protocolId</param>
        /// <param name="changedDeviceAddresses">changedDeviceAddresses</param>
        public virtual void OnAddressInfoChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedDeviceAddresses)
        {
            // With no subscribers the notification is dropped. This keeps the DTM's event from
            // failing on a null delegate.
            if (AddressInfoChanged == null)
                return;
            // Re-raises with the DTM's original arguments, including its system tag, so
            // subscribers see the DTM as the sender, not this proxy.
            AddressInfoChanged(dtmSystemTag, protocolId, changedDeviceAddresses);
        }

        /// <summary>
        /// Implements INetworkData.GetAddressInfo
        /// </summary>
        /// <param name="protocolId">Identification of the protocol. The BusCategory enum includes a list of current predefined values.</param>
        /// <returns>Device address info</returns>
        public virtual AddressInfo GetAddressInfo(Guid protocolId)
        {
            try
            {
                // The protocol Guid is forwarded unchanged. Any mapping of protocol to address
                // data happens in the DTM.
                return mDtm.NetworkData.GetAddressInfo(protocolId);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implement INetworkData.GetNetworkDataInfo
        /// </summary>
        /// <param name="protocolId">Identification of the protocol. The BusCategory enum includes a list of current predefined values</param>
        /// <returns>NetworkDataInfo</returns>
        public virtual NetworkDataInfo GetNetworkDataInfo(Guid protocolId)
        {
            try
            {
                // Returns the DTM's NetworkDataInfo for the given protocol without caching it.
                return mDtm.NetworkData.GetNetworkDataInfo(protocolId);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements INetworkData.NetworkDataInfoChanged event
        /// </summary>
        public event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged;

        /// <summary>
        /// OnNetworkDataInfoChanged
        /// </summary>
        /// <param name="dtmSystemTag">Dtm systemTag</param>
        /// <param name="protocolId">protocolId</param>
        /// <param name="changedNetworkDataItems">changedNetworkDataItems</param>
        public virtual void OnNetworkDataInfoChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems)
        {
            // Same null guard as the other On methods, so the DTM's event is handled even when no
            // one is listening here.
            if (NetworkDataInfoChanged == null)
                return;
            NetworkDataInfoChanged(dtmSystemTag, protocolId, changedNetworkDataItems);
        }

        /// <summary>
        /// Implements INetworkData.SetAddressInfo
        /// </summary>
        /// <param name="deviceAddresses">Device address info</param>
        public virtual void SetAddressInfo(AddressInfo deviceAddresses)
        {
            try
            {
                // Pushes the address info to the DTM. A successful write may cause the DTM to
                // raise AddressInfoChanged, which comes back through
                // NetworkData_AddressInfoChanged.
                mDtm.NetworkData.SetAddressInfo(deviceAddresses);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements INetworkData.ActiveProtocols
        /// </summary>
        public FdtList<BusCategory> ActiveProtocols
        {
            // This property has no try block, so exceptions from the DTM, or a
            // NullReferenceException after Dispose, reach the caller untranslated.
            get { return mDtm.NetworkData.ActiveProtocols; }
            // The list reference is handed to the DTM as is.
            set { mDtm.NetworkData.ActiveProtocols = value; }
        }

        /// <summary>
        /// Implements INetworkData.SetNetworkData
        /// </summary>
        /// <param name="networkData">Network data info</param>
        public virtual void SetNetworkData(NetworkData networkData)
        {
            try
            {
                // Forwards the network data to the DTM. Only non-FDT failures are translated.
                mDtm.NetworkData.SetNetworkData(networkData);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IProcessData.BeginGetProcessData
        /// </summary>
        /// <param name="protocolId">Identification of the protocol. The BusCategory enum includes a list of current predefined values.</param>
        /// <param name="callback">AsyncCallback</param>
        /// <param name="asyncState">object reference</param>
        /// <returns>IAsyncResult</returns>
        public virtual IAsyncResult BeginGetProcessData(Guid protocolId, AsyncCallback callback, object asyncState)
        {
            try
            {
                // Reads mDtm.ProcessData on each call. If the DTM has none, the resulting
                // exception is reported as FdtOperationFailedException, whereas the ProcessData
                // accessor returns null in that case.
                return mDtm.ProcessData.BeginGetProcessData(protocolId, callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IProcessData.EndGetProcessData
        /// </summary>
        /// <param name="asyncResult">IAsyncResult</param>
        /// <returns>ProcessDataInfo</returns>
        public virtual Fdt.Dtm.IO.ProcessDataInfo EndGetProcessData(IAsyncResult asyncResult)
        {
            try
            {
                // Completes the process-data read started by BeginGetProcessData and returns the
                // DTM's ProcessDataInfo unchanged.
                return mDtm.ProcessData.EndGetProcessData(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IProcessData.ProcessDataChanged
        /// </summary>
        public event Fdt.Dtm.IO.ProcessDataChangedEventHandler ProcessDataChanged;

        /// <summary>
        /// OnProcessDataChanged
        /// </summary>
        /// <param name="dtmSystemTag">Dtm systemTag</param>
        /// <param name="protocolId">protocolId</param>
        /// <param name="changedIOSignalInfos">changedIOSignalInfos</param>
        public virtual void OnProcessDataChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos)
        {
            // Raised from ProcessData_ProcessDataChanged. If the DTM's event could not be
            // subscribed at construction, this fires only when called directly.
            if (ProcessDataChanged == null)
                return;
            // Passes on the DTM's list of changed I/O signal references as received.
            ProcessDataChanged(dtmSystemTag, protocolId, changedIOSignalInfos);
        }

        /// <summary>
        /// Implements IProcessData.SetIOSignalInfo
        /// </summary>
        /// <param name="protocolId">Identification of the protocol. The BusCategory enum includes a list of current predefined values.</param>
        /// <param name="id">Identification using format specific to the physical network specified in Protocol.</param>
        /// <param name="frameApplicationTag">Name of the process variable assigned in the control system.</param>
        /// <param name="isLocked">Whether changing the name is permitted.</param>
        public virtual void SetIOSignalInfo(Guid protocolId, string id, string frameApplicationTag, bool isLocked)
        {
            try
            {
                // All four arguments are forwarded untouched. Any check of whether the tag is
                // locked is left to the DTM.
                mDtm.ProcessData.SetIOSignalInfo(protocolId, id, frameApplicationTag, isLocked);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IReporting.Reports
        /// </summary>
        public virtual Fdt.Dtm.Reporting.ReportInfo Reports
        {
            get
            {
                try
                {
                    // Read on every access. Nothing is held by the proxy between calls.
                    return mDtm.Reporting.Reports;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    // Inside a property getter, GetCurrentMethod names the accessor method, so the
                    // exception carries "get_Reports" rather than "Reports".
                    throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Implements IReporting.BeginGenerateReport
        /// </summary>
        /// <param name="reportId">ID of the report</param>
        /// <param name="directoryPath">directory where the report should be generated</param>
        /// <param name="progress">Function to which the progress should be reported </param>
        /// <param name="callback">callback</param>
        /// <param name="asyncState">object reference</param>
        /// <returns>IAsyncResult</returns>
        public virtual IAsyncResult BeginGenerateReport(Int32 reportId, Uri directoryPath, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            try
            {
                // The report id, directory Uri and callbacks go straight to the DTM. The returned
                // IAsyncResult identifies the report job for cancellation and completion.
                return mDtm.Reporting.BeginGenerateReport(reportId, directoryPath, progress, callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IReporting.CancelGenerateReport
        /// </summary>
        /// <param name="asyncResult">IAsyncResult</param>
        public virtual void CancelGenerateReport(IAsyncResult asyncResult)
        {
            try
            {
                // Forwards cancellation for a report job started through BeginGenerateReport.
                mDtm.Reporting.CancelGenerateReport(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IReporting.EndGenerateReport
        /// </summary>
        /// <param name="asyncResult">IAsyncResult</param>
        /// <returns>Fully qualified file name of the report</returns>
        public virtual string EndGenerateReport(IAsyncResult asyncResult)
        {
            try
            {
                // The returned string is whatever the DTM reports as the generated file name.
                return mDtm.Reporting.EndGenerateReport(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IPorts.BeginGetPortInfo
        /// </summary>
        /// <param name="callback">callback</param>
        /// <param name="asyncState">object reference</param>
        /// <returns>IAsyncResult</returns>
        public virtual IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState)
        {
            try
            {
                // Calls mDtm.Ports directly, the same object the Ports accessor hands out, so
                // using this method or that object reaches the same DTM code.
                return mDtm.Ports.BeginGetPortInfo(callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IPorts.EndGetPortInfo
        /// </summary>
        /// <param name="asyncResult">IAsyncResult</param>
        /// <returns>collection of PortInfo</returns>
        public virtual PortInfo EndGetPortInfo(IAsyncResult asyncResult)
        {
            try
            {
                // Returns the DTM's PortInfo for the asynchronous request identified by
                // asyncResult.
                return mDtm.Ports.EndGetPortInfo(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IDtmMessaging.BeginSendMessages
        /// </summary>
        /// <param name="requests">Collection with request messages</param>
        /// <param name="progress">Function to which the progress should be reported</param>
        /// <param name="callback">callback</param>
        /// <param name="asyncState">object reference</param>
        /// <returns>IAsyncResult</returns>
        public virtual IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requests, ProgressCallback<FdtList<DtmResponseMessage>> progress, AsyncCallback callback, object asyncState)
        {
            try
            {
                // Request list and progress callback are forwarded as is. Response messages reach
                // the caller through the progress callback or EndSendMessages, as the DTM delivers
                // them.
                return mDtm.DtmMessaging.BeginSendMessages(requests, progress, callback, asyncState);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IDtmMessaging.CancelSendMessages
        /// </summary>
        /// <param name="asyncResult">IAsuncResult</param>
        public virtual void CancelSendMessages(IAsyncResult asyncResult)
        {
            try
            {
                // Forwards the cancel request for a messaging operation.
                mDtm.DtmMessaging.CancelSendMessages(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IDtmMessaging.EndSendMessages
        /// </summary>
        /// <param name="asyncResult">IAsyncResult</param>
        /// <returns>Collection with response messages</returns>
        public virtual FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult)
        {
            try
            {
                // Returns the DTM's response list without copying it.
                return mDtm.DtmMessaging.EndSendMessages(asyncResult);
            }
            catch (FdtException)
            {
                throw;
            }
            catch
            {
                throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Implements IDtmMessaging.PrivateMessageTypes
        /// </summary>
        public virtual DtmMessageTypes PrivateMessageTypes
        {
            get
            {
                try
                {
                    // A non-FDT failure here is reported with the accessor name
                    // "get_PrivateMessageTypes".
                    return mDtm.DtmMessaging.PrivateMessageTypes;
                }
                catch (FdtException)
                {
                    throw;
                }
                catch
                {
                    // Like the other operation members, this uses FdtOperationFailedException
                    // rather than the fixed-message FdtException used by the interface accessors.
                    throw new FdtOperationFailedException(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Registers for the DTM events
        /// </summary>
        protected virtual void RegisterEvents()
        {
            try
            {
                // Each subscription has its own try with an empty catch, so a DTM without
                // NetworkData or ProcessData does not stop the remaining subscriptions or the
                // constructor.
                mDtm.NetworkData.AddressInfoChanged += new Fdt.Dtm.Network.AddressInfoChangedEventHandler(NetworkData_AddressInfoChanged);
            }
            catch
            {
            }

            // Subscribed separately from AddressInfoChanged so that a failure on one event does
            // not prevent the other.
            try
            {
                mDtm.NetworkData.NetworkDataInfoChanged += new Fdt.Dtm.Network.NetworkDataInfoChangedEventHandler(NetworkData_NetworkDataInfoChanged);
            }
            catch
            {
            }

            // If the DTM has no process-data object, the swallowed exception leaves
            // ProcessDataChanged unconnected to the DTM.
            try
            {
                mDtm.ProcessData.ProcessDataChanged += new Fdt.Dtm.IO.ProcessDataChangedEventHandler(ProcessData_ProcessDataChanged);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unregisters the events
        /// </summary>
        protected virtual void UnregisterEvents()
        {
            // Remove all the event handlers

            // INetworkData.AddressInfoChanged
            try
            {
                // A new delegate built from the same target and method compares equal to the one
                // added in RegisterEvents, so this removes that subscription.
                mDtm.NetworkData.AddressInfoChanged -= new Fdt.Dtm.Network.AddressInfoChangedEventHandler(NetworkData_AddressInfoChanged);
            }
            catch
            {
            }

            // INetworkData.NetworkDataInfoChanged
            try
            {
                // Failures are swallowed here too, so Dispose continues to the remaining
                // unsubscriptions and to clearing mDtm.
                mDtm.NetworkData.NetworkDataInfoChanged -= new Fdt.Dtm.Network.NetworkDataInfoChangedEventHandler(NetworkData_NetworkDataInfoChanged);
            }
            catch
            {
            }

            // IProcessData.ProcessDataChanged
            try
            {
                // Last unsubscription. After it returns, Dispose clears the DTM reference.
                mDtm.ProcessData.ProcessDataChanged -= new Fdt.Dtm.IO.ProcessDataChangedEventHandler(ProcessData_ProcessDataChanged);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Implements IProcessData.ProcessDataChanged
        /// </summary>
        void ProcessData_ProcessDataChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos)
        {
            // Routes through the virtual OnProcessDataChanged so that a derived proxy can
            // intercept or alter the notification before subscribers see it.
            OnProcessDataChanged(dtmSystemTag, protocolId, changedIOSignalInfos);
        }

        /// <summary>
        /// Implements INetworkData.NetworkDataInfoChanged
        /// </summary>
        void NetworkData_NetworkDataInfoChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems)
        {
            // Same routing as the process-data handler, through the virtual
            // OnNetworkDataInfoChanged.
            OnNetworkDataInfoChanged(dtmSystemTag, protocolId, changedNetworkDataItems);
        }

        /// <summary>
        /// Implements INetworkData.AddressInfoChanged
        /// </summary>
        void NetworkData_AddressInfoChanged(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedDeviceAddresses)
        {
            // Bridges the DTM's AddressInfoChanged to this proxy's own event through the
            // overridable OnAddressInfoChanged.
            OnAddressInfoChanged(dtmSystemTag, protocolId, changedDeviceAddresses);
        }
    }
}
