/*
 * Decodes one type-1 logger data sample, given as a JSON array, into a ULoggerMessage, and renders
 * such a message as indented text. Parse first calls the base class's CheckTypeAndVersion, then
 * switches on _jsonVer, a version held in instance state, to one of six private parsers. Each
 * parser checks the exact array length for its version and reads header fields at fixed positions
 * through ULoggerJsonDecoderHelper with range limits. It converts the sample time to UTC when a
 * time zone is given and builds a list of up to eight binary or analog channels. The static
 * ParseSNInternal and CheckVersion read a serial number or test a version without a decoder
 * instance, and the instance overrides forward to them. ToString and AStateToString turn a parsed
 * message back into readable lines, naming each of the 16 status bits.
 */
using EvdaBex.Model.Message;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace DataProcCommon.Converters.ULogger
{
	/// <summary>
	/// Overrides the base-class hooks CheckType, CheckVersion and ParseSNInternal. For a version to
	/// decode, the field positions in its parser, in ParseSNInternal and in VALID_VERSIONS must all
	/// agree.
	/// </summary>
	public class ULoggerDataSampleJsonDecoder : ULoggerDataSampleJsonDecoderBase
	{
		/// <summary>
		/// Only messages whose type field equals this value pass CheckType, and every parser below
		/// describes a type-1 layout.
		/// </summary>
		public const int JSON_TYPE = 1;
		/// <summary>
		/// Versions 1 to 7 match the cases in Parse and in the static ParseSNInternal. A version
		/// listed here but missing from those switches would pass CheckVersion and then reach
		/// NotImplementedException.
		/// </summary>
		private static readonly HashSet<int> VALID_VERSIONS = new HashSet<int>{ 1, 2, 3, 4, 5, 6, 7 };

		/// <summary>
		/// Deserializes the text with Json.NET into a generic token tree and hands it to the token
		/// overload, so malformed JSON fails inside Json.NET before any type or version check runs.
		/// </summary>
		public ULoggerMessage Parse(string data)
		{
			JToken jToken = JsonConvert.DeserializeObject<JToken>(data);
			return Parse(jToken);
		}

		/// <summary>
		/// Entry point for an already parsed token. The type and version are checked first and then
		/// copied into the new message, so ToString can show which layout produced it.
		/// </summary>
		public ULoggerMessage Parse(JToken jsonArr)
		{
			CheckTypeAndVersion(jsonArr);
			// A fresh message is built on each call, so no channel list or field carries over
			// between calls; only the decoder's own type and version fields persist.
			ULoggerMessage msg = new ULoggerMessage();
			msg.JsonType = _jsonType;
			msg.JsonVersion = _jsonVer;

			// _jsonVer is read after CheckTypeAndVersion, so that call has to come first. Versions
			// 1 and 2 share a layout and one parser. Example: a 22-element array with version 6
			// goes to ParseType1Version6.
			switch (_jsonVer)
			{
				case 1:
				case 2:
					return ParseType1Version1and2(msg, jsonArr);
				case 3:
					return ParseType1Version3(msg, jsonArr);
				case 4:
					return ParseType1Version4(msg, jsonArr);
				case 5:
					return ParseType1Version5(msg, jsonArr);
				case 6:
					return ParseType1Version6(msg, jsonArr);
				case 7:
					return ParseType1Version7(msg, jsonArr);
				default:
					// Reached only for a version that passed CheckVersion but has no parser here.
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Reads only the serial number, without decoding the rest, by choosing its position from
		/// the version: index 4 for versions 1 to 3, 5 for versions 4 and 5, 6 for version 6 and 7
		/// for version 7. Each read is capped at 99999999, the largest eight-digit value. These
		/// positions mirror the Sn reads in the parsers, so a layout change has to update both.
		/// </summary>
		public static int ParseSNInternal(JToken jsonArr, int jsonVer)
		{
			switch (jsonVer)
			{
				case 1:
				case 2:
				case 3:
					// Same range and error position as the Sn read in the matching parser.
					return ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99999999, 4);
				case 4:
				case 5:
					return ULoggerJsonDecoderHelper.ParseInt(jsonArr[5], 0, 99999999, 5);
				case 6:
					return ULoggerJsonDecoderHelper.ParseInt(jsonArr[6], 0, 99999999, 6);
				case 7:
					return ULoggerJsonDecoderHelper.ParseInt(jsonArr[7], 0, 99999999, 7);
				default:
					// An unknown version throws here rather than falling back to some position.
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Instance hook that uses the version held by this decoder. No array length check happens
		/// on this path, so the chosen index has to exist in the token.
		/// </summary>
		protected override int ParseSNInternal(JToken jsonArr)
		{
			return ParseSNInternal(jsonArr, _jsonVer);
		}

		/// <summary>
		/// True only for type 1; _jsonType comes from the base class's state.
		/// </summary>
		protected override bool CheckType()
		{
			return (_jsonType == JSON_TYPE);
		}

		/// <summary>
		/// Static, so a caller can validate a version number without building a decoder.
		/// </summary>
		public static bool CheckVersion(int jsonVer)
		{
			return VALID_VERSIONS.Contains(jsonVer);
		}

		protected override bool CheckVersion()
		{
			// Forwards to the static check using the version stored in this instance.
			return CheckVersion(_jsonVer);
		}

		/// <summary>
		/// Layout for versions 1 and 2: exactly 15 elements, with positions 2 to 13 holding header
		/// fields and position 14 the channel list; positions 0 and 1 are not read here. Fields
		/// these versions do not carry are filled with fixed values, so every message leaves the
		/// parser with the same members set.
		/// </summary>
		private ULoggerMessage ParseType1Version1and2(ULoggerMessage msg, JToken jsonArr)
		{
			// The length must be exactly 15; a longer or shorter array is rejected before any
			// field is read.
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 15, 15);
			msg.Rssi = 99; //data from GSM modulem doesn't send
			msg.MsgCntInBuffer = 0; //not used with buffered mode
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 255, 2);
			msg.IsAsync = ULoggerJsonDecoderHelper.ParseBool(jsonArr[3], 3);
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99999999, 4);
			msg.Desc = ULoggerJsonDecoderHelper.ParseString(jsonArr[5], 0, 32, 5);
			msg.Kind = ULoggerJsonDecoderHelper.ParseInt(jsonArr[6], 0, 255, 6);
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[7], 7);
			// The full sbyte range is accepted, and sbyte.MinValue (-128) marks an unset zone.
			var tz = ULoggerJsonDecoderHelper.ParseInt(jsonArr[8], sbyte.MinValue, 127, 8);
			msg.Timezone = tz * 15; //TZ in json is multiple of 15 minutes
			// Example: tz = 8 gives Timezone = 120 minutes and IsTimezoneSet true. tz = -128 gives
			// Timezone = -1920 but IsTimezoneSet false, so Time is left as sent.
			msg.IsTimezoneSet = (tz != sbyte.MinValue);
			if (msg.IsTimezoneSet) { //converting Time to UTC
				// Subtracting the offset maps local time to UTC. A Time of 10:00 with Timezone 120
				// becomes 08:00, and a negative offset moves the time later.
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);
			}
			msg.TimeNow = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); //not used, but needs to be initialiyzed
			msg.IntervalPowerMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[9], 0, 604800, 9);
			// This layout sends only one interval, so the battery-mode interval copies the
			// power-mode value.
			msg.IntervalBatteryMode = msg.IntervalPowerMode;
			msg.RstOk = false; //not used
			msg.BufferedModeMaxMessagesCnt = 1; //always 1
			// AState is bounded to 16 bits, which is exactly what AStateToString decodes.
			msg.AState = ULoggerJsonDecoderHelper.ParseInt(jsonArr[10], 0, UInt16.MaxValue, 10);
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, 255, 11);
			msg.ConfIdHexStr = null; //not used with buffered mode (not present)
			msg.RemConfFlags = 0; //not used with buffered mode (not present)
			msg.DebugNumber = 0; //not used with buffered mode (not present)
			msg.AlarmsEvalOffDueTimeLimit = ULoggerJsonDecoderHelper.ParseBool(jsonArr[12], 12);
			msg.CustomerUid = ULoggerJsonDecoderHelper.ParseString(jsonArr[13], 0, 16, 13);
			// No battery level is sent in versions 1 to 4, so it stays 0.
			msg.BatteryPercentage = 0;
			msg.Channels = new List<ULoggerChannel>();
			// Position of the channel list in this layout. It is also the first index in every
			// error path reported for a channel.
			int arrIdx = 14;
			var chArr = jsonArr[arrIdx];
			// Accepts zero to eight channels. An empty list leaves Channels empty, and the message
			// is still returned.
			ULoggerJsonDecoderHelper.CheckIsArray(chArr, 0, 8, arrIdx);
			// The cast throws InvalidCastException if the token is not a JArray, so it relies on
			// the array check just above.
			for (int chIdx = 0; chIdx < ((JArray)chArr).Count; chIdx++)
			{
				var type1ch = chArr[chIdx];
				// A loose check of 2 to 9 elements comes first, so positions 0 and 1 can be read
				// before the channel kind fixes the exact length.
				ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 2, 9, arrIdx, chIdx);
				// Channel numbers run from 1 to 8.
				int chNum = ULoggerJsonDecoderHelper.ParseInt(type1ch[0], 1, 8, arrIdx, chIdx, 0);
				int idxDebug = 0;
				bool numDup = false;
				// Linear scan of the channels already added; the !numDup term stops the scan at
				// the first match. Example: numbers [3, 5, 3] fail at chIdx 2.
				for (; (idxDebug < msg.Channels.Count) && !numDup; idxDebug++)
				{
					if (msg.Channels[idxDebug].Number == chNum)
					{
						numDup = true;
					}
				}
				if (numDup)
				{
					// The error path (arrIdx, chIdx, 0) points at the number field of the repeated
					// channel.
					throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER, arrIdx, chIdx, 0);
				}
				// Position 1 selects the layout: true means a binary channel of exactly 7
				// elements, false an analog channel of exactly 9.
				var isBin = ULoggerJsonDecoderHelper.ParseBool(type1ch[1], arrIdx, chIdx, 1);
				if (isBin)
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 7, 7, arrIdx, chIdx);
				}
				else
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 9, 9, arrIdx, chIdx);
				}
				// ch is created as the concrete subtype, so the later cast to binCh or anCh holds
				// for whichever branch is taken.
				ULoggerChannel ch = null;
				if (isBin)
				{
					ch = new ULoggerBinaryChannel();
				}
				else
				{
					ch = new ULoggerAnalogChannel();
				}
				ch.Number = chNum;
				// Fields common to both kinds are the number and a quantity name of up to 16
				// characters.
				ch.Quantity = ULoggerJsonDecoderHelper.ParseString(type1ch[2], 0, 16, arrIdx, chIdx, 2);
				if (isBin)
				{
					ULoggerBinaryChannel binCh = (ULoggerBinaryChannel)ch;
					// Binary layout: position 3 is a pair of state labels, 4 the current state, 5
					// the two alarm flags and 6 the two alarm modes. Each pair is checked to have
					// exactly two entries.
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[3], 2, 2, arrIdx, chIdx, 3);
					binCh.BinDescs0 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][0], 0, 16, arrIdx, chIdx, 3, 0);
					binCh.BinDescs1 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][1], 0, 16, arrIdx, chIdx, 3, 1);
					binCh.State = ULoggerJsonDecoderHelper.ParseBool(type1ch[4], arrIdx, chIdx, 4);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[5], 2, 2, arrIdx, chIdx, 5);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][0], arrIdx, chIdx, 5, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][1], arrIdx, chIdx, 5, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					// Each mode is 0, 1 or 2. A 0 leaves the alarm off, a 1 turns it on with
					// ActiveOnStateInHigh false, and a 2 turns it on with ActiveOnStateInHigh
					// true.
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][0], 0, 2, arrIdx, chIdx, 6, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][1], 0, 2, arrIdx, chIdx, 6, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					binCh.Alarm1ActiveOnStateInHigh = (A1AlarmIsActiveOnState == 2);
					binCh.Alarm2ActiveOnStateInHigh = (A2AlarmIsActiveOnState == 2);
				}
				else
				{
					// Analog layout: position 3 is the value, 4 the unit, 5 the decimal places, 6
					// the alarm flags, 7 the alarm limits and 8 the alarm modes.
					float fVal = 0;
					byte valError = 0;
					ULoggerAnalogChannel anCh = (ULoggerAnalogChannel)ch;
					// Defaults are set before the value is read. A failed read then leaves Value
					// at 0 and IsValueCorrect false, with only ValueError filled in.
					anCh.IsValueCorrect = false;
					anCh.Value = 0;
					anCh.ValueError = 0;
					// ParseHexFloat's return value says whether the field held a usable number.
					// When it returns false, an error code comes back through valError instead.
					if (ULoggerJsonDecoderHelper.ParseHexFloat(type1ch[3], out fVal, out valError, arrIdx, chIdx, 3))
					{
						anCh.Value = fVal;
						anCh.IsValueCorrect = true;
					}
					else
					{
						anCh.ValueError = valError;
					}
					anCh.Unit = ULoggerJsonDecoderHelper.ParseString(type1ch[4], 0, 8, arrIdx, chIdx, 4);
					// Capped at 10. ToString passes this value to Math.Round, which accepts 0 to
					// 15 digits.
					anCh.DecimalPlaces = ULoggerJsonDecoderHelper.ParseInt(type1ch[5], 0, 10, arrIdx, chIdx, 5);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][0], arrIdx, chIdx, 6, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][1], arrIdx, chIdx, 6, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[7], 2, 2, arrIdx, chIdx, 7);
					// Limits are read with the variant that has no error output, so a limit
					// carries no correctness flag of its own.
					anCh.Alarm1Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][0], arrIdx, chIdx, 7, 0);
					anCh.Alarm2Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][1], arrIdx, chIdx, 7, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[8], 2, 2, arrIdx, chIdx, 8);
					// Uses the same 0, 1 or 2 mode coding as the binary branch, but here a 2 sets
					// Alarm1IsHigherThenLimit or Alarm2IsHigherThenLimit.
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][0], 0, 2, arrIdx, chIdx, 8, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][1], 0, 2, arrIdx, chIdx, 8, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					anCh.Alarm1IsHigherThenLimit = (A1AlarmIsActiveOnState == 2);
					anCh.Alarm2IsHigherThenLimit = (A2AlarmIsActiveOnState == 2);
				}
				// Channels keep the order in which they appear in the array; they are not sorted
				// by number.
				msg.Channels.Add(ch);
			}
			return msg;
		}

		/// <summary>
		/// Version 3 layout, 17 elements. It matches versions 1 and 2 except that positions 10 and
		/// 11 now carry BufferedModeMaxMessagesCnt and AStateMask. That shifts AState and every
		/// later field two places on, with the channel list at 16.
		/// </summary>
		private ULoggerMessage ParseType1Version3(ULoggerMessage msg, JToken jsonArr)
		{
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 17, 17);
			msg.Rssi = 99; //data from GSM modulem doesn't send
			msg.MsgCntInBuffer = 0; //not used with buffered mode
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 255, 2);
			msg.IsAsync = ULoggerJsonDecoderHelper.ParseBool(jsonArr[3], 3);
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99999999, 4);
			msg.Desc = ULoggerJsonDecoderHelper.ParseString(jsonArr[5], 0, 32, 5);
			msg.Kind = ULoggerJsonDecoderHelper.ParseInt(jsonArr[6], 0, 255, 6);
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[7], 7);
			var tz = ULoggerJsonDecoderHelper.ParseInt(jsonArr[8], sbyte.MinValue, 127, 8);
			msg.Timezone = tz * 15; //TZ in json is multiple of 15 minutes
			msg.IsTimezoneSet = (tz != sbyte.MinValue);
			if (msg.IsTimezoneSet)//converting Time to UTC
			{
				// Only Time is converted. TimeNow in versions 1 to 5 is the fixed value set below
				// and stays out of the zone shift.
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);
			}
			msg.TimeNow = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); //not used, but needs to be initialiyzed
			msg.IntervalPowerMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[9], 0, 604800, 9);
			// This layout still sends a single interval, which is copied to the battery-mode
			// field.
			msg.IntervalBatteryMode = msg.IntervalPowerMode;
			msg.RstOk = false; //not used
			// Read from the array here, whereas versions 1 and 2 fix it at 1.
			msg.BufferedModeMaxMessagesCnt = ULoggerJsonDecoderHelper.ParseInt(jsonArr[10], 0, 255, 10);
			// AStateMask uses the same 16-bit range as AState, and ToString decodes both with the
			// same bit names.
			msg.AStateMask = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, UInt16.MaxValue, 11);
			msg.AState = ULoggerJsonDecoderHelper.ParseInt(jsonArr[12], 0, UInt16.MaxValue, 12);
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[13], 0, 255, 13);
			msg.ConfIdHexStr = null; //not used with buffered mode (not present)
			msg.RemConfFlags = 0; //not used with buffered mode (not present)
			msg.DebugNumber = 0; //not used with buffered mode (not present)
			msg.AlarmsEvalOffDueTimeLimit = ULoggerJsonDecoderHelper.ParseBool(jsonArr[14], 14);
			msg.CustomerUid = ULoggerJsonDecoderHelper.ParseString(jsonArr[15], 0, 16, 15);
			msg.BatteryPercentage = 0;
			msg.Channels = new List<ULoggerChannel>();
			// Channel list position for version 3. The channel decoding that follows is the same
			// as in the version 1 and 2 parser.
			int arrIdx = 16;
			var chArr = jsonArr[arrIdx];
			ULoggerJsonDecoderHelper.CheckIsArray(chArr, 0, 8, arrIdx);
			for (int chIdx = 0; chIdx < ((JArray)chArr).Count; chIdx++)
			{
				var type1ch = chArr[chIdx];
				ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 2, 9, arrIdx, chIdx);
				int chNum = ULoggerJsonDecoderHelper.ParseInt(type1ch[0], 1, 8, arrIdx, chIdx, 0);
				int idxDebug = 0;
				bool numDup = false;
				for (; (idxDebug < msg.Channels.Count) && !numDup; idxDebug++)
				{
					if (msg.Channels[idxDebug].Number == chNum)
					{
						numDup = true;
					}
				}
				if (numDup)
				{
					// As in every version, a channel number already seen earlier in the list stops
					// the whole parse with ERROR_CODE_DUPLICITE_CHANEL_NUMBER.
					throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER, arrIdx, chIdx, 0);
				}
				var isBin = ULoggerJsonDecoderHelper.ParseBool(type1ch[1], arrIdx, chIdx, 1);
				if (isBin)
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 7, 7, arrIdx, chIdx);
				}
				else
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 9, 9, arrIdx, chIdx);
				}
				ULoggerChannel ch = null;
				if (isBin)
				{
					ch = new ULoggerBinaryChannel();
				}
				else
				{
					ch = new ULoggerAnalogChannel();
				}
				ch.Number = chNum;
				ch.Quantity = ULoggerJsonDecoderHelper.ParseString(type1ch[2], 0, 16, arrIdx, chIdx, 2);
				if (isBin)
				{
					ULoggerBinaryChannel binCh = (ULoggerBinaryChannel)ch;
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[3], 2, 2, arrIdx, chIdx, 3);
					binCh.BinDescs0 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][0], 0, 16, arrIdx, chIdx, 3, 0);
					binCh.BinDescs1 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][1], 0, 16, arrIdx, chIdx, 3, 1);
					binCh.State = ULoggerJsonDecoderHelper.ParseBool(type1ch[4], arrIdx, chIdx, 4);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[5], 2, 2, arrIdx, chIdx, 5);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][0], arrIdx, chIdx, 5, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][1], arrIdx, chIdx, 5, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][0], 0, 2, arrIdx, chIdx, 6, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][1], 0, 2, arrIdx, chIdx, 6, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					binCh.Alarm1ActiveOnStateInHigh = (A1AlarmIsActiveOnState == 2);
					binCh.Alarm2ActiveOnStateInHigh = (A2AlarmIsActiveOnState == 2);
				}
				else
				{
					float fVal = 0;
					byte valError = 0;
					ULoggerAnalogChannel anCh = (ULoggerAnalogChannel)ch;
					anCh.IsValueCorrect = false;
					anCh.Value = 0;
					anCh.ValueError = 0;
					// A failed value read does not stop parsing; the channel's remaining fields
					// are still read and checked.
					if (ULoggerJsonDecoderHelper.ParseHexFloat(type1ch[3], out fVal, out valError, arrIdx, chIdx, 3))
					{
						anCh.Value = fVal;
						anCh.IsValueCorrect = true;
					}
					else
					{
						anCh.ValueError = valError;
					}
					anCh.Unit = ULoggerJsonDecoderHelper.ParseString(type1ch[4], 0, 8, arrIdx, chIdx, 4);
					anCh.DecimalPlaces = ULoggerJsonDecoderHelper.ParseInt(type1ch[5], 0, 10, arrIdx, chIdx, 5);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][0], arrIdx, chIdx, 6, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][1], arrIdx, chIdx, 6, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[7], 2, 2, arrIdx, chIdx, 7);
					anCh.Alarm1Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][0], arrIdx, chIdx, 7, 0);
					anCh.Alarm2Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][1], arrIdx, chIdx, 7, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[8], 2, 2, arrIdx, chIdx, 8);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][0], 0, 2, arrIdx, chIdx, 8, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][1], 0, 2, arrIdx, chIdx, 8, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					anCh.Alarm1IsHigherThenLimit = (A1AlarmIsActiveOnState == 2);
					anCh.Alarm2IsHigherThenLimit = (A2AlarmIsActiveOnState == 2);
				}
				msg.Channels.Add(ch);
			}
			return msg;
		}

		/// <summary>
		/// Version 4 layout, 20 elements. A signal value now sits at position 2, which pushes the
		/// order id to 3 and the serial number to 5. The layout also adds a separate battery-mode
		/// interval at 11 and RstOk at 12, with the channel list at 19.
		/// </summary>
		private ULoggerMessage ParseType1Version4(ULoggerMessage msg, JToken jsonArr)
		{
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 20, 20);
			// Rssi becomes a parsed value in the range 0 to 99, instead of the fixed 99 used by
			// earlier versions.
			msg.Rssi = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 99, 2);
			msg.MsgCntInBuffer = 0; //not used with buffered mode
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[3], 0, 255, 3);
			msg.IsAsync = ULoggerJsonDecoderHelper.ParseBool(jsonArr[4], 4);
			// Position 5 matches the index ParseSNInternal uses for versions 4 and 5.
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[5], 0, 99999999, 5);
			msg.Desc = ULoggerJsonDecoderHelper.ParseString(jsonArr[6], 0, 32, 6);
			msg.Kind = ULoggerJsonDecoderHelper.ParseInt(jsonArr[7], 0, 255, 7);
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[8], 8);
			var tz = ULoggerJsonDecoderHelper.ParseInt(jsonArr[9], sbyte.MinValue, 127, 9);
			msg.Timezone = tz * 15; //TZ in json is multiple of 15 minutes
			msg.IsTimezoneSet = (tz != sbyte.MinValue);
			if (msg.IsTimezoneSet)
			{ //converting Time to UTC
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);
			}
			msg.TimeNow = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); //not used, but needs to be initialiyzed
			msg.IntervalPowerMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[10], 0, 604800, 10);
			// Unlike versions 1 to 3, the battery-mode interval is a separate field with the same
			// 0 to 604800 range.
			msg.IntervalBatteryMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, 604800, 11);
			// RstOk is read from the array from this version on; versions 1 to 3 set it to false.
			msg.RstOk = ULoggerJsonDecoderHelper.ParseBool(jsonArr[12], 12);
			msg.BufferedModeMaxMessagesCnt = ULoggerJsonDecoderHelper.ParseInt(jsonArr[13], 0, 255, 13);
			msg.AStateMask = ULoggerJsonDecoderHelper.ParseInt(jsonArr[14], 0, UInt16.MaxValue, 14);
			msg.AState = ULoggerJsonDecoderHelper.ParseInt(jsonArr[15], 0, UInt16.MaxValue, 15);
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[16], 0, 255, 16);
			msg.ConfIdHexStr = null; //not used with buffered mode (not present)
			msg.RemConfFlags = 0; //not used with buffered mode (not present)
			msg.DebugNumber = 0; //not used with buffered mode (not present)
			msg.AlarmsEvalOffDueTimeLimit = ULoggerJsonDecoderHelper.ParseBool(jsonArr[17], 17);
			msg.CustomerUid = ULoggerJsonDecoderHelper.ParseString(jsonArr[18], 0, 16, 18);
			msg.BatteryPercentage = 0;
			msg.Channels = new List<ULoggerChannel>();
			// Channel list at 19; the per-channel layout is unchanged from version 3.
			int arrIdx = 19;
			var chArr = jsonArr[arrIdx];
			ULoggerJsonDecoderHelper.CheckIsArray(chArr, 0, 8, arrIdx);
			for (int chIdx = 0; chIdx < ((JArray)chArr).Count; chIdx++)
			{
				var type1ch = chArr[chIdx];
				ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 2, 9, arrIdx, chIdx);
				int chNum = ULoggerJsonDecoderHelper.ParseInt(type1ch[0], 1, 8, arrIdx, chIdx, 0);
				int idxDebug = 0;
				bool numDup = false;
				for (; (idxDebug < msg.Channels.Count) && !numDup; idxDebug++)
				{
					if (msg.Channels[idxDebug].Number == chNum)
					{
						numDup = true;
					}
				}
				if (numDup)
				{
					throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER, arrIdx, chIdx, 0);
				}
				var isBin = ULoggerJsonDecoderHelper.ParseBool(type1ch[1], arrIdx, chIdx, 1);
				if (isBin)
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 7, 7, arrIdx, chIdx);
				}
				else
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 9, 9, arrIdx, chIdx);
				}
				ULoggerChannel ch = null;
				if (isBin)
				{
					ch = new ULoggerBinaryChannel();
				}
				else
				{
					ch = new ULoggerAnalogChannel();
				}
				ch.Number = chNum;
				ch.Quantity = ULoggerJsonDecoderHelper.ParseString(type1ch[2], 0, 16, arrIdx, chIdx, 2);
				if (isBin)
				{
					ULoggerBinaryChannel binCh = (ULoggerBinaryChannel)ch;
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[3], 2, 2, arrIdx, chIdx, 3);
					binCh.BinDescs0 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][0], 0, 16, arrIdx, chIdx, 3, 0);
					binCh.BinDescs1 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][1], 0, 16, arrIdx, chIdx, 3, 1);
					binCh.State = ULoggerJsonDecoderHelper.ParseBool(type1ch[4], arrIdx, chIdx, 4);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[5], 2, 2, arrIdx, chIdx, 5);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][0], arrIdx, chIdx, 5, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][1], arrIdx, chIdx, 5, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					// Example: a mode pair [2, 0] gives Alarm1On true with
					// Alarm1ActiveOnStateInHigh true, and Alarm2On false with
					// Alarm2ActiveOnStateInHigh false.
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][0], 0, 2, arrIdx, chIdx, 6, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][1], 0, 2, arrIdx, chIdx, 6, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					binCh.Alarm1ActiveOnStateInHigh = (A1AlarmIsActiveOnState == 2);
					binCh.Alarm2ActiveOnStateInHigh = (A2AlarmIsActiveOnState == 2);
				}
				else
				{
					float fVal = 0;
					byte valError = 0;
					ULoggerAnalogChannel anCh = (ULoggerAnalogChannel)ch;
					anCh.IsValueCorrect = false;
					anCh.Value = 0;
					anCh.ValueError = 0;
					if (ULoggerJsonDecoderHelper.ParseHexFloat(type1ch[3], out fVal, out valError, arrIdx, chIdx, 3))
					{
						anCh.Value = fVal;
						anCh.IsValueCorrect = true;
					}
					else
					{
						anCh.ValueError = valError;
					}
					anCh.Unit = ULoggerJsonDecoderHelper.ParseString(type1ch[4], 0, 8, arrIdx, chIdx, 4);
					anCh.DecimalPlaces = ULoggerJsonDecoderHelper.ParseInt(type1ch[5], 0, 10, arrIdx, chIdx, 5);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][0], arrIdx, chIdx, 6, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][1], arrIdx, chIdx, 6, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[7], 2, 2, arrIdx, chIdx, 7);
					// Both limits are stored for the channel whether or not the matching alarm is
					// switched on.
					anCh.Alarm1Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][0], arrIdx, chIdx, 7, 0);
					anCh.Alarm2Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][1], arrIdx, chIdx, 7, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[8], 2, 2, arrIdx, chIdx, 8);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][0], 0, 2, arrIdx, chIdx, 8, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][1], 0, 2, arrIdx, chIdx, 8, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					anCh.Alarm1IsHigherThenLimit = (A1AlarmIsActiveOnState == 2);
					anCh.Alarm2IsHigherThenLimit = (A2AlarmIsActiveOnState == 2);
				}
				msg.Channels.Add(ch);
			}
			return msg;
		}

		/// <summary>
		/// Version 5 layout, 21 elements. It is identical to version 4 up to CustomerUid, plus a
		/// battery percentage at position 19 that moves the channel list to 20.
		/// </summary>
		private ULoggerMessage ParseType1Version5(ULoggerMessage msg, JToken jsonArr)
		{
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 21, 21);
			msg.Rssi = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 99, 2);
			msg.MsgCntInBuffer = 0; //not used with buffered mode
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[3], 0, 255, 3);
			msg.IsAsync = ULoggerJsonDecoderHelper.ParseBool(jsonArr[4], 4);
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[5], 0, 99999999, 5);
			msg.Desc = ULoggerJsonDecoderHelper.ParseString(jsonArr[6], 0, 32, 6);
			msg.Kind = ULoggerJsonDecoderHelper.ParseInt(jsonArr[7], 0, 255, 7);
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[8], 8);
			var tz = ULoggerJsonDecoderHelper.ParseInt(jsonArr[9], sbyte.MinValue, 127, 9);
			msg.Timezone = tz * 15; //TZ in json is multiple of 15 minutes
			msg.IsTimezoneSet = (tz != sbyte.MinValue);
			if (msg.IsTimezoneSet)
			{ //converting Time to UTC
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);
			}
			msg.TimeNow = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc); //not used, but needs to be initialiyzed
			msg.IntervalPowerMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[10], 0, 604800, 10);
			msg.IntervalBatteryMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, 604800, 11);
			msg.RstOk = ULoggerJsonDecoderHelper.ParseBool(jsonArr[12], 12);
			msg.BufferedModeMaxMessagesCnt = ULoggerJsonDecoderHelper.ParseInt(jsonArr[13], 0, 255, 13);
			msg.AStateMask = ULoggerJsonDecoderHelper.ParseInt(jsonArr[14], 0, UInt16.MaxValue, 14);
			msg.AState = ULoggerJsonDecoderHelper.ParseInt(jsonArr[15], 0, UInt16.MaxValue, 15);
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[16], 0, 255, 16);
			msg.ConfIdHexStr = null; //not used with buffered mode (not present)
			msg.RemConfFlags = 0; //not used with buffered mode (not present)
			msg.DebugNumber = 0; //not used with buffered mode (not present)
			msg.AlarmsEvalOffDueTimeLimit = ULoggerJsonDecoderHelper.ParseBool(jsonArr[17], 17);
			msg.CustomerUid = ULoggerJsonDecoderHelper.ParseString(jsonArr[18], 0, 16, 18);
			// The range 0 to 100 is checked before the cast, so the conversion to byte cannot
			// wrap.
			msg.BatteryPercentage = (byte)ULoggerJsonDecoderHelper.ParseInt(jsonArr[19], 0, 100, 19);
			msg.Channels = new List<ULoggerChannel>();
			// Channel list at 20, one place later than in version 4 because of the battery field.
			int arrIdx = 20;
			var chArr = jsonArr[arrIdx];
			ULoggerJsonDecoderHelper.CheckIsArray(chArr, 0, 8, arrIdx);
			for (int chIdx = 0; chIdx < ((JArray)chArr).Count; chIdx++)
			{
				var type1ch = chArr[chIdx];
				ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 2, 9, arrIdx, chIdx);
				int chNum = ULoggerJsonDecoderHelper.ParseInt(type1ch[0], 1, 8, arrIdx, chIdx, 0);
				int idxDebug = 0;
				bool numDup = false;
				for (; (idxDebug < msg.Channels.Count) && !numDup; idxDebug++)
				{
					if (msg.Channels[idxDebug].Number == chNum)
					{
						numDup = true;
					}
				}
				if (numDup)
				{
					throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER, arrIdx, chIdx, 0);
				}
				var isBin = ULoggerJsonDecoderHelper.ParseBool(type1ch[1], arrIdx, chIdx, 1);
				if (isBin)
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 7, 7, arrIdx, chIdx);
				}
				else
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 9, 9, arrIdx, chIdx);
				}
				ULoggerChannel ch = null;
				if (isBin)
				{
					ch = new ULoggerBinaryChannel();
				}
				else
				{
					ch = new ULoggerAnalogChannel();
				}
				ch.Number = chNum;
				ch.Quantity = ULoggerJsonDecoderHelper.ParseString(type1ch[2], 0, 16, arrIdx, chIdx, 2);
				if (isBin)
				{
					ULoggerBinaryChannel binCh = (ULoggerBinaryChannel)ch;
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[3], 2, 2, arrIdx, chIdx, 3);
					binCh.BinDescs0 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][0], 0, 16, arrIdx, chIdx, 3, 0);
					binCh.BinDescs1 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][1], 0, 16, arrIdx, chIdx, 3, 1);
					binCh.State = ULoggerJsonDecoderHelper.ParseBool(type1ch[4], arrIdx, chIdx, 4);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[5], 2, 2, arrIdx, chIdx, 5);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][0], arrIdx, chIdx, 5, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][1], arrIdx, chIdx, 5, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][0], 0, 2, arrIdx, chIdx, 6, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][1], 0, 2, arrIdx, chIdx, 6, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					binCh.Alarm1ActiveOnStateInHigh = (A1AlarmIsActiveOnState == 2);
					binCh.Alarm2ActiveOnStateInHigh = (A2AlarmIsActiveOnState == 2);
				}
				else
				{
					float fVal = 0;
					byte valError = 0;
					ULoggerAnalogChannel anCh = (ULoggerAnalogChannel)ch;
					anCh.IsValueCorrect = false;
					anCh.Value = 0;
					anCh.ValueError = 0;
					if (ULoggerJsonDecoderHelper.ParseHexFloat(type1ch[3], out fVal, out valError, arrIdx, chIdx, 3))
					{
						anCh.Value = fVal;
						anCh.IsValueCorrect = true;
					}
					else
					{
						anCh.ValueError = valError;
					}
					// The unit is capped at 8 characters, half the limit for the quantity name.
					anCh.Unit = ULoggerJsonDecoderHelper.ParseString(type1ch[4], 0, 8, arrIdx, chIdx, 4);
					anCh.DecimalPlaces = ULoggerJsonDecoderHelper.ParseInt(type1ch[5], 0, 10, arrIdx, chIdx, 5);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][0], arrIdx, chIdx, 6, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][1], arrIdx, chIdx, 6, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[7], 2, 2, arrIdx, chIdx, 7);
					anCh.Alarm1Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][0], arrIdx, chIdx, 7, 0);
					anCh.Alarm2Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][1], arrIdx, chIdx, 7, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[8], 2, 2, arrIdx, chIdx, 8);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][0], 0, 2, arrIdx, chIdx, 8, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][1], 0, 2, arrIdx, chIdx, 8, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					anCh.Alarm1IsHigherThenLimit = (A1AlarmIsActiveOnState == 2);
					anCh.Alarm2IsHigherThenLimit = (A2AlarmIsActiveOnState == 2);
				}
				msg.Channels.Add(ch);
			}
			return msg;
		}

		/// <summary>
		/// Version 6 layout, 22 elements. It is version 5 with a second timestamp, TimeNow,
		/// inserted at position 3, which shifts every later field one place on. The serial number
		/// lands at 6 and the channel list at 21.
		/// </summary>
		private ULoggerMessage ParseType1Version6(ULoggerMessage msg, JToken jsonArr)
		{
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 22, 22);
			msg.Rssi = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 99, 2);
			// TimeNow is parsed before the time zone is known and is shifted to UTC together with
			// Time once it is.
			msg.TimeNow = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[3], 3);
			msg.MsgCntInBuffer = 0; //not used with buffered mode
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 255, 4);
			msg.IsAsync = ULoggerJsonDecoderHelper.ParseBool(jsonArr[5], 5);
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[6], 0, 99999999, 6);
			msg.Desc = ULoggerJsonDecoderHelper.ParseString(jsonArr[7], 0, 32, 7);
			msg.Kind = ULoggerJsonDecoderHelper.ParseInt(jsonArr[8], 0, 255, 8);
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[9], 9);
			var tz = ULoggerJsonDecoderHelper.ParseInt(jsonArr[10], sbyte.MinValue, 127, 10);
			msg.Timezone = tz * 15; //TZ in json is multiple of 15 minutes
			msg.IsTimezoneSet = (tz != sbyte.MinValue);
			// Both timestamps use the same offset. Example: tz = -4 gives Timezone -60, so a
			// TimeNow of 23:30 becomes 00:30 on the next day.
			if (msg.IsTimezoneSet)
			{ //converting Time and TimeNow to UTC
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);
				msg.TimeNow = msg.TimeNow.AddMinutes(-1 * msg.Timezone);
			}
			msg.IntervalPowerMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], 0, 604800, 11);
			msg.IntervalBatteryMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[12], 0, 604800, 12);
			msg.RstOk = ULoggerJsonDecoderHelper.ParseBool(jsonArr[13], 13);
			msg.BufferedModeMaxMessagesCnt = ULoggerJsonDecoderHelper.ParseInt(jsonArr[14], 0, 255, 14);
			msg.AStateMask = ULoggerJsonDecoderHelper.ParseInt(jsonArr[15], 0, UInt16.MaxValue, 15);
			msg.AState = ULoggerJsonDecoderHelper.ParseInt(jsonArr[16], 0, UInt16.MaxValue, 16);
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[17], 0, 255, 17);
			msg.ConfIdHexStr = null; //not used with buffered mode (not present)
			msg.RemConfFlags = 0; //not used with buffered mode (not present)
			msg.DebugNumber = 0; //not used with buffered mode (not present)
			msg.AlarmsEvalOffDueTimeLimit = ULoggerJsonDecoderHelper.ParseBool(jsonArr[18], 18);
			msg.CustomerUid = ULoggerJsonDecoderHelper.ParseString(jsonArr[19], 0, 16, 19);
			msg.BatteryPercentage = (byte)ULoggerJsonDecoderHelper.ParseInt(jsonArr[20], 0, 100, 20);
			msg.Channels = new List<ULoggerChannel>();
			// Channel list at 21 for this version.
			int arrIdx = 21;
			var chArr = jsonArr[arrIdx];
			ULoggerJsonDecoderHelper.CheckIsArray(chArr, 0, 8, arrIdx);
			for (int chIdx = 0; chIdx < ((JArray)chArr).Count; chIdx++)
			{
				var type1ch = chArr[chIdx];
				ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 2, 9, arrIdx, chIdx);
				int chNum = ULoggerJsonDecoderHelper.ParseInt(type1ch[0], 1, 8, arrIdx, chIdx, 0);
				int idxDebug = 0;
				bool numDup = false;
				for (; (idxDebug < msg.Channels.Count) && !numDup; idxDebug++)
				{
					if (msg.Channels[idxDebug].Number == chNum)
					{
						numDup = true;
					}
				}
				if (numDup)
				{
					throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER, arrIdx, chIdx, 0);
				}
				var isBin = ULoggerJsonDecoderHelper.ParseBool(type1ch[1], arrIdx, chIdx, 1);
				if (isBin)
				{
					// Because the length check is exact, a binary channel sent with analog-length
					// data (9 elements) is rejected rather than partly read.
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 7, 7, arrIdx, chIdx);
				}
				else
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 9, 9, arrIdx, chIdx);
				}
				ULoggerChannel ch = null;
				if (isBin)
				{
					ch = new ULoggerBinaryChannel();
				}
				else
				{
					ch = new ULoggerAnalogChannel();
				}
				ch.Number = chNum;
				ch.Quantity = ULoggerJsonDecoderHelper.ParseString(type1ch[2], 0, 16, arrIdx, chIdx, 2);
				if (isBin)
				{
					ULoggerBinaryChannel binCh = (ULoggerBinaryChannel)ch;
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[3], 2, 2, arrIdx, chIdx, 3);
					binCh.BinDescs0 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][0], 0, 16, arrIdx, chIdx, 3, 0);
					binCh.BinDescs1 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][1], 0, 16, arrIdx, chIdx, 3, 1);
					binCh.State = ULoggerJsonDecoderHelper.ParseBool(type1ch[4], arrIdx, chIdx, 4);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[5], 2, 2, arrIdx, chIdx, 5);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][0], arrIdx, chIdx, 5, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][1], arrIdx, chIdx, 5, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][0], 0, 2, arrIdx, chIdx, 6, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][1], 0, 2, arrIdx, chIdx, 6, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					binCh.Alarm1ActiveOnStateInHigh = (A1AlarmIsActiveOnState == 2);
					binCh.Alarm2ActiveOnStateInHigh = (A2AlarmIsActiveOnState == 2);
				}
				else
				{
					float fVal = 0;
					byte valError = 0;
					ULoggerAnalogChannel anCh = (ULoggerAnalogChannel)ch;
					anCh.IsValueCorrect = false;
					anCh.Value = 0;
					anCh.ValueError = 0;
					if (ULoggerJsonDecoderHelper.ParseHexFloat(type1ch[3], out fVal, out valError, arrIdx, chIdx, 3))
					{
						anCh.Value = fVal;
						anCh.IsValueCorrect = true;
					}
					else
					{
						anCh.ValueError = valError;
					}
					anCh.Unit = ULoggerJsonDecoderHelper.ParseString(type1ch[4], 0, 8, arrIdx, chIdx, 4);
					anCh.DecimalPlaces = ULoggerJsonDecoderHelper.ParseInt(type1ch[5], 0, 10, arrIdx, chIdx, 5);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][0], arrIdx, chIdx, 6, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][1], arrIdx, chIdx, 6, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[7], 2, 2, arrIdx, chIdx, 7);
					anCh.Alarm1Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][0], arrIdx, chIdx, 7, 0);
					anCh.Alarm2Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][1], arrIdx, chIdx, 7, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[8], 2, 2, arrIdx, chIdx, 8);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][0], 0, 2, arrIdx, chIdx, 8, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][1], 0, 2, arrIdx, chIdx, 8, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					anCh.Alarm1IsHigherThenLimit = (A1AlarmIsActiveOnState == 2);
					anCh.Alarm2IsHigherThenLimit = (A2AlarmIsActiveOnState == 2);
				}
				msg.Channels.Add(ch);
			}
			return msg;
		}

		/// <summary>
		/// Version 7 layout, 26 elements. It is version 6 plus a buffered message count at position
		/// 4 and three configuration fields at 19 to 21 (ConfIdHexStr, RemConfFlags, DebugNumber),
		/// which earlier versions fill with fixed values. The serial number sits at 7 and the
		/// channel list at 25.
		/// </summary>
		private ULoggerMessage ParseType1Version7(ULoggerMessage msg, JToken jsonArr)
		{
			ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 26, 26);
			msg.Rssi = ULoggerJsonDecoderHelper.ParseInt(jsonArr[2], 0, 99, 2);
			msg.TimeNow = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[3], 3);
			// The only version that reads MsgCntInBuffer, limited to 0 to 99; all other versions
			// set it to 0.
			msg.MsgCntInBuffer = ULoggerJsonDecoderHelper.ParseInt(jsonArr[4], 0, 99, 4);
			msg.OrderId = ULoggerJsonDecoderHelper.ParseInt(jsonArr[5], 0, 255, 5);
			msg.IsAsync = ULoggerJsonDecoderHelper.ParseBool(jsonArr[6], 6);
			msg.Sn = ULoggerJsonDecoderHelper.ParseInt(jsonArr[7], 0, 99999999, 7);
			msg.Desc = ULoggerJsonDecoderHelper.ParseString(jsonArr[8], 0, 32, 8);
			msg.Kind = ULoggerJsonDecoderHelper.ParseInt(jsonArr[9], 0, 255, 9);
			msg.Time = ULoggerJsonDecoderHelper.ParseDatetime(jsonArr[10], 10);
			var tz = ULoggerJsonDecoderHelper.ParseInt(jsonArr[11], sbyte.MinValue, 127, 11);
			msg.Timezone = tz * 15; //TZ in json is multiple of 15 minutes
			msg.IsTimezoneSet = (tz != sbyte.MinValue);
			if (msg.IsTimezoneSet)
			{ //converting Time and TimeNow to UTC
				msg.Time = msg.Time.AddMinutes(-1 * msg.Timezone);
				msg.TimeNow = msg.TimeNow.AddMinutes(-1 * msg.Timezone);
			}
			msg.IntervalPowerMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[12], 0, 604800, 12);
			msg.IntervalBatteryMode = ULoggerJsonDecoderHelper.ParseInt(jsonArr[13], 0, 604800, 13);
			msg.RstOk = ULoggerJsonDecoderHelper.ParseBool(jsonArr[14], 14);
			msg.BufferedModeMaxMessagesCnt = ULoggerJsonDecoderHelper.ParseInt(jsonArr[15], 0, 255, 15);
			msg.AStateMask = ULoggerJsonDecoderHelper.ParseInt(jsonArr[16], 0, UInt16.MaxValue, 16);
			msg.AState = ULoggerJsonDecoderHelper.ParseInt(jsonArr[17], 0, UInt16.MaxValue, 17);
			msg.NConf = ULoggerJsonDecoderHelper.ParseInt(jsonArr[18], 0, 255, 18);
			// Minimum and maximum length are both 14, so this string must have exactly 14
			// characters.
			msg.ConfIdHexStr = ULoggerJsonDecoderHelper.ParseString(jsonArr[19], 14, 14, 19);
			msg.RemConfFlags = ULoggerJsonDecoderHelper.ParseInt(jsonArr[20], 0, 255, 20);
			// DebugNumber is limited to 16 bits.
			msg.DebugNumber = ULoggerJsonDecoderHelper.ParseInt(jsonArr[21], 0, UInt16.MaxValue, 21);
			msg.AlarmsEvalOffDueTimeLimit = ULoggerJsonDecoderHelper.ParseBool(jsonArr[22], 22);
			msg.CustomerUid = ULoggerJsonDecoderHelper.ParseString(jsonArr[23], 0, 16, 23);
			msg.BatteryPercentage = (byte)ULoggerJsonDecoderHelper.ParseInt(jsonArr[24], 0, 100, 24);
			msg.Channels = new List<ULoggerChannel>();
			// Channel list at 25, the last element of the array.
			int arrIdx = 25;
			var chArr = jsonArr[arrIdx];
			ULoggerJsonDecoderHelper.CheckIsArray(chArr, 0, 8, arrIdx);
			for (int chIdx = 0; chIdx < ((JArray)chArr).Count; chIdx++)
			{
				var type1ch = chArr[chIdx];
				ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 2, 9, arrIdx, chIdx);
				// Channel numbers need not be consecutive or sorted; only their range and
				// uniqueness are enforced.
				int chNum = ULoggerJsonDecoderHelper.ParseInt(type1ch[0], 1, 8, arrIdx, chIdx, 0);
				int idxDebug = 0;
				bool numDup = false;
				for (; (idxDebug < msg.Channels.Count) && !numDup; idxDebug++)
				{
					if (msg.Channels[idxDebug].Number == chNum)
					{
						numDup = true;
					}
				}
				if (numDup)
				{
					throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER, arrIdx, chIdx, 0);
				}
				var isBin = ULoggerJsonDecoderHelper.ParseBool(type1ch[1], arrIdx, chIdx, 1);
				if (isBin)
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 7, 7, arrIdx, chIdx);
				}
				else
				{
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch, 9, 9, arrIdx, chIdx);
				}
				ULoggerChannel ch = null;
				if (isBin)
				{
					ch = new ULoggerBinaryChannel();
				}
				else
				{
					ch = new ULoggerAnalogChannel();
				}
				ch.Number = chNum;
				ch.Quantity = ULoggerJsonDecoderHelper.ParseString(type1ch[2], 0, 16, arrIdx, chIdx, 2);
				if (isBin)
				{
					ULoggerBinaryChannel binCh = (ULoggerBinaryChannel)ch;
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[3], 2, 2, arrIdx, chIdx, 3);
					binCh.BinDescs0 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][0], 0, 16, arrIdx, chIdx, 3, 0);
					binCh.BinDescs1 = ULoggerJsonDecoderHelper.ParseString(type1ch[3][1], 0, 16, arrIdx, chIdx, 3, 1);
					binCh.State = ULoggerJsonDecoderHelper.ParseBool(type1ch[4], arrIdx, chIdx, 4);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[5], 2, 2, arrIdx, chIdx, 5);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][0], arrIdx, chIdx, 5, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[5][1], arrIdx, chIdx, 5, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][0], 0, 2, arrIdx, chIdx, 6, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[6][1], 0, 2, arrIdx, chIdx, 6, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					binCh.Alarm1ActiveOnStateInHigh = (A1AlarmIsActiveOnState == 2);
					binCh.Alarm2ActiveOnStateInHigh = (A2AlarmIsActiveOnState == 2);
				}
				else
				{
					float fVal = 0;
					byte valError = 0;
					ULoggerAnalogChannel anCh = (ULoggerAnalogChannel)ch;
					anCh.IsValueCorrect = false;
					anCh.Value = 0;
					anCh.ValueError = 0;
					if (ULoggerJsonDecoderHelper.ParseHexFloat(type1ch[3], out fVal, out valError, arrIdx, chIdx, 3))
					{
						anCh.Value = fVal;
						anCh.IsValueCorrect = true;
					}
					else
					{
						anCh.ValueError = valError;
					}
					anCh.Unit = ULoggerJsonDecoderHelper.ParseString(type1ch[4], 0, 8, arrIdx, chIdx, 4);
					anCh.DecimalPlaces = ULoggerJsonDecoderHelper.ParseInt(type1ch[5], 0, 10, arrIdx, chIdx, 5);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[6], 2, 2, arrIdx, chIdx, 6);
					ch.Alarm1 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][0], arrIdx, chIdx, 6, 0);
					ch.Alarm2 = ULoggerJsonDecoderHelper.ParseBool(type1ch[6][1], arrIdx, chIdx, 6, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[7], 2, 2, arrIdx, chIdx, 7);
					anCh.Alarm1Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][0], arrIdx, chIdx, 7, 0);
					anCh.Alarm2Limit = ULoggerJsonDecoderHelper.ParseHexFloatNoError(type1ch[7][1], arrIdx, chIdx, 7, 1);
					ULoggerJsonDecoderHelper.CheckIsArray(type1ch[8], 2, 2, arrIdx, chIdx, 8);
					int A1AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][0], 0, 2, arrIdx, chIdx, 8, 0);
					int A2AlarmIsActiveOnState = ULoggerJsonDecoderHelper.ParseInt(type1ch[8][1], 0, 2, arrIdx, chIdx, 8, 1);
					ch.Alarm1On = (A1AlarmIsActiveOnState > 0);
					ch.Alarm2On = (A2AlarmIsActiveOnState > 0);
					anCh.Alarm1IsHigherThenLimit = (A1AlarmIsActiveOnState == 2);
					anCh.Alarm2IsHigherThenLimit = (A2AlarmIsActiveOnState == 2);
				}
				// A channel is added only after all its fields have parsed. An exception therefore
				// leaves no partial channel in the list, though the message itself is not
				// returned.
				msg.Channels.Add(ch);
			}
			return msg;
		}

		/// <summary>
		/// Renders the 16 low bits of a status word as one named True/False line each, bit 0 first.
		/// rowPrefix goes before every line, and there is no trailing line break. Example: astate =
		/// 0x41 sets bits 0 and 6, so BinaryIn1 and ExternalPowerPresent print True and the other
		/// fourteen print False. Bits above 15 are ignored.
		/// </summary>
		private static string AStateToString(int astate, string rowPrefix = "")
		{
			// Format slots alternate between prefix and flag, so slot 2k is rowPrefix and slot
			// 2k+1 is bit k. Moving a name without its mask would put the wrong label on a bit.
			return string.Format("{0}BinaryIn1 = {1}\r\n" +
							"{2}BinaryIn2 = {3}\r\n" +
							"{4}BinaryIn3 = {5}\r\n" +
							"{6}BinaryIn4 = {7}\r\n" +
							"{8}AcousticAlarmActive = {9}\r\n" +
							"{10}OutRS232SignalActive = {11}\r\n" +
							"{12}ExternalPowerPresent = {13}\r\n" +
							"{14}RecordingActive = {15}\r\n" +
							"{16}EmptyBattery = {17}\r\n" +
							"{18}LowBattery = {19}\r\n" +
							"{20}ExternalPowerError = {21}\r\n" +
							"{22}MeasurementError = {23}\r\n" +
							"{24}ConfigurationError = {25}\r\n" +
							"{26}MemoryLimitExceeded = {27}\r\n" +
							"{28}MemoryFull = {29}\r\n" +
							"{30}OpticalAlarmActive = {31}",
					rowPrefix, (astate & (1 << 0)) == (1 << 0),
					rowPrefix, (astate & (1 << 1)) == (1 << 1),
					rowPrefix, (astate & (1 << 2)) == (1 << 2),
					rowPrefix, (astate & (1 << 3)) == (1 << 3),
					rowPrefix, (astate & (1 << 4)) == (1 << 4),
					rowPrefix, (astate & (1 << 5)) == (1 << 5),
					rowPrefix, (astate & (1 << 6)) == (1 << 6),
					rowPrefix, (astate & (1 << 7)) == (1 << 7),
					rowPrefix, (astate & (1 << 8)) == (1 << 8),
					rowPrefix, (astate & (1 << 9)) == (1 << 9),
					rowPrefix, (astate & (1 << 10)) == (1 << 10),
					rowPrefix, (astate & (1 << 11)) == (1 << 11),
					rowPrefix, (astate & (1 << 12)) == (1 << 12),
					rowPrefix, (astate & (1 << 13)) == (1 << 13),
					rowPrefix, (astate & (1 << 14)) == (1 << 14),
					rowPrefix, (astate & (1 << 15)) == (1 << 15));
		}

		/// <summary>
		/// Builds a multi-line text dump: header fields at a four-space indent, each status word
		/// followed by its decoded bits, then a Channels: heading and one block per channel.
		/// Accepts a message from any version; fields a version does not carry show the fixed
		/// values the parsers set. Throws NotSupportedException for a channel that is neither
		/// analog nor binary.
		/// </summary>
		public static string ToString(ULoggerMessage msg)
		{
			// Slots 36 and 39 stand alone because they hold the AStateToString blocks, whose lines
			// carry their own two-space prefix. Time uses HH-mm-ss with hyphens. Timezone shows
			// --- when IsTimezoneSet is false, so the -1920 left by an unset zone is never
			// printed.
			string msgStr = string.Format("{0} = {1}\r\n" +
							"    {2} = {3}\r\n" +
							"    {4} = {5}\r\n" +
							"    {6} = {7}\r\n" +
							"    {8} = {9}\r\n" +
							"    {10} = {11}\r\n" +
							"    {12} = {13}\r\n" +
							"    {14} = {15}\r\n" +
							"    {16} = {17}\r\n" +
							"    {18} = {19}\r\n" +
							"    {20} = {21}\r\n" +
							"    {22} = {23}\r\n" +
							"    {24} = {25}\r\n" +
							"    {26} = {27}\r\n" +
							"    {28} = {29}\r\n" +
							"    {30} = {31}\r\n" +
							"    {32} = {33}\r\n" +
							"    {34} = {35}\r\n" +
							"    {36}\r\n" +
							"    {37} = {38}\r\n" +
							"    {39}\r\n" +
							"    {40} = {41}\r\n" +
							"    {42} = {43}\r\n" +
							"    {44} = {45}\r\n" +
							"    {46} = {47}\r\n" +
							"    {48} = {49}\r\n" +
							"    {50} = {51}\r\n" +
							"    {52} = {53}",
							"JsonType", msg.JsonType,
							"JsonVersion", msg.JsonVersion,
							"OrderId", msg.OrderId,
							"Rssi", msg.Rssi,
							"MsgCntInBuffer", msg.MsgCntInBuffer,
							"Sn", msg.Sn,
							"Desc", msg.Desc,
							"Kind", msg.Kind,
							"Time", msg.Time.ToString("yyyy-MM-dd HH-mm-ss"),
							"TimeNow", msg.TimeNow.ToString("yyyy-MM-dd HH-mm-ss"),
							"IsTimezoneSet", msg.IsTimezoneSet,
							"Timezone", msg.IsTimezoneSet ? msg.Timezone.ToString() : "---",
							"IntervalPowerMode", msg.IntervalPowerMode,
							"IntervalBatteryMode", msg.IntervalBatteryMode,
							"RstOk", msg.RstOk,
							"BufferedModeMaxMessagesCnt", msg.BufferedModeMaxMessagesCnt,
							"IsAsync", msg.IsAsync,
							"AStateMask", msg.AStateMask, AStateToString(msg.AStateMask, "  "),
							"AState", msg.AState, AStateToString(msg.AState, "  "),
							"NConf", msg.NConf,
							"ConfIdHexStr", msg.ConfIdHexStr,
							"RemConfFlags", msg.RemConfFlags,
							"DebugNumber", msg.DebugNumber,
							"AlarmsEvalOffDueTimeLimit", msg.AlarmsEvalOffDueTimeLimit,
							"CustomerUid", msg.CustomerUid,
							"BatteryPercentage", msg.BatteryPercentage);

			// AppendLine closes the header block with a line break, so Channels: starts on its own
			// line even though msgStr has no trailing break.
			System.Text.StringBuilder sb = new System.Text.StringBuilder().AppendLine(msgStr);
			sb.AppendLine("Channels:");
			// With no channels, the output ends right after the Channels: heading.
			foreach (var ch in msg.Channels)
			{
				// The trailing four spaces join the four leading spaces of the type-specific
				// block, so its first line lines up at eight spaces with Quantity. Example:
				// channel 3 gives '  Number number = 3', then '        Quantity = ...' and '
				// Value = ...'.
				string chInfo = string.Format("  {0} number = {1}\r\n" +
							 "        {2} = {3}\r\n" +
							 "    ",
							 "Number", ch.Number,
							 "Quantity", ch.Quantity);
				if (ch is ULoggerAnalogChannel)
				{
					var anCh = (ULoggerAnalogChannel)ch;
					// Value and limits are rounded to DecimalPlaces for display only, with each
					// float widened to double; the stored values are unchanged. Example: a Value
					// of 21.4567 with 2 places prints 21.46.
					chInfo += string.Format("    {0} = {1}\r\n" +
							 "        {2} = {3}\r\n" +
							 "        {4} = {5}\r\n" +
							 "        {6} = {7}\r\n" +
							 "        {8} = {9}\r\n" +
							 "        {10} = {11}\r\n" +
							 "        {12} = {13}\r\n" +
							 "        {14} = {15}\r\n" +
							 "        {16} = {17}\r\n" +
							 "        {18} = {19}\r\n" +
							 "        {20} = {21}\r\n" +
							 "        {22} = {23}\r\n" +
							 "        {24} = {25}",
							 "Value", Math.Round(anCh.Value, anCh.DecimalPlaces),
							 "IsValueCorrect", anCh.IsValueCorrect,
							 "ValueError", anCh.ValueError,
							 "Unit", anCh.Unit,
							 "DecimalPlaces", anCh.DecimalPlaces,
							 "Alarm1", anCh.Alarm1,
							 "Alarm2", anCh.Alarm2,
							 "Alarm1On", anCh.Alarm1On,
							 "Alarm2On", anCh.Alarm2On,
							 "Alarm1Limit", Math.Round(anCh.Alarm1Limit, anCh.DecimalPlaces),
							 "Alarm2Limit", Math.Round(anCh.Alarm2Limit, anCh.DecimalPlaces),
							 "Alarm1IsHigherThenLimit", anCh.Alarm1IsHigherThenLimit,
							 "Alarm2IsHigherThenLimit", anCh.Alarm2IsHigherThenLimit);
				}
				else if (ch is ULoggerBinaryChannel)
				{
					var biCh = (ULoggerBinaryChannel)ch;
					// Binary blocks list the state, both labels, the alarm flags and the alarm
					// modes, at the same indent as analog blocks.
					chInfo += string.Format("    {0} = {1}\r\n" +
							 "        {2} = {3}\r\n" +
							 "        {4} = {5}\r\n" +
							 "        {6} = {7}\r\n" +
							 "        {8} = {9}\r\n" +
							 "        {10} = {11}\r\n" +
							 "        {12} = {13}\r\n" +
							 "        {14} = {15}\r\n" +
							 "        {16} = {17}",
							 "State", biCh.State,
							 "BinDescs0", biCh.BinDescs0,
							 "BinDescs1", biCh.BinDescs1,
							 "Alarm1", biCh.Alarm1,
							 "Alarm2", biCh.Alarm2,
							 "Alarm1On", biCh.Alarm1On,
							 "Alarm2On", biCh.Alarm2On,
							 "Alarm1ActiveOnStateInHigh", biCh.Alarm1ActiveOnStateInHigh,
							 "Alarm2ActiveOnStateInHigh", biCh.Alarm2ActiveOnStateInHigh);
				}
				else
				{ //wrong channel type
					throw new NotSupportedException("ULoggerDataSampleJsonDecoder.ToString: Unexpected type of channel.");
				}
				// Each channel block ends with the line break added by AppendLine.
				sb.AppendLine(chInfo);
			}
			return sb.ToString();
		}
	}
}
