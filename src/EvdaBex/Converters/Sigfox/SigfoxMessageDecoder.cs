using Comet.Utils.ConvertUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using EvranixCommon.Helpers;
using EvdaBex.Model;
using EvdaBex.Model.Message;
using EvdaBex.Model.RawMessage;
using EvranixCommon.Consts;
using static EvranixCommon.Consts.SigfoxConsts;
using static EvdaBex.Model.Message.SigfoxMessage;

namespace EvdaBex.Converters.Sigfox
{
    //signed - temperatures
    //unsigned - press, humidity, cnt
    public static partial class SigfoxMessageDecoder
    {
        #region DECODE
        /// <summary>
        /// Overload for callers that do not need the device specification.
        /// </summary>
        public static SigfoxMessage Decode(SigfoxRawMessage msg)
        {
            DevSpec devSpec; //not used
            return Decode(msg, out devSpec);
        }
        public static SigfoxMessage Decode(SigfoxRawMessage msg, out DevSpec devSpec)
        {
            SigfoxMessage decMsg = DecodeData(msg.Data, out devSpec);

            decMsg.SigfoxId = msg.SigfoxId;
            // The Sigfox time is in Unix seconds, unlike the milliseconds used by the CRA decoder.
            decMsg.Time = AzTablesTimeHelper.UnixTimeToDt(msg.Time);
            // Arrival time is stamped on decoding, not taken from the raw message.
            decMsg.ArrivalUtcTime = DateTime.UtcNow;
            decMsg.Source = msg.Source;
            decMsg.Data = msg.Data;
            decMsg.SeqNumber = msg.SeqNumber;
            decMsg.Ack = msg.Ack;

            return decMsg;
        }

        public static SigfoxMessage DecodeData(string dataHexaStr)
        {
            DevSpec devSpec; //not used
            return DecodeData(dataHexaStr, out devSpec);
        }
        public static SigfoxMessage DecodeData(string dataHexaStr, out DevSpec devSpec)
        {
            // Every frame has a 4-byte header: byte 0 holds MsgUp and FrmCnt, byte 1 battery,
            // reset and channel-enable bits, byte 2 configuration flags and Kind, and byte 3 the
            // alarm bits.
            byte[] data = Comet.Utils.ConvertUtils.Hexa.StringToByteArray(dataHexaStr, true);
            if (data.Length < 4)
                throw new Exception("Device sent incomplete data.");

            // Byte 0: the upper 5 bits are the message type and the lower 3 bits the frame
            // counter, so 0x0A gives MsgUp 1 and FrmCnt 2.
            SigfoxMessage decMsg = new SigfoxMessage()
            {
                MsgUp = (byte)(data[0] >> 3),
                FrmCnt = (byte)(data[0] & 0b0000_0111),
                Channels = new List<SigfoxMessageChannel>(),
            };

            switch (decMsg.MsgUp)
            {
                case 1: devSpec = DecodeMsgUp1(data, decMsg); break;
                case 2: devSpec = DecodeMsgUp2(data, decMsg); break;
                default: throw new NotSupportedException($"Unknown MsgUp: {decMsg.MsgUp}");
            }
            return decMsg;
        }

