using System;

namespace FA
{
    /// <summary>
    /// Protocols of an FDT 1.2 channel, carried as the FDT 1.2 DTMProtocols document.
    /// </summary>
    public class FAFdtPassThroughBusCategory : FABusCategory
    {
        /// <summary>
        /// Creates the bus category from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughBusCategory(string busCategory)
        {
            BusCategory = busCategory;
        }

        /// <summary>
        /// The FDT 1.2 DTMProtocols document.
        /// </summary>
        public string BusCategory { get; private set; }
    }

    /// <summary>
    /// An FDT 1.2 ConnectRequest document carried as a frame request.
    /// </summary>
    public class FAFdtPassThroughConnectRequest : FAConnectRequest
    {
        /// <summary>
        /// Creates an empty request.
        /// </summary>
        public FAFdtPassThroughConnectRequest()
        {
        }

        /// <summary>
        /// Creates the request from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughConnectRequest(Guid protocolId, Guid dtmSystemTag, string fieldbusFrame, string parameters = "")
        {
            ProtocolId = protocolId;
            DtmSystemTag = dtmSystemTag;
            FieldbusFrame = fieldbusFrame;
            Parameters = parameters;
        }

        /// <summary>
        /// The FDT 1.2 ConnectRequest document.
        /// </summary>
        public string FieldbusFrame { get; set; }

        /// <summary>
        /// Connection parameters of the DTM.
        /// </summary>
        public string Parameters { get; set; }
    }

    /// <summary>
    /// An FDT 1.2 ConnectResponse document carried as a frame response.
    /// </summary>
    public class FAFdtPassThroughConnectResponse : FAConnectResponse
    {
        /// <summary>
        /// Creates the response from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughConnectResponse(string response)
        {
            Response = response;
        }

        /// <summary>
        /// The FDT 1.2 ConnectResponse document.
        /// </summary>
        public string Response { get; private set; }
    }

    /// <summary>
    /// An FDT 1.2 DisconnectRequest document carried as a frame request.
    /// </summary>
    public class FAFdtPassThroughDisconnectRequest : FADisconnectRequest
    {
        /// <summary>
        /// Creates an empty request.
        /// </summary>
        public FAFdtPassThroughDisconnectRequest()
        {
        }

        /// <summary>
        /// Creates the request from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughDisconnectRequest(string fieldbusFrame)
        {
            FieldbusFrame = fieldbusFrame;
        }

        /// <summary>
        /// The FDT 1.2 DisconnectRequest document.
        /// </summary>
        public string FieldbusFrame { get; set; }
    }

    /// <summary>
    /// An FDT 1.2 DisconnectResponse document carried as a frame response.
    /// </summary>
    public class FAFdtPassThroughDisconnectResponse : FADisconnectResponse
    {
        /// <summary>
        /// Creates the response from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughDisconnectResponse(string response)
        {
            Response = response;
        }

        /// <summary>
        /// The FDT 1.2 DisconnectResponse document.
        /// </summary>
        public string Response { get; private set; }
    }

    /// <summary>
    /// An FDT 1.2 TransactionRequest document carried as a frame request.
    /// </summary>
    public class FAFdtPassThroughTransactionRequest : FATransactionRequest
    {
        /// <summary>
        /// Creates the request from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughTransactionRequest(string fieldbusFrame, string id)
        {
            FieldbusFrame = fieldbusFrame;
            Id = id;
        }

        /// <summary>
        /// The FDT 1.2 TransactionRequest document.
        /// </summary>
        public string FieldbusFrame { get; private set; }
    }

    /// <summary>
    /// An FDT 1.2 TransactionResponse document carried as a frame response.
    /// </summary>
    public class FAFdtPassThroughTransactionResponse : FATransactionResponse
    {
        /// <summary>
        /// Creates an empty response.
        /// </summary>
        public FAFdtPassThroughTransactionResponse()
        {
        }

        /// <summary>
        /// Creates the response from the FDT 1.2 document.
        /// </summary>
        public FAFdtPassThroughTransactionResponse(string response, string id)
        {
            Response = response;
            Id = id;
        }

        /// <summary>
        /// The FDT 1.2 TransactionResponse document.
        /// </summary>
        public string Response { get; private set; }
    }
}
