using FA.CommonUtil;

namespace FA.FdtFacilitation.ProxyManagement
{
	/// <summary>
	/// Abstract class to be used as a cancellable request handler object.
	/// </summary>
	/// <remarks>
	/// This class assumes that all requests (like Connect, Close, etc.) 
	/// will be asynchronous in nature.
	/// </remarks>
	abstract class CancellableProxyRequestHandler : ProxyRequestHandler
	{
		/// <summary>
		/// Parameterized constructor.
		/// </summary>
		/// <param name="blKey">
		/// BLKey of the frame.
		/// </param>
		/// <param name="channelAgent">
		/// Channel agent.
		/// </param>
		public CancellableProxyRequestHandler(string blKey, Fdt1ChannelAgent channelAgent)
			: base(blKey, channelAgent)
		{
		}

		#region ProxyRequestHandler members
		/// <summary>
		/// Generates asynchronous result.
		/// </summary>
		/// <param name="callback">User delegate that is called when the asynchronous operation completes.</param>
		/// <param name="asyncState">User data.</param>
		protected override System.IAsyncResult GenerateAsyncResult(System.AsyncCallback callback, object asyncState)
		{
			// The result is kept in mAsyncResult so Cancel and End act on the same object handed
			// to the caller. It carries RequestId to tie it to this request.
			mAsyncResult = new CancellableAsyncResult<object>(RequestId, callback, asyncState);
			return mAsyncResult;
		}
		/// <summary>
		/// Cancels the request.
		/// </summary>
		public override void Cancel()
		{
			// The base request is cancelled before the async result itself is cancelled.
			base.Cancel();
			(mAsyncResult as CancellableAsyncResult).Cancel();
		}
		/// <summary>
		/// Indicates that an asynchronous operation has completed with a result value.
		/// </summary>
		/// <remarks>
		/// If the asynchronous operation is executing, then this call will block until 
		/// the operation is finished and the result value is available.
		/// </remarks>
		public override object End()
		{
			// This blocks until the operation finishes, so Result is read only once it has been
			// set.
			EndNoResult();
			return (mAsyncResult as CancellableAsyncResult<object>).Result;
		}
		#endregion

	}
}
