/*
 * Keeps the bus address, and for DPV1 also the api value, from a connect response that carries a
 * communication reference. These values are used to build a substitute disconnect response for the
 * FDT client. protocolId is compared case-insensitively with the two protocol constants to pick
 * the DPV0 or DPV1 frame. Both stored values go back to empty when a disconnect response arrives
 * or communication is aborted. Until a connect response has been handled, the generated frame
 * holds empty attributes.
 */
using FA.CommonUtil.Utility;
using System;
using System.Linq;


namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// class to manages rfp/receive the request/response from/to fdt clients for profibus protocol
    /// </summary>
    internal class Fdt1ProfibusChannelAgent : Fdt1MultiClientChannelAgent
    {
        /// <summary>
        /// Compared with protocolId, ignoring case. Only these two identifiers select a
        /// disconnect-response frame.
        /// </summary>
        private const string PROFIBUS_DPV0 = "036D1497-387B-11D4-86E1-00E0987270B9";
        private const string PROFIBUS_DPV1 = "036D1499-387B-11D4-86E1-00E0987270B9";
        /// <summary>
        /// Read from the busAddress attribute of a connect response with a communication reference.
        /// It is cleared after disconnect or abort.
        /// </summary>
        private string mBusAddress = string.Empty;
        /// <summary>
        /// Filled only for DPV1 connections, from the api attribute.
        /// </summary>
        private string mApi = string.Empty;
      
        public Fdt1ProfibusChannelAgent(string uniqueDeviceTag, object commChannel, FA.ProtocolInfo protocol)
             : base(uniqueDeviceTag, commChannel, protocol)
        {
        }

        /// <summary>
        /// generate fake response to inform the fdt client that communication will be abort.
        /// </summary>
        /// <returns></returns>
        protected override string GenerateFdtDisconnectResponse()
        {
            // Stays empty for any protocolId matching neither constant, so other protocols get an
            // empty string.
            string fdtDisconnectResponse = string.Empty;
            if (protocolId.Equals(Fdt1ProfibusChannelAgent.PROFIBUS_DPV0, StringComparison.InvariantCultureIgnoreCase))
            {
                // Doubled quotes in the verbatim string become literal quotes, and the indentation
                // becomes part of the XML text. Example: bus address "5" and reference "7" give
                // busAddress="5" communicationReference="7".
                fdtDisconnectResponse = string.Format(@"<?xml version=""1.0""?>
                                                <FDT xmlns=""x-schema:FDTProfibusDPV0CommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">
                                                <DisconnectResponse busAddress=""{0}"" communicationReference=""{1}"">
                                                </DisconnectResponse>		
                                                </FDT>", this.mBusAddress, communicationReference);
            }
            else if (protocolId.Equals(Fdt1ProfibusChannelAgent.PROFIBUS_DPV1, StringComparison.InvariantCultureIgnoreCase))
            {
                // The DPV1 frame adds the api attribute, formatted first, ahead of the bus address
                // and the reference.
                fdtDisconnectResponse = string.Format(@"<?xml version=""1.0""?>
                                                <FDT xmlns=""x-schema:FDTProfibusDPV1CommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">
                                                <DisconnectResponse api=""{0}"" busAddress=""{1}"" communicationReference=""{2}"">
                                                </DisconnectResponse>		
                                                </FDT>", this.mApi, this.mBusAddress, communicationReference);
            }
            return fdtDisconnectResponse;
        }

        protected override void OnConnectResponseReceived(string blKey, string invokeId, string response)
        {
            //DPV0 and DPV1 will have communicationReference.
            base.OnConnectResponseReceived(blKey, invokeId, response);

            // communicationReference is read after the base call returns. When it is empty, the
            // stored values are left unchanged.
            if (!String.IsNullOrEmpty(communicationReference))
            {
                this.mBusAddress = GetTagValueFromXml(response, "busAddress", string.Empty);
                if (protocolId.Equals(Fdt1ProfibusChannelAgent.PROFIBUS_DPV1, StringComparison.InvariantCultureIgnoreCase))
                {
                    // For DPV0, mApi is not touched here.
                    this.mApi = GetTagValueFromXml(response, "api", String.Empty);
                }
            }
        }

        protected override void OnDisconnectResponseReceived(string blkey, string invokeId, string response)
        {
            //DPV0 and DPV1 will always have communicationReference.
            base.OnDisconnectResponseReceived(blkey, invokeId, response);

            // Cleared after the base has handled the disconnect, so a later generated disconnect
            // frame has empty attributes until the next connect response.
            this.mBusAddress = String.Empty;
            if (protocolId.Equals(Fdt1ProfibusChannelAgent.PROFIBUS_DPV1, StringComparison.InvariantCultureIgnoreCase))
            {
                this.mApi = string.Empty;
            }
        }

        protected override void OnCommunicationAborted(string communicationReference)
        {
            base.OnCommunicationAborted(communicationReference);

            // An abort resets the same state as a disconnect response.
            this.mBusAddress = String.Empty;
            if (protocolId.Equals(Fdt1ProfibusChannelAgent.PROFIBUS_DPV1, StringComparison.InvariantCultureIgnoreCase))
            {
                this.mApi = string.Empty;
            }
        }        
    }
}
