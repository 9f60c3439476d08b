using System;
using FA;
using FA.CommonUtil;
using Fdt;
using Fdt.Communication;
using Logging;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Encapsulates an Request From / Response To method call of FDT 1.2 object
    /// Implements asynchronous call while keeping track of the AsyncResult object and State
    /// </summary>
    internal class ProxyRequestHandler
    {
        /// <summary>
        /// Track if the object is already disposed
        /// </summary>
        bool mIsDisposed;        

        /// <summary>
        /// Relays the Async Call's status information
        /// </summary>
        protected IAsyncResult mAsyncResult;

        /// <summary>
        /// BL Key of the server needed for socket notification
        /// </summary>
        protected string mBLKey;

        /// <summary>
        /// Gets the RequestId of the event
        /// </summary>
        public Guid RequestId { get; private set; }

        public Fdt1ChannelAgent Fdt1ChannelAgent { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected ProxyRequestHandler(string blKey, Fdt1ChannelAgent channelAgent)
        {
            this.mBLKey = blKey;
            this.Fdt1ChannelAgent = channelAgent;

            // Created a unique RequestId
            RequestId = Guid.NewGuid();

            mIsDisposed = false;
        }

        /// <summary>
        /// Executes the actual action
        /// </summary>
        public virtual void Execute()
        {
            // To be reimplemented in derived classes
        }

        /// <summary>
        /// Begins asynchronous call
        /// </summary>
        /// <param name="callback">Callback to invoke when asynchronous has completed</param>
        /// <param name="asyncState">Application-defined object that qualifies or contains information about an asynchronous operation</param>
        /// <returns>AsyncResult object</returns>
        public virtual IAsyncResult Begin(AsyncCallback callback, object asyncState)
        {
            // Must run before Execute, because Execute and HandleException record their outcome in
            // mAsyncResult.
            GenerateAsyncResult(callback, asyncState);

            // Process the request
            Execute();

            // Returned as soon as Execute returns. Callers use End or EndNoResult to wait for
            // completion.
            return mAsyncResult;
        }

        /// <summary>
        /// Cancels an asynchronous call
        /// </summary>
        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Ends the asynchronous call and returns no result
        /// </summary>
        public virtual void EndNoResult()
        {
            if (!mAsyncResult.IsCompleted)
            {
                // Blocks the caller until the operation signals completion.
                mAsyncResult.AsyncWaitHandle.WaitOne();
            }            

            // If an exception has occured, exception to the caller
            AsyncResult asyncResult = mAsyncResult as AsyncResult;
            // A failure recorded through HandleException is rethrown on the caller's thread.
            if (asyncResult.Exception != null)
            {
                throw asyncResult.Exception;
            }
        }      

        /// <summary>
        /// Ends the asynchronous call and returns the actual result
        /// </summary>
        /// <returns>The result of the asynchronous call</returns>
        public virtual object End()
        {            
            // Call EndNoResult()
            EndNoResult();

           // Return the result
            return (mAsyncResult as AsyncResult<object>).Result;
        }

        #region IDispoable member

        /// <summary>
        /// Public dispose method for IDisposable
        /// </summary>
        public void Dispose()
        {
            // Call the virtual dispose method with the current disposed state
            Dispose(mIsDisposed);
        }

        #endregion

        #region Internal and Protected methods

        /// <summary>
        /// Generates an AsyncResult object
        /// </summary>
        /// <param name="callback">Callback to invoke when asynchronous has completed</param>
        /// <param name="asyncState">Application-defined state object</param>
        /// <returns>AsyncResult object</returns>
        protected virtual IAsyncResult GenerateAsyncResult(AsyncCallback callback, object asyncState)
        {
            // Create the async result
            mAsyncResult = new AsyncResult<object>(RequestId, callback, asyncState);
            return mAsyncResult;
        }

        /// <summary>
        /// Dispose routine
        /// </summary>        
        protected virtual void Dispose(bool isDisposed)
        {
            // Check if disposed
            if (isDisposed)
            {
                // Dispose passes mIsDisposed, so a second call stops here.
                return;
            }

            // After this, End and EndNoResult have no result to read until Begin runs again.
            mAsyncResult = null;

            mIsDisposed = true;
        }

        /// <summary>
        /// Catches the exception and marshal to the asynchronous result
        /// </summary>
        /// <param name="ex">Exception object</param>
        protected virtual void HandleException(Exception ex)
        {
            // This default message is used only when a non-FA exception gets wrapped.
            HandleException(ex, "Operation Failed.");
        }

        /// <summary>
        /// Catches the exception and marsha to the asynchronous result with the specified exception message
        /// </summary>
        /// <param name="ex">Exception object</param>
        /// <param name="exceptionMsg">New exception message</param>
        protected virtual void HandleException(Exception ex, string exceptionMsg)
        {
            // If exception is an FA Extension exception, send it as it is to the caller
            if (ex is FAException)
            {
                (mAsyncResult as AsyncResult).HandleException(ex);
            }
            else
            {
                // If exception is not an FA Extension exception, encapsulate it in a separate FA
                // Extension exception
                (mAsyncResult as AsyncResult).HandleException(new FdtOperationFailedException(exceptionMsg, ex));
            }
        }
        
        /// <summary>
        /// Returns Guid.Empty if xml is null, the attribute is missing, or its value is not a valid
        /// GUID. Each of those cases throws inside the try block and is logged.
        /// </summary>
        public virtual Guid GetCommRefFromXml(string xml)
        {
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Information, string.Format("Function started: xml = {0}", xml), "Fdt1ChannelAgent", "GetCommRefFromXml()");            
            Guid commRef = Guid.Empty;
            
            try
            {            
                // If the attribute is absent, IndexOf returns -1 and Substring throws, which is
                // caught below.
                string buffer = xml.Substring(xml.IndexOf("communicationReference"));
                // For communicationReference="X" ..., splitting on '=' and '"' gives
                // ["communicationReference", "", "X", rest]. The limit of 4 leaves the rest of the
                // XML in the last element.
                string[] arrRef = buffer.Split(new char[] { '=', '\"' }, 4);
                // Fewer than three parts means no value follows the attribute name, so commRef
                // stays empty.
                if (arrRef != null && arrRef.GetLength(0) > 2)
                {
                    commRef = new Guid(arrRef[2]);
                }
            }   
            catch (Exception ex)
            {
                Logger.LogInternalMessage(InternalLogCategory.Error, string.Format("Event unsubscription error: {0} on {1}:{2} -- {3}", ex.GetType().Name, ex.Source, ex.TargetSite, ex.Message), "Fdt1ChannelAgent", "GetCommRefFromXml()");
            }

            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Information, string.Format("Function ended: commRef = {0}", commRef), "Fdt1ChannelAgent", "GetCommRefFromXml()");
            return commRef;
        }

        #endregion
    }
}