        private static DevSpec DecodeMsgUp1(byte[] data, SigfoxMessage decMsg)
        {
            // Bits 7-6 give a battery level from 0 to 3.
            decMsg.Bat = (byte)(data[1] >> 6); //2-bits = 3, values 0..3 >> 0-less or equal 3.4V 1-(3.3 - 3.4] 2-(3.2 - 3.3] 3-more or equal 3.2V
            decMsg.RstOK = (data[1] & 0b0010_0000) != 0;
            decMsg.StConf = (data[2] & 0b1000_0000) != 0;
            decMsg.ChConf = (data[2] & 0b0100_0000) != 0;
            decMsg.Kind = (byte)(data[2] & 0b0011_1111);

            decMsg.IsSeaLevelPress = false; //init, will be eventually overrided while decoding first Press

            //here must be known correct Kind, otherwise DecodeMsgUp1 is not possible
            int overallAnalChCount = 0; //to count offset
            // Kind picks the channel layout; each channel's enable bit and its place in the value
            // area both depend on it.
            DevSpec devSpec = GetDevSpec(decMsg.Kind);
            foreach (ChannelSpec chSpec in devSpec.ChSpecs)
            {
                byte chNum = chSpec.ChNum;

                // Bit chNum-1 of byte 1 enables the channel, so for channel 3 the mask is
                // 0b0000_0100.
                bool chEnabled = (data[1] & (1 << (chNum - 1))) != 0;
                SigfoxMessageChannel chVal = null;
                if (!chEnabled)
                    chVal = new SigfoxMessageChannel() { ChNum = chNum };
                else
                {
                    // Alarm 1 uses bit chNum-1 of byte 3 and alarm 2 bit chNum+3, so for channel 2
                    // the masks are 0x02 and 0x20.
                    chVal = new SigfoxMessageChannel() { ChNum = chNum, Enabled = true, A1 = (data[3] & (1 << (chNum - 1))) != 0, A2 = (data[3] & (1 << ((chNum - 1) + 4))) != 0 };
                    // Values are packed 2 bytes each with no gaps, counting only enabled channels:
                    // the third enabled channel starts at 4 + 2*2 = 8.
                    int iAnalBdyOffset = 4 + (overallAnalChCount * 2);
                    // Both bytes at the offset must exist, otherwise a short frame would read past
                    // the end of the array.
                    if (iAnalBdyOffset > data.Length - 2)
                        throw new Exception("Device sent incomplete data according to enabled channels.");

                    if (chSpec.IsBin)
                    {
                        // Decoding Bin values
                        chVal.Value = ((data[iAnalBdyOffset + 1] & 0b1000_0000) != 0) ? 1 : 0;
                        chVal.Error = false;

                        //lower 5 bits
                        chVal.BinDesc0Index = data[iAnalBdyOffset + 1] & 0b0001_1111;
                        //lower 5 bits
                        chVal.BinDesc1Index = (data[iAnalBdyOffset] & 0b0001_1111);
                    }
                    else
                    {   // Decoding analog values
                        // Binary channels use bit 7 of the second byte for the state and the lower
                        // 5 bits of each byte for description indexes.
                        DecodeShortValue(data, iAnalBdyOffset, chVal, chSpec.Koef);

                        // A negative pressure is the device's flag for sea-level pressure: the
                        // magnitude is stored and the flag is set on the message.
                        if (!chVal.Error && chSpec.QuantityEnum == QuantityEnum.Press && chVal.Value < 0)
                        {
                            chVal.Value = Math.Abs(chVal.Value);
                            decMsg.IsSeaLevelPress = true;
                        }
                    }

                    // Only enabled channels advance the offset; disabled ones take no bytes.
                    overallAnalChCount++;
                }
                decMsg.Channels.Add(chVal);
            }

            return devSpec;
        }
        private static DevSpec DecodeMsgUp2(byte[] data, SigfoxMessage decMsg)
        {
            decMsg.Bat = (byte)(data[1] >> 6); //2-bits = 3, values 0..3 >> 0-less or equal 3.4V 1-(3.3 - 3.4] 2-(3.2 - 3.3] 3-more or equal 3.2V
            decMsg.RstOK = (data[1] & 0b0010_0000) != 0;
            decMsg.StConf = (data[2] & 0b1000_0000) != 0;
            decMsg.ChConf = (data[2] & 0b0100_0000) != 0;
            decMsg.Kind = (byte)(data[2] & 0b0011_1111);

            decMsg.IsSeaLevelPress = false; //init, will be eventually overrided while decoding first Press

            // Bit 4 of byte 1 moves input channel 1's value onto channel 4 of the device layout.
            bool isCnt2Vlts_193 = (data[1] & 0b0001_0000) != 0; //if set then ch1 and ch4 is used otherwise only ch1

            DevSpec devSpec = GetDevSpec(decMsg.Kind);
            // Only kinds whose specification is marked for MsgUp 2 are accepted; the fixed 3-input
            // layout below depends on it.
            if (!devSpec.IsMsgUp2Type)
                throw new NotSupportedException($"data MsgUp=2 but incorrect kind: {decMsg.Kind}");

            //init ch data
            foreach (ChannelSpec chSpec in devSpec.ChSpecs)
            {
                // Every channel of the kind is pre-created disabled, so outputs that receive no
                // input still appear.
                decMsg.Channels.Add(new SigfoxMessageChannel() { ChNum = chSpec.ChNum });
            }

            int iOverallOffset = 0; //to count offset of value
            // Input channels are read in the fixed order 1, 2, 3; the counters take 3 bytes and
            // the temperature 2.
            foreach (var inputChSpec in INPUT_CH_SPECS)
            {
                bool chEnabled = (data[1] & (1 << (inputChSpec.ChNum - 1))) != 0; //check if bit for current channel is set
                if (chEnabled)
                {
                    byte destChNum = ((inputChSpec.ChNum == 1 & isCnt2Vlts_193) ? (byte)4 : inputChSpec.ChNum); //if ch1 and isCnt2Vlts_193 then ch4_cnt_2v else ch1_cnt_abs_rel
                    ChannelSpec destChSpec = devSpec.GetChSpec(destChNum); //if destChNum is not corrected throws exception
                    // Single throws if the layout has no channel or more than one channel with
                    // destChNum.
                    var destMsgUpCh = decMsg.Channels.Single(x => x.ChNum == destChNum);
                    destMsgUpCh.Enabled = true;
                    destMsgUpCh.A1 = (data[3] & (1 << (inputChSpec.ChNum - 1))) != 0;
                    destMsgUpCh.A2 = (data[3] & (1 << ((inputChSpec.ChNum - 1) + 4))) != 0;

                    int iValueOffset = 4 + iOverallOffset;
                    // Checked against this input's own byte length, since 2- and 3-byte values are
                    // mixed.
                    if (iValueOffset > data.Length - inputChSpec.ByteLen)
                        throw new Exception("Device sent incomplete data according to enabled channels.");

                    //increments offset for next value in Down4BytesMsgUp2Vals
                    iOverallOffset += inputChSpec.ByteLen;

                    if (inputChSpec.ByteLen == 3)
                    {
                        // For the relative counter, a set top bit means an error, stored as Error
                        // with Value 100.
                        if (inputChSpec.ChNum == 2 && ((data[iValueOffset] & 0b1000_0000) != 0))
                        {
                            destMsgUpCh.Error = true;
                            destMsgUpCh.Value = 100.0;
                        }
                        else
                        {
                            // 24-bit big-endian unsigned value, so 01 02 03 gives 66051.
                            int rawVal = (data[iValueOffset] << 16 | data[iValueOffset + 1] << 8 | data[iValueOffset + 2]);
                            destMsgUpCh.Value = (double)rawVal / inputChSpec.Koef;
                            // The raw counter is kept so that a delta against an earlier message
                            // can be computed.
                            if (destChSpec.IsAbsCounter) //store raw value also for channels KIND_DELTA that will be computed afterwards as delta between raw msgs
                                destMsgUpCh.RawCounterValue = rawVal;
                        }
                    }
                    else if (inputChSpec.ByteLen == 2)
                        DecodeShortValue(data, iValueOffset, destMsgUpCh, inputChSpec.Koef);
                    else
                        throw new NotSupportedException($"Bad inputChSpec.ByteLen: {inputChSpec.ByteLen}");
                }
            }

            return devSpec;
        }
        private static void DecodeShortValue(byte[] data, int chDataOffset, SigfoxMessageChannel decMsgCh, int koef)
        {
            // Big-endian signed 16-bit value; codes 0xFFF8 to 0xFFFF (-8 to -1) are reserved for
            // errors.
            var value = (short)((data[chDataOffset] << 8) + data[chDataOffset + 1]);
            // -32752 is 0x8010, so the error test does not match the 0xFFF8 to 0xFFFF range
            // described below: it flags raw values 0x8000 to 0x800F.
            decMsgCh.Error = value < -32752;
            if (decMsgCh.Error)
            {
                //The error numbers range is from FFF8-FFFF; the next hex single digit error number is stored in the least significant bits of the (hexadecimal) readout code.
                //Example = FFF9 = an Error has occurred, and the next digit is “01” (1). “01” could mean the sensor is broken, “02” the battery is empty etc. 
                decMsgCh.Value = value - short.MinValue + 1; //error number; +1 for 1-based enumeration
            }
            else
                decMsgCh.Value = (double)value / koef; //value is not an error, compute as temperature           
        }
        #endregion DECODE

