/*
 * Tests the uLogger JSON decoders, which read a positional JSON array. Its first element selects
 * the message type (1 for the data samples, 3 for SIM id and 4 for location in these fixtures),
 * and its second selects the layout version. The data sample decoder is exercised for every
 * version, for a round trip through the encoder, and for the coded error it raises on each broken
 * field. The ingress decoder is checked classifying messages by type and firmware. With builds
 * each broken variant from a valid fixture by changing a single element.
 */
using System;
using DataProcCommon.Converters.ULogger;
using EvdaBex.Model.Message;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static DataProcCommon.Converters.ULogger.ULoggerIngressAllTypesDecoder.ResultEnum;

namespace Tests
{
    public class ULoggerTests
    {
        // Type 1 version 5: sent at 01:00 local in zone +4 quarter hours, so 00:00 UTC.
        const string V5 = "[1,5,20,7,0,12345678,'Room',3,'2D24CB10',4,600,900,1,10,65535,65,2,0,'C1',80,"
            + "[[1,0,'Temp','41BC0000','C',1,[0,1],['C0A00000','42480000'],[1,2]],[2,1,'Door',['closed','open'],1,[1,0],[2,0]]]]";
        /// <summary>
        /// Version 7 adds a hex element and a buffered message count (5) after Rssi, and a
        /// configuration id and remote-configuration flags (2 here) near the end.
        /// </summary>
        const string V7 = "[1,7,20,'2D24BE2C',5,7,0,12345678,'d',3,'2D24CB10',4,600,900,1,10,0,0,0,'00112233445566',2,0,0,'',80,[]]";
        /// <summary>
        /// The SIM-id fixture and its old-firmware twin differ only in element 12, read as
        /// ChoosedDataJsonVersion: 7 here against 6. That element alone decides whether the ingress
        /// decoder reports remote configuration as supported.
        /// </summary>
        const string SIMID = "[3,1,25,'2D24BE2C',2,9,12345678,'2D24CB10',4,3,'00112233445566',3,7,'8942001234567890']";
        const string SIMID_OLD_FW = "[3,1,25,'2D24BE2C',2,9,12345678,'2D24CB10',4,3,'00112233445566',3,6,'8942001234567890']";
        const string LOCATION = "[4,1,9,12345678,'2D24CB10',4,'50.08,14.42']";
        /// <summary>
        /// Expected times are UTC, with the device's zone offset already removed by the decoders.
        /// </summary>
        static readonly DateTime Jan1 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Json.NET accepts the single-quoted fixtures. A replacement value is parsed as JSON, so
        /// "'x'" becomes a string and "null" a JSON null, while a null argument removes the element
        /// and shifts every later one down by one. The result is written back with double quotes
        /// and indentation, which the decoders must accept as well.
        /// </summary>
        static string With(string json, int index, string value)
        {
            var arr = JArray.Parse(json);
            if (value == null)
                arr.RemoveAt(index);
            else
                arr[index] = JToken.Parse(value);
            return arr.ToString();
        }

        [Fact]
        public void DataSampleDecodesAndDumps()
        {
            var msg = new ULoggerDataSampleJsonDecoder().Parse(V5);
            Assert.Equal((5, 20, 7, 12345678, "Room", 3), (msg.JsonVersion, msg.Rssi, msg.OrderId, msg.Sn, msg.Desc, msg.Kind));
            // Timezone is counted in quarter hours: element 9 holds 4, so 4 × 15 = 60 minutes, and
            // the 01:00 local send time becomes Jan1 at 00:00 UTC.
            Assert.Equal((Jan1, true, 60, 600, 900), (msg.Time, msg.IsTimezoneSet, msg.Timezone, msg.IntervalPowerMode, msg.IntervalBatteryMode));
            Assert.Equal((65535, 65, "C1", (byte)80), (msg.AStateMask, msg.AState, msg.CustomerUid, msg.BatteryPercentage));
            var an = Assert.IsType<ULoggerAnalogChannel>(msg.Channels[0]);
            Assert.Equal((23.5, true, -5.0, 50.0), (an.Value, an.IsValueCorrect, an.Alarm1Limit, an.Alarm2Limit));
            Assert.Equal((false, true, false, true), (an.Alarm1, an.Alarm2, an.Alarm1IsHigherThenLimit, an.Alarm2IsHigherThenLimit));
            var bin = Assert.IsType<ULoggerBinaryChannel>(msg.Channels[1]);
            Assert.Equal(("closed", "open", true, true, false), (bin.BinDescs0, bin.BinDescs1, bin.State, bin.Alarm1ActiveOnStateInHigh, bin.Alarm2On));

            // ToString is a static dump of "Name = value" lines. Booleans print as True, and some
            // properties are indented by two spaces.
            string dump = ULoggerDataSampleJsonDecoder.ToString(msg);
            Assert.Contains("Sn = 12345678", dump);
            Assert.Contains("  ExternalPowerPresent = True", dump);
            Assert.Contains("BinDescs1 = open", dump);
        }

