/*
 * Tests the Sigfox converter in three directions: decoding hex payloads into messages with
 * per-channel values, encoding messages back into hex, and refusing malformed payloads with exact
 * error texts. Decode takes a raw message with its metadata, while DecodeData and Encode work on
 * the hex data string alone. Round trips therefore pass the Data of Encode's result straight back
 * into DecodeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaBex.Converters.Sigfox;
using EvdaBex.Model.Message;
using EvdaBex.Model.RawMessage;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class SigfoxTests
    {
        // MsgUp 1, FrmCnt 2, kind 3: 23.5, sea-level pressure 1013.2 (sent as -10132), binary on with
        // description indexes 2 and 3.
        const string UP1 = "0AE7832100EBD86C0382";
        // MsgUp 2, kind 4: input 1 counts for channel 4 (123456), input 2 is an error, input 3 is -5.0.
        const string UP2 = "1197040201E240800000FFCE";

        [Fact]
        public void DecodesMsgUp1And2()
        {
            // The raw Unix seconds value must come out as the asserted DateTime. DateTime equality
            // compares ticks only, so whatever Kind the decoder sets does not affect the check.
            var msg = SigfoxMessageDecoder.Decode(new SigfoxRawMessage { SigfoxId = "1A2B3C", Time = 1704067200, Data = UP1, SeqNumber = 5, Ack = true });
            Assert.Equal(("1A2B3C", new DateTime(2024, 1, 1), UP1, 5, true), (msg.SigfoxId, msg.Time, msg.Data, msg.SeqNumber, msg.Ack));
            Assert.Equal((1, 2, 3, true, true, false, 3, true), (msg.MsgUp, msg.FrmCnt, msg.Bat, msg.RstOK, msg.StConf, msg.ChConf, msg.Kind, msg.IsSeaLevelPress));
            Assert.Equal((23.5, true, false), (msg.Channels[0].Value, msg.Channels[0].A1, msg.Channels[0].A2));
            Assert.Equal((1013.2, false, true), (msg.Channels[1].Value, msg.Channels[1].A1, msg.Channels[1].A2));
            Assert.Equal((1.0, 2, 3), (msg.Channels[2].Value, msg.Channels[2].BinDesc0Index, msg.Channels[2].BinDesc1Index));

            // DecodeData takes only the hex string, so this second message carries no id, time or
            // sequence fields.
            msg = SigfoxMessageDecoder.DecodeData(UP2);
            Assert.Equal((2, 1, 2, 4), (msg.MsgUp, msg.FrmCnt, msg.Bat, msg.Kind));
            Assert.Equal(new[] { false, true, true, true }, msg.Channels.Select(ch => ch.Enabled));
            // An input flagged as an error still carries a Value (100.0 here) and its A1 flag, so
            // callers must check Error before trusting Value.
            Assert.Equal((true, 100.0, true), (msg.Channels[1].Error, msg.Channels[1].Value, msg.Channels[1].A1));
            Assert.Equal(-5.0, msg.Channels[2].Value);
            Assert.Equal((123456.0, 123456), (msg.Channels[3].Value, msg.Channels[3].RawCounterValue));
        }

        [Theory]
        [InlineData(UP1)]
        [InlineData(UP2)]
        [InlineData("0A010100800A")]    // analog device error 11
        [InlineData("080403001192")]    // binary on with description indexes 18 and 17
        public void EncodeWritesBackWhatWasDecoded(string data)
        {
            // Equality is on the whole string, so Encode must reproduce every digit, in uppercase,
            // exactly as it was decoded.
            Assert.Equal(data, SigfoxMessageDecoder.Encode(SigfoxMessageDecoder.DecodeData(data)).Data);
        }

        [Fact]
        public void EncodeMsgUp2ReadsBackOnChannel1()
        {
            var msg = new SigfoxMessage
            {
                MsgUp = 2, Kind = 4, Bat = 1,
                Channels = new List<SigfoxMessageChannel> {
                    new SigfoxMessageChannel { ChNum = 1, Enabled = true, A2 = true, Value = 70000, RawCounterValue = 70000 },
                    new SigfoxMessageChannel { ChNum = 2, Enabled = true, Value = 12 },
                    new SigfoxMessageChannel { ChNum = 3, Enabled = true, Error = true, Value = 3 },
                    new SigfoxMessageChannel { ChNum = 4 } }
            };
            var back = SigfoxMessageDecoder.DecodeData(SigfoxMessageDecoder.Encode(msg).Data);
            // Comparing JSON serializations checks every public channel property at once,
            // including ChNum, Error and RawCounterValue.
            Assert.Equal(JsonConvert.SerializeObject(msg.Channels), JsonConvert.SerializeObject(back.Channels));

            msg.Channels[3].Enabled = true;
            // A fourth enabled channel, left with default values, makes Encode fail. Assert.Throws
            // requires exactly the Exception type, not a subclass.
            Assert.Throws<Exception>(() => SigfoxMessageDecoder.Encode(msg));
        }

        /// <summary>
        /// Each case pairs a payload with the exact message text. The second payload is UP1 cut
        /// short by four hex digits, so the channels announced in its header find no data.
        /// </summary>
        [Theory]
        [InlineData("0AE7", "Device sent incomplete data.")]
        [InlineData("0AE7832100EBD86C", "Device sent incomplete data according to enabled channels.")]
        [InlineData("11070402000001000002", "Device sent incomplete data according to enabled channels.")]
        [InlineData("18000000", "Unknown MsgUp: 3")]
        [InlineData("10070302", "data MsgUp=2 but incorrect kind: 3")]
        [InlineData("08010900", "Unknown Sigfox kind: 9")]
        public void DecodeRefusesBadData(string data, string error)
        {
            // ThrowsAny accepts any exception type, so only the message text is pinned down.
            Assert.Equal(error, Assert.ThrowsAny<Exception>(() => SigfoxMessageDecoder.DecodeData(data)).Message);
        }
    }
}
