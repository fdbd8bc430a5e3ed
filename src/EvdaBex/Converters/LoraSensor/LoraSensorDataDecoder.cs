/*
 * Decodes a raw LoRa sensor uplink payload, given as a hex string, Base64 text or bytes, into a
 * LoraSensorMessage with per-channel readings. All entry points funnel into Decode, which splits
 * the header byte into a message type and a frame count, then hands the bytes to the type-1
 * decoder. That decoder reads the fixed flag bytes 1 to 5, looks up the device specification by
 * Kind, and walks its channel list. It takes two value bytes from offset 6 onward for each enabled
 * channel. The specification is returned through an out parameter alongside the message.
 */
using System;
using Comet.Utils.ConvertUtils;
using System.Collections.Generic;
using System.Linq;
using EvranixCommon.Consts;
using EvdaBex.Model.Message;
using static EvdaBex.Model.Message.LoraSensorMessage;

namespace EvdaBex.Converters.LoraSensor
{
    public static class LoraSensorDataDecoder
    {
        #region Public methods
        public static LoraSensorMessage DecodeFromHexString(string dataHexStr,out LoraSensorConsts.DevSpec devSpec)
        {
            byte[] data = Hexa.StringToByteArray(dataHexStr, true);
            return Decode(data,out devSpec);
        }

        /// <summary>
        /// Overload for callers that do not need the device specification; it is discarded.
        /// </summary>
        public static LoraSensorMessage DecodeFromBase64(string dataBase64)
        {
            return DecodeFromBase64(dataBase64, out _);
        }

        public static LoraSensorMessage DecodeFromBase64(string dataBase64,out LoraSensorConsts.DevSpec devSpec)
        {
            // Null is rejected up front with a plain message; malformed Base64 still throws from
            // Convert.FromBase64String.
            if (dataBase64==null)
            {
                throw new Exception("Payload is null");
            }
            byte[] data = Convert.FromBase64String(dataBase64);
            return Decode(data,out devSpec);
        }

