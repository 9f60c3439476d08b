/*
 * Exercises CommServiceTypeConversionHelper end to end for HART, PROFIBUS DPV1, FF H1 and ISA100.
 * Each test builds FA requests and converts them to FDT 2.0 objects. The helper's transformer
 * writes those objects as FDT 1.2 documents, and a SimulatedDevice answers in XML. The answer is
 * parsed and converted back into an FA response, whose fields are compared with what was sent. The
 * private helpers chain these steps, and Connect must come before Transact and Disconnect, because
 * the device answers a transaction on a closed reference with a communication error instead of a
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FA.FdtFacilitation.ProxyManagement;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Communication.Profibus;
using Fdt.Transformers;
using Hosts;
using Lannovex.Fdt.Communication.FFH1;
using Lannovex.Fdt.Communication.ISA100;
using Xunit;

namespace FA.FdtFacilitation.Tests
{
    /// <summary>
    /// CommServiceTypeConversionHelper as the FA proxies of FDT 1.2 channels call it: the transformer found by protocol,
    /// FA requests turned into FDT 2.0 objects and FDT 1.2 documents for a simulated device, its answers read back and
    /// turned into FA responses.
    /// </summary>
    public class ConversionTests
    {
        /// <summary>
        /// Stops the test here when no transformer is found for the protocol, before any later step
        /// uses helper.Transformer and fails with a less useful error.
        /// </summary>
        private static CommServiceTypeConversionHelper Helper(Guid protocolId)
        {
            CommServiceTypeConversionHelper helper = new CommServiceTypeConversionHelper();
            Assert.NotNull(helper.GetTransformer(protocolId));
            return helper;
        }

        /// <summary>
        /// Runs a full connect round trip: FA request, FDT 2.0 object, FDT 1.2 XML read by the
        /// device, then the device's XML answer back through FDT 2.0 into an FA response. The null
        /// second argument hands in no original request, unlike the pass-through case. The final
        /// assertion ties the returned reference to a connection the device holds open, which every
        /// later Transact relies on.
        /// </summary>
        private static FAConnectResponse Connect(CommServiceTypeConversionHelper helper, SimulatedDevice device, FAConnectRequest request)
        {
            string answer = device.ConnectXml(helper.Transformer.CreateConnectRequestXml(helper.ConvertConnectRequestToFdt(request)));
            FAConnectResponse response = helper.ConvertConnectResponseToCS(helper.Transformer.CreateConnectResponseFromXml(answer), null);
            Assert.True(device.IsOpen(response.CommunicationReference));
            return response;
        }

        /// <summary>
        /// Mirrors Connect. The response must carry the request's reference, and the device must
        /// have closed that reference, so each test that ends here leaves no open connection
        /// behind.
        /// </summary>
        private static FADisconnectResponse Disconnect(CommServiceTypeConversionHelper helper, SimulatedDevice device, FADisconnectRequest request)
        {
            string answer = device.DisconnectXml(helper.Transformer.CreateDisconnectRequestXml(helper.ConvertDisconnectRequestToFdt(request)));
            FADisconnectResponse response = helper.ConvertDisconnectResponseToCS(helper.Transformer.CreateDisconnectResponseFromXml(answer), null);
            Assert.Equal(request.CommunicationReference, response.CommunicationReference);
            Assert.False(device.IsOpen(request.CommunicationReference));
            return response;
        }

        /// <summary>The FDT 1.2 document of a request, as FAProxyTransactionRequestHandler writes it.</summary>
        private static string Xml(CommServiceTypeConversionHelper helper, FATransactionRequest request)
        {
            // Passes the FA request's reference next to the converted object. Sent, Answer and
            // Transact all work on documents produced here.
            return helper.Transformer.CreateTransactionRequestXml(helper.ConvertTransactionRequestToFdt(request), request.CommunicationReference);
        }

        /// <summary>The request as the device reads it.</summary>
        private static T Sent<T>(CommServiceTypeConversionHelper helper, FATransactionRequest request) where T : TransactionRequest
        {
            // Parsing the document with the same transformer shows which FDT 2.0 fields survive
            // serialization. Assert.IsType fails if the document comes back as another request
            // class.
            return Assert.IsType<T>(helper.Transformer.CreateTransactionRequestFromXml(Xml(helper, request)));
        }

        /// <summary>The device's answer to an FDT 1.2 request, read back as FDT 2.0.</summary>
        private static TransactionResponse Answer(CommServiceTypeConversionHelper helper, SimulatedDevice device, string request)
        {
            string answer = device.TransactXml(request);
            // Accepts only an answer classified as Response. An error document fails here, which
            // is why the closed-connection case in the HART test reads the device's XML directly.
            Assert.Equal(FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Response, helper.Transformer.GetTypeOfTransactionResponse(answer));
            return helper.Transformer.CreateTransactionResponseFromXml(answer);
        }

        private static T Transact<T>(CommServiceTypeConversionHelper helper, SimulatedDevice device, FATransactionRequest request) where T : FATransactionResponse
        {
            // Chains Xml, Answer and the conversion back to FA, with the response class fixed by
            // the caller. A response with ErrorInformation set fails the test, so only successful
            // round trips get through.
            T response = Assert.IsType<T>(helper.ConvertTransactionResponseToCS(Answer(helper, device, Xml(helper, request)), null));
            Assert.Null(response.ErrorInformation);
            return response;
        }

        [Fact]
        public void HartRequestsSurviveTheTripAndPassThroughAndErrorsConvert()
        {
            CommServiceTypeConversionHelper helper = Helper(Devices.Hart);
            // The device is built with the helper's own transformer, so the test and the device
            // read and write the same FDT 1.2 schema.
            SimulatedDevice device = new SimulatedDevice("PT-101", Devices.Hart, "HART", helper.Transformer);

            // The connect response must give back every address field the request carried. The
            // checks below compare the short address, both tags, the addressing mode, the preamble
            // count, the primary master flag and all five long-address bytes.
            FAHartConnectResponse connected = Assert.IsType<FAHartConnectResponse>(Connect(helper, device, new FAHartConnectRequest
            {
                BusProtocolId = Devices.Hart,
                DtmSystemTag = Guid.NewGuid(),
                Address = new FAHartDeviceAddress(3, "PT-101", "PT-101 boiler feed", FAHartDeviceAddress.FAAddressingModeSelection.HALF_SECONDARY,
                    new FAHartLongAddress(0x26, 0x0A, 0x11, 0x22, 0x33)),
                PreambleCount = 7,
                PrimaryMaster = true
            }));
            FAHartDeviceAddress address = connected.Address;
            Assert.Equal(new object[] { (byte)3, "PT-101", "PT-101 boiler feed", FAHartDeviceAddress.FAAddressingModeSelection.HALF_SECONDARY, 7, true },
                new object[] { address.ShortAddress, address.ShortTag, address.LongTag, address.AddressingMode, connected.PreambleCount, connected.PrimaryMaster });
            FAHartLongAddress longAddress = address.LongAddress;
            Assert.Equal(new byte[] { 0x26, 0x0A, 0x11, 0x22, 0x33 },
                new[] { longAddress.Address1, longAddress.Address2, longAddress.Address3, longAddress.Address4, longAddress.Address5 });
            Guid reference = connected.CommunicationReference;

            // Command 48 with data {1, 2, 250}. The value 250 shows that a byte above 127 comes
            // back unchanged, and the answer must echo the command number and the reference.
            FAHartTransactionRequest command = new FAHartTransactionRequest { CommandNumber = 48, CommunicationData = new byte[] { 1, 2, 250 }, CommunicationReference = reference };
            FAHartTransactionResponse answered = Transact<FAHartTransactionResponse>(helper, device, command);
            Assert.Equal(new object[] { reference, (byte)48 }, new object[] { answered.CommunicationReference, answered.CommandNumber });
            Assert.Equal(new byte[] { 1, 2, 250 }, answered.CommunicationData);

            // AbortPendingTransactions is set, but Disconnect only checks that the reference is
            // echoed and closed on the device.
            Assert.IsType<FAHartDisconnectResponse>(Disconnect(helper, device, new FAHartDisconnectRequest { CommunicationReference = reference, AbortPendingTransactions = true }));

            // The device answers a command on the closed connection with an FDT 1.2 communication error.
            string error = device.TransactXml(Xml(helper, command));
            // The reply to re-sending command 48 on the closed reference is classified as Error,
            // so it is parsed with CreateCommunicationErrorFromXml and not through Answer.
            Assert.Equal(FdtCommunicationSchemaTransformer.TypeOfTransactionResponse.Error, helper.Transformer.GetTypeOfTransactionResponse(error));
            FACommunicationError faError = helper.ConvertCommunicationErrorToCS(helper.Transformer.CreateCommunicationErrorFromXml(error));
            // The numeric error code is cast to FACommunicationErrors. The description carries the
            // reference appended to the device's text, and the GUI label is the one passed to the
            // SimulatedDevice constructor.
            Assert.Equal(FACommunicationErrors.InvalidCommunicationReference, (FACommunicationErrors)faError.Error);
            Assert.Equal("Unknown communication reference " + reference, faError.ErrorDescriptor);
            Assert.Equal("HART", faError.DtmSystemGuiLabel);

            // Pass-through: FDT 1.2 documents in, FDT 2.0 objects out, on a helper that finds its transformer by itself.
            CommServiceTypeConversionHelper passThrough = new CommServiceTypeConversionHelper();
            Guid dtmSystemTag = Guid.NewGuid();
            // The connect document is written by the first helper's transformer from an FDT 2.0
            // HartConnectRequest with short address 5, tag LT-7 and P2P mode, then wrapped in a
            // pass-through request with the same protocol and system tag.
            FAFdtPassThroughConnectRequest connectXml = new FAFdtPassThroughConnectRequest(Devices.Hart, dtmSystemTag, helper.Transformer.CreateConnectRequestXml(
                new HartConnectRequest(Devices.Hart, dtmSystemTag, new Fdt.Dtm.Network.Hart.HartDeviceAddress(5, "LT-7", null, Fdt.Dtm.Network.Hart.HartDeviceAddress.AddressingModeSelection.P2P, null))));
            // Although passThrough was never given a protocol, the document must convert into a
            // HartConnectRequest whose protocol, system tag, short address and tag match what was
            // written.
            HartConnectRequest fdtConnect = Assert.IsType<HartConnectRequest>(passThrough.ConvertConnectRequestToFdt(connectXml));
            Assert.Equal(new object[] { Devices.Hart, dtmSystemTag, (byte)5, "LT-7" },
                new object[] { fdtConnect.ProtocolId, fdtConnect.DtmSystemTag, fdtConnect.Address.ShortAddress, fdtConnect.Address.ShortTag });
            // Here the device takes the FDT 2.0 object directly. The original pass-through request
            // goes into the conversion, and the response's Response property holds the answer as
            // XML, which is parsed again to check the reference.
            FAFdtPassThroughConnectResponse connectAnswer = Assert.IsType<FAFdtPassThroughConnectResponse>(passThrough.ConvertConnectResponseToCS(device.Connect(fdtConnect), connectXml));
            reference = connectAnswer.CommunicationReference;
            Assert.True(device.IsOpen(reference));
            Assert.Equal(reference, passThrough.Transformer.CreateConnectResponseFromXml(connectAnswer.Response).CommunicationReference);

            // The transaction document is for HART command 3 with one data byte. The invoke id
            // pt-1 given to the pass-through request must reach the FDT 2.0 request's Id and come
            // back on the response.
            FAFdtPassThroughTransactionRequest commandXml = new FAFdtPassThroughTransactionRequest(
                helper.Transformer.CreateTransactionRequestXml(new HartTransactionRequest(3) { CommunicationData = new byte[] { 9 } }, reference), "pt-1");
            HartTransactionRequest fdtCommand = Assert.IsType<HartTransactionRequest>(passThrough.ConvertTransactionRequestToFdt(commandXml));
            Assert.Equal(new object[] { "pt-1", reference, (byte)3 }, new object[] { fdtCommand.Id, fdtCommand.CommunicationReference, fdtCommand.CommandNumber });
            Assert.Equal(new byte[] { 9 }, fdtCommand.CommunicationData);
            // The original requests are passed as a list, and the converted response is expected
            // to carry the id pt-1 taken from that list.
            FAFdtPassThroughTransactionResponse commandAnswer = Assert.IsType<FAFdtPassThroughTransactionResponse>(passThrough.ConvertTransactionResponseToCS(
                device.Transact(fdtCommand, fdtCommand.CommunicationReference), new List<FATransactionRequest> { commandXml }));
            Assert.Equal("pt-1", commandAnswer.Id);
            HartTransactionResponse commandRead = Assert.IsType<HartTransactionResponse>(passThrough.Transformer.CreateTransactionResponseFromXml(commandAnswer.Response));
            Assert.Equal(new object[] { reference, (byte)3 }, new object[] { commandRead.CommunicationReference, commandRead.CommandNumber });
            Assert.Equal(new byte[] { 9 }, commandRead.CommunicationData);

            // Disconnect takes the same path. The declared type is DisconnectRequest, but the
            // conversion must yield a HartDisconnectRequest, and the reference must be closed on
            // the device and echoed in the XML answer.
            FAFdtPassThroughDisconnectRequest disconnectXml = new FAFdtPassThroughDisconnectRequest(helper.Transformer.CreateDisconnectRequestXml(new HartDisconnectRequest(reference)));
            DisconnectRequest fdtDisconnect = Assert.IsType<HartDisconnectRequest>(passThrough.ConvertDisconnectRequestToFdt(disconnectXml));
            FAFdtPassThroughDisconnectResponse disconnectAnswer = Assert.IsType<FAFdtPassThroughDisconnectResponse>(passThrough.ConvertDisconnectResponseToCS(device.Disconnect(fdtDisconnect), disconnectXml));
            Assert.False(device.IsOpen(reference));
            Assert.Equal(reference, passThrough.Transformer.CreateDisconnectResponseFromXml(disconnectAnswer.Response).CommunicationReference);
        }

        [Fact]
        public void ProfibusDpv1RequestsSurviveTheTrip()
        {
            CommServiceTypeConversionHelper helper = Helper(Devices.Profibus);
            // The third argument is the GUI label the device puts on its communication errors.
            SimulatedDevice device = new SimulatedDevice("FT-12", Devices.Profibus, "PROFIBUS DPV1", helper.Transformer);

            // Network addresses with MACs of unequal length (three and two bytes) and two
            // redundant slave addresses check that arrays and lists keep their contents and order
            // through connect and back.
            FADpv1ConnectResponse connected = Assert.IsType<FADpv1ConnectResponse>(Connect(helper, device, new FADpv1ConnectRequest
            {
                DtmSystemTag = Guid.NewGuid(),
                Api = 1,
                BusAddress = new FAProfibusDeviceAddress(12) { IsReadable = true, IsWritable = true },
                DestNetworkAddress = new FAProfibusNetworkAddress(2, 3, new byte[] { 10, 20, 30 }),
                SrcNetworkAddress = new FAProfibusNetworkAddress(4, 5, new byte[] { 40, 50 }),
                RedundantAddresses = new List<FAProfibusSlaveAddress> { new FAProfibusSlaveAddress(13), new FAProfibusSlaveAddress(14) }
            }));
            Assert.Equal(new object[] { (byte)1, (byte)12, true, true }, new object[] { connected.Api, connected.BusAddress.BusAddress, connected.BusAddress.IsReadable, connected.BusAddress.IsWritable });
            Assert.Equal(new object[] { (byte)2, (byte)3, (byte)4, (byte)5 },
                new object[] { connected.DestNetworkAddress.Api, connected.DestNetworkAddress.Scl, connected.SrcNetworkAddress.Api, connected.SrcNetworkAddress.Scl });
            Assert.Equal(new byte[] { 10, 20, 30 }, connected.DestNetworkAddress.NetworkMacAddress);
            Assert.Equal(new byte[] { 40, 50 }, connected.SrcNetworkAddress.NetworkMacAddress);
            // Redundant addresses 13 and 14 are compared in order, through their BusAddress
            // values.
            Assert.Equal(new byte[] { 13, 14 }, connected.RedundantAddresses.Select(slave => slave.BusAddress));
            Guid reference = connected.CommunicationReference;

            // Write data {0, 128, 255} covers the low, middle and top byte values. Sent checks the
            // FDT 2.0 write before the device sees it.
            FADpv1WriteRequest write = new FADpv1WriteRequest { Slot = 1, Index = 17, CommunicationData = new byte[] { 0, 128, 255 }, CommunicationReference = reference };
            Assert.Equal(new byte[] { 0, 128, 255 }, Sent<Dpv1WriteRequest>(helper, write).CommunicationData);
            FADpv1WriteResponse written = Transact<FADpv1WriteResponse>(helper, device, write);
            // The write answer must echo the reference, slot 1 and index 17, and report ErrorCode
            // 0.
            Assert.Equal(new object[] { reference, (byte)1, (byte)17, 0 }, new object[] { written.CommunicationReference, written.Slot, written.Index, written.ErrorCode });
            // The read carries no data. Only the echoed slot 2 and index 33 are checked.
            FADpv1ReadResponse read = Transact<FADpv1ReadResponse>(helper, device, new FADpv1ReadRequest { Slot = 2, Index = 33, CommunicationReference = reference });
            Assert.Equal(new object[] { (byte)2, (byte)33 }, new object[] { read.Slot, read.Index });

            Assert.IsType<FADpv1DisconnectResponse>(Disconnect(helper, device, new FADpv1DisconnectRequest { CommunicationReference = reference }));
        }

        [Fact]
        public void FFH1RequestsSurviveTheTrip()
        {
            CommServiceTypeConversionHelper helper = Helper(Devices.FF);
            SimulatedDevice device = new SimulatedDevice("FIC-101", Devices.FF, "FF H1", helper.Transformer);

            // Node id 21 must come back on every FF response, from connect through initiate to
            // disconnect.
            FAFFH1ConnectResponse connected = Assert.IsType<FAFFH1ConnectResponse>(Connect(helper, device, new FAFFH1ConnectRequest { DtmSystemTag = Guid.NewGuid(), NodeId = 21 }));
            Assert.Equal(21, connected.NodeId);
            Guid reference = connected.CommunicationReference;

            // The initiate carries the connect option, data link address, VFD tag with access
            // flags, tag, profile number and OD version. The assertion below checks each field on
            // the FDT 2.0 request, including that the FA connect option maps to the FF H1 enum
            // value of the same name.
            FAFFH1FmsInitiateRequest initiate = new FAFFH1FmsInitiateRequest
            {
                CommunicationReference = reference,
                NodeId = 21,
                ConnectOption = FAFFH1ConnectOption.ByTag,
                DataLinkAddress = new FAFFH1DeviceAddress { FFNodeId = 0x15, LinkId = 3, Selector = 0x10 },
                VfdTag = new FAFFH1VfdTag { vfdTag = "FIC-101 VFD", ReadAccess = true, WriteAccess = true },
                Tag = "FIC-101",
                ProfileNumberCalling = 5,
                VersionOdCalling = 2
            };
            FFH1FmsInitiateRequest initiateSent = Sent<FFH1FmsInitiateRequest>(helper, initiate);
            Assert.Equal(new object[] { Lannovex.Fdt.Datatypes.FFH1.FFH1ConnectOption.ByTag, 0x15, 3, 0x10, "FIC-101 VFD", true, true, "FIC-101", 5, 2 },
                new object[] { initiateSent.ConnectOption, initiateSent.DataLinkAddress.FFNodeId, initiateSent.DataLinkAddress.LinkId, initiateSent.DataLinkAddress.Selector,
                    initiateSent.VfdTag.VfdTag, initiateSent.VfdTag.ReadAccess, initiateSent.VfdTag.WriteAccess, initiateSent.Tag, initiateSent.ProfileNumberCalling, initiateSent.VersionOdCalling });
            Assert.Equal(21, Transact<FAFFH1FmsInitiateResponse>(helper, device, initiate).NodeId);

            // Writes index 1005 with write access and subindex 2. The four data bytes must arrive
            // unchanged in CommunicationData.ByteArray of the FDT 2.0 write.
            FAFFH1FmsWriteRequest write = new FAFFH1FmsWriteRequest
            {
                CommunicationReference = reference,
                NodeId = 21,
                AccessSpecificationVar = new FAFFH1AccessSpecificationVar { Index = new FAFFH1Index { Index = 1005, WriteAccess = true } },
                SubIndex = 2,
                CommunicationData = new byte[] { 0x42, 0xC8, 0, 0 }
            };
            FFH1FmsWriteRequest writeSent = Sent<FFH1FmsWriteRequest>(helper, write);
            Assert.Equal(new object[] { 1005, true, 2 }, new object[] { writeSent.AccessSpecificationVar.Index.Index, writeSent.AccessSpecificationVar.Index.WriteAccess, writeSent.SubIndex.SubIndex });
            Assert.Equal(new byte[] { 0x42, 0xC8, 0, 0 }, writeSent.CommunicationData.ByteArray);
            // A write is answered with the standard response, whose ResponseType must be FmsWrite.
            FAFFH1FmsStandardResponse written = Transact<FAFFH1FmsStandardResponse>(helper, device, write);
            Assert.Equal(new object[] { reference, 21, FAFFH1ResponseType.FmsWrite }, new object[] { written.CommunicationReference, written.NodeId, written.ResponseType });

            // A service error of the object dictionary alone (no common part) converts, by itself and in a list.
            FFH1FmsServiceError odError = new FFH1FmsServiceError
            {
                Id = "od",
                nodeId = 21,
                ODErrorType = new Lannovex.Fdt.Datatypes.FFH1.FFH1ODErrorType { ErrorInfo = new Lannovex.Fdt.Datatypes.FFH1.FFH1ErrorInfo { errorClass = 6, errorCode = 5 } }
            };
            // The same FDT 2.0 error is fed to the single-item overload and to the List overload,
            // and each result is checked alike. Node id 21 set on the error must appear on both
            // the OD error type and its ErrorInfo, and CommonErrorType must stay null.
            foreach (FATransactionResponse converted in new[] { helper.ConvertTransactionResponseToCS(odError, null), helper.ConvertTransactionResponseToCS(new List<TransactionResponse> { odError }, null).Single() })
            {
                FAFFH1FmsServiceError faError = Assert.IsType<FAFFH1FmsServiceError>(converted);
                Assert.Null(faError.CommonErrorType);
                Assert.Equal(new object[] { "od", 21, 21, 6, 5 },
                    new object[] { faError.Id, faError.ODErrorType.nodeId, faError.ODErrorType.ErrorInfo.nodeId, faError.ODErrorType.ErrorInfo.errorClass, faError.ODErrorType.ErrorInfo.errorCode });
            }

            // Disconnecting must also echo node id 21.
            Assert.Equal(21, Assert.IsType<FAFFH1DisconnectResponse>(Disconnect(helper, device, new FAFFH1DisconnectRequest { CommunicationReference = reference, NodeId = 21 })).NodeId);
        }

        [Fact]
        public void ISA100RequestsSurviveTheTripAlsoThroughTheListOverloads()
        {
            CommServiceTypeConversionHelper helper = Helper(Devices.Isa);
            SimulatedDevice device = new SimulatedDevice("TT-201", Devices.Isa, "ISA100", helper.Transformer);

            FAISA100ConnectRequest connect = new FAISA100ConnectRequest { DtmSystemTag = Guid.NewGuid(), Address = "FE80::1:2", Burst = 2, DeviceId = "00-1B-1E-F1-00-01", NodeId = 31, Tag = "TT-201" };
            // CreateConnectRequestFromXml gets empty strings and null for its extra arguments. The
            // parsed request shows the address, burst, device id, node id and tag before the
            // device sees them.
            ISA100ConnectRequest connectSent = Assert.IsType<ISA100ConnectRequest>(helper.Transformer.CreateConnectRequestFromXml(
                helper.Transformer.CreateConnectRequestXml(helper.ConvertConnectRequestToFdt(connect)), string.Empty, string.Empty, null));
            Assert.Equal(new object[] { "FE80::1:2", 2, "00-1B-1E-F1-00-01", 31, "TT-201" },
                new object[] { connectSent.Address, connectSent.Burst, connectSent.DeviceID, connectSent.NodeId, connectSent.Tag });
            // The same FA request is then used for the real connect.
            FAISA100ConnectResponse connected = Assert.IsType<FAISA100ConnectResponse>(Connect(helper, device, connect));
            Assert.Equal(31, connected.NodeId);
            Guid reference = connected.CommunicationReference;

            // Port 0xF0B2 (61618) has its top bit set as a 16-bit value. The check compares it
            // unchanged after the trip, together with the lease period and both enums mapped by
            // name.
            FAISA100ConnectPortRequest connectPort = new FAISA100ConnectPortRequest
            {
                CommunicationReference = reference,
                NodeId = 31,
                ShortPort = 0xF0B2,
                LeasePeriod = 60,
                LeaseType = ISA100LeaseTypes.Publisher,
                ProtocolType = ProtocolTypes.Hart
            };
            ISA100ConnectPortRequest portSent = Sent<ISA100ConnectPortRequest>(helper, connectPort);
            Assert.Equal(new object[] { 0xF0B2, 60, Lannovex.Fdt.Datatypes.ISA100.ISA100LeaseTypes.Publisher, Lannovex.Fdt.Datatypes.ISA100.ProtocolTypes.Hart },
                new object[] { portSent.ShortPort, portSent.LeasePeriod, portSent.LeaseType, portSent.ProtocolType });
            // Opening a port yields a second reference, held open on the device next to the
            // connection. The requests below address that reference.
            FAISA100ConnectPortResponse portOpened = Transact<FAISA100ConnectPortResponse>(helper, device, connectPort);
            Guid port = portOpened.PortCommunicationReference;
            Assert.Equal(31, portOpened.NodeId);
            Assert.True(device.IsOpen(port));

            // A read and a method call through the List overloads, which hand ISA100 items to the single-item ones.
            List<FATransactionRequest> requests = new List<FATransactionRequest>
            {
                new FAISA100ReadRequest
                {
                    // Both requests address the port reference, not the connection reference.
                    CommunicationReference = port,
                    NodeId = 31,
                    ReadAccessSpecificationVar = new FAISA100ReadAccessSpecificationVar { ObjectId = 4, AttributeId = 9, AttributeIndex1 = 1, AttributeIndex2 = 2, Buffer = ISA100Buffer.Cache }
                },
                new FAISA100MethodRequest
                {
                    CommunicationReference = port,
                    PortCommunicationReference = port,
                    NodeId = 31,
                    CommunicationData = new ISA100CommunicationData { ByteArray = new byte[] { 7, 0, 77 }, NodeId = 31 },
                    MethodExecutionSpecificationVar = new FAISA100MethodExecutionSpecificationVar { ObjectId = 4, MethodId = 6, NodeId = 31 }
                }
            };
            // The List overload must keep the order and produce the ISA100 FDT 2.0 request types.
            List<TransactionRequest> fdtRequests = helper.ConvertTransactionRequestToFdt(requests);
            Assert.Equal(new[] { typeof(ISA100ReadRequest), typeof(ISA100MethodRequest) }, fdtRequests.Select(request => request.GetType()));
            // The first converted request is written with the port reference and parsed back, so
            // its PortCommunicationReference must equal port.
            ISA100ReadRequest readSent = Assert.IsType<ISA100ReadRequest>(helper.Transformer.CreateTransactionRequestFromXml(helper.Transformer.CreateTransactionRequestXml(fdtRequests[0], port)));
            Lannovex.Fdt.Datatypes.ISA100.ReadAccessSpecificationVar readVar = readSent.ReadAccessSpecificationVar;
            Assert.Equal(new object[] { port, 4, 9, 1, 2, Lannovex.Fdt.Datatypes.ISA100.ISA100Buffer.Cache },
                new object[] { readSent.PortCommunicationReference, readVar.ObjectId, readVar.AttributeId, readVar.AttributeIndex1, readVar.AttributeIndex2, readVar.Buffer });
            // Each converted request goes to the device on its own. The answers, together with the
            // original FA requests, go through the List overload of the response conversion, which
            // must return one response per request in order.
            List<FATransactionResponse> responses = helper.ConvertTransactionResponseToCS(
                fdtRequests.Select(request => Answer(helper, device, helper.Transformer.CreateTransactionRequestXml(request, port))).ToList(), requests);
            Assert.Equal(2, responses.Count);
            FAISA100ReadResponse read = Assert.IsType<FAISA100ReadResponse>(responses[0]);
            FAISA100MethodResponse called = Assert.IsType<FAISA100MethodResponse>(responses[1]);
            Assert.Equal(new object[] { port, 31, port, 31 }, new object[] { read.PortCommunicationReference, read.NodeId, called.PortCommunicationReference, called.NodeId });
            Assert.Equal(new byte[] { 7, 0, 77 }, called.CommunicationData.ByteArray);

            // Closing the port echoes the port reference and closes it on the device, while the
            // connection stays open for the disconnect below.
            FAISA100DisconnectPortResponse portClosed = Transact<FAISA100DisconnectPortResponse>(helper, device, new FAISA100DisconnectPortRequest { CommunicationReference = port, NodeId = 31 });
            Assert.Equal(port, portClosed.PortCommunicationReference);
            Assert.False(device.IsOpen(port));

            Assert.Equal(31, Assert.IsType<FAISA100DisconnectResponse>(Disconnect(helper, device, new FAISA100DisconnectRequest { CommunicationReference = reference, NodeId = 31 })).NodeId);
        }
    }
}
