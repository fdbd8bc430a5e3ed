/*
 * Decodes type 4 location messages, and accepts only version 1. Parse runs the base header check
 * and then ParseVersion1. ParseVersion1 requires exactly seven elements and fills a
 * ULoggerLocationMessage with the order id, the serial number, the time shifted back by the
 * device's timezone, and a location string.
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
    public class ULoggerLocationDataDecoder : ULoggerDataSampleJsonDecoderBase
    {
        
        /// <summary>
        /// Both CheckVersion overloads accept only version 1.
        /// </summary>
        private static readonly HashSet<int> VALID_VERSIONS = new HashSet<int>() { 1 };
        

        public const int JSON_TYPE = 4;

        public ULoggerLocationMessage Parse(string data)
        {
            var jsonArr = Newtonsoft.Json.JsonConvert.DeserializeObject<JToken>(data);
            return this.Parse(jsonArr);
        }

        public ULoggerLocationMessage Parse(JToken jsonArr)
        {
            CheckTypeAndVersion(jsonArr);
            var msg = new ULoggerLocationMessage();

            msg.JsonType = _jsonType;
            msg.JsonVersion = _jsonVer;

            if (_jsonVer == 1)
            {
                return ParseVersion1(msg, jsonArr);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reads the same index and range as ParseVersion1 but does not check the seven-element
        /// length.
        /// </summary>
        protected override int ParseSNInternal(JToken jsonArr)
        {
            if (_jsonVer == 1)
            {
                return ULoggerJsonDecoderHelper.ParseInt(jsonArr[3], 0, 99999999, 3);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        protected override bool CheckType()
        {
            return _jsonType == JSON_TYPE;
        }

        /// <summary>
        /// Static so that ULoggerIngressAllTypesDecoder can check a version without an instance.
        /// </summary>
        public static bool CheckVersion(int jsonVer)
        {
            return VALID_VERSIONS.Contains(jsonVer);
        }

        protected override bool CheckVersion()
        {
            return CheckVersion(_jsonVer);
        }

        private ULoggerLocationMessage ParseVersion1(ULoggerLocationMessage msg, JToken jsonArr)
        {
            // The base check only required 2 to 999 elements. This layout needs exactly 7.
            ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 7, 7);

            msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 255, 2);
            msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[3], 0, 99999999, 3);
            var datetime = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[4], 4);
            var timezoneByte = ULoggerJsonDecoderHelper.ParseInt(jsonArr[5], sbyte.MinValue, 127, 5);
            // For example, value -4 gives Timezone -60 and the time moves forward 60 minutes.
            // Value -128 stores -1920 but leaves IsTimezoneSet false and the time unchanged.
            msg.Timezone = timezoneByte * 15;
            msg.IsTimezoneSet = (timezoneByte != sbyte.MinValue);
            if (msg.IsTimezoneSet)
            {
                datetime = datetime.AddMinutes(-1 * msg.Timezone);
            }
            msg.Time = datetime;
            // The location text may be empty, up to 255 characters.
            msg.LocationData = ULoggerJsonDecoderHelper.ParseString(jsonArr[6], 0, 255, 6);

            return msg;
        }
        
    }
}