        public static LoraSensorMessage Decode(byte[] data,out LoraSensorConsts.DevSpec devSpec)
        {
            // Six bytes cover the header byte and flag bytes 1 to 5; channel data beyond them is
            // length-checked per channel later.
            if(data.Length<6)
            {
                throw new Exception("Device sent incomplete data.");
            }

            // The top five bits of byte 0 form MsgUp and the low three form FrmCnt, e.g. 0x0A
            // (00001010) gives MsgUp 1 and FrmCnt 2.
            LoraSensorMessage decMsg = new LoraSensorMessage
            {
                MsgUp = (byte)(data[0] >> 3),
                FrmCnt = (byte)(data[0] & 0x7),
                Channels = new List<Channel>(),
            };

            // Only MsgUp 1 is handled; any other value throws, so devSpec is returned only on
            // success.
            if (decMsg.MsgUp == 1)
            {
                devSpec = DecodeMsgUp1(data,decMsg);
            }
            else
            {
                throw new NotSupportedException($"Unknown {nameof(decMsg.MsgUp)}: {decMsg.MsgUp}");
            }
            return decMsg;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Bit 7 of data[1] is OFFButtonEn and its low bits are per-channel enable flags. data[2]
        /// splits Bat (top 2 bits) from Kind (low 6), and data[4] splits LastConfSource (bit 7)
        /// from NConf (low 7).
        /// </summary>
        private static LoraSensorConsts.DevSpec DecodeMsgUp1(byte[] data, LoraSensorMessage decMsg)
        {
            decMsg.OFFButtonEn = (data[1] & 0x80) != 0;

            decMsg.Bat = (byte) (data[2] >> 6);

            decMsg.Kind = (byte) (data[2] & 0x3F);

            decMsg.LastConfSource = (data[4] & 0x80) != 0;
            decMsg.NConf = (byte) (data[4] & 0x7F);

            // Byte 5 holds eight independent flags, from RemoteDis in bit 7 down to RstOK in bit
            // 0.
            decMsg.RemoteDis = (data[5] & 0x80) != 0;
            decMsg.AuditTrailMode = (data[5] & 0x40) != 0;
            decMsg.RFPwrMax = (data[5] & 0x20) != 0;
            decMsg.DisplayServiceScreen = (data[5] & 0x10) != 0;
            decMsg.Period = (data[5] & 0x08) != 0;
            decMsg.Button = (data[5] & 0x04) != 0;
            decMsg.ExtPWR = (data[5] & 0x02) != 0;
            decMsg.RstOK = (data[5] & 0x01) != 0;

            // Reset here and set only when a pressure channel reports a negative value.
            decMsg.IsSeaLevelPress = false;

            // Counts enabled channels only, so disabled channels take no payload space and later
            // channels move forward.
            int issueResultIndex = 0; //Value and issue data comes in pairs.

            LoraSensorConsts.DevSpec devSpec = LoraSensorConsts.GetDevSpec(decMsg.Kind);
            foreach (LoraSensorConsts.ChannelSpec chSpec in devSpec.ChSpecs)
            {
                byte chNum = chSpec.ChNum;

                // Channel n is enabled by bit n-1 of data[1]; e.g. chNum 3 tests mask 0x04.
                bool enabled = (data[1] & (1 << (chNum - 1))) != 0;

                Channel decMsgCh = null;
                if (!enabled)//channel not enabled
                {
                    // Disabled channels are still added, so Channels keeps one entry per spec
                    // channel, in spec order.
                    decMsgCh = new Channel {ChNum = chNum, Enabled = false};
                }
                else
                {
                    // A1 for channel n is bit n-1 of data[3] and A2 is bit n+3, so channels 1 to 4
                    // use the low and high nibble.
                    decMsgCh = new Channel
                    {
                        ChNum = chNum,
                        Enabled = true,
                        A1 = (data[3] & (1 << ((chNum - 1)))) != 0,
                        A2 = (data[3] & (1 << ((chNum - 1) + 4))) != 0,
                    };

                    //interpret x2 bytes as big-endian short value and decode it as result or error
                    int chDataOffset = 6 + issueResultIndex*2;
                    // The value must end before the two CRC bytes, so ten bytes hold only offset 6.
                    if (chDataOffset + 2 > data.Length - 2)//-2 for CRC
                    {
                        // A payload too short for its enabled channels fails here rather than with
                        // an index error.
                        throw new Exception("Device sent incomplete data according to enabled channels.");
                    }

                    if (chSpec.IsBin)
                    {
                        // Binary channels take their state from bit 7 of the second byte and never
                        // report an error; the low 5 bits of the second and first bytes give the
                        // Desc0 and Desc1 indexes.
                        decMsgCh.Value = (data[chDataOffset + 1] & 0x80)!=0 ? 1 : 0;
                        decMsgCh.Error = false;
                        decMsgCh.BinDesc0Index = data[chDataOffset + 1] & 0x1F;
                        decMsgCh.BinDesc1Index = data[chDataOffset + 0] & 0x1F;
                    }
                    else
                    {
                        DecodeShortValue(data,chDataOffset, decMsgCh, chSpec.Koef);

                        // The sign of a pressure value is used as a flag: the magnitude is kept
                        // and the message is marked sea-level, e.g. raw -10132 with Koef 10
                        // becomes 1013.2.
                        if (!decMsgCh.Error && (chSpec.QuantityEnum==LoraSensorConsts.QuantityEnum.Press && decMsgCh.Value<0))
                        {
                            decMsgCh.Value = Math.Abs(decMsgCh.Value);
                            decMsg.IsSeaLevelPress = true;
                        }
                    }

                    // Advanced only for enabled channels, moving the next channel's read two bytes
                    // on.
                    issueResultIndex++;//inc
                }

                decMsg.Channels.Add(decMsgCh);
            }

            return devSpec;
        }

        /// <summary>
        /// Reads two bytes at the offset as a big-endian signed short; a normal value is divided by
        /// koef, e.g. bytes 0x00 0xFA with koef 10 give 25.0.
        /// </summary>
        private static void DecodeShortValue(byte[] data, int chDataOffset, Channel decMsgCh,int koef)
        {
            short resultShortValue = (short)((data[chDataOffset] << 8) | data[chDataOffset + 1]);

            decMsgCh.Error = resultShortValue < -32752;//values in range from -32768 to -32753 are treated as errors
            if (decMsgCh.Error)//error
            {
                // Maps the 16 error raw values to codes 1 to 16: -32768 becomes 1 and -32753
                // becomes 16.
                decMsgCh.Value = resultShortValue - short.MinValue + 1;
            } 
            else//result
            {
                decMsgCh.Value = ((double)resultShortValue) / koef;
            }
        }
        #endregion
    }
}
