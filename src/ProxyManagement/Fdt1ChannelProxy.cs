using System;
using System.Collections.Generic;
using Jigfdt.Fdt100;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// FD-TDTM_CommunicationChannelProxy
    /// </summary>
    /// @~english This interface is for the communication interface with TDTM.
    /// <para> Implementation = optional
    /// <para> Since = 1.0
    /// @~japanese TDTMとの通信用インターフェースです。 
    /// <para> 実装 = 任意
    /// <para> 対応バージョン = 1.0
    public abstract class Fdt1ChannelProxy :
        ChannelProxy,
        IFdtCommunication
    {
        #region Fields
        /// @~english Event handler.
        protected IFdtCommunicationEvents mCommEvents;
        /// @~english Mediates the ordering of consecutive Send/Receive commands to a same DTM in a sequence of operations.
        protected List<FA.FATransactionRequest> mSequenceRequest;
        /// @~english True if call back is set for abort event.
        protected Boolean mAbortEventRegistered;
        /// @~english True if call back is set for connect event.
        protected Boolean mConnectEventRegistered;
        /// @~english True if call back is set for disconnect event.
        protected Boolean mDisconnectEventRegistered;
        /// @~english True if call back is set for transaction event.
        protected Boolean mTransactionEventRegistered;
        /// @~english Set_True_when_SequneceBegin_called
        protected Boolean mSequenceBegan; 
        /// @~english Set_True_when_SequneceEnd_called
        protected Boolean mSequenceEnded; 
        /// @~english UniqueIDs_for_SequneceStart_function
        protected Guid mSequenceStartId;
        /// @~english Class id of the communication events interface.
        protected static Guid CLSID_IFdtCommunicationEvents = new Guid("036D1485-387B-11D4-86E1-00E0987270B9");
        ///<summary>Counter of global invoke identifier.</summary>
        protected UInt32 mInvokeIdCounter;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        /// @~english Resource Acquisition.
        /// <param name="commChannel">Communication channel interface</param>
        /// <param name="blKey">BL key of the DTM to which the commChannel belongs</param>
        /// @~japanese リソースの取得を行います
        /// <param name="commChannel">通信チャネルのインターフェース</param>
        /// <param name="blKey">commChannel を管理するDTMのBLキー</param>
        public Fdt1ChannelProxy(object commChannel, string blKey):base(commChannel, blKey)
        {}
        #endregion Constructors

        #region Methods

        #region Public
        /// @~english Abort request.
        public abstract void Abort(string fieldbusFrame);

        /// @~english Establishes connection.
        public abstract Boolean ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame);

        /// @~english Disconnects.
        public abstract Boolean DisconnectRequest(string invokeId, string fieldbusFrame);

        /// @~english Obtains supported protocols.
        public abstract string GetSupportedProtocols();

        /// @~english Starts a transaction.
        public abstract Boolean SequenceBegin(string fieldbusFrame);

        /// @~english Ends a transaction.
        public abstract Boolean SequenceEnd(string fieldbusFrame);

        /// @~english Notifies the start of one transaction.
        public abstract Boolean SequenceStart(string fieldbusFrame);

        /// @~english Sends a request for processing transactions to DTM.
        public abstract Boolean TransactionRequest(string invokeId, string fieldbusFrame);

        /// <summary>
        /// Empty by default, so calling it on a proxy that does not override it has no effect. A
        /// subclass that keeps per-channel state, such as the sequence flags, mSequenceStartId or
        /// mSequenceRequest, can override this to reset that state.
        /// </summary>
        public virtual void ClearChannelProxy() { }
        #endregion Public
        
        #endregion Methods
    }
}
