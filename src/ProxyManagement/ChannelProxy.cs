using System;
using System.Linq;
using FA;
using Welbetor.Fa.Config.Utility;
using Logging;
using System.Threading;

namespace FA.FdtFacilitation.ProxyManagement
{   
    /// <summary>
    /// Base class for the Comm Service ChannelProxy objects
    /// </summary>
    public abstract class ChannelProxy : Proxy, IDisposable
    {
        /// <summary>
        /// Passed to Dispose(bool). The base Dispose(bool) sets it, so an override that calls base
        /// sees false on the first Dispose and true on later ones.
        /// </summary>
        private bool mIsDisposing;
        private System.Timers.Timer activeTimer;

        /// <summary>
        /// Invoked when a timeout has occured
        /// </summary>
        public Action<object> CommChannelProxyTimeout;

        /// <summary>
        /// Invoked when a DisposeMe event is raised 
        /// </summary>
        public event Action DisposeMe;


        protected string BLKey { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commChannel">Comm Channel object to be proxied</param>
        protected ChannelProxy(object commChannel, string blKey)
            : base(commChannel)
        {
            BLKey = blKey;
            this.mIsDisposing = false;

            // Determine session activity timeout interval
            int maxPRMStandbyTime;
            // The setting is in minutes, default 2880. Interval = minutes × 60,000 / 2 ms, so 2880
            // gives 86,400,000 ms (24 h). Int arithmetic overflows above 35,791 minutes. Text that
            // does not parse creates no timer, so the proxy never times out and SetActive does
            // nothing.
            if (int.TryParse(ConfigUtility.GetInstance().BLFrameServerConfigUtility.GetValueFromKey("MaxPRMStandbyTime", "2880"), out maxPRMStandbyTime))
            {                
                // Divide by 2 since the max_standby_time is 2 x session activity timeout 
                activeTimer = new System.Timers.Timer(maxPRMStandbyTime * 60 * 1000 / 2);
                activeTimer.Elapsed += new System.Timers.ElapsedEventHandler(ActiveTimerTimeout);
                // AutoReset is left true, so without activity the timeout repeats every interval
                // until Dispose stops it.
                activeTimer.Start();
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread, not on the thread that uses the proxy.
        /// </summary>
        void ActiveTimerTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            HandleActiveTimeout();
        }

        /// <summary>
        /// An override replaces the DisposeMe notification unless it calls base.
        /// </summary>
        protected virtual void HandleActiveTimeout()
        {
            Logger.LogInternalMessage(InternalLogCategory.Information, string.Format("Channel proxy has no activity for the specified time."), "ChannelProxy", "ActiveTimerTimeout()");
            if (DisposeMe != null)
            {
                DisposeMe();
            }
        }

        /// <summary>
        /// Gets the agent's unique tag
        /// </summary>
        /// <returns>Returns the agent's unique tag</returns>
        public virtual string GetChannelAgentUniqueTag()
        {
            if (mProxiedObject is ChannelAgent)
            {
                return (mProxiedObject as ChannelAgent).UniqueDeviceTag;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns if there is a connected session
        /// </summary>
        /// <returns>Returns true if there is a connected session otherwise returns false</returns>
        public bool IsConnected()
        {
            bool status = false;
            if (mProxiedObject is ChannelAgent)
            {
                status = (mProxiedObject as ChannelAgent).IsConnected;
            }
            return status;
        }        

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        #region IDisposable Members

        public void Dispose()
        {
            // Dispose(bool) runs before the timer stops, so a timeout can still fire while a
            // subclass releases its resources.
            Dispose(mIsDisposing);

            // Stop session activity timeout
            if(activeTimer != null)
            {
                activeTimer.Stop();
                activeTimer.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Performs the release of all the resources used by comm channel proxy
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            this.mIsDisposing = true;
        }

        public virtual void SendAbort()
        {
            //implemented in classes inheriting from ChannelProxy
        }
    
        /// <summary>
        /// Sets Comm Channel proxy to active to keep the session alive
        /// </summary>
        protected void SetActive()
        {
            if (activeTimer != null)
            {
                // Stop then Start restarts the full interval; this is how activity postpones the
                // timeout.
                activeTimer.Stop();
                activeTimer.Start();
            }
        }     
        
    }
}
