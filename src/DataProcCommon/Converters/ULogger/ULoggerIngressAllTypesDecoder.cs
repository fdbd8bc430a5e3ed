/*
 * Accepts data sample, location and SIM id messages and checks their header. For data sample and
 * SIM id messages it extracts the fields needed for remote configuration into Pars. Parse
 * deserializes the text and runs the base CheckTypeAndVersion, which fills _jsonType and _jsonVer
 * through the overrides here. It then branches on type and version, and the returned ResultEnum
 * tells the caller whether remote configuration applies. CheckAndGetType only validates the header
 * and returns the type with the parsed token.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using EvranixCommon;

using EvranixCommon.Helpers;
using EvdaBex.Model.Message;

using Comet.Utils;
using Comet.Utils.ConvertUtils;

using System.Linq;

namespace DataProcCommon.Converters.ULogger
{
    public class ULoggerIngressAllTypesDecoder : ULoggerDataSampleJsonDecoderBase
    {

        /// <summary>
        /// CheckType accepts exactly these three type constants.
        /// </summary>
        private static readonly HashSet<int> _validTypes = new HashSet<int>() { ULoggerDataSampleJsonDecoder.JSON_TYPE, ULoggerLocationDataDecoder.JSON_TYPE, ULoggerSimIdDataDecoder.JSON_TYPE };

        /// <summary>
        /// Through this class, ParseSN runs the header check and then throws here.
        /// </summary>
        protected override int ParseSNInternal(JToken jsonArr)
        {
            throw new NotSupportedException();
        }

        protected override bool CheckType()
        {
            return _validTypes.Contains(_jsonType);
        }

        protected override bool CheckVersion()
        {
            // Each type's own static CheckVersion decides the versions. The default branch needs a
            // type outside _validTypes, which CheckType has already rejected.
            switch (_jsonType)
            {
                case ULoggerDataSampleJsonDecoder.JSON_TYPE:
                    return ULoggerDataSampleJsonDecoder.CheckVersion(_jsonVer);
                case ULoggerLocationDataDecoder.JSON_TYPE:
                    return ULoggerLocationDataDecoder.CheckVersion(_jsonVer);
                case ULoggerSimIdDataDecoder.JSON_TYPE:
                    return ULoggerSimIdDataDecoder.CheckVersion(_jsonVer);
                default: throw new NotImplementedException();
            }

        }

        public ResultEnum Parse(string dataStr, out Pars pars)
        {
            var jsonArr = Newtonsoft.Json.JsonConvert.DeserializeObject<JToken>(dataStr);
            // An unknown type or version throws here, before pars is created.
            this.CheckTypeAndVersion(jsonArr);

            pars = new Pars()
            {
                JsonType = this._jsonType,
                JsonVersion = this._jsonVer
            };

            if (_jsonType == ULoggerDataSampleJsonDecoder.JSON_TYPE)
            {
                // Below version 7 the result carries only JsonType and JsonVersion, and every
                // other Pars property keeps its default.
                if (_jsonVer < 7)
                {
                    return ResultEnum.OldFwRemoteConfNotSupported;
                }
                var sn = ULoggerDataSampleJsonDecoder.ParseSNInternal(jsonArr, _jsonVer);
                if (_jsonVer == 7)
                {
                    // These element indices belong to the version 7 layout. Any other version that
                    // passes the check goes to the else branch.
                    var msgCntInBuffer = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99, 4);
                    var datetime = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[10], 10);
                    var timezoneByte = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], sbyte.MinValue, 127, 11);
                    // Timezone is in quarter hours, and -128 means none. For example, value 4
                    // gives 60 minutes, so a device time of 13:00 becomes 12:00. With -128 the
                    // time is left as sent.
                    int timezoneInt = timezoneByte * 15;
                    if (timezoneByte != sbyte.MinValue)
                    {
                        datetime = datetime.AddMinutes(-1 * timezoneInt);
                    }
                    // The configuration id must be exactly 14 characters.
                    var confIdHexString = ULoggerJsonDecoderHelper.ParseString(jsonArr[19], 14, 14, 19);
                    var remConfFlags = ULoggerJsonDecoderHelper.ParseInt(jsonArr[20], 0, 255, 20);

                    pars.Sn = sn;
                    pars.ConfIdHexStr = confIdHexString;
                    pars.Time = datetime;
                    pars.MsgCntInBuffer = msgCntInBuffer;
                    // Bit 0 allows sending the configuration and bit 1 allows receiving it. For
                    // example, 3 sets both and 2 sets only receive.
                    pars.RemConfFlags_SendConfToCldAllowed = (remConfFlags & 0x01) != 0;
                    pars.RemConfFlags_ReceiveConfFromCldAllowed = (remConfFlags & 0x02) != 0;

                    return ResultEnum.RemoteConfSupported;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else if (_jsonType == ULoggerSimIdDataDecoder.JSON_TYPE)
            {
                // For SIM id messages the cut-off at 7 is read from element 12, not from the JSON
                // version.
                if (ULoggerJsonDecoderHelper.ParseInt(jsonArr[12], 0, 255, 12) < 7)
                {
                    return ResultEnum.OldFwRemoteConfNotSupported;
                }
                var sn = ULoggerSimIdDataDecoder.ParseSNInternal(jsonArr, _jsonVer);
                // Same fields as the data sample version 7 branch, but at indices 4, 7, 8, 10 and
                // 11.
                if (_jsonVer == 1)
                {
                    var msgCntInBuffer = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99, 4);
                    var datetime = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[7], 7);
                    var timezoneByte = ULoggerJsonDecoderHelper.ParseInt(jsonArr[8], sbyte.MinValue, 127, 8);
                    int timezoneInt = timezoneByte * 15;
                    if (timezoneByte != sbyte.MinValue)
                    {
                        datetime = datetime.AddMinutes(-1 * timezoneInt);
                    }
                    var confIdHexString = ULoggerJsonDecoderHelper.ParseString(jsonArr[10], 14, 14, 10);
                    var remConfFlags = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, 255, 11);

                    pars.Sn = sn;
                    pars.ConfIdHexStr = confIdHexString;
                    pars.Time = datetime;
                    pars.MsgCntInBuffer = msgCntInBuffer;
                    pars.RemConfFlags_SendConfToCldAllowed = (remConfFlags & 0x01) != 0;
                    pars.RemConfFlags_ReceiveConfFromCldAllowed = (remConfFlags & 0x02) != 0;

                    return ResultEnum.RemoteConfSupported;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else
            {
                // Only the location type reaches this branch, because the other two accepted types
                // are handled above. pars then holds just the type and version.
                return ResultEnum.NotDataMsg;
            }
        }

        /// <summary>
        /// Return recognized JSON data type.
        /// Throws an exception otherwise.
        /// </summary>
        public int CheckAndGetType(string data, out JToken jsonArr)
        {
            // The parsed token is returned as well, and it can be passed to a decoder's
            // Parse(JToken) overload without parsing again.
            jsonArr = Newtonsoft.Json.JsonConvert.DeserializeObject<JToken>(data);
            CheckTypeAndVersion(jsonArr);
            return _jsonType;
        }

        public enum ResultEnum
        {
            RemoteConfSupported,
            OldFwRemoteConfNotSupported,
            NotDataMsg
        }

        /// <summary>
        /// Apart from JsonType and JsonVersion, these properties are filled only when Parse returns
        /// RemoteConfSupported.
        /// </summary>
        public class Pars
        {
            public int JsonType { get; set; }
            public int JsonVersion { get; set; }
            public int Sn { get; set; }
            public DateTime Time { get; set; }
            public string ConfIdHexStr { get; set; }
            public int MsgCntInBuffer { get; set; }
            public bool RemConfFlags_SendConfToCldAllowed { get; set; }
            public bool RemConfFlags_ReceiveConfFromCldAllowed { get; set; }
        }
    }
}