        #region ENCODE
        public static SigfoxRawMessage Encode(SigfoxMessage decMsg)
        {
            switch (decMsg.MsgUp)
            {
                case 1: return EncodeMsgUp1(decMsg);
                case 2: return EncodeMsgUp2(decMsg);
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds the raw message and the 4-byte header that MsgUp 1 and 2 share, and checks the
        /// channels against the layout of Kind, which it returns.
        /// </summary>
        private static DevSpec EncodeHeader(SigfoxMessage decMsg, out SigfoxRawMessage msg, out byte[] data)
        {
            msg = new SigfoxRawMessage()
            {
                Source = "SigFox",
                SigfoxId = decMsg.SigfoxId,
                Time = AzTablesTimeHelper.DtToUnixTime(decMsg.Time), //DateTime to int
                SeqNumber = decMsg.SeqNumber,
                Ack = decMsg.Ack
            };

            //make data
            data = new byte[4];
            // data starts zeroed, so these clear-and-set steps simply pack FrmCnt and MsgUp into
            // byte 0.
            data[0] = (byte)((data[0] & (0b1111_1000)) | (decMsg.FrmCnt & 0b0000_0111)); //clear FrmCnt and set it "or" value FrmCnt
            data[0] = (byte)((data[0] & (0b0000_0111)) | ((decMsg.MsgUp << 3) & 0b1111_1000)); //clear MsgUp and set it "or" value MsgUp

            data[1] = (byte)((data[1] & (0b0011_1111)) | ((decMsg.Bat << 6) & 0b1100_0000)); //clear Bat and set it "or" value Bat
            setBit(ref data[1], 5, decMsg.RstOK);
            setBit(ref data[2], 7, decMsg.StConf);
            setBit(ref data[2], 6, decMsg.ChConf);
            data[2] = (byte)((data[2] & (0b1100_0000)) | (decMsg.Kind & 0b0011_1111)); //clear Kind and set it "or" value Kind

            // The layout is taken from Kind; channels are then checked to be in 1..4, unique and
            // part of that layout.
            DevSpec devSpec = GetDevSpec(decMsg.Kind);

            //channel number out of range
            if (decMsg.Channels.Where(ch => ch.ChNum < 1 || ch.ChNum > 4).Any())
                throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Unsupported chNum found in Channels.");

            //check dupl
            if (decMsg.Channels.GroupBy(ch => ch.ChNum).Where(grp => grp.Count() > 1).Any())
                throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Duplicate chNum found in Channels.");

            //all chNum must exist in devSpec
            if (decMsg.Channels.Where(ch => !devSpec.ChSpecs.Any(chSpec => chSpec.ChNum == ch.ChNum)).Any())
                throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} According to Kind not supported ChNum found in Channels.");

            return devSpec;
        }

        public static SigfoxRawMessage EncodeMsgUp1(SigfoxMessage decMsg)
        {
            DevSpec devSpec = EncodeHeader(decMsg, out SigfoxRawMessage msg, out byte[] data);

            // Values are appended in the layout's channel order, which must match the decoder's
            // packing order.
            foreach (ChannelSpec chSpec in devSpec.ChSpecs)
            {
                // A layout channel missing from the message is encoded as disabled and takes no
                // bytes.
                SigfoxMessageChannel chVal = decMsg.Channels.FirstOrDefault(x => x.ChNum == chSpec.ChNum); //null if not found

                if (chVal == null)
                    chVal = new SigfoxMessageChannel() { Enabled = false };

                setBit(ref data[1], chSpec.ChNum - 1, chVal.Enabled); //clear channel enabled bit
                if (chVal.Enabled)
                {
                    setBit(ref data[3], chSpec.ChNum - 1, chVal.A1); //clear channel alarm 1
                    setBit(ref data[3], (chSpec.ChNum - 1) + 4, chVal.A2); //clear channel alarm 2

                    // Binary value - 2B
                    byte[] chDataBytes = new byte[2]; //2bytes
                    if (chSpec.IsBin)
                    {
                        // A binary state above 0.5 sets bit 7, as the decoder reads it.
                        setBit(ref chDataBytes[1], 7, chVal.Value > 0.5);

                        //clear DescIndex alarms and set value
                        chDataBytes[0] = (byte)((chDataBytes[0] & (0b1110_0000)) | (chVal.BinDesc1Index & 0b0001_1111));
                        chDataBytes[1] = (byte)((chDataBytes[1] & (0b1110_0000)) | (chVal.BinDesc0Index & 0b0001_1111));
                    }
                    else //si int16
                        chDataBytes = EncodeShortValue(chVal, chSpec.Koef, chSpec.IsPress && decMsg.IsSeaLevelPress);

                    append(ref data, chDataBytes);
                }
            }

            msg.Data = Comet.Utils.ConvertUtils.Hexa.ByteArrayToString(data);
            return msg;
        }  

        /// <summary>
        /// Inverse of DecodeMsgUp2: input 1 carries channel 4 when channel 4 is enabled (bit 4 of
        /// byte 1), else channel 1; the inputs follow in INPUT_CH_SPECS order.
        /// </summary>
        public static SigfoxRawMessage EncodeMsgUp2(SigfoxMessage decMsg)
        {
            DevSpec devSpec = EncodeHeader(decMsg, out SigfoxRawMessage msg, out byte[] data);
            if (!devSpec.IsMsgUp2Type)
                throw new NotSupportedException($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} MsgUp=2 but incorrect kind: {decMsg.Kind}");

            bool isCnt2Vlts_193 = decMsg.Channels.Any(ch => ch.ChNum == 4 && ch.Enabled);
            if (isCnt2Vlts_193 && decMsg.Channels.Any(ch => ch.ChNum == 1 && ch.Enabled))
                throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Channels 1 and 4 share input 1, only one of them can be enabled.");
            setBit(ref data[1], 4, isCnt2Vlts_193);

            foreach (var inputChSpec in INPUT_CH_SPECS)
            {
                byte srcChNum = (inputChSpec.ChNum == 1 && isCnt2Vlts_193) ? (byte)4 : inputChSpec.ChNum;
                SigfoxMessageChannel chVal = decMsg.Channels.FirstOrDefault(x => x.ChNum == srcChNum && x.Enabled); //null if not enabled

                setBit(ref data[1], inputChSpec.ChNum - 1, chVal != null);
                if (chVal == null)
                    continue;
                setBit(ref data[3], inputChSpec.ChNum - 1, chVal.A1);
                setBit(ref data[3], (inputChSpec.ChNum - 1) + 4, chVal.A2);

                byte[] chDataBytes;
                if (inputChSpec.ByteLen == 3)
                {
                    chDataBytes = new byte[3];
                    // The relative counter sends an error as its top bit alone.
                    if (inputChSpec.ChNum == 2 && chVal.Error)
                        chDataBytes[0] = 0b1000_0000;
                    else
                    {
                        // 24-bit big-endian unsigned value; on input 2 the top bit is kept for the
                        // error.
                        int rawVal = (int)Math.Round(chVal.Value * inputChSpec.Koef);
                        if (rawVal < 0 || rawVal >= (inputChSpec.ChNum == 2 ? 0x80_0000 : 0x100_0000))
                            throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Channel chNum({chVal.ChNum}) is counter its raw value is out of range ({rawVal}).");
                        chDataBytes[0] = (byte)(rawVal >> 16);
                        chDataBytes[1] = (byte)(rawVal >> 8);
                        chDataBytes[2] = (byte)rawVal;
                    }
                }
                else
                    chDataBytes = EncodeShortValue(chVal, inputChSpec.Koef, false);

                append(ref data, chDataBytes);
            }

            msg.Data = Comet.Utils.ConvertUtils.Hexa.ByteArrayToString(data);
            return msg;
        }

        /// <summary>
        /// Inverse of DecodeShortValue: big-endian signed 16-bit value times koef, or error number
        /// 1..16 as 0x8000..0x800F; a sea-level pressure is sent negated.
        /// </summary>
        private static byte[] EncodeShortValue(SigfoxMessageChannel chVal, int koef, bool isSeaLevelPress)
        {
            short smallValue;
            if (chVal.Error)
            {
                int enumValue = (int)Math.Round(chVal.Value); //rounded value not supported by "(int)"-conversion, should check error values
                if (enumValue < 1 || enumValue > 16)
                    throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Channel chNum({chVal.ChNum}) is analog and error but value out of range 1..16 ({enumValue}).");
                // Error number n encodes as -32769 + n, the inverse of the decoder: 1
                // gives 0x8000.
                smallValue = (short)((short.MinValue - 1) + enumValue); //first is error value!
            }
            else
            {
                int intValue = (int)Math.Round(chVal.Value * koef);
                if (isSeaLevelPress)
                {
                    if (intValue < 0)
                        throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Channel chNum({chVal.ChNum}) is analog, press and IsSeaLevel, but is less then zero ({chVal.Value})");
                    // Sea-level pressure is sent negated, matching the sign flag used
                    // by the decoder.
                    intValue = -intValue;
                }

                // The lower bound keeps ordinary values out of the error range used by
                // the decoder.
                if (intValue < -32752 || intValue > short.MaxValue)
                    throw new Exception($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)} Channel chNum({chVal.ChNum}) is analog its raw value is out of range ({intValue}).");
                smallValue = (short)intValue;
            }

            return new byte[] { (byte)(smallValue >> 8), (byte)(smallValue) };
        }