        /// <summary>
        /// Each version places the same fields at different indexes, yet every layout must yield
        /// the same OrderId, Sn, Kind and Time.
        /// </summary>
        [Theory]
        [InlineData("[1,1,7,0,12345678,'d',3,'2D24BD00',0,600,0,0,0,'',[]]")]
        [InlineData("[1,3,7,0,12345678,'d',3,'2D24BD00',0,600,10,0,0,0,0,'',[]]")]
        [InlineData("[1,4,20,7,0,12345678,'d',3,'2D24BD00',0,600,900,1,10,0,0,0,0,'',[]]")]
        [InlineData("[1,6,20,'2D24BE2C',7,0,12345678,'d',3,'2D24BD00',0,600,900,1,10,0,0,0,0,'',80,[]]")]
        [InlineData("[1,7,20,'2D24BE2C',5,7,0,12345678,'d',3,'2D24BD00',0,600,900,1,10,0,0,0,'00112233445566',3,0,0,'',80,[]]")]
        public void EveryVersionReadsItsOwnLayout(string json)
        {
            var msg = new ULoggerDataSampleJsonDecoder().Parse(json);
            Assert.Equal((7, 12345678, 3, Jan1), (msg.OrderId, msg.Sn, msg.Kind, msg.Time));
            // ParseSN must find Sn at whatever index the message's version puts it.
            Assert.Equal(12345678, new ULoggerDataSampleJsonDecoder().ParseSN(json));
        }

        [Theory]
        [InlineData("4")]       // zone set: local time and quarter hours go out
        [InlineData("-128")]    // no zone set
        public void EncoderOutputReadsBackWithItsDeviceError(string timezone)
        {
            // Element 9 is the timezone: 4 sets a zone and -128 leaves it unset, so the encoder's
            // paths with and without time conversion are both covered.
            var msg = new ULoggerDataSampleJsonDecoder().Parse(With(V5, 9, timezone));
            var an = (ULoggerAnalogChannel)msg.Channels[0];
            an.IsValueCorrect = false;
            an.Value = 0;
            // The channel is made invalid with a device error code, so the round trip must carry
            // 0xEE rather than the zeroed value.
            an.ValueError = 0xEE;

            var back = new ULoggerDataSampleJsonDecoder().Parse(ULoggerDataSampleJsonEncoder.EncodeToJsonArrayString(msg));
            // The whole message is compared through JSON, so any field lost or altered by encoding
            // fails the test.
            Assert.Equal(JsonConvert.SerializeObject(msg), JsonConvert.SerializeObject(back));
            Assert.Equal((false, (byte)0xEE), (((ULoggerAnalogChannel)back.Channels[0]).IsValueCorrect, ((ULoggerAnalogChannel)back.Channels[0]).ValueError));
        }

        [Fact]
        public void SimIdDecodes()
        {
            var msg = new ULoggerSimIdDataDecoder().Parse(SIMID);
            Assert.Equal((25, 2, 9, 12345678, Jan1, 60), (msg.Rssi, msg.MsgCntInBuffer, msg.OrderId, msg.Sn, msg.Time, msg.Timezone));
            Assert.Equal(("00112233445566", 3, 7, "8942001234567890"), (msg.ConfIdHexStr, msg.RemConfFlags, msg.ChoosedDataJsonVersion, msg.SimId));
        }

        [Fact]
        public void LocationDecodes()
        {
            var msg = new ULoggerLocationDataDecoder().Parse(LOCATION);
            Assert.Equal((9, 12345678, Jan1, 60, "50.08,14.42"), (msg.OrderId, msg.Sn, msg.Time, msg.Timezone, msg.LocationData));
        }

        [Fact]
        public void IngressReadsRemoteConfFields()
        {
            var decoder = new ULoggerIngressAllTypesDecoder();
            // The version 7 sample is reported as supporting remote configuration. Its flags value
            // 2 gives send not allowed and receive allowed.
            Assert.Equal(RemoteConfSupported, decoder.Parse(V7, out var pars));
            Assert.Equal((1, 7, 12345678, Jan1, "00112233445566", 5), (pars.JsonType, pars.JsonVersion, pars.Sn, pars.Time, pars.ConfIdHexStr, pars.MsgCntInBuffer));
            Assert.Equal((false, true), (pars.RemConfFlags_SendConfToCldAllowed, pars.RemConfFlags_ReceiveConfFromCldAllowed));
            Assert.Equal(4, decoder.CheckAndGetType(LOCATION, out _));
        }

