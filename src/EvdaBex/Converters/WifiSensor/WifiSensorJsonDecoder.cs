/*
 * Turns a JSON message of type 2, version 1 from a wifi sensor into a WifiSensorMessage, and turns
 * such a message back into readable text. Both Parse overloads and ParseSN check JsonType and
 * JsonVersion before reading anything else. The full parse then goes through ParseType2Version1,
 * which reads the top-level fields, the AState, Time and Rssi sub-objects and the Channels array.
 * Each field read goes to LikeWifiSensJsonDecoderHelper with its bounds and, for nested values, a
 * parent path for error context. The class is static and keeps no state between calls.
 */
using DataProcCommon.Converters.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using EvdaBex.Model.Message;

namespace EvdaBex.Converters.WifiSensor
{
    public static class WifiSensorJsonDecoder
    {
        /// <summary>
        /// The only JsonType accepted by CheckWifiSensorTypeAndKnownVersion; the accepted version,
        /// 1, is written inline there.
        /// </summary>
        public const int JSON_TYPE = 2;

        #region Parsing - public methods
        /// <summary>
        /// Lets the helper turn the text into a JObject, then follows the same check-and-parse path
        /// as the JObject overload.
        /// </summary>
        public static WifiSensorMessage Parse(string data)
        {
            return Parse(LikeWifiSensJsonDecoderHelper.Parse(data));
        }

        /// <summary>
        /// The type and version check runs first, so a message of an unknown format throws before
        /// any other field is read. Because the check accepts only type 2 version 1,
        /// ParseType2Version1 is the only decoder needed.
        /// </summary>
        public static WifiSensorMessage Parse(JObject jObject)
        {
            // Check validity
            CheckWifiSensorTypeAndKnownVersion(jObject, out int jsonType, out int jsonVer);

            // Parsed msg
            WifiSensorMessage msg = new WifiSensorMessage
            {
                JsonType = jsonType,
                JsonVersion = jsonVer
            };

            return ParseType2Version1(msg, jObject);
        }

        /// <summary>
        /// Reads just the serial number without decoding the rest of the message. Any JSON that
        /// passes the type and version check therefore yields an Sn, even if its other fields would
        /// fail a full Parse.
        /// </summary>
        public static string ParseSN(string data)
        {
            JObject jObject;
            try
            {
                // DateParseHandling.None keeps date-like strings as plain strings. A null result,
                // for example from the JSON literal null, is turned into an exception so it goes
                // through the same wrapping as a syntax error.
                jObject = JsonConvert.DeserializeObject<JObject>(data, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                    ?? throw new JsonSerializationException("The data hold no JSON object.");
            }
            catch (Exception ex)
            {
                // Every failure while deserializing is rethrown as a JSON_DECODE_FAILED parse
                // exception. It keeps the original message and inner exception, and gives no field
                // name or path.
                throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.JSON_DECODE_FAILED, null, null, ex.Message, ex);
            }

            // Check validity
            CheckWifiSensorTypeAndKnownVersion(jObject, out int jsonType, out int jsonVer);

            // Uses the same bounds of 8 and 8 as the Sn read in the full parse.
            return LikeWifiSensJsonDecoderHelper.ParseString(jObject, "Sn", 8, 8);
        }
        #endregion

