/*
 * Decodes JSON messages of type 5, version 1 into a WebSensor2Message with a list of analog and
 * binary channels. It can also extract only the serial number, pretty-print a decoded message for
 * debugging and validate a stored channel-type table. Both Parse overloads and ParseSN call
 * CheckWebSensor2TypeAndKnownVersion before reading any content, so a message of another type or
 * version fails early with a LikeWifiSensJsonParseException. ParseVersion1 then fills the message
 * field by field from the root object and its nested AState, Time and Channels parts through
 * LikeWifiSensJsonDecoderHelper, passing each field's allowed bounds and a label for the enclosing
 * object. The class is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DataProcCommon.Converters.Common;
using DataProcCommon.Model.Message;

namespace EvdaBex.Converters.WebSensor2
{
    /// <summary>
    /// Parse WebSensor2 JSON messages to model
    /// </summary>
    public static class WebSensor2JsonDecoder
    {
        /// <summary>
        /// Valid JSON type for this decoder
        /// </summary>
        public const int JSON_TYPE = 5;

        /// <summary>
        /// Parse JSON formatted according with WebSensor2 protocol
        /// </summary>
        /// <param name="data">JSON message</param>
        /// <returns></returns>
        public static WebSensor2Message Parse(string data)
        {
            // The helper turns the raw text into a JObject first. The type and version check and
            // all field decoding then happen in the JObject overload, so both entry points behave
            // the same once the text is parsed.
            return Parse(LikeWifiSensJsonDecoderHelper.Parse(data));
        }

        /// <summary>
        /// Parse JSON formatted according with WebSensor2 protocol
        /// </summary>
        /// <param name="jObject">JSON message in JObject</param>
        /// <returns></returns>
        public static WebSensor2Message Parse(JObject jObject)
        {
            int jsonType;
            int jsonVer;
            // Type and version are read and validated before the message object is created, so a
            // rejected message never yields a partly filled result.
            CheckWebSensor2TypeAndKnownVersion(jObject, out jsonType, out jsonVer);
            // The check accepts only version 1, so ParseVersion1 is the only content decoder. The
            // new message carries the verified type and version into it.
            return ParseVersion1(new WebSensor2Message { JsonType = jsonType, JsonVersion = jsonVer }, jObject);
        }
        
        /// <summary>
        /// Tries to extract SN from WebSensor2 JSON message
        /// </summary>
        /// <param name="data">JSON message to parse</param>
        /// <returns>SN or Null on parse error</returns>
        /// <exception cref="LikeWifiSensJsonParseException">It is not recognized as WebSensor2 message or JSON parse error happens</exception>
        public static string ParseSN(string data)
        {
            JObject jsonObj;
            try
            {
                // DateParseHandling.None keeps date-like strings as plain strings rather than
                // converting them to DateTime. A JSON text such as "null" deserializes to null,
                // and the coalescing throw turns that into an exception so it is handled like
                // malformed input.
                jsonObj = JsonConvert.DeserializeObject<JObject>(data, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, })
                    ?? throw new JsonSerializationException("The data hold no JSON object.");
            }
            catch (Exception e)
            {
                // Every deserialization failure, including the null case above, is rethrown with
                // JSON_DECODE_FAILED, passing along the original message and exception.
                throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.JSON_DECODE_FAILED,
                    null, null, e.Message, e);
            }
            int jsonType;
            int jsonVer;
            // Type and version are verified even though only Sn is read, so a serial number is
            // never returned from a message of another type or version. The out values themselves
            // are not used here.
            CheckWebSensor2TypeAndKnownVersion(jsonObj, out jsonType, out jsonVer);

            // Sn is read with the same exact-length bounds of 8 to 8 that ParseVersion1 uses, so
            // both paths apply one rule to the serial number.
            return LikeWifiSensJsonDecoderHelper.ParseString(jsonObj, "Sn", 8, 8, "");
        }

        /// <summary>
        /// Pretty print of WebSensor2 message to String.
        /// Used for debug purpose mostly.
        /// </summary>
        /// <param name="msg">Message to print</param>
        /// <returns></returns>
        public static string ToString(WebSensor2Message msg)
        {
            if (msg == null)
            {
                return "<null>";
            }
            StringBuilder sb = new StringBuilder();

            // Local function shared by both channel subtypes for the fields defined on the base
            // WebSensor2Channel. It appends to the StringBuilder captured from the enclosing
            // method.
            void AppendChannelCommon(WebSensor2Channel ch)
            {
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.Nr, "ch.Nr"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.Quant, "ch.Quant"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.TypeChStat, "ch.TypeChStat"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.TypeChDyn, "ch.TypeChDyn"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.Alarm1, "ch.Alarm1"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.Alarm2, "ch.Alarm2"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.Alarm1On, "ch.Alarm1On"));
                sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(ch.Alarm2On, "ch.Alarm2On"));
            }

            // Header fields are written in the order ParseVersion1 fills them, one line each
            // through DbgFmtEx, with the member expression text as its label.
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.JsonType, "msg.JsonType"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.JsonVersion, "msg.JsonVersion"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.OrderId, "msg.OrderId"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.MsgType, "msg.MsgType"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.MsgCache, "msg.MsgCache"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.Sn, "msg.Sn"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.Desc, "msg.Desc"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.Kind, "msg.Kind"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.AStateReg, "msg.AStateReg"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.AStateMask, "msg.AStateMask"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.NConf, "msg.NConf"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.ConfID, "msg.ConfID"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.Interval, "msg.Interval"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.TimeDeviceSent, "msg.TimeDeviceSent"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.TimeDeviceSentTimeZone, "msg.TimeDeviceSentTimeZone"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.TimeDeviceSample, "msg.TimeDeviceSample"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.TimeDeviceSampleTimeZone, "msg.TimeDeviceSampleTimeZone"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.TimeDeviceIsValid, "msg.TimeDeviceIsValid"));
            sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(msg.LocalIPv4, "msg.LocalIPv4"));
            // A null channel list and a null entry inside it are printed as markers instead of
            // being dereferenced, so incomplete messages can still be printed.
            if (msg.Channels != null)
            {
                sb.AppendLine($"Channels.Count: {msg.Channels.Count}");
                for (int i = 0; i < msg.Channels.Count; i++)
                {
                    var ch = msg.Channels[i];
                    if (ch == null)
                    {
                        sb.AppendLine($"Channels[{i}]: <null>");
                        continue;
                    }
                    sb.AppendLine($"Channels[{i}]");
                    AppendChannelCommon(ch);
                    // Subtype fields follow the common ones. A channel of any other derived type
                    // prints only its full type name.
                    if (ch is WebSensor2AnalogChannel a)
                    {
                        sb.AppendLine("Analog");
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.Unit, "a.Unit"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.Dec, "a.Dec"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.Value, "a.Value"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.IsValueCorrect, "a.IsValueCorrect"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.ValueError, "a.ValueError"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.Alarm1IsHigherThenLimit, "a.Alarm1IsHigherThenLimit"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(a.Alarm2IsHigherThenLimit, "a.Alarm2IsHigherThenLimit"));
                    }
                    else if (ch is WebSensor2BinaryChannel b)
                    {
                        sb.AppendLine("Binary");
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(b.BinDescs0, "b.BinDescs0"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(b.BinDescs1, "b.BinDescs1"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(b.State, "b.State"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(b.Alarm1ActiveOnStateInHigh, "b.Alarm1ActiveOnStateInHigh"));
                        sb.AppendLine(Comet.StringUtils.StringHelper.DbgFmtEx(b.Alarm2ActiveOnStateInHigh, "b.Alarm2ActiveOnStateInHigh"));
                    }
                    else
                    {
                        sb.AppendLine("ChannelType: " + ch.GetType().FullName);
                    }
                }
            }
            else
            {
                sb.AppendLine("Channels: <null>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decode main JSON object and Check WS2 version of message
        /// JSON have content of spec version 1.x
        /// </summary>
        /// <param name="jObject">Parsed JSON message</param>
        /// <param name="jsonType">WebSensor2 JSON type. 5 is value for WS2 protocol.</param>
        /// <param name="jsonVer">WebSensor2 JSON version. 1 is value for WS2 spec version with version 1 content.</param>
        private static void CheckWebSensor2TypeAndKnownVersion(JObject jObject, out int jsonType, out int jsonVer) 
        {
            // Both values are read with range 0 to 255 before either is compared, and the type is
            // checked first. For example, JsonType 5 with JsonVersion 2 fails with
            // UNKNOWN_JSON_VERSION and the text "JSON Type = 5, JSON Version = 2", while JsonType
            // 4 fails with UNKNOWN_JSON_TYPE whatever its version.
            jsonType = LikeWifiSensJsonDecoderHelper.ParseInt(jObject, "JsonType", 0, 255, "");
            jsonVer = LikeWifiSensJsonDecoderHelper.ParseInt(jObject, "JsonVersion", 0, 255, "");

            if (jsonType != JSON_TYPE)
            {
                throw new LikeWifiSensJsonParseException(
                    LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_TYPE,
                    null, null, $"JSON Type = {jsonType}", null);
            }
            if (jsonVer != 1)
            {
                throw new LikeWifiSensJsonParseException(
                    LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_VERSION,
                    null, null, $"JSON Type = {jsonType}, JSON Version = {jsonVer}", null);
            }
        }

        /// <summary>
        /// Decode main JSON object to WebSensor2Message with pattern V1
        /// </summary>
        /// <param name="msg">Message to store decoded content</param>
        /// <param name="obj">Source JSON object loaded by Newtonsoft.Json</param>
        /// <returns>Same<paramref name="msg"/> with fullfield data. It is not clonned object.</returns>
        private static WebSensor2Message ParseVersion1(WebSensor2Message msg, JObject obj)
        {
            // Root fields are read in a fixed sequence, each with bounds handed to the helper, for
            // example MsgType 0 to 5, MsgCache 0 to 12, Sn exactly 8 characters and ConfID 10 to
            // 16 characters. The last argument is an empty label for root fields and the parent
            // name for nested ones.
            msg.OrderId = LikeWifiSensJsonDecoderHelper.ParseUint(obj, "OrderId", 0, uint.MaxValue, "");
            msg.MsgType = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "MsgType", 0, 5, "");
            msg.MsgCache = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "MsgCache", 0, 12, "");
            msg.Sn = LikeWifiSensJsonDecoderHelper.ParseString(obj, "Sn", 8, 8, "");
            msg.Desc = LikeWifiSensJsonDecoderHelper.ParseString(obj, "Desc", 0, 64, "");
            msg.Kind = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "Kind", 0, 255, "");
            //AState obj
            JObject aStateObj = LikeWifiSensJsonDecoderHelper.ParseObject(obj, "AState", "");
            // Reg and Mask take the full 16-bit range of 0 to 65535 and are read from the nested
            // AState object with "AState" as their label.
            msg.AStateReg = LikeWifiSensJsonDecoderHelper.ParseInt(aStateObj, "Reg", 0, 65535, "AState");
            msg.AStateMask = LikeWifiSensJsonDecoderHelper.ParseInt(aStateObj, "Mask", 0, 65535, "AState");
            msg.NConf = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "NConf", 0, 255, "");
            msg.ConfID = LikeWifiSensJsonDecoderHelper.ParseString(obj, "ConfID", 10, 16, "");
            msg.Interval = LikeWifiSensJsonDecoderHelper.ParseInt(obj, "Interval", 0, 65535, "");
            //Time obj
            JObject timeObj = LikeWifiSensJsonDecoderHelper.ParseObject(obj, "Time", "");
            // One out variable serves both timestamps. Each time zone is copied into the message
            // right after its ParseDatetime call, before the next call overwrites it.
            int timeTimeZone;
            msg.TimeDeviceSent = LikeWifiSensJsonDecoderHelper.ParseDatetime(timeObj, "Now", out timeTimeZone, "Time");
            msg.TimeDeviceSentTimeZone = timeTimeZone;
            msg.TimeDeviceSample = LikeWifiSensJsonDecoderHelper.ParseDatetime(timeObj, "Sample", out timeTimeZone, "Time");
            msg.TimeDeviceSampleTimeZone = timeTimeZone;
            msg.TimeDeviceIsValid = LikeWifiSensJsonDecoderHelper.ParseIntBool(timeObj, "IsValid", "Time");
            //Ended time obj
            msg.LocalIPv4 = LikeWifiSensJsonDecoderHelper.ParseString(obj, "LocalIPv4", 0, 64, "");
            //Channels part
            msg.Channels = new List<WebSensor2Channel>();
            // The channel array may hold 0 to 8 items, matching the Nr range of 1 to 8 checked for
            // each channel.
            JArray ChannelsArray = LikeWifiSensJsonDecoderHelper.ParseArray(obj, "Channels", 0, 8, "");
            int i = 0;
            // Holds every Nr seen so far in this message, so duplicates are detected across the
            // whole array.
            var recognizedChannels = new HashSet<int>();
            foreach (var item in ChannelsArray)
            {
                try
                {
                    // A label such as "Channels[3]" identifies the item. Nested arrays extend it
                    // with ".Type", ".Alarm" and so on.
                    string curObjLabel = $"Channels[{i}]";
                    JObject ch = LikeWifiSensJsonDecoderHelper.ParseObject(item, curObjLabel);
                    //Read ch type serie
                    JArray chTypeArray = LikeWifiSensJsonDecoderHelper.ParseArray(ch, "Type", 2, 2, curObjLabel);
                    // The first element of the two-element Type array decides the subclass: 10, 11
                    // or 12 creates a binary channel, and any other value from 0 to 255 creates an
                    // analog one.
                    int typeChStat = LikeWifiSensJsonDecoderHelper.ParseIntFromArray(chTypeArray, 0, 0, 255, $"{curObjLabel}.Type");
                    WebSensor2Channel chMsg = null;
                    if (typeChStat == 10
                        || typeChStat == 11
                        || typeChStat == 12)
                    {
                        chMsg = new WebSensor2BinaryChannel();
                    }
                    else
                    {
                        chMsg = new WebSensor2AnalogChannel();
                    }
                    chMsg.TypeChStat = typeChStat;
                    chMsg.TypeChDyn = LikeWifiSensJsonDecoderHelper.ParseIntFromArray(chTypeArray, 1, 0, 255, $"{curObjLabel}.Type");
                    chMsg.Nr = LikeWifiSensJsonDecoderHelper.ParseInt(ch, "Nr", 1, 8, curObjLabel);
                    // The duplicate check runs before En is read, so a disabled channel still
                    // claims its number. A later enabled channel with the same Nr then fails with
                    // DUPLICITE_CHANEL_NUMBER.
                    if (recognizedChannels.Contains(chMsg.Nr))
                    {
                        throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.DUPLICITE_CHANEL_NUMBER,
                        "Nr", curObjLabel, $"Ch Number: {chMsg.Nr}", null);
                    }
                    recognizedChannels.Add(chMsg.Nr);
                    var chEn = LikeWifiSensJsonDecoderHelper.ParseIntBool(ch, "En", curObjLabel);
                    // Disabled channels are dropped here. They are never added to Channels, and
                    // their remaining fields are not read, so those fields need not be valid.
                    if (!chEn)
                    {
                        continue;
                    }
                    // The channel is added before its remaining fields are filled. If a later read
                    // throws, the exception leaves ParseVersion1 and no message is returned, so a
                    // half-filled channel never reaches the caller.
                    msg.Channels.Add(chMsg);
                    chMsg.Quant = LikeWifiSensJsonDecoderHelper.ParseString(ch, "Quant", 0, 32, curObjLabel);
                    JArray alarmArray = LikeWifiSensJsonDecoderHelper.ParseArray(ch, "Alarm", 2, 2, curObjLabel);
                    chMsg.Alarm1 = LikeWifiSensJsonDecoderHelper.ParseIntBoolFromArray(alarmArray, 0, curObjLabel + ".Alarm");
                    chMsg.Alarm2 = LikeWifiSensJsonDecoderHelper.ParseIntBoolFromArray(alarmArray, 1, curObjLabel + ".Alarm");
                    JArray alarmModeArray = LikeWifiSensJsonDecoderHelper.ParseArray(ch, "AlarmMode", 2, 2, curObjLabel);
                    // AlarmMode values range from 0 to 2. Any nonzero value switches the alarm on,
                    // and 2 also sets the subtype's direction flag below. For AlarmMode [2, 1],
                    // Alarm1On and Alarm2On are both true, but only alarm 1 gets its flag.
                    int alarmModeAl1 = LikeWifiSensJsonDecoderHelper.ParseIntFromArray(alarmModeArray, 0, 0, 2, curObjLabel + ".AlarmMode");
                    int alarmModeAl2 = LikeWifiSensJsonDecoderHelper.ParseIntFromArray(alarmModeArray, 1, 0, 2, curObjLabel + ".AlarmMode");
                    chMsg.Alarm1On = alarmModeAl1 > 0;
                    chMsg.Alarm2On = alarmModeAl2 > 0;
                    if (chMsg is WebSensor2AnalogChannel analog)
                    {
                        float analogVal = 0;
                        byte analogError = 0;
                        //Default values
                        analog.IsValueCorrect = false;
                        // Defaults are set before parsing, so a failed Val parse leaves Value at 0
                        // and IsValueCorrect false, with only ValueError holding the helper's
                        // error byte.
                        analog.Value = 0;
                        analog.ValueError = 0;
                        // ParseHexFloat reports success through its return value. On failure the
                        // float is ignored and the error byte is stored instead.
                        if (LikeWifiSensJsonDecoderHelper.ParseHexFloat(ch, "Val", out analogVal, out analogError, curObjLabel))
                        {
                            analog.Value = analogVal;
                            analog.IsValueCorrect = true;
                        }
                        else
                        {
                            analog.ValueError = analogError;
                        }
                        analog.Unit = LikeWifiSensJsonDecoderHelper.ParseString(ch, "Unit", 0, 16, curObjLabel);
                        analog.Dec = LikeWifiSensJsonDecoderHelper.ParseInt(ch, "Dec", 0, 10, curObjLabel);
                        analog.Alarm1IsHigherThenLimit = alarmModeAl1 == 2;
                        analog.Alarm2IsHigherThenLimit = alarmModeAl2 == 2;
                        // continue skips the binary branch. The finally block still advances i.
                        continue;
                    }
                    if (chMsg is WebSensor2BinaryChannel binary)
                    {
                        // State stays false when Val cannot be parsed. Unlike analog channels,
                        // binary channels do not store the error byte.
                        binary.State = false;
                        {
                            //Binary value is optional because of Alarm
                            float binaryVal;
                            JArray descArray;
                            byte binaryError;
                            if (LikeWifiSensJsonDecoderHelper.ParseHexFloat(ch, "Val", out binaryVal, out binaryError, curObjLabel))
                            {
                                // A threshold of 0.5 turns the decoded float into a state, so 1.0
                                // gives true and 0.0 gives false.
                                binary.State = binaryVal > 0.5; //Be sure to do not compare float because of potential conversion error
                            }
                            // BinDesc must be an array of exactly two strings, each up to 32
                            // characters. Index 0 goes to BinDescs0 and index 1 to BinDescs1.
                            descArray = LikeWifiSensJsonDecoderHelper.ParseArray(ch, "BinDesc", 2, 2, curObjLabel);
                            binary.BinDescs0 = LikeWifiSensJsonDecoderHelper.ParseStringFromArray(descArray, 0, 0, 32, curObjLabel + ".BinDesc");
                            binary.BinDescs1 = LikeWifiSensJsonDecoderHelper.ParseStringFromArray(descArray, 1, 0, 32, curObjLabel + ".BinDesc");
                            // Mode 2 marks the alarm as active on the high state. Modes 0 and 1
                            // leave the flag false.
                            binary.Alarm1ActiveOnStateInHigh = alarmModeAl1 == 2;
                            binary.Alarm2ActiveOnStateInHigh = alarmModeAl2 == 2;
                        }
                        continue;
                    }
                }
                finally
                {
                    // Runs on every path, including continue and exceptions, so i always equals
                    // the JSON position of the next item, disabled items included, and labels
                    // match the array.
                    i++;
                }
            }
            return msg;
        }

        /// <summary>
        /// Try to parse Channel Types read from Counter database.
        /// </summary>
        /// <param name="chTypes">Channel types to parse</param>
        /// <param name="result">Parsed value will be stored to this. Null if parse fails</param>
        /// <returns></returns>
        public static bool TryParseChTypes(string chTypes, out byte[][] result)
        {
            // result is set to null up front, so every false return leaves it null.
            result = null;
            if (string.IsNullOrWhiteSpace(chTypes))
            {
                return false;
            }
            byte[][] parsedTypes;
            try
            {
                // Expects a JSON array of byte arrays, for example eight pairs such as [5,0].
                parsedTypes = JsonConvert.DeserializeObject<byte[][]>(chTypes);
            }
            catch (JsonException)
            {
                return false;
            }
            catch
            {
                // Any exception from deserialization, whether a JsonException or not, is reported
                // as false rather than thrown.
                return false;
            }
            // The table must have exactly 8 entries, the same count as the channel limit in
            // ParseVersion1. Seven pairs or a JSON null fail here.
            if (parsedTypes == null || parsedTypes.Length != 8)
            {
                return false;
            }
            for (int i = 0; i < parsedTypes.Length; i++)
            {
                // Each entry must hold exactly 2 bytes, so a null row or a row like [5] rejects
                // the whole table.
                if (parsedTypes[i] == null || parsedTypes[i].Length != 2)
                {
                    return false;
                }
            }
            // result is assigned only after every check has passed.
            result = parsedTypes;
            return true;
        }
    }
}
