/*
 * Translates communication objects between the FA types and the FDT library types. Connect,
 * disconnect and transaction requests go from FA to FDT, while responses, communication errors and
 * bus categories go from FDT to FA. Each converter checks its input's runtime type against a fixed
 * chain of Hart, FFH1, Dpv1 and ISA100 types, copies fields into a newly built object, and returns
 * null when no branch matches. Pass-through traffic is XML, which the shared mTransformer turns
 * into FDT requests and renders back into text. Only GetTransformer fills that field, so it or a
 * pass-through connect conversion must come before any other pass-through call on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt;
using Fdt.Communication.Hart;
using Fdt.Transformers;
using ConnectRequest = Fdt.Communication.ConnectRequest;
using ConnectResponse = Fdt.Communication.ConnectResponse;
using DisconnectRequest = Fdt.Communication.DisconnectRequest;
using DisconnectResponse = Fdt.Communication.DisconnectResponse;
using Logging;
using Lannovex.Fdt.Communication.FFH1;
using Lannovex.Fdt.Datatypes.FFH1;
using FA.CommonUtil.Utility;
using Fdt.Communication.Profibus;
using Fdt.Dtm.Network.Profibus;
using Lannovex.Fdt.Communication.ISA100;
using Lannovex.Fdt.Datatypes.ISA100;
using FA.FdtFacilitation.ProxyManagement;
namespace FA.FdtFacilitation.ProxyManagement
{
    /// <summary>
    /// This helper class converts differt types of COmmunication services
    /// </summary>
    public class CommServiceTypeConversionHelper
    {
        /// <summary>
        /// Schema transformer used by every pass-through branch. It builds FDT requests from XML
        /// frames and renders FDT responses and errors back to XML. It starts null and is assigned
        /// only in GetTransformer. ConvertConnectRequestToFdt calls GetTransformer only while this
        /// field is still null. So the first pass-through protocol ID converted by an instance
        /// decides the transformer, until GetTransformer is called again directly. The disconnect,
        /// transaction and response converters never look it up themselves; they read whatever is
        /// cached here.
        /// </summary>
        private FdtCommunicationSchemaTransformer mTransformer;
        /// <summary>
        /// Property for FDT transformer, this is used to create port level transaction communication request and responses
        /// </summary>
        public FdtCommunicationSchemaTransformer Transformer { get { return mTransformer; } }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CommServiceTypeConversionHelper()
        {
            
        }

        /// <summary>
        /// This method converts the FA ConnectRequest to FDT ConnectRequest
        /// </summary>
        /// <param name="FAConnectRequest">FA connect request to be converted</param>
        /// <returns></returns>
        public ConnectRequest ConvertConnectRequestToFdt(FA.FAConnectRequest FAConnectRequest)
        {
            // Stays null when no branch below matches. That covers a null argument, because an
            // `is` test is false for null, any FA request type not listed, and a pass-through
            // request for which no transformer could be obtained. Callers receive that null and
            // must check for it.
            ConnectRequest connectRequest = null;
            // Each branch uses `is`, which also matches derived types, and the chain is tested in
            // order. A class deriving from one of these FA request types is converted by the first
            // branch it satisfies, using only the fields of that base type.
            if (FAConnectRequest is FA.FAHartConnectRequest)
            {
                FA.FAHartConnectRequest hartFAConnectRequest = FAConnectRequest as FA.FAHartConnectRequest;
                // A null Address on the FA request is not an error. The FDT Hart request is then
                // built with a null device address, and only the nested parts that are present get
                // rebuilt below.
                Fdt.Dtm.Network.Hart.HartDeviceAddress hartDeviceAddress = null;
                if (hartFAConnectRequest.Address != null)
                {
                    Fdt.Communication.Hart.HartLongAddress hartLongAddress = null;
                    // The five long-address parts are copied in position, Address1 to Address1 and
                    // so on. A missing LongAddress leaves hartLongAddress null inside an otherwise
                    // complete device address.
                    if (hartFAConnectRequest.Address.LongAddress != null)
                    {
                        hartLongAddress = new Fdt.Communication.Hart.HartLongAddress(
                            hartFAConnectRequest.Address.LongAddress.Address1, 
                            hartFAConnectRequest.Address.LongAddress.Address2, 
                            hartFAConnectRequest.Address.LongAddress.Address3, 
                            hartFAConnectRequest.Address.LongAddress.Address4, 
                            hartFAConnectRequest.Address.LongAddress.Address5);
                    }
                    // P2P is the fallback value. The switch overwrites it only for the four modes
                    // it names. An FA P2P value has no case of its own, so it reaches the default
                    // arm and keeps P2P, and so does any unnamed numeric value cast into the FA
                    // enum.
                    Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection addressingModeSelection = Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection.P2P;
                    // Modes are mapped by name through explicit cases rather than by a numeric
                    // cast, so the FA and FDT enums may number their members differently. The
                    // response direction in ConvertConnectResponseToCS uses Enum.ToObject instead,
                    // which matches members by number.
                    switch (hartFAConnectRequest.Address.AddressingMode)
                    {
                        case FA.FAHartDeviceAddress.FAAddressingModeSelection.BURST_MODE:
                            addressingModeSelection = Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection.BURST_MODE;
                            break;
                        case FA.FAHartDeviceAddress.FAAddressingModeSelection.STANDARD:
                            addressingModeSelection = Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection.STANDARD;
                            break;
                        case FA.FAHartDeviceAddress.FAAddressingModeSelection.HALF_PRIMARY:
                            addressingModeSelection = Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection.HALF_PRIMARY;
                            break;
                        case FA.FAHartDeviceAddress.FAAddressingModeSelection.HALF_SECONDARY:
                            addressingModeSelection = Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection.HALF_SECONDARY;
                            break;
                        default:
                            break;
                    }
                    // Short address, short tag and long tag pass through unchanged. Only the
                    // addressing mode and the long address are rebuilt as FDT types before this
                    // constructor call.
                    hartDeviceAddress = new Fdt.Dtm.Network.Hart.HartDeviceAddress(
                        hartFAConnectRequest.Address.ShortAddress, 
                        hartFAConnectRequest.Address.ShortTag, 
                        hartFAConnectRequest.Address.LongTag, 
                        addressingModeSelection, 
                        hartLongAddress);
                }
                // BusProtocolId, DtmSystemTag and the rebuilt device address go through the
                // constructor. PreambleCount and PrimaryMaster are set by the object initializer,
                // which runs after the constructor has finished.
                connectRequest = new HartConnectRequest(
                    hartFAConnectRequest.BusProtocolId, 
                    hartFAConnectRequest.DtmSystemTag, 
                    hartDeviceAddress)
                {
                    PreambleCount = hartFAConnectRequest.PreambleCount,
                    PrimaryMaster = hartFAConnectRequest.PrimaryMaster
                };
            }
            else if (FAConnectRequest is FA.FAFFH1ConnectRequest)
            {
                FA.FAFFH1ConnectRequest ffh1ConnectRequest = FAConnectRequest as FA.FAFFH1ConnectRequest;

                // An FFH1 connect carries only the DTM system tag and the node ID. No address
                // structure is converted for this protocol, and both values are assigned through
                // setters on a parameterless instance.
                FFH1ConnectRequest ffh1ConnectReq = new FFH1ConnectRequest();
                ffh1ConnectReq.DtmSystemTag = ffh1ConnectRequest.DtmSystemTag;
                ffh1ConnectReq.NodeId = ffh1ConnectRequest.NodeId;
                connectRequest = ffh1ConnectReq;
            }
            else if (FAConnectRequest is FA.FADpv1ConnectRequest)
            {
                FA.FADpv1ConnectRequest dpv1FAConnectRequest = FAConnectRequest as FA.FADpv1ConnectRequest;

                // Each optional Dpv1 part below is built only when its FA counterpart is non-null.
                // An absent part reaches the FDT request as null, never as an empty object.
                Fdt.Dtm.Network.Profibus.ProfibusDeviceAddress destBusAddress = null;
                if(dpv1FAConnectRequest.BusAddress != null)
                {
                    // The bus address value goes to the constructor. IsReadable and IsWritable are
                    // applied afterwards by the initializer.
                    destBusAddress = new ProfibusDeviceAddress(dpv1FAConnectRequest.BusAddress.BusAddress) 
                    { 
                        IsReadable = dpv1FAConnectRequest.BusAddress.IsReadable, 
                        IsWritable = dpv1FAConnectRequest.BusAddress.IsWritable 
                    };
                }
                
                Fdt.Dtm.Network.Profibus.ProfibusNetworkAddress destNetworkAddress = null;
                if(dpv1FAConnectRequest.DestNetworkAddress != null)
                {
                    // Api, Scl and NetworkMacAddress are passed in that order for the destination.
                    // The source network address below uses the same three-argument form.
                    destNetworkAddress = new ProfibusNetworkAddress(dpv1FAConnectRequest.DestNetworkAddress.Api, 
                        dpv1FAConnectRequest.DestNetworkAddress.Scl, 
                        dpv1FAConnectRequest.DestNetworkAddress.NetworkMacAddress);
                }
                
                // Null stays null, but an empty FA list becomes an empty FdtList, so the FDT
                // request can still tell "no list" from "no entries".
                Fdt.FdtList<Fdt.Dtm.Network.Profibus.ProfibusSlaveAddress> redundantAddressList = null;
                if(dpv1FAConnectRequest.RedundantAddresses != null)
                {
                    redundantAddressList = new Fdt.FdtList<ProfibusSlaveAddress>();
                    // Entries are appended in enumeration order, so the redundant addresses keep
                    // their order. Each one keeps only its BusAddress.
                    foreach (FAProfibusSlaveAddress redundantAddres in dpv1FAConnectRequest.RedundantAddresses)
                    {
                        redundantAddressList.Add(new ProfibusSlaveAddress(redundantAddres.BusAddress));
                    }
                }
                
                Fdt.Dtm.Network.Profibus.ProfibusNetworkAddress srcNetworkAddress = null;
                if(dpv1FAConnectRequest.SrcNetworkAddress != null)
                {
                    srcNetworkAddress = new ProfibusNetworkAddress(dpv1FAConnectRequest.SrcNetworkAddress.Api,
                        dpv1FAConnectRequest.SrcNetworkAddress.Scl,
                        dpv1FAConnectRequest.SrcNetworkAddress.NetworkMacAddress);
                }
                
                // DtmSystemTag, Api and the destination bus address go to the constructor. The two
                // network addresses and the redundant list are assigned afterwards, and each of
                // them may be null when the FA request lacked it.
                connectRequest = new Fdt.Communication.Profibus.Dpv1ConnectRequest(dpv1FAConnectRequest.DtmSystemTag, 
                    dpv1FAConnectRequest.Api, destBusAddress)
                {
                    DestNetworkAddress = destNetworkAddress,
                    RedundantAddresses = redundantAddressList,
                    SrcNetworkAddress = srcNetworkAddress
                };
            }
            else if (FAConnectRequest is FA.FAISA100ConnectRequest)
            {
                FA.FAISA100ConnectRequest isa100FAConnectRequest = FAConnectRequest as FA.FAISA100ConnectRequest;

                // ISA100 connect is a straight copy of six values into setters. The FA property
                // DeviceId feeds the FDT property spelled DeviceID.
                ISA100ConnectRequest ISA100connectRequest = new ISA100ConnectRequest();
                ISA100connectRequest.Address = isa100FAConnectRequest.Address;
                ISA100connectRequest.Burst = isa100FAConnectRequest.Burst;
                ISA100connectRequest.DeviceID = isa100FAConnectRequest.DeviceId;
                ISA100connectRequest.DtmSystemTag = isa100FAConnectRequest.DtmSystemTag;
                ISA100connectRequest.NodeId = isa100FAConnectRequest.NodeId;
                ISA100connectRequest.Tag = isa100FAConnectRequest.Tag;
                connectRequest = ISA100connectRequest;
            }
            else if (FAConnectRequest is FAFdtPassThroughConnectRequest)
            {
                // Pass-through connect requests carry an XML frame instead of typed fields. This
                // is the only place in the class that triggers a transformer lookup on its own.
                FAFdtPassThroughConnectRequest connectReq = FAConnectRequest as FAFdtPassThroughConnectRequest;
                //getting transformer instance based on protocol Id
                if (mTransformer == null)
                {
                    // Reached only while no transformer is cached, so a later pass-through request
                    // with a different ProtocolId reuses the first transformer. The return value
                    // is ignored because GetTransformer also stores its result in mTransformer,
                    // which is checked next.
                    GetTransformer(connectReq.ProtocolId);
                }
                // If the lookup produced nothing, this branch leaves connectRequest null and the
                // method returns null for a pass-through request.
                if (mTransformer != null)
                {
                    // Generate Dtm system tag
                    string dtmSystemTag = connectReq.DtmSystemTag.ToString().ToLower();
                    // The transformer expects a list of protocol IDs, and this builds a one-entry
                    // list holding the request's own ProtocolId. The system tag computed just
                    // above is the tag's text form in lower case; for example, text "AB12" is
                    // passed as "ab12".
                    List<Guid> protocolIds = new List<Guid>();
                    protocolIds.Add(connectReq.ProtocolId);
                    // The transformer builds the whole FDT request from the XML FieldbusFrame and
                    // Parameters. Besides those, only the lowered tag and the protocol list are
                    // passed in; the request's remaining members are not read here.
                    connectRequest = mTransformer.CreateConnectRequestFromXml(connectReq.FieldbusFrame, connectReq.Parameters, dtmSystemTag, protocolIds);
                }
            }
            return connectRequest;
        }

        /// <summary>
        /// This method converts the FA DisconnectRequest to FDT DisconnectRequest
        /// </summary>
        /// <param name="FADisconnectRequest">FA DisconnectRequest to be converted</param>
        /// <returns></returns>
        public DisconnectRequest ConvertDisconnectRequestToFdt(FA.FADisconnectRequest FADisconnectRequest)
        {
            // Returns null for a null argument, an unmatched type, or a pass-through request while
            // mTransformer is null. Unlike the connect path, this method never calls
            // GetTransformer, so a pass-through disconnect depends on an earlier connect
            // conversion or a direct GetTransformer call.
            DisconnectRequest disconnectRequest = null;
            if (FADisconnectRequest is FA.FAHartDisconnectRequest)
            {
                FA.FAHartDisconnectRequest hartFADisconnectRequest = FADisconnectRequest as FA.FAHartDisconnectRequest;
                // Only the communication reference and the abort flag carry over for Hart. The
                // reference goes through the constructor, and the flag is set in the initializer.
                disconnectRequest = new HartDisconnectRequest(hartFADisconnectRequest.CommunicationReference)
                {
                    AbortPendingTransactions = hartFADisconnectRequest.AbortPendingTransactions,
                };
            }
            else if (FADisconnectRequest is FA.FAFFH1DisconnectRequest)
            {
                FA.FAFFH1DisconnectRequest ffh1FADisconnectRequest = FADisconnectRequest as FA.FAFFH1DisconnectRequest;
                // The FFH1 disconnect type is built with its parameterless constructor. The abort
                // flag, communication reference and node ID are then set through setters.
                FFH1DisconnectRequest ffh1DisconnectReq = new FFH1DisconnectRequest();
                ffh1DisconnectReq.AbortPendingTransactions = ffh1FADisconnectRequest.AbortPendingTransactions;
                ffh1DisconnectReq.CommunicationReference = ffh1FADisconnectRequest.CommunicationReference;
                ffh1DisconnectReq.NodeId = ffh1FADisconnectRequest.NodeId;
                disconnectRequest = ffh1DisconnectReq;
            }
            else if (FADisconnectRequest is FA.FADpv1DisconnectRequest)
            {
                FA.FADpv1DisconnectRequest Dpv1FADisconnectRequest = FADisconnectRequest as FA.FADpv1DisconnectRequest;
                // Carries the same two values as the Hart case, with the reference passed to the
                // Dpv1DisconnectRequest constructor.
                disconnectRequest = new Dpv1DisconnectRequest(Dpv1FADisconnectRequest.CommunicationReference)
                {
                    AbortPendingTransactions = Dpv1FADisconnectRequest.AbortPendingTransactions
                };
            }
            else if (FADisconnectRequest is FA.FAISA100DisconnectRequest)
            {
                FA.FAISA100DisconnectRequest isa100FADisconnectRequest = FADisconnectRequest as FA.FAISA100DisconnectRequest;

                // ISA100 takes the reference in its constructor and then receives the abort flag
                // and node ID, so it carries one more value than the Hart and Dpv1 disconnects.
                ISA100DisconnectRequest ISA100DisconnectReq = new ISA100DisconnectRequest(isa100FADisconnectRequest.CommunicationReference);
                ISA100DisconnectReq.AbortPendingTransactions = isa100FADisconnectRequest.AbortPendingTransactions;
                ISA100DisconnectReq.NodeId = isa100FADisconnectRequest.NodeId;
                disconnectRequest = ISA100DisconnectReq;
            }
            else if (FADisconnectRequest is FAFdtPassThroughDisconnectRequest)
            {
                FAFdtPassThroughDisconnectRequest disconnectReq = FADisconnectRequest as FAFdtPassThroughDisconnectRequest;
                // With no transformer, the whole pass-through branch is skipped and the method
                // returns null, including for abort frames, even though the abort path itself does
                // not call the transformer.
                if (mTransformer != null)
                {
                    // A plain substring test on the raw XML text, which is case-sensitive and
                    // needs the trailing space. A frame containing "Abort " anywhere takes the
                    // abort path. A frame with only "abort " or "Abort>" does not, and goes to the
                    // transformer instead.
                    if (disconnectReq.FieldbusFrame.Contains("Abort "))
                    {
                        // Initialized before the try block so that a frame whose reference cannot
                        // be extracted still produces a request. The empty catch swallows any
                        // exception thrown during extraction, including a FormatException from the
                        // Guid constructor on malformed text. In that case the request carries
                        // this initial value.
                        Guid communicationReference = Guid.Empty;
                        try
                        {
                            //Extracting the communication reference from the result node
                            communicationReference = new Guid(StringUtility.GetCommunicationReferenceFromXml(disconnectReq.FieldbusFrame));
                        }
                        catch { }
                        //building manually abort request from FA library for that protocol
                        FFH1DisconnectRequest ffh1DisconnectRequest = new FFH1DisconnectRequest();
                        // The abort request is built here as an FFH1DisconnectRequest for any
                        // pass-through session, whatever its protocol, rather than by the
                        // transformer. Only the reference and the abort flag are set, and NodeId
                        // keeps its default.
                        ffh1DisconnectRequest.CommunicationReference = communicationReference;
                        // Forced to true, so this path always asks for pending transactions to be
                        // aborted.
                        ffh1DisconnectRequest.AbortPendingTransactions = true;
                        disconnectRequest = ffh1DisconnectRequest;
                    }
                    else
                        disconnectRequest = mTransformer.CreateDisconnectRequestFromXml(disconnectReq.FieldbusFrame);
                }
                
            }
            return disconnectRequest;
        }

        /// <summary>
        /// This method converts the FA transactionRequest to FDT TransactionRequest
        /// </summary>
        /// <param name="item">FA TransactionRequest to be converted</param>
        /// <returns></returns>
        public Fdt.Communication.TransactionRequest ConvertTransactionRequestToFdt(FA.FATransactionRequest item)
        {
            // Like the other converters, this returns null for a null argument, an unmatched type,
            // or a pass-through item while no transformer is cached.
            Fdt.Communication.TransactionRequest transactionRequest = null;

            if (item is FA.FAHartTransactionRequest)
            {
                FA.FAHartTransactionRequest hartFATransactionRequest = item as FA.FAHartTransactionRequest;
                // CommandNumber is narrowed to a byte by an explicit cast before it reaches the
                // HartTransactionRequest constructor. CommunicationData and Id are then assigned
                // on the new request.
                Fdt.Communication.Hart.HartTransactionRequest hartTransactionReq = new Fdt.Communication.Hart.HartTransactionRequest((byte)hartFATransactionRequest.CommandNumber);
                hartTransactionReq.CommunicationData = hartFATransactionRequest.CommunicationData;
                hartTransactionReq.Id = hartFATransactionRequest.Id;
                
                transactionRequest = hartTransactionReq;
            }
            else if (item is FA.FAFFH1SmIdentifyRequest)
            {
                FA.FAFFH1SmIdentifyRequest ffh1SmIdentifyReq = item as FA.FAFFH1SmIdentifyRequest;
                // The optional data-link address is rebuilt only when present. Its three parts,
                // FFNodeId, LinkId and Selector, are copied one to one; otherwise the FDT request
                // gets a null address.
                FFH1DeviceAddress deviceAddress = null;
                if (ffh1SmIdentifyReq.DataLinkAddress != null)
                {
                    deviceAddress = new FFH1DeviceAddress()
                    {
                        FFNodeId = ffh1SmIdentifyReq.DataLinkAddress.FFNodeId,
                        LinkId = ffh1SmIdentifyReq.DataLinkAddress.LinkId,
                        Selector = ffh1SmIdentifyReq.DataLinkAddress.Selector,
                    };
                }

                // The SmIdentify request takes the rebuilt address plus the Id and NodeId, all
                // through setters.
                FFH1SmIdentifyRequest ffh1SmIdentifyRequest = new FFH1SmIdentifyRequest();
                ffh1SmIdentifyRequest.DataLinkAddress = deviceAddress;
                ffh1SmIdentifyRequest.Id = ffh1SmIdentifyReq.Id;
                ffh1SmIdentifyRequest.NodeId = ffh1SmIdentifyReq.NodeId;
                transactionRequest = ffh1SmIdentifyRequest;
            }
            else if (item is FA.FAFFH1FmsInitiateRequest)
            {
                FA.FAFFH1FmsInitiateRequest ffh1FmsInitiateReq = item as FA.FAFFH1FmsInitiateRequest;

                // The same optional data-link address rebuild as in the SmIdentify branch, kept as
                // a separate local inside this branch.
                FFH1DeviceAddress deviceAddress = null;
                if (ffh1FmsInitiateReq.DataLinkAddress != null)
                {
                    deviceAddress = new FFH1DeviceAddress()
                    {
                        FFNodeId = ffh1FmsInitiateReq.DataLinkAddress.FFNodeId,
                        LinkId = ffh1FmsInitiateReq.DataLinkAddress.LinkId,
                        Selector = ffh1FmsInitiateReq.DataLinkAddress.Selector,
                    };
                }

                // VfdTag is rebuilt only when present. The tag text, read from the FA member
                // vfdTag, goes through the constructor, and the read and write access flags are
                // set afterwards.
                FFH1VfdTag vfdTag = null;
                if (ffh1FmsInitiateReq.VfdTag != null)
                {
                    vfdTag = new FFH1VfdTag(ffh1FmsInitiateReq.VfdTag.vfdTag) 
                    { 
                        ReadAccess = ffh1FmsInitiateReq.VfdTag.ReadAccess, 
                        WriteAccess = ffh1FmsInitiateReq.VfdTag.WriteAccess 
                    };
                }
                FFH1FmsInitiateRequest ffh1FmsInitiateReqest = new FFH1FmsInitiateRequest();
                ffh1FmsInitiateReqest.CommunicationReference = ffh1FmsInitiateReq.CommunicationReference;
                ffh1FmsInitiateReqest.AccessProtectionSupportedCalling = ffh1FmsInitiateReq.AccessProtectionSupportedCalling;
                // Enum.ToObject converts by numeric value, not by name. An FA ConnectOption whose
                // underlying value is 2 becomes the FFH1ConnectOption value 2. Enum.ToObject does
                // not check that the number is a defined member.
                ffh1FmsInitiateReqest.ConnectOption = (FFH1ConnectOption)Enum.ToObject(typeof(FFH1ConnectOption), ffh1FmsInitiateReq.ConnectOption);
                ffh1FmsInitiateReqest.DataLinkAddress = deviceAddress;
                ffh1FmsInitiateReqest.Id = ffh1FmsInitiateReq.Id;
                ffh1FmsInitiateReqest.NodeId = ffh1FmsInitiateReq.NodeId;
                ffh1FmsInitiateReqest.PasswordAndAccessGroupsCalling = ffh1FmsInitiateReq.PasswordAndAccessGroupsCalling;
                ffh1FmsInitiateReqest.ProfileNumberCalling = ffh1FmsInitiateReq.ProfileNumberCalling;
                ffh1FmsInitiateReqest.Tag = ffh1FmsInitiateReq.Tag;
                ffh1FmsInitiateReqest.VersionOdCalling = ffh1FmsInitiateReq.VersionOdCalling;
                ffh1FmsInitiateReqest.VfdTag = vfdTag;
                transactionRequest = ffh1FmsInitiateReqest;
            }
            else if (item is FA.FAFFH1FmsReadRequest)
            {
                FA.FAFFH1FmsReadRequest ffh1FmsReadReq = item as FA.FAFFH1FmsReadRequest;
                FFH1AccessSpecificationVar accessSpecificationVar = null;
                // The access specification is built only if both it and its Index exist. A
                // specification with a null Index is treated like a missing one, which leaves
                // AccessSpecificationVar null on the FDT request.
                if (ffh1FmsReadReq.AccessSpecificationVar != null && ffh1FmsReadReq.AccessSpecificationVar.Index != null)
                {
                    accessSpecificationVar = new FFH1AccessSpecificationVar() 
                    { 
                        Index = new FFH1Index() 
                        { 
                            Index = ffh1FmsReadReq.AccessSpecificationVar.Index.Index, 
                            ReadAccess = ffh1FmsReadReq.AccessSpecificationVar.Index.ReadAccess, 
                            WriteAccess = ffh1FmsReadReq.AccessSpecificationVar.Index.WriteAccess 
                        } 
                    };
                }
                FFH1FmsReadRequest ffh1FmsReadRequest = new FFH1FmsReadRequest();
                ffh1FmsReadRequest.AccessSpecificationVar = accessSpecificationVar;
                ffh1FmsReadRequest.Id = ffh1FmsReadReq.Id;
                ffh1FmsReadRequest.NodeId = ffh1FmsReadReq.NodeId;
                // SubIndex is always wrapped in a new FFH1SubIndex, even when the access
                // specification above came out null.
                ffh1FmsReadRequest.SubIndex = new FFH1SubIndex() { SubIndex = ffh1FmsReadReq.SubIndex };
                transactionRequest = ffh1FmsReadRequest;
            }
            else if (item is FA.FAFFH1FmsWriteRequest)
            {
                FA.FAFFH1FmsWriteRequest ffh1FmsWriteReq = item as FA.FAFFH1FmsWriteRequest;
                FFH1AccessSpecificationVar accessSpecificationVar = null;
                // Applies the same both-non-null rule as the read branch before the write's access
                // specification is rebuilt.
                if (ffh1FmsWriteReq.AccessSpecificationVar != null && ffh1FmsWriteReq.AccessSpecificationVar.Index != null)
                {
                    accessSpecificationVar = new FFH1AccessSpecificationVar()
                    {
                        Index = new FFH1Index()
                        {
                            Index = ffh1FmsWriteReq.AccessSpecificationVar.Index.Index,
                            ReadAccess = ffh1FmsWriteReq.AccessSpecificationVar.Index.ReadAccess,
                            WriteAccess = ffh1FmsWriteReq.AccessSpecificationVar.Index.WriteAccess
                        }
                    };
                }
                
                FFH1FmsWriteRequest ffh1FmsWriteRequest = new FFH1FmsWriteRequest();
                ffh1FmsWriteRequest.CommunicationReference = ffh1FmsWriteReq.CommunicationReference;
                ffh1FmsWriteRequest.AccessSpecificationVar = accessSpecificationVar;
                // The FA CommunicationData becomes the ByteArray of a new FFH1CommunicationData. A
                // null FA value gives a wrapper holding null, not a null wrapper.
                ffh1FmsWriteRequest.CommunicationData = new FFH1CommunicationData() { ByteArray = ffh1FmsWriteReq.CommunicationData };
                ffh1FmsWriteRequest.Id = ffh1FmsWriteReq.Id;
                ffh1FmsWriteRequest.NodeId = ffh1FmsWriteReq.NodeId;
                ffh1FmsWriteRequest.SubIndex = new FFH1SubIndex() { SubIndex = ffh1FmsWriteReq.SubIndex };
                transactionRequest = ffh1FmsWriteRequest;
            }
            else if (item is FA.FAFFH1FmsGetOdRequest)
            {
                FA.FAFFH1FmsGetOdRequest ffh1FmsGetOdReq = item as FA.FAFFH1FmsGetOdRequest;
                FFH1AccessSpecificationOd accessSpecificationOd = null;
                // The whole object-description specification depends on Index being present. When
                // it is, all five name elements are created, each wrapping the FA string even if
                // that string is null.
                if (ffh1FmsGetOdReq.AccessSpecificationOd != null && ffh1FmsGetOdReq.AccessSpecificationOd.Index != null)
                {
                    accessSpecificationOd = new FFH1AccessSpecificationOd()
                    {
                        Index = new FFH1Index()
                        {
                            Index = ffh1FmsGetOdReq.AccessSpecificationOd.Index.Index,
                            ReadAccess = ffh1FmsGetOdReq.AccessSpecificationOd.Index.ReadAccess,
                            WriteAccess = ffh1FmsGetOdReq.AccessSpecificationOd.Index.WriteAccess
                        },
                        DomainName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.DomainName },
                        EventName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.EventName },
                        PiName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.PiName },
                        VariableListName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.VariableListName },
                        VariableName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.VariableName }
                    };
                    // StartIndex is converted by turning it into text and parsing that text back
                    // to int. For example, a value whose text is "12" becomes Index 12. int.Parse
                    // throws out of this method if the text is not a plain integer or lies outside
                    // the int range.
                    if (ffh1FmsGetOdReq.AccessSpecificationOd.StartIndex != null)
                    {
                        accessSpecificationOd.StartIndex = new FFH1StartIndex() 
                        { 
                            Index = int.Parse(ffh1FmsGetOdReq.AccessSpecificationOd.StartIndex.ToString()) 
                        };
                    }
                }
                FFH1FmsGetOdRequest ffh1FmsGetOdRequest = new FFH1FmsGetOdRequest();
                ffh1FmsGetOdRequest.CommunicationReference = ffh1FmsGetOdReq.CommunicationReference;
                ffh1FmsGetOdRequest.AccessSpecificationOd = accessSpecificationOd;
                // AllAttributes and StartFlag are copied whether or not the access specification
                // above was built.
                ffh1FmsGetOdRequest.AllAttributes = ffh1FmsGetOdReq.AllAttributes;
                ffh1FmsGetOdRequest.Id = ffh1FmsGetOdReq.Id;
                ffh1FmsGetOdRequest.NodeId = ffh1FmsGetOdReq.NodeId;
                ffh1FmsGetOdRequest.StartFlag = ffh1FmsGetOdReq.StartFlag;
                transactionRequest = ffh1FmsGetOdRequest;
            }
            else if (item is FA.FAFFH1SmSetPDTagRequest)
            {
                FA.FAFFH1SmSetPDTagRequest ffh1SmSetPdTagReq = item as FA.FAFFH1SmSetPDTagRequest;
                // SetPDTag is a flat copy of six scalar values, with no nested objects to rebuild.
                FFH1SmSetPDTagRequest ffh1SmSetPdTagRequest = new FFH1SmSetPDTagRequest();
                ffh1SmSetPdTagRequest.ClearPDTag = ffh1SmSetPdTagReq.ClearPDTag;
                ffh1SmSetPdTagRequest.DevId = ffh1SmSetPdTagReq.DevId;
                ffh1SmSetPdTagRequest.FFNodeId = ffh1SmSetPdTagReq.FFNodeId;
                ffh1SmSetPdTagRequest.Id = ffh1SmSetPdTagReq.Id;
                ffh1SmSetPdTagRequest.NodeId = ffh1SmSetPdTagReq.NodeId;
                ffh1SmSetPdTagRequest.Tag = ffh1SmSetPdTagReq.Tag;
                transactionRequest = ffh1SmSetPdTagRequest;
            }
            else if (item is FA.FAFFH1SmSetAddressRequest)
            {
                FA.FAFFH1SmSetAddressRequest ffh1SmSetAddressReq = item as FA.FAFFH1SmSetAddressRequest;
                // SetAddress likewise copies six scalar values directly, including the clock sync
                // interval and the primary time publisher.
                FFH1SmSetAddressRequest ffh1SmSetAddressRequest = new FFH1SmSetAddressRequest();
                ffh1SmSetAddressRequest.FFNodeId = ffh1SmSetAddressReq.FFNodeId;
                ffh1SmSetAddressRequest.Id = ffh1SmSetAddressReq.Id;
                ffh1SmSetAddressRequest.NodeId = ffh1SmSetAddressReq.NodeId;
                ffh1SmSetAddressRequest.SmAPClockSyncInterval = ffh1SmSetAddressReq.SmAPClockSyncInterval;
                ffh1SmSetAddressRequest.SmPrimaryAPTimePublisher = ffh1SmSetAddressReq.SmPrimaryAPTimePublisher;
                ffh1SmSetAddressRequest.Tag = ffh1SmSetAddressReq.Tag;
                transactionRequest = ffh1SmSetAddressRequest;
            }
            else if (item is FA.FAFFH1FmsIdentifyRequest)
            {
                FA.FAFFH1FmsIdentifyRequest ffh1FmsIdentifyReq = item as FA.FAFFH1FmsIdentifyRequest;

                FFH1FmsIdentifyRequest ffh1FmsIdentifyRequest = new FFH1FmsIdentifyRequest();
                ffh1FmsIdentifyRequest.CommunicationReference = ffh1FmsIdentifyReq.CommunicationReference;
                ffh1FmsIdentifyRequest.Id = ffh1FmsIdentifyReq.Id;
                // The request is stored before NodeId is handled. Because the same object is
                // referenced, a NodeId set below still appears in the returned request.
                transactionRequest = ffh1FmsIdentifyRequest;
                // NodeId goes through its text form and TryParse. A value whose text is not a
                // valid Int32 leaves NodeId at the FDT type's default instead of throwing. For
                // example, text "7" sets 7, while text "x7" sets nothing.
                if (ffh1FmsIdentifyReq.NodeId != null)
                {
                    Int32 nodeId;
                    if (Int32.TryParse(ffh1FmsIdentifyReq.NodeId.ToString(), out nodeId))
                    {
                        ffh1FmsIdentifyRequest.NodeId = nodeId;
                    }
                }
            }
            else if (item is FA.FADpv1ReadRequest)
            {
                FA.FADpv1ReadRequest Dpv1ReadReq = item as FA.FADpv1ReadRequest;

                // The Dpv1 read copies Id, Index and Slot only. No communication reference is
                // assigned to the FDT read request here.
                Fdt.Communication.Profibus.Dpv1ReadRequest Dpv1ReadRequest = new Fdt.Communication.Profibus.Dpv1ReadRequest();
                Dpv1ReadRequest.Id = Dpv1ReadReq.Id;
                Dpv1ReadRequest.Index = Dpv1ReadReq.Index;
                Dpv1ReadRequest.Slot = Dpv1ReadReq.Slot;
                transactionRequest = Dpv1ReadRequest;
            }
            else if (item is FA.FADpv1WriteRequest)
            {
                FA.FADpv1WriteRequest Dpv1WriteReq = item as FA.FADpv1WriteRequest;

                // The Dpv1 write adds the data bytes to the same three values as the read.
                Fdt.Communication.Profibus.Dpv1WriteRequest Dpv1WriteRequest = new Fdt.Communication.Profibus.Dpv1WriteRequest();
                Dpv1WriteRequest.CommunicationData = Dpv1WriteReq.CommunicationData;
                Dpv1WriteRequest.Id = Dpv1WriteReq.Id;
                Dpv1WriteRequest.Index = Dpv1WriteReq.Index;
                Dpv1WriteRequest.Slot = Dpv1WriteReq.Slot;

                transactionRequest = Dpv1WriteRequest;
            }
            else if (item is FA.FAISA100ReadRequest)
            {
                FA.FAISA100ReadRequest isa100ReadRequest = item as FA.FAISA100ReadRequest;

                ISA100ReadRequest ISA100ReadReq = new ISA100ReadRequest();
                // The FA CommunicationReference is placed in PortCommunicationReference on the FDT
                // side. The ISA100 write and port-disconnect branches do the same.
                ISA100ReadReq.PortCommunicationReference = isa100ReadRequest.CommunicationReference;
                ISA100ReadReq.Id = isa100ReadRequest.Id;
                ISA100ReadReq.NodeId = isa100ReadRequest.NodeId;
                // ReadAccessSpecificationVar must be non-null, because its members are read
                // without a check. The specification's NodeId comes from the request's own NodeId,
                // not from the FA specification. Buffer is converted by name: its text is parsed,
                // ignoring case, into the FA ISA100Buffer type, and that result is cast to the
                // library ISA100Buffer.
                ISA100ReadReq.ReadAccessSpecificationVar = new Lannovex.Fdt.Datatypes.ISA100.ReadAccessSpecificationVar() 
                { 
                    AttributeId = isa100ReadRequest.ReadAccessSpecificationVar.AttributeId, 
                    AttributeIndex1 = isa100ReadRequest.ReadAccessSpecificationVar.AttributeIndex1, 
                    AttributeIndex2 = isa100ReadRequest.ReadAccessSpecificationVar.AttributeIndex2, 
                    Buffer = (Lannovex.Fdt.Datatypes.ISA100.ISA100Buffer)Enum.Parse(typeof(FA.ISA100Buffer),isa100ReadRequest.ReadAccessSpecificationVar.Buffer.ToString(),true), 
                    NodeId = isa100ReadRequest.NodeId, 
                    ObjectId = isa100ReadRequest.ReadAccessSpecificationVar.ObjectId 
                };
                transactionRequest = ISA100ReadReq;
            }
            else if (item is FA.FAISA100WriteRequest)
            {
                FA.FAISA100WriteRequest isa100WriteRequest = item as FA.FAISA100WriteRequest;

                ISA100WriteRequest ISA100WriteReq = new ISA100WriteRequest();
                ISA100WriteReq.PortCommunicationReference = isa100WriteRequest.CommunicationReference;
                // The FA CommunicationData must be non-null, because its ByteArray and NodeId are
                // read without a check to fill a new library data object.
                ISA100WriteReq.CommunicationData = new Lannovex.Fdt.Datatypes.ISA100.ISA100CommunicationData()
                {
                    ByteArray = isa100WriteRequest.CommunicationData.ByteArray, 
                    NodeId = isa100WriteRequest.CommunicationData.NodeId 
                };
                ISA100WriteReq.Id = isa100WriteRequest.Id;
                ISA100WriteReq.NodeId = isa100WriteRequest.NodeId;
                // Unlike the read branch, the specification's NodeId here is taken from the FA
                // specification itself, and WriteAccessSpecificationVar must be non-null.
                ISA100WriteReq.WriteAccessSpecificationVar = new Lannovex.Fdt.Datatypes.ISA100.WriteAccessSpecificationVar() 
                { 
                    AttributeId = isa100WriteRequest.WriteAccessSpecificationVar.AttributeId, 
                    AttributeIndex1 = isa100WriteRequest.WriteAccessSpecificationVar.AttributeIndex1, 
                    AttributeIndex2 = isa100WriteRequest.WriteAccessSpecificationVar.AttributeIndex2, 
                    NodeId = isa100WriteRequest.WriteAccessSpecificationVar.NodeId, 
                    ObjectId = isa100WriteRequest.WriteAccessSpecificationVar.ObjectId 
                };
                transactionRequest = ISA100WriteReq;
            }
            else if (item is FA.FAISA100ConnectPortRequest)
            {
                FA.FAISA100ConnectPortRequest isa100ConnectPortRequest = item as FA.FAISA100ConnectPortRequest;

                ISA100ConnectPortRequest ISA100ConnectPortReq = new ISA100ConnectPortRequest();
                ISA100ConnectPortReq.CommunicationReference = isa100ConnectPortRequest.CommunicationReference;
                ISA100ConnectPortReq.Id = isa100ConnectPortRequest.Id;
                ISA100ConnectPortReq.LeasePeriod = isa100ConnectPortRequest.LeasePeriod;
                // LeaseType is converted by name. Its text is parsed case-sensitively, since no
                // ignoreCase argument is given, into the FA ISA100LeaseTypes type, and the result
                // is then cast to the library enum. A name that the FA enum lacks makes Enum.Parse
                // throw an ArgumentException.
                ISA100ConnectPortReq.LeaseType = (Lannovex.Fdt.Datatypes.ISA100.ISA100LeaseTypes)Enum.Parse(typeof(FA.ISA100LeaseTypes),isa100ConnectPortRequest.LeaseType.ToString());
                ISA100ConnectPortReq.NodeId = isa100ConnectPortRequest.NodeId;
                // ProtocolType follows the same name-then-cast route as LeaseType, parsing into
                // the FA ProtocolTypes type first.
                ISA100ConnectPortReq.ProtocolType = (Lannovex.Fdt.Datatypes.ISA100.ProtocolTypes)Enum.Parse(
                    typeof(FA.ProtocolTypes),
                    isa100ConnectPortRequest.ProtocolType.ToString());
                ISA100ConnectPortReq.ShortPort = isa100ConnectPortRequest.ShortPort;
                transactionRequest = ISA100ConnectPortReq;
            }
            else if (item is FA.FAISA100DisconnectPortRequest)
            {
                FA.FAISA100DisconnectPortRequest isa100DisconnectPortRequest = item as FA.FAISA100DisconnectPortRequest;

                ISA100DisconnectPortRequest ISA100DisconnectPortReq = new ISA100DisconnectPortRequest();
                // Port disconnect copies only the port reference, Id and NodeId.
                ISA100DisconnectPortReq.PortCommunicationReference = isa100DisconnectPortRequest.CommunicationReference;
                ISA100DisconnectPortReq.Id = isa100DisconnectPortRequest.Id;
                ISA100DisconnectPortReq.NodeId = isa100DisconnectPortRequest.NodeId;
                transactionRequest = ISA100DisconnectPortReq;
            }
            else if (item is FA.FAISA100MethodRequest)
            {
                FA.FAISA100MethodRequest isa100MethodRequest = item as FA.FAISA100MethodRequest;

                ISA100MethodRequest ISA100MethodReq = new ISA100MethodRequest();
                // Both CommunicationData and MethodExecutionSpecificationVar must be non-null on
                // the FA request, because their members are read without checks.
                ISA100MethodReq.CommunicationData = new Lannovex.Fdt.Datatypes.ISA100.ISA100CommunicationData()
                { 
                    ByteArray = isa100MethodRequest.CommunicationData.ByteArray, 
                    NodeId = isa100MethodRequest.CommunicationData.NodeId 
                };
                ISA100MethodReq.Id = isa100MethodRequest.Id;
                ISA100MethodReq.MethodExecutionSpecificationVar = new Lannovex.Fdt.Datatypes.ISA100.MethodExecutionSpecificationVar() 
                { 
                    MethodId = isa100MethodRequest.MethodExecutionSpecificationVar.MethodId, 
                    NodeId = isa100MethodRequest.MethodExecutionSpecificationVar.NodeId, 
                    ObjectId = isa100MethodRequest.MethodExecutionSpecificationVar.ObjectId 
                };
                ISA100MethodReq.NodeId = isa100MethodRequest.NodeId;
                // The FA method request already exposes PortCommunicationReference, so it is
                // copied name to name. Read and write instead map it from CommunicationReference.
                ISA100MethodReq.PortCommunicationReference = isa100MethodRequest.PortCommunicationReference;
                transactionRequest = ISA100MethodReq;
            }
            else if (item is FA.FAISA100SequenceBegin)
            {
                FA.FAISA100SequenceBegin isa100SequenceBegin = item as FA.FAISA100SequenceBegin;

                // Sequence begin carries only Id and the port reference. Its FA source is
                // PortCommunicationReference here, but CommunicationReference for SequenceEnd and
                // SequenceStart below.
                ISA100SequenceBegin ISA100SequenceBeginReq = new ISA100SequenceBegin();
                ISA100SequenceBeginReq.Id = isa100SequenceBegin.Id;
                ISA100SequenceBeginReq.PortCommunicationReference = isa100SequenceBegin.PortCommunicationReference;
                transactionRequest = ISA100SequenceBeginReq;
            }
            else if (item is FA.FAISA100SequenceEnd)
            {
                FA.FAISA100SequenceEnd isa100SequenceEnd = item as FA.FAISA100SequenceEnd;

                ISA100SequenceEnd ISA100SequenceEndReq = new ISA100SequenceEnd();
                ISA100SequenceEndReq.Id = isa100SequenceEnd.Id;
                // The FA CommunicationReference fills the port reference, matching the
                // SequenceStart branch.
                ISA100SequenceEndReq.PortCommunicationReference = isa100SequenceEnd.CommunicationReference;
                transactionRequest = ISA100SequenceEndReq;
            }
            else if (item is FA.FAISA100SequenceStart)
            {
                FA.FAISA100SequenceStart isa100SequenceStart = item as FA.FAISA100SequenceStart;

                ISA100SequenceStart ISA100SequenceStartReq = new ISA100SequenceStart();
                ISA100SequenceStartReq.Id = isa100SequenceStart.Id;
                ISA100SequenceStartReq.PortCommunicationReference = isa100SequenceStart.CommunicationReference;
                transactionRequest = ISA100SequenceStartReq;
            }
            else if (item is FA.FAISA100SubscribeRequest)
            {
                FA.FAISA100SubscribeRequest isa100SubscribeRequest = item as FA.FAISA100SubscribeRequest;

                // Subscribe copies Id, NodeId and the port reference and carries no data payload.
                ISA100SubscribeRequest ISA100SubscribeReq = new ISA100SubscribeRequest();
                ISA100SubscribeReq.Id = isa100SubscribeRequest.Id;
                ISA100SubscribeReq.NodeId = isa100SubscribeRequest.NodeId;
                ISA100SubscribeReq.PortCommunicationReference = isa100SubscribeRequest.PortCommunicationReference;
                transactionRequest = ISA100SubscribeReq;
            }
            else if (item is FAFdtPassThroughTransactionRequest)
            {
                FAFdtPassThroughTransactionRequest transactionReq = item as FAFdtPassThroughTransactionRequest;
                // The raw XML frame is written to the debug log before conversion, so the log
                // holds the full request text.
                Logger.LogInternalMessage(
                    InternalLogCategory.DEBUG,
                    string.Format("FDT 1.2 Transaction request: \n{0};", transactionReq.FieldbusFrame),
                    "CommServiceTypeConversionHelper",
                    "ConvertTransactionRequestToFdt()"
                );
                // With no transformer, the pass-through item converts to null.
                if (mTransformer != null)
                {
                    transactionRequest = mTransformer.CreateTransactionRequestFromXml(transactionReq.FieldbusFrame);
                    // The FA wrapper's Id overwrites whatever Id the transformer set, so the FDT
                    // request carries the FA request's Id. The transformer must return a non-null
                    // request, because this assignment dereferences it.
                    transactionRequest.Id = transactionReq.Id;
                }
            }
            return transactionRequest;
        }

        /// <summary>
        /// This method converts the FA Transaction requests to from FDT Transaction requests
        /// </summary>
        /// <param name="FATransactionRequest">FA TransactionRequest to be converted</param>
        /// <returns></returns>
        public FdtList<Fdt.Communication.TransactionRequest> ConvertTransactionRequestToFdt(List<FA.FATransactionRequest> FATransactionRequest)
        {
            // Always returns a list, never null. A null input gives an empty list, and items that
            // convert to null are dropped. The output can therefore be shorter than the input, and
            // positions may not line up; for example, three inputs with one unconvertible item
            // give two outputs.
            FdtList<Fdt.Communication.TransactionRequest> fdtTransactionRequest = new FdtList<Fdt.Communication.TransactionRequest>();
            if (FATransactionRequest != null)
            {
                // The branches in this loop repeat the single-item conversion for the Hart, FFH1,
                // Dpv1 and pass-through types. Any other type, such as the ISA100 requests, goes
                // to the single-item overload in the final else.
                foreach (FA.FATransactionRequest item in FATransactionRequest)
                {
                    // Reset to null on each pass, so an item that no branch converts cannot reuse
                    // the previous item's result.
                    Fdt.Communication.TransactionRequest transactionRequest = null;
                    if (item is FA.FAHartTransactionRequest)
                    {
                        FA.FAHartTransactionRequest hartFATransactionRequest = item as FA.FAHartTransactionRequest;
                        // Narrows CommandNumber to a byte the same way as the single-item
                        // overload.
                        Fdt.Communication.Hart.HartTransactionRequest hartTransactionReq = new Fdt.Communication.Hart.HartTransactionRequest((byte)hartFATransactionRequest.CommandNumber);
                        hartTransactionReq.CommunicationData = hartFATransactionRequest.CommunicationData;
                        hartTransactionReq.Id = hartFATransactionRequest.Id;
                        
                        transactionRequest = hartTransactionReq;
                    }
                    else if (item is FA.FAFFH1SmIdentifyRequest)
                    {
                        FA.FAFFH1SmIdentifyRequest ffh1SmIdentifyReq = item as FA.FAFFH1SmIdentifyRequest;
                        FFH1DeviceAddress deviceAddress = null;
                        // Rebuilds the optional data-link address only when present, as in the
                        // single-item overload.
                        if (ffh1SmIdentifyReq.DataLinkAddress != null)
                        {
                            deviceAddress = new FFH1DeviceAddress() 
                            { 
                                FFNodeId = ffh1SmIdentifyReq.DataLinkAddress.FFNodeId, 
                                LinkId = ffh1SmIdentifyReq.DataLinkAddress.LinkId,
                                Selector = ffh1SmIdentifyReq.DataLinkAddress.Selector, 
                            };
                        }

                        FFH1SmIdentifyRequest ffh1SmIdentifyRequest = new FFH1SmIdentifyRequest();
                        ffh1SmIdentifyRequest.DataLinkAddress = deviceAddress;
                        ffh1SmIdentifyRequest.Id = ffh1SmIdentifyReq.Id;
                        ffh1SmIdentifyRequest.NodeId = ffh1SmIdentifyReq.NodeId;
                        transactionRequest = ffh1SmIdentifyRequest;
                    }
                    else if (item is FA.FAFFH1FmsInitiateRequest)
                    {
                        FA.FAFFH1FmsInitiateRequest ffh1FmsInitiateReq = item as FA.FAFFH1FmsInitiateRequest;

                        FFH1DeviceAddress deviceAddress = null;
                        // The data-link address is optional here too; a missing one leaves the FDT
                        // initiate request with a null address.
                        if (ffh1FmsInitiateReq.DataLinkAddress != null)
                        {
                            deviceAddress = new FFH1DeviceAddress()
                            {
                                FFNodeId = ffh1FmsInitiateReq.DataLinkAddress.FFNodeId,
                                LinkId = ffh1FmsInitiateReq.DataLinkAddress.LinkId,
                                Selector = ffh1FmsInitiateReq.DataLinkAddress.Selector,
                            };
                        }

                        FFH1VfdTag vfdTag = null;
                        // VfdTag is rebuilt only when present, with the access flags applied after
                        // the constructor.
                        if (ffh1FmsInitiateReq.VfdTag != null)
                        {
                            vfdTag = new FFH1VfdTag(ffh1FmsInitiateReq.VfdTag.vfdTag) 
                            { 
                                ReadAccess = ffh1FmsInitiateReq.VfdTag.ReadAccess, 
                                WriteAccess = ffh1FmsInitiateReq.VfdTag.WriteAccess 
                            };
                        }
                        FFH1FmsInitiateRequest ffh1FmsInitiateReqest = new FFH1FmsInitiateRequest();
                        ffh1FmsInitiateReqest.CommunicationReference = ffh1FmsInitiateReq.CommunicationReference;
                        ffh1FmsInitiateReqest.AccessProtectionSupportedCalling = ffh1FmsInitiateReq.AccessProtectionSupportedCalling;
                        // ConnectOption maps by numeric value through Enum.ToObject, without
                        // checking that the value is a defined member.
                        ffh1FmsInitiateReqest.ConnectOption = (FFH1ConnectOption)Enum.ToObject(typeof(FFH1ConnectOption), ffh1FmsInitiateReq.ConnectOption);
                        ffh1FmsInitiateReqest.DataLinkAddress = deviceAddress;
                        ffh1FmsInitiateReqest.Id = ffh1FmsInitiateReq.Id;
                        ffh1FmsInitiateReqest.NodeId = ffh1FmsInitiateReq.NodeId;
                        ffh1FmsInitiateReqest.PasswordAndAccessGroupsCalling = ffh1FmsInitiateReq.PasswordAndAccessGroupsCalling;
                        ffh1FmsInitiateReqest.ProfileNumberCalling = ffh1FmsInitiateReq.ProfileNumberCalling;
                        ffh1FmsInitiateReqest.Tag = ffh1FmsInitiateReq.Tag;
                        ffh1FmsInitiateReqest.VersionOdCalling = ffh1FmsInitiateReq.VersionOdCalling;
                        ffh1FmsInitiateReqest.VfdTag = vfdTag;
                        transactionRequest = ffh1FmsInitiateReqest;
                    }
                    else if (item is FA.FAFFH1FmsReadRequest)
                    {
                        FA.FAFFH1FmsReadRequest ffh1FmsReadReq = item as FA.FAFFH1FmsReadRequest;
                        FFH1AccessSpecificationVar accessSpecificationVar = null;
                        // The access specification needs both itself and its Index to be present,
                        // or it stays null.
                        if (ffh1FmsReadReq.AccessSpecificationVar != null && ffh1FmsReadReq.AccessSpecificationVar.Index != null)
                        {
                            accessSpecificationVar = new FFH1AccessSpecificationVar() 
                            { 
                                Index = new FFH1Index() 
                                { 
                                    Index = ffh1FmsReadReq.AccessSpecificationVar.Index.Index, 
                                    ReadAccess = ffh1FmsReadReq.AccessSpecificationVar.Index.ReadAccess, 
                                    WriteAccess = ffh1FmsReadReq.AccessSpecificationVar.Index.WriteAccess 
                                } 
                            };
                        }
                        FFH1FmsReadRequest ffh1FmsReadRequest = new FFH1FmsReadRequest();
                        ffh1FmsReadRequest.AccessSpecificationVar = accessSpecificationVar;
                        ffh1FmsReadRequest.Id = ffh1FmsReadReq.Id;
                        ffh1FmsReadRequest.NodeId = ffh1FmsReadReq.NodeId;
                        ffh1FmsReadRequest.SubIndex = new FFH1SubIndex() { SubIndex = ffh1FmsReadReq.SubIndex };
                        transactionRequest = ffh1FmsReadRequest;
                    }
                    else if (item is FA.FAFFH1FmsWriteRequest)
                    {
                        FA.FAFFH1FmsWriteRequest ffh1FmsWriteReq = item as FA.FAFFH1FmsWriteRequest;
                        FFH1AccessSpecificationVar accessSpecificationVar = null;
                        // Applies the same both-non-null rule before the write's access
                        // specification is rebuilt.
                        if (ffh1FmsWriteReq.AccessSpecificationVar != null && ffh1FmsWriteReq.AccessSpecificationVar.Index != null)
                        {
                            accessSpecificationVar = new FFH1AccessSpecificationVar()
                            {
                                Index = new FFH1Index()
                                {
                                    Index = ffh1FmsWriteReq.AccessSpecificationVar.Index.Index,
                                    ReadAccess = ffh1FmsWriteReq.AccessSpecificationVar.Index.ReadAccess,
                                    WriteAccess = ffh1FmsWriteReq.AccessSpecificationVar.Index.WriteAccess
                                }
                            };
                        }

                        FFH1FmsWriteRequest ffh1FmsWriteRequest = new FFH1FmsWriteRequest();
                        ffh1FmsWriteRequest.CommunicationReference = ffh1FmsWriteReq.CommunicationReference;
                        ffh1FmsWriteRequest.AccessSpecificationVar = accessSpecificationVar;
                        // The raw FA bytes are wrapped as the ByteArray of a new
                        // FFH1CommunicationData.
                        ffh1FmsWriteRequest.CommunicationData = new FFH1CommunicationData() { ByteArray = ffh1FmsWriteReq.CommunicationData };
                        ffh1FmsWriteRequest.Id = ffh1FmsWriteReq.Id;
                        ffh1FmsWriteRequest.NodeId = ffh1FmsWriteReq.NodeId;
                        ffh1FmsWriteRequest.SubIndex = new FFH1SubIndex() { SubIndex = ffh1FmsWriteReq.SubIndex };
                        transactionRequest = ffh1FmsWriteRequest;
                    }
                    else if (item is FA.FAFFH1FmsGetOdRequest)
                    {
                        FA.FAFFH1FmsGetOdRequest ffh1FmsGetOdReq = item as FA.FAFFH1FmsGetOdRequest;
                        FFH1AccessSpecificationOd accessSpecificationOd = null;
                        // All five name elements are created whenever Index exists, even for null
                        // names.
                        if (ffh1FmsGetOdReq.AccessSpecificationOd != null && ffh1FmsGetOdReq.AccessSpecificationOd.Index != null)
                        {
                            accessSpecificationOd = new FFH1AccessSpecificationOd()
                            {
                                Index = new FFH1Index()
                                {
                                    Index = ffh1FmsGetOdReq.AccessSpecificationOd.Index.Index,
                                    ReadAccess = ffh1FmsGetOdReq.AccessSpecificationOd.Index.ReadAccess,
                                    WriteAccess = ffh1FmsGetOdReq.AccessSpecificationOd.Index.WriteAccess
                                },
                                DomainName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.DomainName },
                                EventName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.EventName },
                                PiName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.PiName },
                                VariableListName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.VariableListName },
                                VariableName = new FFH1NameElement() { Name = ffh1FmsGetOdReq.AccessSpecificationOd.VariableName }
                            };
                            // Goes through text and int.Parse, which throws on text that is not an
                            // integer or lies outside the int range.
                            if (ffh1FmsGetOdReq.AccessSpecificationOd.StartIndex != null)
                            {
                                accessSpecificationOd.StartIndex = new FFH1StartIndex() 
                                { 
                                    Index = int.Parse(ffh1FmsGetOdReq.AccessSpecificationOd.StartIndex.ToString()) 
                                };
                            }
                        }
                        FFH1FmsGetOdRequest ffh1FmsGetOdRequest = new FFH1FmsGetOdRequest();
                        ffh1FmsGetOdRequest.CommunicationReference = ffh1FmsGetOdReq.CommunicationReference;
                        ffh1FmsGetOdRequest.AccessSpecificationOd = accessSpecificationOd;
                        ffh1FmsGetOdRequest.AllAttributes = ffh1FmsGetOdReq.AllAttributes;
                        ffh1FmsGetOdRequest.Id = ffh1FmsGetOdReq.Id;
                        ffh1FmsGetOdRequest.NodeId = ffh1FmsGetOdReq.NodeId;
                        ffh1FmsGetOdRequest.StartFlag = ffh1FmsGetOdReq.StartFlag;
                        transactionRequest = ffh1FmsGetOdRequest;
                    }
                    else if (item is FA.FAFFH1SmSetPDTagRequest)
                    {
                        FA.FAFFH1SmSetPDTagRequest ffh1SmSetPdTagReq = item as FA.FAFFH1SmSetPDTagRequest;
                        FFH1SmSetPDTagRequest ffh1SmSetPdTagRequest = new FFH1SmSetPDTagRequest();
                        // Flat copy of the SetPDTag values, identical to the single-item overload.
                        ffh1SmSetPdTagRequest.ClearPDTag = ffh1SmSetPdTagReq.ClearPDTag;
                        ffh1SmSetPdTagRequest.DevId = ffh1SmSetPdTagReq.DevId;
                        ffh1SmSetPdTagRequest.FFNodeId = ffh1SmSetPdTagReq.FFNodeId;
                        ffh1SmSetPdTagRequest.Id = ffh1SmSetPdTagReq.Id;
                        ffh1SmSetPdTagRequest.NodeId = ffh1SmSetPdTagReq.NodeId;
                        ffh1SmSetPdTagRequest.Tag = ffh1SmSetPdTagReq.Tag;
                        transactionRequest = ffh1SmSetPdTagRequest;
                    }
                    else if (item is FA.FAFFH1SmSetAddressRequest)
                    {
                        FA.FAFFH1SmSetAddressRequest ffh1SmSetAddressReq = item as FA.FAFFH1SmSetAddressRequest;
                        FFH1SmSetAddressRequest ffh1SmSetAddressRequest = new FFH1SmSetAddressRequest();
                        // Flat copy of the SetAddress values, identical to the single-item
                        // overload.
                        ffh1SmSetAddressRequest.FFNodeId = ffh1SmSetAddressReq.FFNodeId;
                        ffh1SmSetAddressRequest.Id = ffh1SmSetAddressReq.Id;
                        ffh1SmSetAddressRequest.NodeId = ffh1SmSetAddressReq.NodeId;
                        ffh1SmSetAddressRequest.SmAPClockSyncInterval = ffh1SmSetAddressReq.SmAPClockSyncInterval;
                        ffh1SmSetAddressRequest.SmPrimaryAPTimePublisher = ffh1SmSetAddressReq.SmPrimaryAPTimePublisher;
                        ffh1SmSetAddressRequest.Tag = ffh1SmSetAddressReq.Tag;
                        transactionRequest = ffh1SmSetAddressRequest;
                    }
                    else if (item is FA.FAFFH1FmsIdentifyRequest)
                    {
                        FA.FAFFH1FmsIdentifyRequest ffh1FmsIdentifyReq = item as FA.FAFFH1FmsIdentifyRequest;

                        FFH1FmsIdentifyRequest ffh1FmsIdentifyRequest = new FFH1FmsIdentifyRequest();
                        ffh1FmsIdentifyRequest.CommunicationReference = ffh1FmsIdentifyReq.CommunicationReference;
                        ffh1FmsIdentifyRequest.Id = ffh1FmsIdentifyReq.Id;
                        transactionRequest = ffh1FmsIdentifyRequest;
                        if (ffh1FmsIdentifyReq.NodeId != null)
                        {
                            Int32 nodeId;
                            // A NodeId whose text does not parse as Int32 is skipped silently,
                            // leaving the FDT default.
                            if (Int32.TryParse(ffh1FmsIdentifyReq.NodeId.ToString(), out nodeId))
                            {
                                ffh1FmsIdentifyRequest.NodeId = nodeId;
                            }
                        }
                    }
                    else if (item is FA.FADpv1ReadRequest)
                    {
                        FA.FADpv1ReadRequest Dpv1ReadReq = item as FA.FADpv1ReadRequest;

                        Fdt.Communication.Profibus.Dpv1ReadRequest Dpv1ReadRequest = new Fdt.Communication.Profibus.Dpv1ReadRequest();
                        Dpv1ReadRequest.Id = Dpv1ReadReq.Id;
                        // Dpv1 read copies Id, Index and Slot only.
                        Dpv1ReadRequest.Index = Dpv1ReadReq.Index;
                        Dpv1ReadRequest.Slot = Dpv1ReadReq.Slot;
                        transactionRequest = Dpv1ReadRequest;
                    }
                    else if (item is FA.FADpv1WriteRequest)
                    {
                        FA.FADpv1WriteRequest Dpv1WriteReq = item as FA.FADpv1WriteRequest;

                        Fdt.Communication.Profibus.Dpv1WriteRequest Dpv1WriteRequest = new Fdt.Communication.Profibus.Dpv1WriteRequest();
                        // Dpv1 write adds the data bytes to the read's three values.
                        Dpv1WriteRequest.CommunicationData = Dpv1WriteReq.CommunicationData;
                        Dpv1WriteRequest.Id = Dpv1WriteReq.Id;
                        Dpv1WriteRequest.Index = Dpv1WriteReq.Index;
                        Dpv1WriteRequest.Slot = Dpv1WriteReq.Slot;
                        transactionRequest = Dpv1WriteRequest;
                    }
                    else if (item is FAFdtPassThroughTransactionRequest)
                    {
                        FAFdtPassThroughTransactionRequest transactionReq = item as FAFdtPassThroughTransactionRequest;
                        // Logs each pass-through frame separately, so a batch of n pass-through
                        // items writes n debug entries.
                        Logger.LogInternalMessage(
                            InternalLogCategory.DEBUG,
                            string.Format("FDT 1.2 Transaction request: \n{0};", transactionReq.FieldbusFrame),
                            "CommServiceTypeConversionHelper",
                            "ConvertTransactionRequestToFdt()"
                        );
                        // Each pass-through item becomes null and is dropped when no transformer
                        // is cached.
                        if (mTransformer != null)
                        {
                            transactionRequest = mTransformer.CreateTransactionRequestFromXml(transactionReq.FieldbusFrame);
                            // The FA Id overwrites the one set by the transformer. A null result
                            // from the transformer would throw on this line.
                            transactionRequest.Id = transactionReq.Id;
                        }
                    }
                    else
                    {
                        // Calls the single-item overload, which also handles the ISA100 request
                        // types. It returns null for anything it does not recognise, and the check
                        // below then drops that item.
                        transactionRequest = ConvertTransactionRequestToFdt(item);
                    }
                    if (transactionRequest != null)
                    {
                        fdtTransactionRequest.Add(transactionRequest);
                    }
                }
            }
            return fdtTransactionRequest;
        }

        /// <summary>
        /// This method converts the FDT ConnectResponse to FA ConnectResponse
        /// </summary>
        /// <param name="connectResponse">FDT ConnectResponse to be converted</param>
        /// <returns></returns>
        public FA.FAConnectResponse ConvertConnectResponseToCS(ConnectResponse connectResponse, FAConnectRequest request)
        {
            // Logs entry at debug level. Further debug messages mark when the pass-through or Hart
            // branch is taken.
            Logger.LogInternalMessage(
                InternalLogCategory.DEBUG,
                string.Format("Function started"),
                "CommServiceTypeConversionHelper",
                "ConvertConnectResponseToCS()"
            );
            // Returned as null when the request is not pass-through and the response type matches
            // no branch.
            FA.FAConnectResponse connectResp = null;
            // The request, not the response, selects the pass-through path, and only an exact type
            // match counts. A subclass of FAFdtPassThroughConnectRequest therefore goes to the
            // typed branches. mTransformer is used without a check, so it must already be set,
            // normally by converting the same request with ConvertConnectRequestToFdt.
            if (request != null && request.GetType() == typeof(FAFdtPassThroughConnectRequest))
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.DEBUG,
                    string.Format("Inside request.GetType()"),
                    "CommServiceTypeConversionHelper",
                    "ConvertConnectResponseToCS()"
                );
                //Creating FDT 1.2 connect response 
                string content = mTransformer.CreateConnectResponseXml(connectResponse);
                // The FDT response is rendered to XML text and wrapped. The communication
                // reference is also copied onto the wrapper as a typed property.
                connectResp = new FA.FAFdtPassThroughConnectResponse(content);
                connectResp.CommunicationReference = connectResponse.CommunicationReference;
            }
            else if (connectResponse is HartConnectResponse)
            {
                Logger.LogInternalMessage(
                  InternalLogCategory.DEBUG,
                  string.Format("connectResponse is HartConnectResponse"),
                  "CommServiceTypeConversionHelper",
                  "ConvertConnectResponseToCS()"
                );
                HartConnectResponse hartConnectResponse = connectResponse as HartConnectResponse;
                // The device address is rebuilt only if present, mirroring the request direction.
                // The long address inside it is likewise optional.
                FA.FAHartDeviceAddress hartDeviceAddress = null;
                if (hartConnectResponse.Address != null)
                {
                    FA.FAHartLongAddress hartLongAddress = null;
                    if (hartConnectResponse.Address.LongAddress != null)
                    {
                        hartLongAddress = new FA.FAHartLongAddress(
                            hartConnectResponse.Address.LongAddress.Address1,
                            hartConnectResponse.Address.LongAddress.Address2,
                            hartConnectResponse.Address.LongAddress.Address3,
                            hartConnectResponse.Address.LongAddress.Address4,
                            hartConnectResponse.Address.LongAddress.Address5);
                    }

                    // The addressing mode is converted with Enum.ToObject, by numeric value. Each
                    // FDT mode lands on the FA member with the same number, whereas the request
                    // direction matched modes by name through a switch.
                    hartDeviceAddress = new FA.FAHartDeviceAddress(
                        hartConnectResponse.Address.ShortAddress,
                        hartConnectResponse.Address.ShortTag,
                        hartConnectResponse.Address.LongTag,
                        (FA.FAHartDeviceAddress.FAAddressingModeSelection)Enum.ToObject(typeof(FA.FAHartDeviceAddress.FAAddressingModeSelection), hartConnectResponse.Address.AddressingMode),
                        hartLongAddress);
                }
                // CommunicationReference, PreambleCount, PrimaryMaster and the rebuilt address all
                // go through the FA constructor.
                connectResp = new FA.FAHartConnectResponse(hartConnectResponse.CommunicationReference, hartConnectResponse.PreambleCount, hartConnectResponse.PrimaryMaster, hartDeviceAddress);
            }
            else if (connectResponse is Lannovex.Fdt.Communication.FFH1.FFH1ConnectResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1ConnectResponse ffh1ConnectResponse = connectResponse as Lannovex.Fdt.Communication.FFH1.FFH1ConnectResponse;
                // The FFH1 connect response carries only the reference and the node ID.
                FA.FAFFH1ConnectResponse fAFFH1ConnectResponse = new FA.FAFFH1ConnectResponse();
                fAFFH1ConnectResponse.CommunicationReference = ffh1ConnectResponse.CommunicationReference;
                fAFFH1ConnectResponse.NodeId = ffh1ConnectResponse.NodeId;
                connectResp = fAFFH1ConnectResponse;
            }
            else if (connectResponse is Fdt.Communication.Profibus.Dpv1ConnectResponse)
            {
                Fdt.Communication.Profibus.Dpv1ConnectResponse Dpv1ConnectResponse = connectResponse as Fdt.Communication.Profibus.Dpv1ConnectResponse;
                // Each Dpv1 response part is rebuilt only when present. The redundant addresses
                // follow the same null-versus-empty rule as the request direction, with each entry
                // keeping only its BusAddress.
                FA.FAProfibusDeviceAddress destBusAddress = null;
                if (Dpv1ConnectResponse.BusAddress != null)
                {
                    destBusAddress = new FA.FAProfibusDeviceAddress(Dpv1ConnectResponse.BusAddress.BusAddress)
                    { 
                        IsReadable = Dpv1ConnectResponse.BusAddress.IsReadable, 
                        IsWritable = Dpv1ConnectResponse.BusAddress.IsWritable 
                    };
                }

                FA.FAProfibusNetworkAddress destNetworkAddress = null;
                if (Dpv1ConnectResponse.DestNetworkAddress != null)
                {
                    destNetworkAddress = new FA.FAProfibusNetworkAddress(Dpv1ConnectResponse.DestNetworkAddress.Api, 
                        Dpv1ConnectResponse.DestNetworkAddress.Scl, 
                        Dpv1ConnectResponse.DestNetworkAddress.NetworkMacAddress);
                }

                List<FA.FAProfibusSlaveAddress> redundantAddressList = null;
                if (Dpv1ConnectResponse.RedundantAddresses != null)
                {
                    redundantAddressList = new List<FA.FAProfibusSlaveAddress>();
                    foreach (ProfibusSlaveAddress redundantAddres in Dpv1ConnectResponse.RedundantAddresses)
                    {
                        redundantAddressList.Add(new FA.FAProfibusSlaveAddress(redundantAddres.BusAddress));
                    }
                }

                FA.FAProfibusNetworkAddress srcNetworkAddress = null;
                if (Dpv1ConnectResponse.SrcNetworkAddress != null)
                {
                    srcNetworkAddress = new FA.FAProfibusNetworkAddress(Dpv1ConnectResponse.SrcNetworkAddress.Api,
                        Dpv1ConnectResponse.SrcNetworkAddress.Scl,
                        Dpv1ConnectResponse.SrcNetworkAddress.NetworkMacAddress);
                }

                FA.FADpv1ConnectResponse fADpv1ConnectResponse = new FA.FADpv1ConnectResponse();
                fADpv1ConnectResponse.BusAddress = destBusAddress;
                fADpv1ConnectResponse.Api = Dpv1ConnectResponse.Api;
                fADpv1ConnectResponse.CommunicationReference = Dpv1ConnectResponse.CommunicationReference;
                fADpv1ConnectResponse.DestNetworkAddress = destNetworkAddress;
                // ErrorCode and MaxLenDataUnit appear only on the response side and are copied
                // unchanged.
                fADpv1ConnectResponse.ErrorCode = Dpv1ConnectResponse.ErrorCode;
                fADpv1ConnectResponse.MaxLenDataUnit = Dpv1ConnectResponse.MaxLenDataUnit;
                fADpv1ConnectResponse.RedundantAddresses = redundantAddressList;
                fADpv1ConnectResponse.SrcNetworkAddress = srcNetworkAddress;
                connectResp = fADpv1ConnectResponse;
            }
            else if (connectResponse is Lannovex.Fdt.Communication.ISA100.ISA100ConnectResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100ConnectResponse isa100ConnectResponse = connectResponse as Lannovex.Fdt.Communication.ISA100.ISA100ConnectResponse;

                FA.FAISA100ConnectResponse fAISA100ConnectResponse = new FA.FAISA100ConnectResponse();
                fAISA100ConnectResponse.CommunicationReference = isa100ConnectResponse.CommunicationReference;
                fAISA100ConnectResponse.NodeId = isa100ConnectResponse.NodeId;
                // Status goes through GetFAISA100Status, which dereferences it at once, so the
                // library response must carry a non-null Status.
                fAISA100ConnectResponse.Status = GetFAISA100Status(isa100ConnectResponse.Status);
                connectResp = fAISA100ConnectResponse;
            }
            return connectResp;
        }

        /// <summary>
        /// This method converts the FDT DisconnectResponse to FA DisconnectResponse
        /// </summary>
        /// <param name="disconnectResponse">FDT DisconnectResponse to be converted</param>
        /// <returns></returns>
        public FA.FADisconnectResponse ConvertDisconnectResponseToCS(DisconnectResponse disconnectResponse, FADisconnectRequest request)
        {
            // Stays null when the request is not pass-through and the response type matches no
            // branch.
            FA.FADisconnectResponse disconnectResp = null;
            // Uses the same exact-type test and unchecked use of mTransformer as the connect
            // response. The pass-through wrapper gets only the XML text, with no typed reference
            // set here.
            if (request != null && request.GetType() == typeof(FAFdtPassThroughDisconnectRequest))
            {
                //Creating FDT 1.2 disconnect response 
                string content = mTransformer.CreateDisconnectResponseXml(disconnectResponse);
                disconnectResp = new FA.FAFdtPassThroughDisconnectResponse(content);
            }
            else if (disconnectResponse is HartDisconnectResponse)
            {
                HartDisconnectResponse hartDisconnectResponse = disconnectResponse as HartDisconnectResponse;
                // The Hart disconnect response keeps only the communication reference, passed
                // through the constructor.
                disconnectResp = new FA.FAHartDisconnectResponse(hartDisconnectResponse.CommunicationReference);
            }
            else if (disconnectResponse is Lannovex.Fdt.Communication.FFH1.FFH1DisconnectResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1DisconnectResponse ffh1DisconnectResponse = disconnectResponse as Lannovex.Fdt.Communication.FFH1.FFH1DisconnectResponse;
                FA.FAFFH1DisconnectResponse fAFFH1DisconnectResponse = new FA.FAFFH1DisconnectResponse();
                // FFH1 copies the reference and the node ID through setters.
                fAFFH1DisconnectResponse.CommunicationReference = ffh1DisconnectResponse.CommunicationReference;
                fAFFH1DisconnectResponse.NodeId = ffh1DisconnectResponse.NodeId;
                disconnectResp = fAFFH1DisconnectResponse;
            }
            else if (disconnectResponse is Fdt.Communication.Profibus.Dpv1DisconnectResponse)
            {
                Fdt.Communication.Profibus.Dpv1DisconnectResponse Dpv1DisconnectResponse = disconnectResponse as Fdt.Communication.Profibus.Dpv1DisconnectResponse;
                // Like Hart, the Dpv1 disconnect response keeps only the reference.
                disconnectResp = new FA.FADpv1DisconnectResponse(Dpv1DisconnectResponse.CommunicationReference);
            }
            else if (disconnectResponse is Lannovex.Fdt.Communication.ISA100.ISA100DisconnectResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100DisconnectResponse isa100DisconnectResponse = disconnectResponse as Lannovex.Fdt.Communication.ISA100.ISA100DisconnectResponse;
                FA.FAISA100DisconnectResponse fAISA100DisconnectResponse = new FA.FAISA100DisconnectResponse();
                fAISA100DisconnectResponse.CommunicationReference = isa100DisconnectResponse.CommunicationReference;
                fAISA100DisconnectResponse.NodeId = isa100DisconnectResponse.NodeId;
                // The ISA100 status is converted by name through GetFAISA100Status and must be
                // non-null.
                fAISA100DisconnectResponse.Status = GetFAISA100Status(isa100DisconnectResponse.Status);
                disconnectResp = fAISA100DisconnectResponse;
            }
            return disconnectResp;
        }

        /// <summary>
        /// This method converts the FDT TransactionResponse to FA TransactionResponse
        /// </summary>
        /// <param name="item">FDT TransactionResponse object to be converted</param>
        /// <returns>Set of FA TransactionResponses</returns>
        public FA.FATransactionResponse ConvertTransactionResponseToCS(Fdt.Communication.TransactionResponse item, List<FA.FATransactionRequest> request)
        {
            // item.GetType() is evaluated for this log message before anything else, so item must
            // be non-null.
            Logger.LogInternalMessage(
                InternalLogCategory.DEBUG,
                string.Format("Transaction response: \nResponse type = {0};", item.GetType().ToString()),
                "CommServiceTypeConversionHelper",
                "ConvertTransactionResponseToCS()"
            );
            FA.FATransactionResponse fATransactionResponse = null;
            // Pass-through is decided by the first FA request alone, using an exact type match. A
            // null or empty request list sends the response through the typed branches.
            if (request != null && request.Count > 0 && request[0].GetType() == typeof(FAFdtPassThroughTransactionRequest))
            {
                string content = string.Empty;
                // A response carrying ErrorInformation is rendered as communication-error XML
                // instead of a response body. The pass-through caller receives one or the other,
                // never both.
                if (item.ErrorInformation != null)
                {
                    content = mTransformer.CreateCommunicationErrorXml(item.ErrorInformation);
                }
                else
                {
                    content = mTransformer.CreateTransactionResponseXml(item);
                }
                Logger.LogInternalMessage(
                    InternalLogCategory.DEBUG,
                    string.Format("Transaction response: \nResponse = {0}", content),
                    "CommServiceTypeConversionHelper",
                    "ConvertTransactionResponseToCS()"
                );
                // The wrapper pairs the XML text with the FDT response's Id.
                fATransactionResponse = new FA.FAFdtPassThroughTransactionResponse(content, item.Id);
            }
            else if (item is HartTransactionResponse)
            {
                HartTransactionResponse hartTransaction = item as HartTransactionResponse;
                // The Hart status is built only when present. DeviceStatus goes to the constructor
                // and is set again in the initializer, together with the command and communication
                // statuses.
                FA.FAHartStatus hartStatus = null;
                if (hartTransaction.Status != null)
                {
                    hartStatus = new FA.FAHartStatus(hartTransaction.Status.DeviceStatus) 
                    { 
                        CommandStatus = hartTransaction.Status.CommandStatus, 
                        CommunicationStatus = hartTransaction.Status.CommunicationStatus, 
                        DeviceStatus = hartTransaction.Status.DeviceStatus 
                    };
                }
                // Reference, command number, burst frame and status are passed to the constructor.
                // Data, Id and the converted error are set afterwards.
                FA.FAHartTransactionResponse fAhartTransactionResp = new FA.FAHartTransactionResponse(hartTransaction.CommunicationReference, hartTransaction.CommandNumber, hartTransaction.BurstFrame, hartStatus);
                fAhartTransactionResp.CommunicationData = hartTransaction.CommunicationData;
                fAhartTransactionResp.Id = hartTransaction.Id;
                // Error details are converted recursively by ConvertCommunicationErrorToCS, which
                // returns null when the FDT response has none.
                fAhartTransactionResp.ErrorInformation = ConvertCommunicationErrorToCS(hartTransaction.ErrorInformation);
                fATransactionResponse = fAhartTransactionResp;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse ffh1SmIdentifyResp = item as Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse;
                // A null entry list stays null, and an empty one becomes an empty FA list. Each
                // entry keeps only its DeviceId and Tag.
                List<FA.FAFFH1SmIdentifyResponseEntry> fAFFH1SmIdentifyResponseEntries = null;
                if (ffh1SmIdentifyResp.SmIdentifyResponseEntries != null)
                {
                    fAFFH1SmIdentifyResponseEntries = new List<FA.FAFFH1SmIdentifyResponseEntry>();
                    foreach (Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponseEntry ffh1SmIdentifyResponseEntry in ffh1SmIdentifyResp.SmIdentifyResponseEntries)
                    {
                        FA.FAFFH1SmIdentifyResponseEntry fAFFH1SmIdentifyResponseEntry = new FA.FAFFH1SmIdentifyResponseEntry() 
                        { 
                            DeviceId = ffh1SmIdentifyResponseEntry.DeviceId, 
                            Tag = ffh1SmIdentifyResponseEntry.Tag 
                        };
                        fAFFH1SmIdentifyResponseEntries.Add(fAFFH1SmIdentifyResponseEntry);
                    }
                }
                FA.FAFFH1SmIdentifyResponse fAFFH1SmIdentifyResponse = new FA.FAFFH1SmIdentifyResponse();
                fAFFH1SmIdentifyResponse.Id = ffh1SmIdentifyResp.Id;
                fAFFH1SmIdentifyResponse.NodeId = ffh1SmIdentifyResp.NodeId;
                fAFFH1SmIdentifyResponse.CommunicationReference = ffh1SmIdentifyResp.CommunicationReference;
                fAFFH1SmIdentifyResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1SmIdentifyResp.ErrorInformation);
                fAFFH1SmIdentifyResponse.SmIdentifyResponseEntries = fAFFH1SmIdentifyResponseEntries;
                fATransactionResponse = fAFFH1SmIdentifyResponse;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse ffh1FmsInitiateResp = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse;

                // The initiate response copies the values the called side reports: access
                // protection, password and access groups, profile number and the object-dictionary
                // version.
                FA.FAFFH1FmsInitiateResponse fAFFH1FmsInitiateResponse = new FA.FAFFH1FmsInitiateResponse();
                fAFFH1FmsInitiateResponse.AccessProtectionSupportedCalled = ffh1FmsInitiateResp.AccessProtectionSupportedCalled;
                fAFFH1FmsInitiateResponse.CommunicationReference = ffh1FmsInitiateResp.CommunicationReference;
                fAFFH1FmsInitiateResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsInitiateResp.ErrorInformation);
                fAFFH1FmsInitiateResponse.Id = ffh1FmsInitiateResp.Id;
                fAFFH1FmsInitiateResponse.NodeId = ffh1FmsInitiateResp.NodeId;
                fAFFH1FmsInitiateResponse.PasswordAndAccessGroupsCalled = ffh1FmsInitiateResp.PasswordAndAccessGroupsCalled;
                fAFFH1FmsInitiateResponse.ProfileNumberCalled = ffh1FmsInitiateResp.ProfileNumberCalled;
                fAFFH1FmsInitiateResponse.VersionOd = ffh1FmsInitiateResp.VersionOd;
                fATransactionResponse = fAFFH1FmsInitiateResponse;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1SmStandardResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1SmStandardResponse ffh1SmStandardResp = item as Lannovex.Fdt.Communication.FFH1.FFH1SmStandardResponse;

                // The communication reference goes through the FA constructor, and the other
                // values are set afterwards.
                FA.FAFFH1SmStandardResponse fAFFH1SmStandardResponse = new FA.FAFFH1SmStandardResponse(ffh1SmStandardResp.CommunicationReference);
                fAFFH1SmStandardResponse.Id = ffh1SmStandardResp.Id;
                fAFFH1SmStandardResponse.NodeId = ffh1SmStandardResp.NodeId;
                // The service ID is parsed by name into its own library enum type, and the boxed
                // result is then cast to the FA enum. Any exception from either step is swallowed,
                // leaving smServiceID at its default. The reason code on the next line follows the
                // same pattern.
                try { fAFFH1SmStandardResponse.smServiceID = (FA.FAFFH1SmServiceID)Enum.Parse(ffh1SmStandardResp.smServiceID.GetType(), ffh1SmStandardResp.smServiceID.ToString()); }
                catch { }
                try { fAFFH1SmStandardResponse.smStandardResponseReasonCode = (FA.FAFFH1SmStandardResponseReasonCode)Enum.Parse(ffh1SmStandardResp.smStandardResponseReasonCode.GetType(), ffh1SmStandardResp.smStandardResponseReasonCode.ToString()); }
                catch { }
                fATransactionResponse = fAFFH1SmStandardResponse;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateError)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateError ffh1FmsInitiateError = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateError;

                // Builds the FA initiate error level by level. Each nested object
                // (CommonErrorType, then ErrorInfo, then ErrorDescription) is created only when
                // its library counterpart exists.
                FA.FAFFH1FmsInitiateError fAFFH1FmsInitiateError = new FA.FAFFH1FmsInitiateError(ffh1FmsInitiateError.CommunicationReference);
                fAFFH1FmsInitiateError.Id = ffh1FmsInitiateError.Id;
                fAFFH1FmsInitiateError.nodeId = ffh1FmsInitiateError.nodeId;
                fAFFH1FmsInitiateError.maxFmsPduReceivingCalled = ffh1FmsInitiateError.maxFmsPduReceivingCalled;
                fAFFH1FmsInitiateError.maxFmsPduSendingCalled = ffh1FmsInitiateError.maxFmsPduSendingCalled;
                fAFFH1FmsInitiateError.fmsFeaturesSupported = ffh1FmsInitiateError.fmsFeaturesSupported;
                if (ffh1FmsInitiateError.CommonErrorType != null)
                {
                    fAFFH1FmsInitiateError.CommonErrorType = new FA.FAFFH1CommonErrorType();
                    fAFFH1FmsInitiateError.CommonErrorType.nodeId = ffh1FmsInitiateError.CommonErrorType.nodeId;
                    if(ffh1FmsInitiateError.CommonErrorType.ErrorInfo != null)
                    {
                        fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo = new FA.FAFFH1ErrorInfo();
                        // ErrorInfo.nodeId is taken from the outer error's nodeId.
                        // CommonErrorType.nodeId above and ErrorDescription.nodeid below come from
                        // their own library objects.
                        fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.nodeId = ffh1FmsInitiateError.nodeId;
                        fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.additionalCode = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.additionalCode;
                        fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.additionalDescription = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.additionalDescription;
                        fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.errorClass = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.errorClass;
                        fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.errorCode = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.errorCode;
                        if (ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription != null)
                        {
                            fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription = new FA.FAFFH1ErrorDescription();
                            fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid;
                            fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor;
                            fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.index = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.index;
                            fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.name = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.name;
                        }
                    }
                    
                }
                fATransactionResponse = fAFFH1FmsInitiateError;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsServiceError)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsServiceError ffh1FmsServiceError = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsServiceError;

                // A service error may carry two independent parts, CommonErrorType and
                // ODErrorType. Each is rebuilt only if present, with the same nesting as the
                // initiate error.
                FA.FAFFH1FmsServiceError fAFFH1FmsServiceError = new FA.FAFFH1FmsServiceError(ffh1FmsServiceError.CommunicationReference);
                fAFFH1FmsServiceError.Id = ffh1FmsServiceError.Id;
                fAFFH1FmsServiceError.nodeId = ffh1FmsServiceError.nodeId;
                if (ffh1FmsServiceError.CommonErrorType != null)
                {
                    fAFFH1FmsServiceError.CommonErrorType = new FA.FAFFH1CommonErrorType();
                    fAFFH1FmsServiceError.CommonErrorType.nodeId = ffh1FmsServiceError.CommonErrorType.nodeId;

                    if(ffh1FmsServiceError.CommonErrorType.ErrorInfo != null)
                    {
                        fAFFH1FmsServiceError.CommonErrorType.ErrorInfo = new FA.FAFFH1ErrorInfo();
                        // As in the initiate error, the ErrorInfo node ID is copied from the outer
                        // error rather than from CommonErrorType.
                        fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.nodeId = ffh1FmsServiceError.nodeId;
                        fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.additionalCode = ffh1FmsServiceError.CommonErrorType.ErrorInfo.additionalCode;
                        fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.additionalDescription = ffh1FmsServiceError.CommonErrorType.ErrorInfo.additionalDescription;
                        fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.errorClass = ffh1FmsServiceError.CommonErrorType.ErrorInfo.errorClass;
                        fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.errorCode = ffh1FmsServiceError.CommonErrorType.ErrorInfo.errorCode;
                        if (ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription != null)
                        {
                            fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription = new FA.FAFFH1ErrorDescription();
                            fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid;
                            fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor;
                            fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.index = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.index;
                            fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.name = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.name;
                        }
                    }
                    
                }
                if (ffh1FmsServiceError.ODErrorType != null)
                {
                    fAFFH1FmsServiceError.ODErrorType = new FA.FAFFH1ODErrorType();
                    // Both ODErrorType.nodeId and the ErrorInfo nodeId inside it are copied from
                    // the outer error's nodeId.
                    fAFFH1FmsServiceError.ODErrorType.nodeId = ffh1FmsServiceError.nodeId;
                    if (ffh1FmsServiceError.ODErrorType.ErrorInfo != null)
                    {
                        fAFFH1FmsServiceError.ODErrorType.ErrorInfo = new FA.FAFFH1ErrorInfo();
                        fAFFH1FmsServiceError.ODErrorType.ErrorInfo.nodeId = ffh1FmsServiceError.nodeId;
                        fAFFH1FmsServiceError.ODErrorType.ErrorInfo.additionalCode = ffh1FmsServiceError.ODErrorType.ErrorInfo.additionalCode;
                        fAFFH1FmsServiceError.ODErrorType.ErrorInfo.additionalDescription = ffh1FmsServiceError.ODErrorType.ErrorInfo.additionalDescription;
                        fAFFH1FmsServiceError.ODErrorType.ErrorInfo.errorClass = ffh1FmsServiceError.ODErrorType.ErrorInfo.errorClass;
                        fAFFH1FmsServiceError.ODErrorType.ErrorInfo.errorCode = ffh1FmsServiceError.ODErrorType.ErrorInfo.errorCode;
                        if (ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription != null)
                        {
                            fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription = new FA.FAFFH1ErrorDescription();
                            fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.nodeid = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.nodeid;
                            fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.descriptor = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.descriptor;
                            fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.index = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.index;
                            fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.name = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.name;
                        }
                    }
                    // The object-dictionary Index is copied together with its read and write
                    // access flags when present.
                    if(ffh1FmsServiceError.ODErrorType.Index != null)
                    {
                        fAFFH1FmsServiceError.ODErrorType.Index = new FA.FAFFH1Index();
                        fAFFH1FmsServiceError.ODErrorType.Index.Index = ffh1FmsServiceError.ODErrorType.Index.Index;
                        fAFFH1FmsServiceError.ODErrorType.Index.ReadAccess = ffh1FmsServiceError.ODErrorType.Index.ReadAccess;
                        fAFFH1FmsServiceError.ODErrorType.Index.WriteAccess = ffh1FmsServiceError.ODErrorType.Index.WriteAccess;
                    }
                }
                fATransactionResponse = fAFFH1FmsServiceError;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse ffh1FmsReadResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse;

                FA.FAFFH1FmsReadResponse fAFFH1FmsReadResponse = new FA.FAFFH1FmsReadResponse();
                // A null CommunicationData wrapper yields null bytes instead of an exception. The
                // FA side holds the unwrapped byte array.
                fAFFH1FmsReadResponse.CommunicationData = ffh1FmsReadResponse.CommunicationData == null ? null : ffh1FmsReadResponse.CommunicationData.ByteArray;
                fAFFH1FmsReadResponse.CommunicationReference = ffh1FmsReadResponse.CommunicationReference;
                fAFFH1FmsReadResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsReadResponse.ErrorInformation);
                fAFFH1FmsReadResponse.Id = ffh1FmsReadResponse.Id;
                fAFFH1FmsReadResponse.NodeId = ffh1FmsReadResponse.NodeId;
                fATransactionResponse = fAFFH1FmsReadResponse;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse ffh1FmsStandardResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse;

                FA.FAFFH1FmsStandardResponse fAFFH1FmsStandardResponse = new FA.FAFFH1FmsStandardResponse();
                fAFFH1FmsStandardResponse.CommunicationReference = ffh1FmsStandardResponse.CommunicationReference;
                fAFFH1FmsStandardResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsStandardResponse.ErrorInformation);
                fAFFH1FmsStandardResponse.Id = ffh1FmsStandardResponse.Id;
                fAFFH1FmsStandardResponse.NodeId = ffh1FmsStandardResponse.NodeId;
                // ResponseType maps by numeric value via Enum.ToObject, which selects the FA
                // member with the same number.
                fAFFH1FmsStandardResponse.ResponseType = (FA.FAFFH1ResponseType)Enum.ToObject(typeof(FA.FAFFH1ResponseType), ffh1FmsStandardResponse.ResponseType);
                fATransactionResponse = fAFFH1FmsStandardResponse;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse ffh1FmsGetOdResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse;

                FA.FAFFH1FmsGetOdResponse fAFFH1FmsGetOdResponse = new FA.FAFFH1FmsGetOdResponse();
                // Unwraps the library data to raw bytes, with null passing through as null.
                fAFFH1FmsGetOdResponse.CommunicationData = ffh1FmsGetOdResponse.CommunicationData == null ? null : ffh1FmsGetOdResponse.CommunicationData.ByteArray;
                fAFFH1FmsGetOdResponse.CommunicationReference = ffh1FmsGetOdResponse.CommunicationReference;
                fAFFH1FmsGetOdResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsGetOdResponse.ErrorInformation);
                fAFFH1FmsGetOdResponse.Id = ffh1FmsGetOdResponse.Id;
                // MoreFollows and NumberOfObjectDescriptions are copied unchanged alongside the
                // data.
                fAFFH1FmsGetOdResponse.MoreFollows = ffh1FmsGetOdResponse.MoreFollows;
                fAFFH1FmsGetOdResponse.NodeId = ffh1FmsGetOdResponse.NodeId;
                fAFFH1FmsGetOdResponse.NumberOfObjectDescriptions = ffh1FmsGetOdResponse.NumberOfObjectDescriptions;
                fATransactionResponse = fAFFH1FmsGetOdResponse;
            }
            else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse)
            {
                Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse ffh1FmsIdentifyResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse;

                // The identify response copies Vendor, Model and Revision together with the usual
                // Id, node, reference and converted error.
                FA.FAFFH1FmsIdentifyResponse fAFFH1FmsIdentifyResponse = new FA.FAFFH1FmsIdentifyResponse();
                fAFFH1FmsIdentifyResponse.Id = ffh1FmsIdentifyResponse.Id;
                fAFFH1FmsIdentifyResponse.NodeId = ffh1FmsIdentifyResponse.NodeId;
                fAFFH1FmsIdentifyResponse.Vendor = ffh1FmsIdentifyResponse.Vendor;
                fAFFH1FmsIdentifyResponse.Model = ffh1FmsIdentifyResponse.Model;
                fAFFH1FmsIdentifyResponse.Revision = ffh1FmsIdentifyResponse.Revision;
                fAFFH1FmsIdentifyResponse.CommunicationReference = ffh1FmsIdentifyResponse.CommunicationReference;
                fAFFH1FmsIdentifyResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsIdentifyResponse.ErrorInformation);
                fATransactionResponse = fAFFH1FmsIdentifyResponse;
            }
            else if (item is Fdt.Communication.Profibus.Dpv1ReadResponse)
            {
                Fdt.Communication.Profibus.Dpv1ReadResponse Dpv1ReadResponse = item as Fdt.Communication.Profibus.Dpv1ReadResponse;

                FA.FADpv1ReadResponse fADpv1ReadResponse = new FA.FADpv1ReadResponse();
                // The Dpv1 read response keeps the data bytes, ErrorCode, Index and Slot. The
                // write response below keeps the same values except the data.
                fADpv1ReadResponse.CommunicationData = Dpv1ReadResponse.CommunicationData;
                fADpv1ReadResponse.CommunicationReference = Dpv1ReadResponse.CommunicationReference;
                fADpv1ReadResponse.ErrorCode = Dpv1ReadResponse.ErrorCode;
                fADpv1ReadResponse.ErrorInformation = ConvertCommunicationErrorToCS(Dpv1ReadResponse.ErrorInformation);
                fADpv1ReadResponse.Id = Dpv1ReadResponse.Id;
                fADpv1ReadResponse.Index = Dpv1ReadResponse.Index;
                fADpv1ReadResponse.Slot = Dpv1ReadResponse.Slot;
                fATransactionResponse = fADpv1ReadResponse;
            }
            else if (item is Fdt.Communication.Profibus.Dpv1WriteResponse)
            {
                Fdt.Communication.Profibus.Dpv1WriteResponse Dpv1WriteResponse = item as Fdt.Communication.Profibus.Dpv1WriteResponse;

                FA.FADpv1WriteResponse fADpv1WriteResponse = new FA.FADpv1WriteResponse();
                fADpv1WriteResponse.CommunicationReference = Dpv1WriteResponse.CommunicationReference;
                fADpv1WriteResponse.ErrorCode = Dpv1WriteResponse.ErrorCode;
                fADpv1WriteResponse.ErrorInformation = ConvertCommunicationErrorToCS(Dpv1WriteResponse.ErrorInformation);
                fADpv1WriteResponse.Id = Dpv1WriteResponse.Id;
                fADpv1WriteResponse.Index = Dpv1WriteResponse.Index;
                fADpv1WriteResponse.Slot = Dpv1WriteResponse.Slot;
                fATransactionResponse = fADpv1WriteResponse;
            }
            else if (item is Lannovex.Fdt.Communication.ISA100.ISA100ConnectPortResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100ConnectPortResponse isa100ConnectPortResp = item as Lannovex.Fdt.Communication.ISA100.ISA100ConnectPortResponse;

                FA.FAISA100ConnectPortResponse fAISA100ConnectPortResponse = new FA.FAISA100ConnectPortResponse();
                // Both the session CommunicationReference and the PortCommunicationReference are
                // copied.
                fAISA100ConnectPortResponse.CommunicationReference = isa100ConnectPortResp.CommunicationReference;
                fAISA100ConnectPortResponse.ErrorInformation = ConvertCommunicationErrorToCS(isa100ConnectPortResp.ErrorInformation);
                fAISA100ConnectPortResponse.Id = isa100ConnectPortResp.Id;
                fAISA100ConnectPortResponse.NodeId = isa100ConnectPortResp.NodeId;
                fAISA100ConnectPortResponse.PortCommunicationReference = isa100ConnectPortResp.PortCommunicationReference;
                // All ISA100 responses route their Status through GetFAISA100Status, which
                // requires a non-null Status.
                fAISA100ConnectPortResponse.Status = GetFAISA100Status(isa100ConnectPortResp.Status);
                fATransactionResponse = fAISA100ConnectPortResponse;
            }
            else if (item is Lannovex.Fdt.Communication.ISA100.ISA100DisconnectPortResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100DisconnectPortResponse isa100DisconnectPortResp = item as Lannovex.Fdt.Communication.ISA100.ISA100DisconnectPortResponse;

                FA.FAISA100DisconnectPortResponse fAISA100DisconnectPortResponse = new FA.FAISA100DisconnectPortResponse();
                // The port-disconnect response is given only the port reference, not a
                // CommunicationReference.
                fAISA100DisconnectPortResponse.ErrorInformation = ConvertCommunicationErrorToCS(isa100DisconnectPortResp.ErrorInformation);
                fAISA100DisconnectPortResponse.Id = isa100DisconnectPortResp.Id;
                fAISA100DisconnectPortResponse.NodeId = isa100DisconnectPortResp.NodeId;
                fAISA100DisconnectPortResponse.PortCommunicationReference = isa100DisconnectPortResp.PortCommunicationReference;
                fAISA100DisconnectPortResponse.Status = GetFAISA100Status(isa100DisconnectPortResp.Status);
                fATransactionResponse = fAISA100DisconnectPortResponse;
            }
            else if (item is Lannovex.Fdt.Communication.ISA100.ISA100MethodResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100MethodResponse isa100MethodResp = item as Lannovex.Fdt.Communication.ISA100.ISA100MethodResponse;

                FA.FAISA100MethodResponse fAISA100MethodResponse = new FA.FAISA100MethodResponse();
                // CommunicationData must be non-null, because its ByteArray and NodeId are read
                // without a check. The same holds for the read and subscribe responses below.
                fAISA100MethodResponse.CommunicationData = new FA.ISA100CommunicationData()
                { 
                    ByteArray = isa100MethodResp.CommunicationData.ByteArray, 
                    NodeId = isa100MethodResp.CommunicationData.NodeId 
                };
                fAISA100MethodResponse.CommunicationReference = isa100MethodResp.CommunicationReference;
                fAISA100MethodResponse.ErrorInformation = ConvertCommunicationErrorToCS(isa100MethodResp.ErrorInformation);
                fAISA100MethodResponse.Id = isa100MethodResp.Id;
                fAISA100MethodResponse.NodeId = isa100MethodResp.NodeId;
                fAISA100MethodResponse.PortCommunicationReference = isa100MethodResp.PortCommunicationReference;
                fAISA100MethodResponse.Status = GetFAISA100Status(isa100MethodResp.Status);
                fATransactionResponse = fAISA100MethodResponse;
            }
            else if (item is Lannovex.Fdt.Communication.ISA100.ISA100ReadResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100ReadResponse isa100ReadResp = item as Lannovex.Fdt.Communication.ISA100.ISA100ReadResponse;

                FA.FAISA100ReadResponse fAISA100ReadResponse = new FA.FAISA100ReadResponse();
                fAISA100ReadResponse.CommunicationData = new FA.ISA100CommunicationData()
                { 
                    ByteArray = isa100ReadResp.CommunicationData.ByteArray, 
                    NodeId = isa100ReadResp.CommunicationData.NodeId 
                };
                fAISA100ReadResponse.CommunicationReference = isa100ReadResp.CommunicationReference;
                fAISA100ReadResponse.ErrorInformation = ConvertCommunicationErrorToCS(isa100ReadResp.ErrorInformation);
                fAISA100ReadResponse.Id = isa100ReadResp.Id;
                fAISA100ReadResponse.NodeId = isa100ReadResp.NodeId;
                fAISA100ReadResponse.PortCommunicationReference = isa100ReadResp.PortCommunicationReference;
                fAISA100ReadResponse.Status = GetFAISA100Status(isa100ReadResp.Status);
                fATransactionResponse = fAISA100ReadResponse;
            }
            else if (item is Lannovex.Fdt.Communication.ISA100.ISA100SubscribeResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100SubscribeResponse isa100SubscribeResp = item as Lannovex.Fdt.Communication.ISA100.ISA100SubscribeResponse;

                FA.FAISA100SubscribeResponse fAISA100SubscribeResponse = new FA.FAISA100SubscribeResponse();
                fAISA100SubscribeResponse.CommunicationData = new FA.ISA100CommunicationData()
                { 
                    ByteArray = isa100SubscribeResp.CommunicationData.ByteArray, 
                    NodeId = isa100SubscribeResp.CommunicationData.NodeId 
                };
                fAISA100SubscribeResponse.CommunicationReference = isa100SubscribeResp.CommunicationReference;
                // ContentVersion and FreshnessSeqNo exist only on subscribe responses and are
                // copied unchanged.
                fAISA100SubscribeResponse.ContentVersion = isa100SubscribeResp.ContentVersion;
                fAISA100SubscribeResponse.ErrorInformation = ConvertCommunicationErrorToCS(isa100SubscribeResp.ErrorInformation);
                fAISA100SubscribeResponse.FreshnessSeqNo = isa100SubscribeResp.FreshnessSeqNo;
                fAISA100SubscribeResponse.Id = isa100SubscribeResp.Id;
                fAISA100SubscribeResponse.NodeId = isa100SubscribeResp.NodeId;
                fAISA100SubscribeResponse.PortCommunicationReference = isa100SubscribeResp.PortCommunicationReference;
                fAISA100SubscribeResponse.Status = GetFAISA100Status(isa100SubscribeResp.Status);
                fATransactionResponse = fAISA100SubscribeResponse;
            }
            else if (item is Lannovex.Fdt.Communication.ISA100.ISA100WriteResponse)
            {
                Lannovex.Fdt.Communication.ISA100.ISA100WriteResponse isa100WriteResp = item as Lannovex.Fdt.Communication.ISA100.ISA100WriteResponse;

                FA.FAISA100WriteResponse fAISA100WriteResponse = new FA.FAISA100WriteResponse();
                // The write response has no data payload; it carries the references, the error and
                // the converted status.
                fAISA100WriteResponse.CommunicationReference = isa100WriteResp.CommunicationReference;
                fAISA100WriteResponse.ErrorInformation = ConvertCommunicationErrorToCS(isa100WriteResp.ErrorInformation);
                fAISA100WriteResponse.Id = isa100WriteResp.Id;
                fAISA100WriteResponse.NodeId = isa100WriteResp.NodeId;
                fAISA100WriteResponse.PortCommunicationReference = isa100WriteResp.PortCommunicationReference;
                fAISA100WriteResponse.Status = GetFAISA100Status(isa100WriteResp.Status);
                fATransactionResponse = fAISA100WriteResponse;
            }

            // Null when the response type matches no branch and the request list does not mark
            // pass-through. The list overload drops such nulls.
            return fATransactionResponse;
        }

        /// <summary>
        /// Converts the FDT ISA100Status to FA ISA100status
        /// </summary>
        /// <param name="fdtISA100Status"></param>
        /// <returns></returns>
        private FA.ISA100Status GetFAISA100Status(Lannovex.Fdt.Datatypes.ISA100.ISA100Status fdtISA100Status)
        {
            // Status and StatusDetail are converted by name. Each value's text is parsed into the
            // library's own enum type, and the boxed result is then cast to the FA enum. The other
            // values are copied directly. The parameter is dereferenced at once, so callers must
            // pass a non-null status.
            FA.ISA100Status fAISA100Status = new FA.ISA100Status()
            {
                AdditionalCode = fdtISA100Status.AdditionalCode,
                AdditionalDescription = fdtISA100Status.AdditionalDescription,
                ServiceFeebackDescription = fdtISA100Status.ServiceFeebackDescription,
                ServiceFeedbackCode = fdtISA100Status.ServiceFeedbackCode,
                Status = (FA.ISA100Statuses)Enum.Parse(typeof(Lannovex.Fdt.Datatypes.ISA100.ISA100Statuses), fdtISA100Status.Status.ToString()),
                StatusCode = fdtISA100Status.StatusCode,
                StatusDescription = fdtISA100Status.StatusDescription,
                StatusDetail = (FA.ISA100StatusDetails)Enum.Parse(typeof(Lannovex.Fdt.Datatypes.ISA100.ISA100StatusDetails), fdtISA100Status.StatusDetail.ToString())
            };
            return fAISA100Status;
        }

        /// <summary>
        /// This method converts the FDT TransactionResponse to FA TransactionResponse
        /// </summary>
        /// <param name="fdtransactionResponse">FDT TransactionResponse object to be converted</param>
        /// <returns>Set of FA TransactionResponses</returns>
        public List<FA.FATransactionResponse> ConvertTransactionResponseToCS(List<Fdt.Communication.TransactionResponse> fdtransactionResponse, List<FA.FATransactionRequest> request)
        {
            // Always returns a list. A null or empty input gives an empty list and a warning in
            // the log.
            List<FA.FATransactionResponse> transactionResponses = new List<FA.FATransactionResponse>();
            if (fdtransactionResponse != null && fdtransactionResponse.Count > 0)
            {
                foreach (Fdt.Communication.TransactionResponse item in fdtransactionResponse)
                {
                    Logger.LogInternalMessage(
                        InternalLogCategory.DEBUG,
                        string.Format("Transaction response: \nResponse type = {0};", item.GetType().ToString()),
                        "CommServiceTypeConversionHelper",
                        "ConvertTransactionResponseToCS()"
                    );
                    FA.FATransactionResponse fATransactionResponse = null;
                    // Re-evaluated for every item, but it depends only on request[0]. Within one
                    // call, either every response becomes XML or none does.
                    if (request != null && request.Count > 0 && request[0].GetType() == typeof(FAFdtPassThroughTransactionRequest))
                    {
                        string content = string.Empty;
                        // Error information takes precedence over the response body, as in the
                        // single-item overload.
                        if (item.ErrorInformation != null)
                        {
                            content = mTransformer.CreateCommunicationErrorXml(item.ErrorInformation);
                        }
                        else
                        {
                            content = mTransformer.CreateTransactionResponseXml(item);
                        }
                        Logger.LogInternalMessage(
                            InternalLogCategory.DEBUG,
                            string.Format("Transaction response: \nResponse = {0}", content),
                            "CommServiceTypeConversionHelper",
                            "ConvertTransactionResponseToCS()"
                        );
                        fATransactionResponse = new FA.FAFdtPassThroughTransactionResponse(content, item.Id);
                    }
                    else if (item is HartTransactionResponse)
                    {
                        HartTransactionResponse hartTransaction = item as HartTransactionResponse;
                        FA.FAHartStatus hartStatus = null;
                        // The Hart status is rebuilt only when present, with DeviceStatus passed
                        // to the constructor and set again in the initializer.
                        if(hartTransaction.Status != null)
                        {
                            hartStatus = new FA.FAHartStatus(hartTransaction.Status.DeviceStatus) 
                            { 
                                CommandStatus = hartTransaction.Status.CommandStatus, 
                                CommunicationStatus = hartTransaction.Status.CommunicationStatus, 
                                DeviceStatus = hartTransaction.Status.DeviceStatus 
                            };
                        }
                        FA.FAHartTransactionResponse fAhartTransactionResp = new FA.FAHartTransactionResponse(hartTransaction.CommunicationReference, hartTransaction.CommandNumber, hartTransaction.BurstFrame, hartStatus);
                        fAhartTransactionResp.CommunicationData = hartTransaction.CommunicationData;
                        fAhartTransactionResp.Id = hartTransaction.Id;
                        fAhartTransactionResp.ErrorInformation = ConvertCommunicationErrorToCS(hartTransaction.ErrorInformation);
                        fATransactionResponse = fAhartTransactionResp;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse ffh1SmIdentifyResp = item as Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse;
                        
                        // Null entries stay null, and an empty list becomes an empty FA list.
                        List<FA.FAFFH1SmIdentifyResponseEntry> fAFFH1SmIdentifyResponseEntries = null;
                        if(ffh1SmIdentifyResp.SmIdentifyResponseEntries != null)
                        {
                            fAFFH1SmIdentifyResponseEntries = new List<FA.FAFFH1SmIdentifyResponseEntry>();
                            foreach (Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponseEntry ffh1SmIdentifyResponseEntry in ffh1SmIdentifyResp.SmIdentifyResponseEntries)
                            {
                                FA.FAFFH1SmIdentifyResponseEntry fAFFH1SmIdentifyResponseEntry = new FA.FAFFH1SmIdentifyResponseEntry() 
                                { 
                                    DeviceId = ffh1SmIdentifyResponseEntry.DeviceId, 
                                    Tag = ffh1SmIdentifyResponseEntry.Tag 
                                };
                                fAFFH1SmIdentifyResponseEntries.Add(fAFFH1SmIdentifyResponseEntry);
                            }
                        }
                        FA.FAFFH1SmIdentifyResponse fAFFH1SmIdentifyResponse = new FA.FAFFH1SmIdentifyResponse();
                        fAFFH1SmIdentifyResponse.Id = ffh1SmIdentifyResp.Id;
                        fAFFH1SmIdentifyResponse.NodeId = ffh1SmIdentifyResp.NodeId;
                        fAFFH1SmIdentifyResponse.CommunicationReference = ffh1SmIdentifyResp.CommunicationReference;
                        fAFFH1SmIdentifyResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1SmIdentifyResp.ErrorInformation);
                        fAFFH1SmIdentifyResponse.SmIdentifyResponseEntries = fAFFH1SmIdentifyResponseEntries;
                        fATransactionResponse = fAFFH1SmIdentifyResponse;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse ffh1FmsInitiateResp = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse;

                        FA.FAFFH1FmsInitiateResponse fAFFH1FmsInitiateResponse = new FA.FAFFH1FmsInitiateResponse();
                        fAFFH1FmsInitiateResponse.AccessProtectionSupportedCalled = ffh1FmsInitiateResp.AccessProtectionSupportedCalled;
                        fAFFH1FmsInitiateResponse.CommunicationReference = ffh1FmsInitiateResp.CommunicationReference;
                        fAFFH1FmsInitiateResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsInitiateResp.ErrorInformation);
                        fAFFH1FmsInitiateResponse.Id = ffh1FmsInitiateResp.Id;
                        fAFFH1FmsInitiateResponse.NodeId = ffh1FmsInitiateResp.NodeId;
                        fAFFH1FmsInitiateResponse.PasswordAndAccessGroupsCalled = ffh1FmsInitiateResp.PasswordAndAccessGroupsCalled;
                        fAFFH1FmsInitiateResponse.ProfileNumberCalled = ffh1FmsInitiateResp.ProfileNumberCalled;
                        fAFFH1FmsInitiateResponse.VersionOd = ffh1FmsInitiateResp.VersionOd;
                        fATransactionResponse = fAFFH1FmsInitiateResponse;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1SmStandardResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1SmStandardResponse ffh1SmStandardResp = item as Lannovex.Fdt.Communication.FFH1.FFH1SmStandardResponse;

                        FA.FAFFH1SmStandardResponse fAFFH1SmStandardResponse = new FA.FAFFH1SmStandardResponse(ffh1SmStandardResp.CommunicationReference);
                        fAFFH1SmStandardResponse.Id = ffh1SmStandardResp.Id;
                        fAFFH1SmStandardResponse.NodeId = ffh1SmStandardResp.NodeId;
                        // A failed parse or cast is swallowed and leaves the FA enum field at its
                        // default. The reason code on the next line follows the same pattern.
                        try { fAFFH1SmStandardResponse.smServiceID = (FA.FAFFH1SmServiceID)Enum.Parse(ffh1SmStandardResp.smServiceID.GetType(), ffh1SmStandardResp.smServiceID.ToString()); }
                        catch { }
                        try { fAFFH1SmStandardResponse.smStandardResponseReasonCode = (FA.FAFFH1SmStandardResponseReasonCode)Enum.Parse(ffh1SmStandardResp.smStandardResponseReasonCode.GetType(), ffh1SmStandardResp.smStandardResponseReasonCode.ToString()); }
                        catch { }
                        fATransactionResponse = fAFFH1SmStandardResponse;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateError)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateError ffh1FmsInitiateError = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateError;

                        // Builds the nested error objects only where the library error has them.
                        FA.FAFFH1FmsInitiateError fAFFH1FmsInitiateError = new FA.FAFFH1FmsInitiateError(ffh1FmsInitiateError.CommunicationReference);
                        fAFFH1FmsInitiateError.Id = ffh1FmsInitiateError.Id;
                        fAFFH1FmsInitiateError.nodeId = ffh1FmsInitiateError.nodeId;
                        fAFFH1FmsInitiateError.maxFmsPduReceivingCalled = ffh1FmsInitiateError.maxFmsPduReceivingCalled;
                        fAFFH1FmsInitiateError.maxFmsPduSendingCalled = ffh1FmsInitiateError.maxFmsPduSendingCalled;
                        fAFFH1FmsInitiateError.fmsFeaturesSupported = ffh1FmsInitiateError.fmsFeaturesSupported;
                        if (ffh1FmsInitiateError.CommonErrorType != null)
                        {
                            fAFFH1FmsInitiateError.CommonErrorType = new FA.FAFFH1CommonErrorType();
                            fAFFH1FmsInitiateError.CommonErrorType.nodeId = ffh1FmsInitiateError.CommonErrorType.nodeId;
                            if (ffh1FmsInitiateError.CommonErrorType.ErrorInfo != null)
                            {
                                fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo = new FA.FAFFH1ErrorInfo();
                                // The ErrorInfo node ID comes from the outer error, as in the
                                // single-item overload.
                                fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.nodeId = ffh1FmsInitiateError.nodeId;
                                fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.additionalCode = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.additionalCode;
                                fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.additionalDescription = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.additionalDescription;
                                fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.errorClass = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.errorClass;
                                fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.errorCode = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.errorCode;
                                if (ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription != null)
                                {
                                    fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription = new FA.FAFFH1ErrorDescription();
                                    fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid;
                                    fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor;
                                    fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.index = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.index;
                                    fAFFH1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.name = ffh1FmsInitiateError.CommonErrorType.ErrorInfo.ErrorDescription.name;
                                }
                            }

                        }
                        fATransactionResponse = fAFFH1FmsInitiateError;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsServiceError)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsServiceError ffh1FmsServiceError = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsServiceError;

                        // The common and object-dictionary error parts are rebuilt independently,
                        // each only if present.
                        FA.FAFFH1FmsServiceError fAFFH1FmsServiceError = new FA.FAFFH1FmsServiceError(ffh1FmsServiceError.CommunicationReference);
                        fAFFH1FmsServiceError.Id = ffh1FmsServiceError.Id;
                        fAFFH1FmsServiceError.nodeId = ffh1FmsServiceError.nodeId;
                        if (ffh1FmsServiceError.CommonErrorType != null)
                        {
                            fAFFH1FmsServiceError.CommonErrorType = new FA.FAFFH1CommonErrorType();
                            fAFFH1FmsServiceError.CommonErrorType.nodeId = ffh1FmsServiceError.CommonErrorType.nodeId;

                            if (ffh1FmsServiceError.CommonErrorType.ErrorInfo != null)
                            {
                                fAFFH1FmsServiceError.CommonErrorType.ErrorInfo = new FA.FAFFH1ErrorInfo();
                                fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.nodeId = ffh1FmsServiceError.nodeId;
                                fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.additionalCode = ffh1FmsServiceError.CommonErrorType.ErrorInfo.additionalCode;
                                fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.additionalDescription = ffh1FmsServiceError.CommonErrorType.ErrorInfo.additionalDescription;
                                fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.errorClass = ffh1FmsServiceError.CommonErrorType.ErrorInfo.errorClass;
                                fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.errorCode = ffh1FmsServiceError.CommonErrorType.ErrorInfo.errorCode;
                                if (ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription != null)
                                {
                                    fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription = new FA.FAFFH1ErrorDescription();
                                    fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.nodeid;
                                    fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.descriptor;
                                    fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.index = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.index;
                                    fAFFH1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.name = ffh1FmsServiceError.CommonErrorType.ErrorInfo.ErrorDescription.name;
                                }
                            }

                        }
                        if (ffh1FmsServiceError.ODErrorType != null)
                        {
                            fAFFH1FmsServiceError.ODErrorType = new FA.FAFFH1ODErrorType();
                            // Both this nodeId and the nested ErrorInfo nodeId come from the outer
                            // error.
                            fAFFH1FmsServiceError.ODErrorType.nodeId = ffh1FmsServiceError.nodeId;
                            if (ffh1FmsServiceError.ODErrorType.ErrorInfo != null)
                            {
                                fAFFH1FmsServiceError.ODErrorType.ErrorInfo = new FA.FAFFH1ErrorInfo();
                                fAFFH1FmsServiceError.ODErrorType.ErrorInfo.nodeId = ffh1FmsServiceError.nodeId;
                                fAFFH1FmsServiceError.ODErrorType.ErrorInfo.additionalCode = ffh1FmsServiceError.ODErrorType.ErrorInfo.additionalCode;
                                fAFFH1FmsServiceError.ODErrorType.ErrorInfo.additionalDescription = ffh1FmsServiceError.ODErrorType.ErrorInfo.additionalDescription;
                                fAFFH1FmsServiceError.ODErrorType.ErrorInfo.errorClass = ffh1FmsServiceError.ODErrorType.ErrorInfo.errorClass;
                                fAFFH1FmsServiceError.ODErrorType.ErrorInfo.errorCode = ffh1FmsServiceError.ODErrorType.ErrorInfo.errorCode;
                                if (ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription != null)
                                {
                                    fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription = new FA.FAFFH1ErrorDescription();
                                    fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.nodeid = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.nodeid;
                                    fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.descriptor = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.descriptor;
                                    fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.index = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.index;
                                    fAFFH1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.name = ffh1FmsServiceError.ODErrorType.ErrorInfo.ErrorDescription.name;
                                }
                            }
                            if (ffh1FmsServiceError.ODErrorType.Index != null)
                            {
                                fAFFH1FmsServiceError.ODErrorType.Index = new FA.FAFFH1Index();
                                fAFFH1FmsServiceError.ODErrorType.Index.Index = ffh1FmsServiceError.ODErrorType.Index.Index;
                                fAFFH1FmsServiceError.ODErrorType.Index.ReadAccess = ffh1FmsServiceError.ODErrorType.Index.ReadAccess;
                                fAFFH1FmsServiceError.ODErrorType.Index.WriteAccess = ffh1FmsServiceError.ODErrorType.Index.WriteAccess;
                            }
                        }
                        fATransactionResponse = fAFFH1FmsServiceError;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse ffh1FmsReadResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse;

                        FA.FAFFH1FmsReadResponse fAFFH1FmsReadResponse = new FA.FAFFH1FmsReadResponse();
                        // Null library data yields null bytes.
                        fAFFH1FmsReadResponse.CommunicationData = ffh1FmsReadResponse.CommunicationData == null ? null: ffh1FmsReadResponse.CommunicationData.ByteArray;
                        fAFFH1FmsReadResponse.CommunicationReference = ffh1FmsReadResponse.CommunicationReference;
                        fAFFH1FmsReadResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsReadResponse.ErrorInformation);
                        fAFFH1FmsReadResponse.Id = ffh1FmsReadResponse.Id;
                        fAFFH1FmsReadResponse.NodeId = ffh1FmsReadResponse.NodeId;
                        fATransactionResponse = fAFFH1FmsReadResponse;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse ffh1FmsStandardResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse;

                        FA.FAFFH1FmsStandardResponse fAFFH1FmsStandardResponse = new FA.FAFFH1FmsStandardResponse();
                        fAFFH1FmsStandardResponse.CommunicationReference = ffh1FmsStandardResponse.CommunicationReference;
                        fAFFH1FmsStandardResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsStandardResponse.ErrorInformation);
                        fAFFH1FmsStandardResponse.Id = ffh1FmsStandardResponse.Id;
                        fAFFH1FmsStandardResponse.NodeId = ffh1FmsStandardResponse.NodeId;
                        // Maps by numeric value through Enum.ToObject.
                        fAFFH1FmsStandardResponse.ResponseType = (FA.FAFFH1ResponseType)Enum.ToObject(typeof(FA.FAFFH1ResponseType), ffh1FmsStandardResponse.ResponseType);
                        fATransactionResponse = fAFFH1FmsStandardResponse;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse ffh1FmsGetOdResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse;

                        FA.FAFFH1FmsGetOdResponse fAFFH1FmsGetOdResponse = new FA.FAFFH1FmsGetOdResponse();
                        fAFFH1FmsGetOdResponse.CommunicationData = ffh1FmsGetOdResponse.CommunicationData == null?null: ffh1FmsGetOdResponse.CommunicationData.ByteArray;
                        fAFFH1FmsGetOdResponse.CommunicationReference = ffh1FmsGetOdResponse.CommunicationReference;
                        fAFFH1FmsGetOdResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsGetOdResponse.ErrorInformation);
                        fAFFH1FmsGetOdResponse.Id = ffh1FmsGetOdResponse.Id;
                        fAFFH1FmsGetOdResponse.MoreFollows = ffh1FmsGetOdResponse.MoreFollows;
                        fAFFH1FmsGetOdResponse.NodeId = ffh1FmsGetOdResponse.NodeId;
                        fAFFH1FmsGetOdResponse.NumberOfObjectDescriptions = ffh1FmsGetOdResponse.NumberOfObjectDescriptions;
                        fATransactionResponse = fAFFH1FmsGetOdResponse;
                    }
                    else if (item is Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse)
                    {
                        Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse ffh1FmsIdentifyResponse = item as Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse;

                        FA.FAFFH1FmsIdentifyResponse fAFFH1FmsIdentifyResponse = new FA.FAFFH1FmsIdentifyResponse();
                        fAFFH1FmsIdentifyResponse.Id = ffh1FmsIdentifyResponse.Id;
                        fAFFH1FmsIdentifyResponse.NodeId = ffh1FmsIdentifyResponse.NodeId;
                        fAFFH1FmsIdentifyResponse.Vendor = ffh1FmsIdentifyResponse.Vendor;
                        fAFFH1FmsIdentifyResponse.Model = ffh1FmsIdentifyResponse.Model;
                        fAFFH1FmsIdentifyResponse.Revision = ffh1FmsIdentifyResponse.Revision;
                        fAFFH1FmsIdentifyResponse.CommunicationReference = ffh1FmsIdentifyResponse.CommunicationReference;
                        fAFFH1FmsIdentifyResponse.ErrorInformation = ConvertCommunicationErrorToCS(ffh1FmsIdentifyResponse.ErrorInformation);
                        fATransactionResponse = fAFFH1FmsIdentifyResponse;
                    }
                    else if (item is Fdt.Communication.Profibus.Dpv1ReadResponse)
                    {
                        Fdt.Communication.Profibus.Dpv1ReadResponse Dpv1ReadResponse = item as Fdt.Communication.Profibus.Dpv1ReadResponse;

                        FA.FADpv1ReadResponse fADpv1ReadResponse = new FA.FADpv1ReadResponse();
                        // Copies the data bytes, error code, index and slot of the read response.
                        fADpv1ReadResponse.CommunicationData = Dpv1ReadResponse.CommunicationData;
                        fADpv1ReadResponse.CommunicationReference = Dpv1ReadResponse.CommunicationReference;
                        fADpv1ReadResponse.ErrorCode = Dpv1ReadResponse.ErrorCode;
                        fADpv1ReadResponse.ErrorInformation = ConvertCommunicationErrorToCS(Dpv1ReadResponse.ErrorInformation);
                        fADpv1ReadResponse.Id = Dpv1ReadResponse.Id;
                        fADpv1ReadResponse.Index = Dpv1ReadResponse.Index;
                        fADpv1ReadResponse.Slot = Dpv1ReadResponse.Slot;
                        fATransactionResponse = fADpv1ReadResponse;
                    }
                    else if (item is Fdt.Communication.Profibus.Dpv1WriteResponse)
                    {
                        Fdt.Communication.Profibus.Dpv1WriteResponse Dpv1WriteResponse = item as Fdt.Communication.Profibus.Dpv1WriteResponse;

                        FA.FADpv1WriteResponse fADpv1WriteResponse = new FA.FADpv1WriteResponse();
                        // The write response keeps the same values as the read response, without
                        // the data.
                        fADpv1WriteResponse.CommunicationReference = Dpv1WriteResponse.CommunicationReference;
                        fADpv1WriteResponse.ErrorCode = Dpv1WriteResponse.ErrorCode;
                        fADpv1WriteResponse.ErrorInformation = ConvertCommunicationErrorToCS(Dpv1WriteResponse.ErrorInformation);
                        fADpv1WriteResponse.Id = Dpv1WriteResponse.Id;
                        fADpv1WriteResponse.Index = Dpv1WriteResponse.Index;
                        fADpv1WriteResponse.Slot = Dpv1WriteResponse.Slot;
                        fATransactionResponse = fADpv1WriteResponse;
                    }
                    else
                    {
                        // Types not handled in this loop, such as the ISA100 responses, go to the
                        // single-item overload. That overload repeats the pass-through check and
                        // logs the response type a second time.
                        fATransactionResponse = ConvertTransactionResponseToCS(item, request);
                    }
                    // Responses that convert to null are dropped, so the output list can be
                    // shorter than the input.
                    if (fATransactionResponse != null)
                    {
                        transactionResponses.Add(fATransactionResponse);
                    }
                }
            }
            else
            {
                Logger.LogInternalMessage(
                    InternalLogCategory.WARNING,
                    string.Format("Transaction response object is null or empty"),
                    "CommServiceTypeConversionHelper",
                    "ConvertTransactionResponseToCS()"
                );
            }
            return transactionResponses;
        }

        /// <summary>
        /// This method converts the error details to the FA error details.
        /// </summary>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public FA.FACommunicationError ConvertCommunicationErrorToCS(Fdt.Communication.CommunicationError errorInfo)
        {
            // Returns null for a null input. That is how the response converters leave
            // ErrorInformation unset when the FDT response carries no error.
            FA.FACommunicationError communicationError = null;
            if (errorInfo != null)
            {
                // The error kind maps by numeric value through Enum.ToObject, and
                // DtmSystemGuiLabel goes to the constructor. InnerError is converted by recursion,
                // which stops at the first null link. For example, an outer error with one inner
                // error gives an FA error whose InnerError is set and whose InnerError.InnerError
                // is null.
                communicationError = new FA.FACommunicationError((FA.FACommunicationErrors)Enum.ToObject(typeof(FA.FACommunicationErrors), errorInfo.Error), errorInfo.DtmSystemGuiLabel)
                {
                    ErrorCode = errorInfo.ErrorCode,
                    ErrorDescriptor = errorInfo.ErrorDescriptor,
                    InnerError = ConvertCommunicationErrorToCS(errorInfo.InnerError)
                };
            }
            return communicationError;
        }

        /// <summary>
        /// This method converts the bus category to FA bus category
        /// </summary>
        /// <param name="busCategory"></param>
        /// <returns></returns>
        public List<FA.FABusCategory> ConvertBusCategoryToCS(FdtList<BusCategory> busCategory)
        {
            // Returns null, not an empty list, for both null and empty input, unlike the
            // transaction converters, which always return a list.
            List<FA.FABusCategory> faBusCategoryList = null;
            if (busCategory != null && busCategory.Count > 0)
            {
                faBusCategoryList = new List<FA.FABusCategory>();
                foreach (BusCategory item in busCategory)
                {
                    // Each category keeps its protocol ID and name, and CommunicationType maps by
                    // numeric value into FACategoryType. The output keeps the input order.
                    faBusCategoryList.Add(new FA.FABusCategory(
                        item.ProtocolId,
                        item.ProtocolName,
                        (FA.FABusCategory.FACategoryType)Enum.ToObject(typeof(FA.FABusCategory.FACategoryType), item.CommunicationType)));
                }
            }
            return faBusCategoryList;
        }

        /// <summary>
        /// This method creates Transaction response based on the request type
        /// </summary>
        /// <param name="requestType"></param>
        /// <returns></returns>
        public static Fdt.Communication.TransactionResponse CreateTransactionResponse(Type requestType)
        {
            // Static, and independent of mTransformer. Returns an empty FDT response object of the
            // type that answers the given request type. It returns null for any type not listed,
            // such as the ISA100 requests or the FFH1 SetPDTag and SetAddress requests.
            Fdt.Communication.TransactionResponse transactionResponse = null;
            // Type.Equals is an exact comparison, so a subclass of a listed request type gets
            // null. A null requestType throws on this call.
            if (requestType.Equals(typeof(Fdt.Communication.Hart.HartTransactionRequest)))
            {
                transactionResponse = new Fdt.Communication.Hart.HartTransactionResponse();
            }
            else if (requestType.Equals(typeof(Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyRequest)))
            {
                transactionResponse = new Lannovex.Fdt.Communication.FFH1.FFH1SmIdentifyResponse();
            }
            else if (requestType.Equals(typeof(Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateRequest)))
            {
                transactionResponse = new Lannovex.Fdt.Communication.FFH1.FFH1FmsInitiateResponse();
            }
            else if (requestType.Equals(typeof(Lannovex.Fdt.Communication.FFH1.FFH1FmsReadRequest)))
            {
                transactionResponse = new Lannovex.Fdt.Communication.FFH1.FFH1FmsReadResponse();
            }
            else if (requestType.Equals(typeof(Lannovex.Fdt.Communication.FFH1.FFH1FmsWriteRequest)))
            {
                // An FMS write is answered by the generic FFH1 standard response rather than a
                // write-specific response type.
                transactionResponse = new Lannovex.Fdt.Communication.FFH1.FFH1FmsStandardResponse();
            }
            else if (requestType.Equals(typeof(Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdRequest)))
            {
                transactionResponse = new Lannovex.Fdt.Communication.FFH1.FFH1FmsGetOdResponse();
            }
            else if (requestType.Equals(typeof(Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyRequest)))
            {
                transactionResponse = new Lannovex.Fdt.Communication.FFH1.FFH1FmsIdentifyResponse();
            }
            else if (requestType.Equals(typeof(Fdt.Communication.Profibus.Dpv1ReadRequest)))
            {
                transactionResponse = new Fdt.Communication.Profibus.Dpv1ReadResponse();
            }
            else if (requestType.Equals(typeof(Fdt.Communication.Profibus.Dpv1WriteRequest)))
            {
                transactionResponse = new Fdt.Communication.Profibus.Dpv1WriteResponse();
            }
            return transactionResponse;
        }

        /// <summary>
        /// This method returns the transformer component instance based on the Protocol Id.
        /// </summary>
        /// <param name="protocolId">Protocol id for which the transformer to be identified and create</param>
        /// <returns>Fdt Communication Transformer instance corres to the given protocol</returns>
        public FdtCommunicationSchemaTransformer GetTransformer(Guid protocolId)
        {
            // Looks up the transformer for the protocol and stores it in mTransformer, replacing
            // any earlier one. A null result also overwrites the field. Later pass-through
            // conversions then take their null paths, and ConvertConnectRequestToFdt will try the
            // lookup again.
            mTransformer = FrameCommon.Utility.TransformerUtility.GetCommunicationSchemaTransformer(protocolId);
            return mTransformer;
        }
    }
}
