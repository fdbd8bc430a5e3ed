using System;
using System.Linq;
using EvdaBex.Converters.LoraSensor;
using EvdaBex.Model.Message;
using EvdaBex.Model.RawMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class LoraTests
    {
        // MsgUp 1, FrmCnt 5, kind 3: 21.5, sea-level pressure 1013.2, binary off with description
        // indexes 1 and 4, then the CRC.
        const string PAYLOAD_HEX = "0D878302858100D7D86C0401ABCD";
        const string PAYLOAD_B64 = "DYeDAoWBANfYbAQBq80=";
        const string TTN = "{'end_device_ids':{'device_id':'lorasensor-12345678','dev_eui':'70B3D57ED0001234','join_eui':'0000000000000000','dev_addr':'260B1234'},"
            + "'received_at':'2024-01-01T00:00:03Z','uplink_message':{'f_port':1,'f_cnt':42,'frm_payload':'" + PAYLOAD_B64 + "','received_at':'2024-01-01T00:00:02Z',"
            + "'rx_metadata':[{'gateway_ids':{'eui':'AA'},'time':'2024-01-01T00:00:01Z','rssi':-80.6,'snr':5.5,'received_at':'2024-01-01T00:00:01.5Z'},"
            + "{'gateway_ids':{'eui':'BB'},'time':'2024-01-01T00:00:00Z','rssi':-97.6,'snr':9,'received_at':'2024-01-01T00:00:01.2Z',"
            + "'packet_broker':{'forwarder_tenant_id':'ttn','forwarder_gateway_eui':'CC'},'location':{'latitude':'50.1','longitude':'14.4','altitude':250.7}}],"
            + "'settings':{'data_rate':{'lora':{'bandwidth':125000,'spreading_factor':7,'coding_rate':'4/5'}},'frequency':'868100000'}}}";
        const string CRA_INNER = "{'Cmd':'rx','EUI':'70B3D57ED0001234','Ts':1704067200000,'Fcnt':42,'Port':1,'Freq':868100000,'Dr':'SF7 BW125 4/5','Ack':false,"
            + "'Gws':[{'Rssi':-90,'Snr':7.5,'Gweui':'AA','Ant':0},{'Rssi':-70,'Snr':9.5,'Gweui':'BB','Ant':0}],'Bat':0,'Data':'" + PAYLOAD_HEX + "'}";
        static readonly DateTime Jan1 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        static LoraSensorRawMessage Raw(LoraSensorRawMessage.SourceNetworkEnum network, string data)
        {
            return new LoraSensorRawMessage { SourceNetwork = network, Data = data, CometSN = 12345678, ArrivalUtcDt = Jan1.AddSeconds(5) };
        }

        static string Cra(string inner)
        {
            return JsonConvert.SerializeObject(new { Type = "uplink", Tech = "lora", Data = JObject.Parse(inner).ToString() });
        }

        [Fact]
        public void PayloadDecodesFromHexAndBase64()
        {
            var msg = LoraSensorDataDecoder.DecodeFromHexString(PAYLOAD_HEX, out var devSpec);
            Assert.Equal(3, devSpec.ChSpecs.Count);
            Assert.Equal((1, 5, true, 2, 3), (msg.MsgUp, msg.FrmCnt, msg.OFFButtonEn, msg.Bat, msg.Kind));
            Assert.Equal((true, 5, true, false, false, true), (msg.LastConfSource, msg.NConf, msg.RemoteDis, msg.AuditTrailMode, msg.ExtPWR, msg.RstOK));
            Assert.Equal((21.5, false), (msg.Channels[0].Value, msg.Channels[0].A1));
            Assert.Equal((1013.2, true, true), (msg.Channels[1].Value, msg.Channels[1].A1, msg.IsSeaLevelPress));
            Assert.Equal((0.0, 1, 4), (msg.Channels[2].Value, msg.Channels[2].BinDesc0Index, msg.Channels[2].BinDesc1Index));
            Assert.Equal(JsonConvert.SerializeObject(msg), JsonConvert.SerializeObject(LoraSensorDataDecoder.DecodeFromBase64(PAYLOAD_B64)));
        }

        [Theory]
        [InlineData("0D8783028583", "Device sent incomplete data according to enabled channels.")]
        [InlineData("0D0181000000ABCD", "Device sent incomplete data according to enabled channels.")]
        [InlineData("0D87830285", "Device sent incomplete data.")]
        [InlineData("10878302858300D7", "Unknown MsgUp: 2")]
        [InlineData("0D87890285830000", "Unknown LoRa sensor kind: 9")]
        public void PayloadRefusesBadData(string hex, string error)
        {
            Assert.Equal(error, Assert.ThrowsAny<Exception>(() => LoraSensorDataDecoder.DecodeFromHexString(hex, out _)).Message);
        }

        [Fact]
        public void PayloadErrorValueIsNumbered()
        {
            var ch = LoraSensorDataDecoder.DecodeFromHexString("0D018100000080010000", out _).Channels[0];
            Assert.Equal((true, 2.0), (ch.Error, ch.Value));
        }

        [Fact]
        public void TtnUplinkDecodes()
        {
            var msg = LoraSensorTTNMessageDecoder.Decode(Raw(LoraSensorRawMessage.SourceNetworkEnum.TTN, TTN), out var devSpec);
            Assert.Equal((12345678, "lorasensor-12345678", "70B3D57ED0001234", 1, 42, Jan1.AddSeconds(5)), (msg.Sn, msg.DeviceId, msg.DevEui, msg.FramePort, msg.FrameCounter, msg.ArrivalUtcTime));
            Assert.Equal((Jan1, false, 21.5, 3), (msg.Time, msg.TimeGWError, msg.Channels[0].Value, devSpec.ChSpecs.Count));
            Assert.Equal((125000, 7, "4/5", "868100000"), (msg.LoraBandwidth, msg.LoraSpreadFactor, msg.LoraCodingRate, msg.LoraFrequency));
            Assert.Equal(2, msg.UpLnkMsgRxCount);
            var best = msg.UplnkMsgRxList[0];
            Assert.Equal(("CC", true, "ttn", -97, "50.1", 250), (best.GatewayEui, best.ForwardedViaPacketbroker, best.PacketbrokerForwarderTenantId, best.Rssi, best.Latitude, best.Altitude));
            Assert.Equal(("AA", false), (msg.UplnkMsgRxList[1].GatewayEui, msg.UplnkMsgRxList[1].ForwardedViaPacketbroker));

            var ids = JsonConvert.DeserializeObject<LoraSensorTTNRawMessageDeviceIdOnly>(TTN);
            Assert.Equal(12345678, LoraSensorTTNMessageDecoder.DecodeCometSN(ids));
            Assert.Equal("lorasensor-12345678", LoraSensorTTNMessageDecoder.DecodeDeviceIdWithPatternCheck(ids));
        }

        [Theory]
        [InlineData("sensor-12345678", "(3)")]
        [InlineData("lorasensor-1234567", "(3)")]
        [InlineData("lorasensor-12345678-and-a-name-too-long", "(2)")]
        [InlineData("", "(1)")]
        public void TtnDeviceIdNeedsPrefixAndEightDigits(string deviceId, string check)
        {
            var ids = new LoraSensorTTNRawMessageDeviceIdOnly { end_device_ids = new LoraSensorTTNRawMessageDeviceIdOnly.EndDeviceIds { device_id = deviceId } };
            Assert.EndsWith("Ivalid raw message format " + check, Assert.ThrowsAny<Exception>(() => LoraSensorTTNMessageDecoder.DecodeCometSN(ids)).Message);
        }

        [Fact]
        public void TtnFallsBackFromAGatewayWithoutTime()
        {
            var ttn = JObject.Parse(TTN);
            ttn.SelectToken("uplink_message.rx_metadata[1].time").Parent.Remove();
            var msg = LoraSensorTTNMessageDecoder.Decode(Raw(LoraSensorRawMessage.SourceNetworkEnum.TTN, ttn.ToString()), out _);
            Assert.Equal((true, Jan1.AddMilliseconds(1200)), (msg.TimeGWError, msg.Time));

            ttn.SelectToken("uplink_message.rx_metadata").Replace(new JArray());
            Assert.Equal("msg.uplink_message.rx_metadata is null or empty",
                Assert.ThrowsAny<Exception>(() => LoraSensorTTNMessageDecoder.Decode(Raw(LoraSensorRawMessage.SourceNetworkEnum.TTN, ttn.ToString()), out _)).Message);
        }

        [Fact]
        public void CraUplinkDecodes()
        {
            var msg = LoraSensorCROMessageDecoder.Decode(Raw(LoraSensorRawMessage.SourceNetworkEnum.CRA, Cra(CRA_INNER)), out _);
            Assert.Equal((LoraSensorRawMessage.SourceNetworkEnum.CRA, 12345678, Jan1, "70B3D57ED0001234", 1, 42), (msg.SourceNetwork, msg.Sn, msg.Time, msg.DevEui, msg.FramePort, msg.FrameCounter));
            Assert.Equal((125000, 7, "4/5", "868100000", 21.5), (msg.LoraBandwidth, msg.LoraSpreadFactor, msg.LoraCodingRate, msg.LoraFrequency, msg.Channels[0].Value));
            Assert.Equal((2, "BB", -70, Jan1), (msg.UpLnkMsgRxCount, msg.UplnkMsgRxList[0].GatewayEui, msg.UplnkMsgRxList[0].Rssi, msg.UplnkMsgRxList[0].ReceivedAt));

            var dataOnly = JsonConvert.DeserializeObject<LoraSensorCRORawMessageDataOnly>(Cra(CRA_INNER));
            Assert.Equal(("70B3D57ED0001234", 42), LoraSensorCROMessageDecoder.DecodeEUI(dataOnly));
            dataOnly.Data = dataOnly.Data.Replace("70B3D57ED0001234", "70B3D57ED000123");
            Assert.EndsWith("Ivalid raw message format (2)", Assert.ThrowsAny<Exception>(() => LoraSensorCROMessageDecoder.DecodeEUI(dataOnly)).Message);
        }

        [Theory]
        [InlineData("'Dr':'SF7 BW125 4/5'", "'Dr':'SF7 125 4/5'", "invalid dr format: SF7 125 4/5")]
        [InlineData("'Gws':[", "'Gws':[],'x':[", "msg.DecodedData.Gws is null or empty")]
        public void CraRefusesBadEnvelope(string part, string replacement, string error)
        {
            var raw = Raw(LoraSensorRawMessage.SourceNetworkEnum.CRA, Cra(CRA_INNER.Replace(part, replacement)));
            Assert.Equal(error, Assert.ThrowsAny<Exception>(() => LoraSensorCROMessageDecoder.Decode(raw, out _)).Message);
        }

        [Fact]
        public void FacadeRoutesBySourceNetwork()
        {
            Assert.Equal("lorasensor-12345678", LoraSensorMessageDecoder.Decode(Raw(LoraSensorRawMessage.SourceNetworkEnum.TTN, TTN), out var devSpec).DeviceId);
            Assert.Equal(3, devSpec.ChSpecs.Count);
            Assert.Equal(LoraSensorRawMessage.SourceNetworkEnum.CRA, LoraSensorMessageDecoder.Decode(Raw(LoraSensorRawMessage.SourceNetworkEnum.CRA, Cra(CRA_INNER)), out _).SourceNetwork);
            Assert.Throws<NotImplementedException>(() => LoraSensorMessageDecoder.Decode(Raw((LoraSensorRawMessage.SourceNetworkEnum)7, TTN), out _));
        }
    }
}
