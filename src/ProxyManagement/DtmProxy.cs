using System;
using Fdt.Communication;
using System.Runtime.InteropServices;
using FA.CommonUtil;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Generic proxy class for the DTM
    /// </summary>
    public abstract class DtmProxy : Proxy
    {
        /// <summary>
        /// Constructs a new instance of DtmProxy
        /// Will be called only from derived objects
        /// </summary>
        /// <param name="dtm">FDT client object that will be pseudo called by the proxy</param>
        protected DtmProxy(object dtm)
            : base(dtm)
        {
        }
    }

    /// <summary>
    /// Proxy implementation for interface Fdt1.IDtm
    /// </summary>
    public class Fdt1DtmProxy : DtmProxy
    {
        #region Members

        /// <summary>
        /// Cookie for Global Interface Table
        /// </summary>
        private uint mDtmGitCookie;

        #endregion //Members

        #region Constructors

        /// <summary>
        /// Constructs a new instnace of proxy server object
        /// </summary>
        /// <param name="dtm">
        /// FDT client object that will be pseudo called by the proxy
        /// Index: Interface
        /// </param>
        public Fdt1DtmProxy(object dtm)
            : base (dtm)
        {
            // The GUID is set before registering because it is passed by ref, and the same field
            // is reused in GetDtm. If dtm does not implement IDtm, the "as" cast passes null.
            CLSID_IDtm = typeof(Jigfdt.Fdt100.IDtm).GUID;
            mDtmGitCookie = FrameCommon.Utility.GlobarInterfaceTableUtility.RegisterInterfaceInGlobal(dtm as Jigfdt.Fdt100.IDtm, ref CLSID_IDtm);
        }


        private Guid CLSID_IDtm;
        /// <summary>
        /// Gets IDtm from Global Interface Table
        /// </summary>
        public virtual Jigfdt.Fdt100.IDtm GetDtm()
        {
            // The DTM is fetched from the table by cookie on every call instead of being held
            // directly. The interface GUID must match the one used at registration.
            return FrameCommon.Utility.GlobarInterfaceTableUtility.GetInterfaceFromGlobal(mDtmGitCookie, ref CLSID_IDtm) as Jigfdt.Fdt100.IDtm;
        }

        /// <summary>
        /// Decrements reference count.
        /// </summary> 
        /// <remarks>
        /// If the reference count goes below "1" the DTM interface is revoked from the Global Interface Table.
        /// </remarks>
        public override void ReleaseReference()
        {
            // The base decrement has to run first so the check below sees the updated count.
            base.ReleaseReference();

            // The registration is revoked only once the count drops below 1. After that the cookie
            // is no longer registered, and GetDtm should not be called.
            if(mReferenceCount < 1)
                FrameCommon.Utility.GlobarInterfaceTableUtility.RevokeInterfaceFromGlobal(mDtmGitCookie);
        }

        #endregion //Constructors
    }
}
