using System.Threading;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// A proxy created by the facilitator.
    /// </summary>
    public interface IProxy
    {
    }

    /// <summary>
    /// Kinds of DTM and channel proxies.
    /// </summary>
    public enum ProxyMode
    {
        Fdt1_00_04,
        Fdt2_00_00ds1,
        Fdt1ToFdt1,
        Fdt1ToRSCFrameProxy,
        Fdt2ToFdt2,
        Fdt2ToFdt1,
        FAToFdt1Frame,
        FAToFdt2Frame,
        FAToRSCFrame
    }

    /// <summary>
    /// Counts the users of a proxy or agent.
    /// </summary>
    public abstract class ReferenceHandler
    {
        /// <summary>
        /// Number of users.
        /// </summary>
        protected int mReferenceCount;

        /// <summary>
        /// Adds a user.
        /// </summary>
        public void AddReference()
        {
            Interlocked.Increment(ref mReferenceCount);
        }

        /// <summary>
        /// Removes a user.
        /// </summary>
        public virtual void ReleaseReference()
        {
            Interlocked.Decrement(ref mReferenceCount);
        }

        /// <summary>
        /// Tells whether no user is left.
        /// </summary>
        public bool CanRelease()
        {
            return mReferenceCount < 1;
        }
    }
}
