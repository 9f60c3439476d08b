using FA.CommonUtil.Utility;
using System;
using System.Linq;
using Fdt.Communication.Hart;

namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// class to manages rfp/receive the request/response from/to fdt clients for hart protocol
    /// </summary>
    internal class Fdt1HartChannelAgent : Fdt1MultiClientChannelAgent
    {
        /// <summary>
        /// Tag from the most recent connect request, or empty when that request has no fdt:tag. It
        /// is read in OnConnectResponseReceived to rewrite the tag in the response.
        /// </summary>
        private string fdtTag;

        /// <summary>
        /// Adds nothing to the base constructor. The HART behaviour lives in the connect request
        /// and connect response overrides.
        /// </summary>
        public Fdt1HartChannelAgent(string uniqueDeviceTag, object commChannel, FA.ProtocolInfo protocol)
            : base(uniqueDeviceTag, commChannel, protocol)
        {
        }

        public override bool ConnectRequest(string blKey, string invokeId, string protocolId, string fieldbusFrame)
        {
            // The connect info is registered under blKey before the base call so that
            // OnConnectResponseReceived can find the long address by the same key.
            HartDeviceConnectInfo dConnectInfo = new HartDeviceConnectInfo(blKey) { FdtConnectInvokeId = invokeId, FdtConnectRequest = fieldbusFrame };
            this.AddDeviceConnectInfo(blKey, dConnectInfo);

            //Check the connect request fieldbus frame contains anything about long address
            if (fieldbusFrame.Contains("<LongAdress")) //Note: Client sends LongAdress, HART AgentSuite sends LongAddress --> Be sensitive about request from client.
            {
                // The check is a case-sensitive substring test for the "LongAdress" spelling only.
                // A frame that spells it "<LongAddress" does not match and takes the else branch.
                Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Connect request contains long address"), CLASS_NAME, "ConnectRequest()");
                dConnectInfo.LongAddress = new HartLongAddress();
                // A missing attribute falls back to "0", so the byte becomes 0. Byte.Parse throws
                // on non-numeric text or values above 255, after the connect info was already
                // added at the line above.
                dConnectInfo.LongAddress.Address1 = Byte.Parse(this.GetTagValueFromXml(fieldbusFrame, "manufacturerId", "0"));
                dConnectInfo.LongAddress.Address2 = Byte.Parse(this.GetTagValueFromXml(fieldbusFrame, "deviceTypeId", "0"));
                dConnectInfo.LongAddress.Address3 = Byte.Parse(this.GetTagValueFromXml(fieldbusFrame, "address1", "0"));
                dConnectInfo.LongAddress.Address4 = Byte.Parse(this.GetTagValueFromXml(fieldbusFrame, "address2", "0"));
                dConnectInfo.LongAddress.Address5 = Byte.Parse(this.GetTagValueFromXml(fieldbusFrame, "address3", "0"));
            }
            else
            {
                // An explicit null tells OnConnectResponseReceived that there is no long address
                // to inject.
                dConnectInfo.LongAddress = null;
            }

            //Note in case of transfer each block via 4-20mA brack, the FDTTag will be empty. In this
            //scenario, hart agent suite will return an empty fdt tag within fdtTag attribute of DeviceInformation
            //element. In order to work in such cases, here we scan the http request and check whether it contains
            //pre figured fdt tag. subsequently, in 'OnConnectResponseReceived' method we replace the fdt tag returned
            //from agent suite with this prefigured fdt tag to communicate with the client.
            fdtTag = this.GetTagValueFromXml(fieldbusFrame, "fdt:tag", string.Empty);
            // fdtTag is stored before the base call so it is already set when the connect response
            // arrives.
            Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("FdtTag from xml: {0}", fdtTag), CLASS_NAME, "ConnectRequest()");
            // The result of the base call is not used. This override always reports the request as
            // processed.
            base.ConnectRequest(blKey, invokeId, protocolId, fieldbusFrame);
            return true;
        }

        /// <summary>
        /// Rewrites only responses that carry a communicationReference. Any other response is
        /// forwarded unchanged.
        /// </summary>
        protected override void OnConnectResponseReceived(string blkey, string invokeId, string response)
        {
            #region Handling of Serialized Transfer using via ( 0-10V/4-20mA) Brack
            // An empty communication reference skips the tag rewrite and the long-address handling
            // altogether.
            string communicationRef = this.GetTagValueFromXml(response, "communicationReference", string.Empty);
            if (!string.IsNullOrEmpty(communicationRef))
            {
                // This is the exact text to search for. It defaults to the empty-tag form, or uses
                // the tag the response actually carries.
                string fdtTagPair = "fdt:tag=\"\"";
                string responseFdtTag = this.GetTagValueFromXml(response, "fdt:tag", string.Empty);
                if (!string.IsNullOrEmpty(responseFdtTag))
                {
                    // Example: a response tag "A" gives the pair fdt:tag="A". That exact text is
                    // then replaced below.
                    fdtTagPair = String.Format("fdt:tag=\"{0}\"", responseFdtTag);
                }

                if (!string.IsNullOrEmpty(fdtTag)) //Only sent by offline parameter transfer VAT
                {
                    Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Replacing response fdtTag from:{0} -> to:{1}", 
                                                                responseFdtTag,
                                                                fdtTag), CLASS_NAME, "OnConnectResponseReceived()");
                    // Example: the response has fdt:tag="A" and the request had "B", so the client
                    // sees fdt:tag="B". String.Replace changes every identical occurrence in the
                    // response.
                    response = response.Replace(fdtTagPair, String.Format("fdt:tag=\"{0}\"", fdtTag));
                }
                else //sent by scenario except offline parameter transfer
                {
                    // When the request had no tag, a tag returned in the response is blanked. For
                    // example, fdt:tag="A" becomes fdt:tag="".
                    response = response.Replace(fdtTagPair, "fdt:tag=\"\"");
                }

                HartDeviceConnectInfo dConnectInfo = this.GetDeviceConnectInfo(blkey) as HartDeviceConnectInfo;
                if (dConnectInfo != null)
                {
                    //Check whether the connect response contains long address.
                    if (response.Contains("<LongAdress"))//If response contains long address, the request must have long address. 
                    {
                        // When the response carries the long address itself, it overrides whatever
                        // the request supplied. Byte.Parse has the same 0 default and the same
                        // overflow behaviour as in ConnectRequest.
                        Logging.Logger.LogInternalMessage(Logging.InternalLogCategory.Debug, string.Format("Connect response contains long address"), CLASS_NAME, "OnConnectResponseReceived()");
                        dConnectInfo.LongAddress = new HartLongAddress();
                        dConnectInfo.LongAddress.Address1 = Byte.Parse(this.GetTagValueFromXml(response, "manufacturerId", "0"));
                        dConnectInfo.LongAddress.Address2 = Byte.Parse(this.GetTagValueFromXml(response, "deviceTypeId", "0"));
                        dConnectInfo.LongAddress.Address3 = Byte.Parse(this.GetTagValueFromXml(response, "address1", "0"));
                        dConnectInfo.LongAddress.Address4 = Byte.Parse(this.GetTagValueFromXml(response, "address2", "0"));
                        dConnectInfo.LongAddress.Address5 = Byte.Parse(this.GetTagValueFromXml(response, "address3", "0"));
                    }
                    else
                    {
                        // If the response lacks a long address but the request had one, the
                        // request's address is inserted so the client still receives it.
                        if (dConnectInfo.LongAddress != null)
                        {
                            response = this.GenerateResponseWithLongAddress(response, dConnectInfo.LongAddress);
                        }
                    }
                }
            }
            #endregion

            // Always reached, whether or not the response was rewritten.
            base.OnConnectResponseReceived(blkey, invokeId, response);
        }

        protected override string GenerateFdtDisconnectResponse()
        {
            // Uses the communicationReference field inherited from the base agent. The verbatim
            // string doubles its quotes, and {0} is the only placeholder.
            string fdtDisconnectResponse = string.Format(@"<?xml version=""1.0""?>
                                <FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">
                                <DisconnectResponse communicationReference=""{0}"">
                                </DisconnectResponse>		
                                </FDT>", communicationReference);
            return fdtDisconnectResponse;
        }
        
        /// <summary>
        /// Add long address in the the connect response if necessary,
        /// Since HART AgentSuite does not support Long Address in ConnectResponse Frame (Only BL Client is affected since it checks long address in response)
        /// So RDD should extract the Long Address and add it to the response frame.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="longAddress"></param>
        /// <returns></returns>
        private string GenerateResponseWithLongAddress(string response, HartLongAddress longAddress)
        {
            // Returns the response unchanged when there is no address, when there is no
            // "<ShortAddress" tag, or when that tag sits at index 0.
            string newConnectResponse = response;
            if (longAddress != null)
            {
                //HART AgentSuite always put ShortAddress in the connect Response.
                int pos = response.IndexOf("<ShortAddress");
                // pos is the index of "<ShortAddress". Inserting there places the LongAddress
                // element immediately before it.
                if (pos > 0)
                {
                    //Build the Long Address field
                    string longAddTag = string.Format("<LongAddress manufacturerId=\"{0}\" deviceTypeId=\"{1}\" " +
                                                      "address1=\"{2}\" address2=\"{3}\" address3=\"{4}\"/>",
                                                        longAddress.Address1,
                                                        longAddress.Address2,
                                                        longAddress.Address3,
                                                        longAddress.Address4,
                                                        longAddress.Address5);
                    //Insert Long Address to ShortAddress (order in connectResponse: LongAddress/ShortAddress)
                    newConnectResponse = response.Insert(pos, longAddTag);
                }
            }
            return newConnectResponse;
        }
        
        //Customized structure for hart working with BL client
        protected class HartDeviceConnectInfo : DeviceConnectInfo
        {
            /// <summary>
            /// Null means no long address is known for this session.
            /// </summary>
            public HartLongAddress LongAddress { get; set; }

            public HartDeviceConnectInfo(string blKey)
                : base(blKey)
            {
                this.LongAddress = null; //no value by default
            }            
        }
    }
}
