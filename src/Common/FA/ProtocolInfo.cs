namespace FA
{
    /// <summary>
    /// The protocol a channel proxy is created for.
    /// </summary>
    public class ProtocolInfo
    {
        /// <summary>
        /// Id of the protocol, as GUID text.
        /// </summary>
        public string ProtocolId { get; set; }
    }
}
