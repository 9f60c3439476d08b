/*
 * Specializes the shared multi-session channel agent for Modbus. It supplies the disconnect reply
 * the base class sends to a session when other sessions still keep the device connection open.
 */
using System;

using ProtocolInfo = FA.ProtocolInfo;

namespace FA.FdtFacilitation.ProxyManagement
{
    class Fdt1ModbusChannelAgent : Fdt1MultiClientChannelAgent
    {
        public Fdt1ModbusChannelAgent(string uniqueDeviceTag, object commChannel, ProtocolInfo protocol)
            : base(uniqueDeviceTag, commChannel,protocol)
        { }

        protected override string GenerateFdtDisconnectResponse()
        {
            // The reply is built locally in the Modbus communication schema and echoes the agent's
            // current communicationReference.
            return String.Format(@"<?xml version=""1.0""?>
                                    <FDT xmlns=""x-schema:FDTModbusCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">
                                    <DisconnectResponse communicationReference=""{0}"">
                                    </DisconnectResponse>		
                                    </FDT>", communicationReference);
        }
    }
}