        /// <summary>
        /// A version 5 data sample and a SIM-id message whose element 12 is 6 both count as old
        /// firmware, and a location message is not a data message at all.
        /// </summary>
        [Theory]
        [InlineData(V5, OldFwRemoteConfNotSupported)]
        [InlineData(SIMID, RemoteConfSupported)]
        [InlineData(SIMID_OLD_FW, OldFwRemoteConfNotSupported)]
        [InlineData(LOCATION, NotDataMsg)]
        public void IngressTellsEachKindOfMessage(string json, ULoggerIngressAllTypesDecoder.ResultEnum result)
        {
            Assert.Equal(result, new ULoggerIngressAllTypesDecoder().Parse(json, out var pars));
            // Only the supported case is checked for parameters here. The SIM-id fixture carries
            // flags 3, which gives send allowed.
            if (result == RemoteConfSupported)
                Assert.Equal((12345678, Jan1, 3, true), (pars.Sn, pars.Time, pars.JsonType, pars.RemConfFlags_SendConfToCldAllowed));
        }

        [Fact]
        public void SerialNumberIsReadWithoutAFullDecode()
        {
            // Element 20, the channel list, becomes a plain number, which breaks the full decode
            // while Sn at element 5 stays readable.
            string badChannels = With(V5, 20, "7");
            Assert.Throws<ULoggerJsonParseException>(() => new ULoggerDataSampleJsonDecoder().Parse(badChannels));
            Assert.Equal(12345678, new ULoggerDataSampleJsonDecoder().ParseSN(badChannels));
            Assert.Equal(12345678, new ULoggerSimIdDataDecoder().ParseSN(SIMID));
            Assert.Equal(12345678, new ULoggerLocationDataDecoder().ParseSN(LOCATION));
            // ParseSN still checks the message type, so the location decoder rejects a SIM-id
            // array.
            Assert.Throws<ULoggerJsonParseException>(() => new ULoggerLocationDataDecoder().ParseSN(SIMID));
        }

        /// <summary>
        /// The short detail reads as error code, array index, channel position, element within that
        /// channel and item within that element, with -1 where a level does not apply. The removal
        /// case has no index because the element count is wrong. The duplicate channel number
        /// points at channel position 1, element 0. The limit case points at channel 0, element 7
        /// (the limits array), item 0.
        /// </summary>
        [Theory]
        [InlineData(0, "2", "[5,-1,-1,-1,-1]")]                 // unknown type
        [InlineData(1, "8", "[6,-1,-1,-1,-1]")]                 // unknown version
        [InlineData(20, null, "[12,-1,-1,-1,-1]")]              // version 5 has exactly 21 elements
        [InlineData(2, "100", "[14,2,-1,-1,-1]")]               // Rssi above 99
        [InlineData(5, "'12345678'", "[13,5,-1,-1,-1]")]        // Sn is not an int
        [InlineData(6, "null", "[15,6,-1,-1,-1]")]              // Desc is not a string
        [InlineData(18, "'UID-LONGER-THAN-16'", "[16,18,-1,-1,-1]")]
        [InlineData(8, "'2D24CB1X'", "[18,8,-1,-1,-1]")]        // time is not hex
        [InlineData(20, "[[1,1,'A',['a','b'],0,[0,0],[0,0]],[1,1,'B',['a','b'],0,[0,0],[0,0]]]", "[3,20,1,0,-1]")]
        [InlineData(20, "[[1,0,'T','41BC0000','C',1,[0,0],['EE0081FF','0'],[0,0]]]", "[20,20,0,7,0]")] // error as a limit
        public void DataSampleRulesGiveCodeAndPosition(int index, string value, string detail)
        {
            var ex = Assert.Throws<ULoggerJsonParseException>(() => new ULoggerDataSampleJsonDecoder().Parse(With(V5, index, value)));
            Assert.Equal(detail, ex.GetJSONShortDetail());
        }

        [Fact]
        public void UnsetTimezoneLeavesTimeAsSent()
        {
            // With no zone set (-128), no offset is subtracted, so Time stays the 01:00 value as
            // sent, one hour after Jan1.
            var msg = new ULoggerDataSampleJsonDecoder().Parse(With(V5, 9, "-128"));
            Assert.Equal((false, Jan1.AddHours(1)), (msg.IsTimezoneSet, msg.Time));
        }
    }
}