        #endregion ENCODE

        #region HELPERS
        /// <summary>
        /// Fixed input layout for MsgUp 2; entries must stay in wire order, since offsets build up
        /// across this list.
        /// </summary>
        private static readonly List<MsgUp2InputChannelSpec> INPUT_CH_SPECS = new List<MsgUp2InputChannelSpec> {
            new MsgUp2InputChannelSpec() { ChNum = 1, QuantityEnum = QuantityEnum.Cnt, Koef = 1, Quantity = "CNT abs / rel max", ByteLen = 3 },
            new MsgUp2InputChannelSpec() { ChNum = 2, QuantityEnum = QuantityEnum.Cnt, Koef = 1, Quantity = "CNT rel", ByteLen = 3 },
            new MsgUp2InputChannelSpec() { ChNum = 3, QuantityEnum = QuantityEnum.Temp, Koef = 10, Quantity = "T int", ByteLen = 2 },
        };

        public class MsgUp2InputChannelSpec
        {
            public byte ChNum { get; set; }
            public QuantityEnum QuantityEnum { get; set; }
            public int Koef { get; set; }
            public string Quantity { get; set; }
            public int ByteLen { get; set; }
        }

        /// <summary>
        /// Writes bitVal at bitPos (0 = least significant bit) and leaves the other bits alone;
        /// positions outside 0..7 throw.
        /// </summary>
        internal static void setBit(ref byte byteVal, int bitPos, bool bitVal)
        {
            if (bitPos < 0 || bitPos > 7)
                throw new NotSupportedException($"{nameof(SigfoxMessageDecoder)}.{nameof(Encode)}.{nameof(setBit)} Parameter {nameof(bitPos)} has invalid value ({bitPos}).");

            byteVal = (byte)((byteVal & ~(1 << bitPos)) | ((bitVal ? 1 : 0) << bitPos)); //delete old bit and put new value there
        }

        /// <summary>
        /// Replaces arr with a new larger array; any other reference to the old array does not see
        /// the appended bytes.
        /// </summary>
        internal static void append(ref byte[] arr, byte[] appendArr)
        {
            var tmp = new byte[arr.Length + appendArr.Length];
            arr.CopyTo(tmp, 0);
            appendArr.CopyTo(tmp, arr.Length);
            arr = tmp;
        }
        #endregion HELPERS
    }
}
