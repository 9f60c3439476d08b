/*
 * Base for channel agents: each agent holds one communication channel object and its protocol for
 * a unique device tag, and inherits reference counting from ReferenceHandler. Subclasses supply
 * Abort and may override the two validation hooks. Disposal only tears down the connection-timeout
 * timer and marks the agent as disposing.
 */
using System;
using System.Threading;

using FA;
using Logging;
namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Abstract class for all derived Channel agents that agents must inherit
    /// </summary>
    abstract class ChannelAgent : ReferenceHandler, IDisposable
    {
        #region fields
        /// <summary>
        /// Not assigned in this class; Dispose(bool) disposes it and clears it.
        /// </summary>
        protected System.Threading.Timer mConnectionTimeoutTimer;

        public Action<object> AgentConnectionTimeoutElapsed;
        #endregion

        #region Properties
        public ProtocolInfo ProtocolInfo { get; internal set; }
        public bool IsConnected { get; protected set; }
        public string UniqueDeviceTag { get; internal set; }
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        protected ChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol)
        {
            mCommChannel = commChannel;
            UniqueDeviceTag = uniqueDeviceTag;
            ProtocolInfo = protocol;
            mIsDisposing = false;
        }//ChannelAgent
        #endregion

        #region Memebers
        #region protected

        protected object mCommChannel;

        /// <summary>
        /// Set to true by Dispose(bool) and never reset here; Dispose() passes its current value
        /// on.
        /// </summary>
        protected bool mIsDisposing;

        /// <summary>
        /// Empty hook for subclasses; the base class does no check.
        /// </summary>
        protected virtual void ValidateCommChannelObject()
        {

        }//ValidateCommChannelObject

        protected virtual void ValidateConnection()
        {

        }//ValidateConnection
        #endregion

        #region IDisposable implementation
        protected virtual void Dispose(bool isDisposing)
        {
            mIsDisposing = true;

            if (mConnectionTimeoutTimer != null)
            {
                mConnectionTimeoutTimer.Dispose();
            }

            // Clearing the field makes a later Dispose skip the timer instead of disposing it a
            // second time.
            mConnectionTimeoutTimer = null;

        }//Dispose

        public void Dispose()
        {
            Dispose(mIsDisposing);
        }//Dispose
        #endregion

        #region Virtual member functions
        public abstract void Abort(string blkey,bool dontSendRequest = false);

        #endregion
        #endregion
    }//ChannelAgent
}
