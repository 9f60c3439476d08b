namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// Represents the Fdt1BrainChannelAgent
    /// </summary>
    internal class Fdt1BrainChannelAgent : Fdt1MultiClientChannelAgent
    {
        /// <summary>
        /// Initializes the Fdt1BrainChannelAgent
        /// </summary>
        /// <param name="uniqueDeviceTag">unique device tag from the request</param>
        /// <param name="commChannel">DTM1 comm channel</param>
        /// <param name="protocol">communication protocol</param>
        public Fdt1BrainChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol) :
            base(uniqueDeviceTag, commChannel, protocol)
        {
        }

        /// <summary>
        /// Gets the FDT disconnect response
        /// </summary>
        /// <returns>FDT disconnect response</returns>
        protected override string GenerateFdtDisconnectResponse()
        {
            // The response element carries the communicationReference as its attribute value
            // through placeholder {0}. Any literal brace added to this markup must be doubled, or
            // string.Format throws FormatException. The embedded spaces and tabs are part of the
            // emitted text.
            return string.Format("<?xml version=\"1.0\"?>\r\n" +
                                    "                                    <FDT xmlns=\"x-schema:BRAINCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">\r\n" +
                                    "                                    <DisconnectResponse communicationReference=\"{0}\">\r\n" +
                                    "                                    </DisconnectResponse>\t\t\r\n" +
                                    "                                    </FDT>", communicationReference);
        }
    }
}
