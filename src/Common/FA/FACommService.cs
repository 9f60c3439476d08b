using System;
using System.Collections.Generic;
using Fdt.Communication;

namespace FA
{
    /// <summary>
    /// Base of the frame's connect requests.
    /// </summary>
    public class FAConnectRequest : ConnectRequest
    {
    }

    /// <summary>
    /// Base of the frame's connect responses.
    /// </summary>
    public class FAConnectResponse : ConnectResponse
    {
    }

    /// <summary>
    /// Base of the frame's disconnect requests.
    /// </summary>
    public class FADisconnectRequest : DisconnectRequest
    {
        /// <summary>
        /// Tag of the device the request goes to.
        /// </summary>
        public string UniqueDeviceTag { get; set; }
    }

    /// <summary>
    /// Base of the frame's disconnect responses.
    /// </summary>
    public class FADisconnectResponse : DisconnectResponse
    {
    }

    /// <summary>
    /// Base of the frame's transaction requests.
    /// </summary>
    public class FATransactionRequest : TransactionRequest
    {
        /// <summary>
        /// Tag of the device the request goes to.
        /// </summary>
        public string UniqueDeviceTag { get; set; }
    }

    /// <summary>
    /// Base of the frame's transaction responses.
    /// </summary>
    public class FATransactionResponse : TransactionResponse
    {
    }

    /// <summary>
    /// A transaction response that carries only an error.
    /// </summary>
    public class FAErrorTransactionResponse : FATransactionResponse
    {
        /// <summary>
        /// Creates the response with its error.
        /// </summary>
        public FAErrorTransactionResponse(FACommunicationError error)
        {
            ErrorInformation = error;
        }
    }

    /// <summary>
    /// Kinds of communication errors, numbered as the FDT 2.0 ones.
    /// </summary>
    public enum FACommunicationErrors
    {
        Undefined,
        CommunicationCancelled,
        RequestTimeOut,
        CommunicationDataTypeMismatch,
        InternalError,
        InvalidCommunicationReference,
        ConnectionFailed
    }

    /// <summary>
    /// A communication error reported to the frame.
    /// </summary>
    public class FACommunicationError : CommunicationError
    {
        /// <summary>
        /// Creates an empty error.
        /// </summary>
        public FACommunicationError()
        {
        }

        /// <summary>
        /// Creates an error of a kind, for a device.
        /// </summary>
        public FACommunicationError(FACommunicationErrors error, string dtmSystemGuiLabel)
        {
            Error = (CommunicationErrors)error;
            DtmSystemGuiLabel = dtmSystemGuiLabel;
        }
    }

    /// <summary>
    /// A protocol that a channel supports, as the frame sees it.
    /// </summary>
    public class FABusCategory
    {
        /// <summary>
        /// Whether a protocol is required or supported; numbered as the FDT 2.0 one.
        /// </summary>
        public enum FACategoryType
        {
            Required,
            Supported
        }

        /// <summary>
        /// Creates an empty bus category.
        /// </summary>
        protected FABusCategory()
        {
        }

        /// <summary>
        /// Creates a bus category.
        /// </summary>
        public FABusCategory(Guid protocolId, string protocolName, FACategoryType communicationType)
        {
            ProtocolId = protocolId;
            ProtocolName = protocolName;
            CommunicationType = communicationType;
        }

        /// <summary>
        /// Id of the protocol.
        /// </summary>
        public Guid ProtocolId { get; set; }

        /// <summary>
        /// Name of the protocol.
        /// </summary>
        public string ProtocolName { get; set; }

        /// <summary>
        /// Whether the protocol is required or supported.
        /// </summary>
        public FACategoryType CommunicationType { get; protected set; }
    }

    /// <summary>
    /// Called when the frame's connection is aborted.
    /// </summary>
    public delegate void FAAbortCallback(FAAbortMessage abortMessage);

    /// <summary>
    /// Why a connection was aborted, for one DTM.
    /// </summary>
    public class FAAbortDetails
    {
        /// <summary>
        /// Creates the details.
        /// </summary>
        public FAAbortDetails(string cause, string dtmSystemGuiLabel)
        {
            Cause = cause;
            DtmSystemGuiLabel = dtmSystemGuiLabel;
        }

        /// <summary>
        /// Cause of the abort.
        /// </summary>
        public string Cause { get; private set; }

        /// <summary>
        /// Label of the DTM concerned.
        /// </summary>
        public string DtmSystemGuiLabel { get; private set; }
    }

    /// <summary>
    /// Tells the frame that its connection was aborted.
    /// </summary>
    public class FAAbortMessage : AbortMessage
    {
        /// <summary>
        /// Creates an empty message.
        /// </summary>
        public FAAbortMessage()
        {
        }

        /// <summary>
        /// Creates the message for a connection.
        /// </summary>
        public FAAbortMessage(Guid communicationReference, List<FAAbortDetails> details)
        {
            CommunicationReference = communicationReference;
            Details = details;
        }

        /// <summary>
        /// Why the connection was aborted.
        /// </summary>
        public new List<FAAbortDetails> Details { get; set; }
    }

    /// <summary>
    /// An error of the frame's communication services.
    /// </summary>
    public class FAException : Exception
    {
        /// <summary>
        /// Creates the exception with its message and cause.
        /// </summary>
        public FAException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