        #region Parsing - private methods
        /// <summary>
        /// Both values are read before either is compared, so the version error can also report the
        /// type.
        /// </summary>
        private static void CheckWifiSensorTypeAndKnownVersion(JObject jObject, out int jsonType, out int jsonVer)
        {
            // Check validity
            jsonType = LikeWifiSensJsonDecoderHelper.ParseInt(jObject, "JsonType", 0, 255);
            jsonVer = LikeWifiSensJsonDecoderHelper.ParseInt(jObject, "JsonVersion", 0, 255);

            // Check validity
            if (jsonType != JSON_TYPE)
                throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_TYPE, null, null, $"JSON Type = {jsonType}", null);
            // The type is checked first. For example, type 3 with version 5 reports
            // UNKNOWN_JSON_TYPE, not UNKNOWN_JSON_VERSION.
            if (jsonVer != 1)
                throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_VERSION, null, null, $"JSON Type = {jsonType}, JSON Version = {jsonVer}", null);
        }

        /// <summary>
        /// Fills msg in a fixed order. Any exception from the helper ends the whole parse, so
        /// callers never receive a partly filled message. Nested objects are fetched once, and
        /// their fields are then read with the parent name as the last argument.
        /// </summary>
        private static WifiSensorMessage ParseType2Version1(WifiSensorMessage msg, JObject obj)
        {
            // Parse fields
            msg.OrderId = LikeWifiSensJsonDecoderHelper.ParseUint(obj, "OrderId");
            msg.MsgType = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "MsgType", 0, 4);
            msg.MsgCache = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "MsgCache", 0, 7);
            msg.Sn = LikeWifiSensJsonDecoderHelper.ParseString(obj, "Sn", 8, 8);
            msg.Desc = LikeWifiSensJsonDecoderHelper.ParseString(obj, "Desc", 0, 64);
            msg.Kind = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "Kind", 0, 11);
            var jsonARoot = LikeWifiSensJsonDecoderHelper.ParseObject(obj, "AState");
            msg.AStateReg = LikeWifiSensJsonDecoderHelper.ParseInt(jsonARoot, "Reg", 0, 0xFFFF, "AState");
            msg.AStateMask = LikeWifiSensJsonDecoderHelper.ParseInt(jsonARoot, "Mask", 0, 0xFFFF, "AState");
            msg.NConf = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "NConf", 0, 255);
            msg.ConfID = LikeWifiSensJsonDecoderHelper.ParseString(obj, "ConfID", 15, 15);
            msg.Interval = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "Interval", 0, 0xFFFF);
            var jsonTimeRoot = LikeWifiSensJsonDecoderHelper.ParseObject(obj, "Time");
            // The time zone comes back through tz, which is reused for the Sample time straight
            // after.
            msg.TimeDeviceSent = LikeWifiSensJsonDecoderHelper.ParseDatetime(jsonTimeRoot, "Now", out int tz, "Time");
            msg.TimeDeviceSentTimeZone = tz;
            msg.TimeDeviceSample = LikeWifiSensJsonDecoderHelper.ParseDatetime(jsonTimeRoot, "Sample", out tz, "Time");
            msg.TimeDeviceSampleTimeZone = tz;
            msg.TimeDeviceIsValid = LikeWifiSensJsonDecoderHelper.ParseIntBool(jsonTimeRoot, "IsValid", "Time");
            var jsonRssiRoot = LikeWifiSensJsonDecoderHelper.ParseObject(obj, "Rssi");
            // Both RSSI reads pass an upper bound of -1.
            msg.RssiNow = LikeWifiSensJsonDecoderHelper.ParseInt(jsonRssiRoot, "Now", int.MinValue, -1, "Rssi");
            msg.RssiSample = LikeWifiSensJsonDecoderHelper.ParseInt(jsonRssiRoot, "Sample", int.MinValue, -1, "Rssi");
            msg.LocalIP = LikeWifiSensJsonDecoderHelper.ParseString(obj, "LocalIP", 0, 64);

            // Channels
            msg.Channels = new List<WifiSensorChannel>();
            // The Channels array is read with count bounds of 0 and 8.
            var jsonChs = LikeWifiSensJsonDecoderHelper.ParseArray(obj, "Channels", 0, 8);
            // Gives each array element a name such as "Channels[2]" for error messages. It is
            // counted by position in the array, not by the channel's Nr.
            int channelIndex = 0;
            // Channel numbers are recorded before the En check. A disabled channel Nr 3 followed
            // by an enabled Nr 3 therefore still throws DUPLICITE_CHANEL_NUMBER.
            HashSet<int> gotChannels = new HashSet<int>();
            foreach (JToken chVal in jsonChs)
            {
                // The finally block advances channelIndex on the continue for disabled channels
                // too, so later elements keep their real positions in error names.
                try
                {
                    // Parse JObject 
                    string channelName = $"Channels[{channelIndex}]";
                    var channel = LikeWifiSensJsonDecoderHelper.ParseObject(chVal, channelName);

                    // Header
                    WifiSensorAnalogChannel analogCh = new WifiSensorAnalogChannel();
                    analogCh.Number = LikeWifiSensJsonDecoderHelper.ParseInt(channel, "Nr", 1, 8, channelName);

                    // Check dups
                    if (gotChannels.Contains(analogCh.Number))
                        throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.DUPLICITE_CHANEL_NUMBER, "Nr", channelName, $"Ch Number: {analogCh.Number}", null);
                    gotChannels.Add(analogCh.Number);

                    // Parse values|errors
                    if (!LikeWifiSensJsonDecoderHelper.ParseIntBool(channel, "En", channelName))
                        continue;

                    // Add to list
                    msg.Channels.Add(analogCh);

                    analogCh.Quantity = LikeWifiSensJsonDecoderHelper.ParseString(channel, "Quant", 0, 32, channelName);

                    // Value X error
                    analogCh.IsValueCorrect = false;
                    analogCh.Value = 0d;
                    analogCh.ValueError = 0;
                    if (LikeWifiSensJsonDecoderHelper.ParseHexFloat(channel, "Val", out float val, out byte valErr, channelName))
                    {
                        analogCh.Value = val;
                        analogCh.IsValueCorrect = true;
                    }
                    else
                    {
                        analogCh.ValueError = valErr;
                    }

                    analogCh.Unit = LikeWifiSensJsonDecoderHelper.ParseString(channel, "Unit", 0, 16, channelName);
                    analogCh.DecimalPlaces = LikeWifiSensJsonDecoderHelper.ParseInt(channel, "Dec", 0, 10, channelName);

                    // Alarms
                    var jsonAlarms = LikeWifiSensJsonDecoderHelper.ParseArray(channel, "Alarm", 2, 2, channelName);
                    analogCh.Alarm1 = LikeWifiSensJsonDecoderHelper.ParseIntBoolFromArray(jsonAlarms, 0, channelName + ".Alarm");
                    analogCh.Alarm2 = LikeWifiSensJsonDecoderHelper.ParseIntBoolFromArray(jsonAlarms, 1, channelName + ".Alarm");
                    var jsonAlarmsLim = LikeWifiSensJsonDecoderHelper.ParseArray(channel, "AlarmLim", 2, 2, channelName);
                    analogCh.Alarm1Limit = LikeWifiSensJsonDecoderHelper.ParseHexFloatNoErrorFromArray(jsonAlarmsLim, 0, channelName + ".AlarmLim");
                    analogCh.Alarm2Limit = LikeWifiSensJsonDecoderHelper.ParseHexFloatNoErrorFromArray(jsonAlarmsLim, 1, channelName + ".AlarmLim");
                    var jsonAlarmsMode = LikeWifiSensJsonDecoderHelper.ParseArray(channel, "AlarmMode", 2, 2, channelName);
                    // Each AlarmMode entry is read with bounds 0 to 2 and split into two flags.
                    // For example, mode 0 gives off and not higher, 1 gives on and not higher, and
                    // 2 gives on and higher than the limit.
                    int almMode = LikeWifiSensJsonDecoderHelper.ParseIntFromArray(jsonAlarmsMode, 0, 0, 2, channelName + ".AlarmMode");
                    analogCh.Alarm1On = almMode > 0;
                    analogCh.Alarm1IsHigherThenLimit = almMode == 2;
                    almMode = LikeWifiSensJsonDecoderHelper.ParseIntFromArray(jsonAlarmsMode, 1, 0, 2, channelName + ".AlarmMode");
                    analogCh.Alarm2On = almMode > 0;
                    analogCh.Alarm2IsHigherThenLimit = almMode == 2;
                }
                finally
                {
                    channelIndex++;    // For error checkup
                }
            }

            return msg;
        }
        #endregion

        #region Stringifying

        /// <summary>
        /// Writes 21 "name = value" lines separated by CRLF. Placeholders 0 to 41 pair each label
        /// with its value. Both timestamps use "yyyy-MM-dd HH-mm-ss", with dashes in the time part
        /// as well.
        /// </summary>
        public static string ToString(WifiSensorMessage msg)
        {
            // Common fields
            string result = string.Format("{0} = {1}\r\n{2} = {3}\r\n{4} = {5}\r\n{6} = {7}\r\n{8} = {9}\r\n{10} = {11}\r\n{12} = {13}\r\n{14} = {15}\r\n{16} = {17}\r\n{18} = {19}\r\n{20} = {21}\r\n{22} = {23}\r\n{24} = {25}\r\n{26} = {27}\r\n{28} = {29}\r\n{30} = {31}\r\n{32} = {33}\r\n{34} = {35}\r\n{36} = {37}\r\n{38} = {39}\r\n{40} = {41}",
                "JsonType", msg.JsonType, "JsonVersion", msg.JsonVersion, "OrderId", msg.OrderId, "MsgType", msg.MsgType, "MsgCache", msg.MsgCache, "Sn", msg.Sn, "Desc", msg.Desc,
                "Kind", msg.Kind, "AStateReg", msg.AStateReg, "AStateMask", msg.AStateMask, "NConf", msg.NConf, "ConfID", msg.ConfID, "Interval", msg.Interval, "TimeDeviceSent", msg.TimeDeviceSent.ToString("yyyy-MM-dd HH-mm-ss"), "TimeDeviceSentTimeZone", msg.TimeDeviceSentTimeZone,
                "TimeDeviceSample", msg.TimeDeviceSample.ToString("yyyy-MM-dd HH-mm-ss"), "TimeDeviceSampleTimeZone", msg.TimeDeviceSampleTimeZone, "TimeDeviceIsValid", msg.TimeDeviceIsValid, "RssiNow", msg.RssiNow, "RssiSample", msg.RssiSample, "LocalIP", msg.LocalIP);

            // AppendLine adds a final line break after the last common field, before the blank
            // line that comes next.
            StringBuilder bld = new StringBuilder().AppendLine(result);

            // Channels
            bld.AppendLine();
            bld.AppendLine("Channels:");
            foreach (var chObj in msg.Channels)
            {
                // Channels is typed as WifiSensorChannel, so each entry is cast to
                // WifiSensorAnalogChannel to reach its analog fields; Number is read through the
                // base reference.
                WifiSensorAnalogChannel ch = chObj as WifiSensorAnalogChannel;
                // Fifteen name/value pairs, placeholders 0 to 29, one line each.
                result = string.Format("{0} = {1}\r\n{2} = {3}\r\n{4} = {5}\r\n{6} = {7}\r\n{8} = {9}\r\n{10} = {11}\r\n{12} = {13}\r\n{14} = {15}\r\n{16} = {17}\r\n{18} = {19}\r\n{20} = {21}\r\n{22} = {23}\r\n{24} = {25}\r\n{26} = {27}\r\n{28} = {29}",
                    "Number", chObj.Number, "Quantity", ch.Quantity, "Unit", ch.Unit, "DecimalPlaces", ch.DecimalPlaces, "Value", ch.Value, "IsValueCorrect", ch.IsValueCorrect,
                    "ValueError", ch.ValueError, "Alarm1", ch.Alarm1, "Alarm2", ch.Alarm2, "Alarm1On", ch.Alarm1On, "Alarm2On", ch.Alarm2On, "Alarm1Limit", ch.Alarm1Limit, "Alarm2Limit", ch.Alarm2Limit,
                    "Alarm1IsHigherThenLimit", ch.Alarm1IsHigherThenLimit, "Alarm2IsHigherThenLimit", ch.Alarm2IsHigherThenLimit);

                bld.AppendLine();
                bld.AppendLine(result);
            }

            // A State
            bld.AppendLine();
            bld.AppendLine("AState (reg/mask):");
            // The AState table comes last, one line per bit.
            bld.AppendLine(AStateToString(msg.AStateReg, msg.AStateMask));

            return bld.ToString();
        }

        /// <summary>
        /// Reads bits 0 to 15 of Reg and Mask and prints a label and "reg/mask" for each; higher
        /// bits are ignored. For example, Reg 0x0081 with Mask 0x0080 gives "1/0" on bit 0, "1/1"
        /// on bit 7 and "0/0" elsewhere.
        /// </summary>
        public static string AStateToString(int Reg, int Mask)
        {
            // The labels are padded with spaces so the " - r/m" column lines up. The array index
            // must match the bit number.
            string[] bitNames =
            {
                "(bit0) informace o sile signalu                                     ",
                "(bit1) informace o sile signalu                                     ",
                "(bit2) nepouzito                                                    ",
                "(bit3) nepouzito                                                    ",
                "(bit4) nepouzito                                                    ",
                "(bit5) chyba inicializace WiFi - NWP                                ",
                "(bit6) interni chyba hardware - LCD, EEPROM, RTC                    ",
                "(bit7) indikace pripojeni do WLAN                                   ",
                "(bit8) opticka (LED) signalizace aktivni                            ",
                "(bit9) akusticka signalizace aktivni                                ",
                "(bit10) zaznam probiha, nepouzity bit                               ",
                "(bit11) RTC Low voltage detected                                    ",
                "(bit12) chyba mereni na nekterem z kanalu                           ",
                "(bit13) chyba konfigurace pristroje - neplatne CRC (bit13)          ",
                "(bit14) prekrocen nastaveny limit zaplneni pameti dat, nepouzity bit",
                "(bit15) pamet zaznamu je zaplnena ze 100%, nepouzity bit            " };

            StringBuilder bld = new StringBuilder();
            for (int bit = 0; bit < 16; bit++)
            {
                // Shifts the wanted bit down to position 0 and masks it. For example, Reg 0x0081
                // with bit 7 gives 1.
                bool xR = ((Reg >> bit) & 1) == 1;
                bool xM = ((Mask >> bit) & 1) == 1;
                bld.AppendLine(bitNames[bit] + " - " + (xR ? "1" : "0") + "/" + (xM ? "1" : "0"));
            }

            return bld.ToString();
        }
        #endregion
    }
}
