/*
 * Decodes a JSON array message of type 3, version 1, into a ULoggerSimIdMessage. The base class's
 * CheckTypeAndVersion runs first, and CheckType and CheckVersion here compare the stored type and
 * version with JSON_TYPE and VALID_VERSIONS. The version then picks a reader that walks fixed
 * array positions, each value checked by ULoggerJsonDecoderHelper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaBex.Model.Message;

namespace DataProcCommon.Converters.ULogger
{
	public class ULoggerSimIdDataDecoder : ULoggerDataSampleJsonDecoderBase
	{
		public const int JSON_TYPE = 3;

		private static readonly HashSet<int> VALID_VERSIONS = new HashSet<int>() { 1 };
		

		public ULoggerSimIdMessage Parse(string data)
		{
            // Uses Newtonsoft's default settings, unlike LikeWifiSensJsonDecoderHelper.Parse,
            // which turns date parsing off; the dynamic variable makes the call below choose its
            // overload by the token's runtime type.
            dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject<JToken>(data);
            return this.Parse(json);
        }


		public ULoggerSimIdMessage Parse(JToken jsonArr)
		{
			// Runs before _jsonType and _jsonVer are copied into the message.
			CheckTypeAndVersion(jsonArr);
			ULoggerSimIdMessage msg = new ULoggerSimIdMessage();
			msg.JsonType = _jsonType;
			msg.JsonVersion = _jsonVer;
			if (_jsonVer == 1) {
				return ParseVersion1(msg, jsonArr);
			}
			// Any version other than 1 ends here.
			throw new NotImplementedException();
		}


		/// <summary>
		/// Static, so the serial number can be read with a version known from elsewhere; index 6
		/// and the range 0..99999999 match ParseVersion1.
		/// </summary>
		public static int ParseSNInternal(JToken jsonArr, int jsonVer)
		{
			if (jsonVer == 1) {
				return ULoggerJsonDecoderHelper.ParseInt(jsonArr[6], 0, 99999999, 6);
			}
			throw new NotImplementedException();
		}
		protected override int ParseSNInternal(JToken jsonArr)
		{
			return ParseSNInternal(jsonArr, _jsonVer);
		}


		protected override bool CheckType()
		{
			return (_jsonType == JSON_TYPE);
		}


		public static bool CheckVersion(int jsonVer)
		{
			return VALID_VERSIONS.Contains(jsonVer);
		}
		protected override bool CheckVersion()
		{
			return CheckVersion(_jsonVer);
		}


		private ULoggerSimIdMessage ParseVersion1(ULoggerSimIdMessage msg, JToken jsonArr)
		{
			//				                              0,     1,       2,           3,            4,             5,        6,           7,         8,          9,         10,         11,                   12,                 13,       
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 14, 14);
			msg.Rssi = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 99, 2);                                                                                  //  2, 2, "Rssi"
			msg.TimeNow = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[3], 3);                                                                                 //  3, 3, "TimeNow"
			msg.MsgCntInBuffer = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99, 4);                                                                        //  4, 4, "MsgCntInBuffer"
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[5], 0, 255, 5);                                                                              //  5, 5, "OrderId"
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[6], 0, 99999999, 6);                                                                              //  6, 6, "SerNum"
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[7], 7);                                                                                    //  7, 7, "Time"
			// -128 (sbyte.MinValue) means no zone was sent; any other value counts 15-minute
			// steps, so 4 gives 60 minutes and a Time of 12:00 becomes 11:00.
			int timeZone = ULoggerJsonDecoderHelper.ParseInt(jsonArr[8], sbyte.MinValue, 127, 8); //  8, 8, "Time zone"
			msg.Timezone = timeZone * 15;
			// For -128, Timezone still holds -1920 and Time stays as sent, so readers must check
			// IsTimezoneSet first.
			msg.IsTimezoneSet = (timeZone != sbyte.MinValue);
			if (msg.IsTimezoneSet)
			{
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);  // time zone is sent in 15-minute steps
			}
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[9], 0, 255, 9);                                                                                //  9, 9, "# of config entries"
			// Called with 14 as both length limits.
			msg.ConfIdHexStr = ULoggerJsonDecoderHelper.ParseString(jsonArr[10], 14, 14, 10);                                                                   // 10, 10, "ConfiguratiionId"
			msg.RemConfFlags = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, 255, 11);                                                                       // 11, 11, "remote confFlags"
			msg.ChoosedDataJsonVersion = ULoggerJsonDecoderHelper.ParseInt(jsonArr[12], 0, 255, 12);                                                            // 12, 12, "ChoosedJsonVersion"
			msg.SimId = ULoggerJsonDecoderHelper.ParseString(jsonArr[13], 0, 255, 13);                                                                          // 13, 13, "SimId"
			return msg;
		}
	}
}
