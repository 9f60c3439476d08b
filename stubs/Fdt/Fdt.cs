// Stand-in for the FDT 2.0 .NET base types (namespace Fdt): only the members the library calls.
using System;
using System.Collections.Generic;

namespace Fdt
{
    /// <summary>
    /// List type of the FDT 2.0 interfaces.
    /// </summary>
    public class FdtList<T> : List<T>
    {
        /// <summary>
        /// Creates an empty list.
        /// </summary>
        public FdtList()
        {
        }

        /// <summary>
        /// Creates a list holding the given items.
        /// </summary>
        public FdtList(IEnumerable<T> items)
            : base(items)
        {
        }
    }

    /// <summary>
    /// Reports the progress of an asynchronous operation.
    /// </summary>
    public delegate void ProgressCallback(object progressInfo, object asyncState);

    /// <summary>
    /// Reports the progress of an asynchronous operation with an intermediate result.
    /// </summary>
    public delegate void ProgressCallback<T>(ProgressInfo<T> progressInfo, object asyncState);

    /// <summary>
    /// Progress of an asynchronous operation with its intermediate result.
    /// </summary>
    public class ProgressInfo<T>
    {
        /// <summary>
        /// Creates an empty progress info.
        /// </summary>
        public ProgressInfo()
        {
        }

        /// <summary>
        /// Creates a progress info with its percentage and intermediate result.
        /// </summary>
        public ProgressInfo(int percentComplete, T intermediateResult)
        {
            PercentComplete = percentComplete;
            IntermediateResult = intermediateResult;
        }

        /// <summary>
        /// Percentage of the operation done.
        /// </summary>
        public int PercentComplete { get; set; }

        /// <summary>
        /// Text of the progress.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Result known so far.
        /// </summary>
        public T IntermediateResult { get; set; }
    }

    /// <summary>
    /// Base of the FDT 2.0 exceptions.
    /// </summary>
    public class FdtException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public FdtException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with its message and cause.
        /// </summary>
        public FdtException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when an FDT 2.0 operation failed.
    /// </summary>
    public class FdtOperationFailedException : FdtException
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public FdtOperationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with its message and cause.
        /// </summary>
        public FdtOperationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when an FDT 2.0 operation was cancelled.
    /// </summary>
    public class FdtOperationCancelledException : FdtException
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public FdtOperationCancelledException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// How a protocol is used by a DTM or channel.
    /// </summary>
    public enum CommunicationTypes
    {
        Required,
        Supported
    }

    /// <summary>
    /// A protocol that a DTM or a channel supports.
    /// </summary>
    public class BusCategory
    {
        /// <summary>
        /// Creates an empty bus category.
        /// </summary>
        public BusCategory()
        {
        }

        /// <summary>
        /// Creates a bus category.
        /// </summary>
        public BusCategory(Guid protocolId, string protocolName, CommunicationTypes communicationType)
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
        public CommunicationTypes CommunicationType { get; set; }
    }

    /// <summary>
    /// Reference to a changed data item.
    /// </summary>
    public class IdReference
    {
        /// <summary>
        /// Creates the reference.
        /// </summary>
        public IdReference(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Id of the data item.
        /// </summary>
        public string Id { get; private set; }
    }
}
