/*
 * Validates and reads values out of device JSON through Newtonsoft's JObject model, and turns
 * every broken rule into a LikeWifiSensJsonParseException that carries a numeric code, the
 * property name and a dotted path. Parse or ParseType first turns the raw text into a JObject.
 * Each typed reader then takes either an object and a property name, an array and an index, or a
 * bare token. The first two forms only fetch the token and forward it to the token form, which
 * holds the type and range checks. Integers pass through one long-based check, and hex floats pass
 * the string check, then a hex pattern, then byte decoding.
 */
using Comet.Utils.ConvertUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DataProcCommon.Converters.Common
{
	/// <summary>
	/// Numeric codes that show up in exception text as "(n) description"; the numbers are set by
	/// hand and skip 4 and 7 to 10, so a new member needs a number not yet used.
	/// </summary>
	public enum LikeWifiSensJsonDecoderErrorCodesEnum
	{
		UNKNOWN = 1,
		JSON_DECODE_FAILED = 2,
		DUPLICITE_CHANEL_NUMBER = 3,
		UNKNOWN_JSON_TYPE = 5,
		UNKNOWN_JSON_VERSION = 6,
		IS_NOT_ARRAY = 11,
		ARRAY_OUT_OF_BOUNDS = 12,
		IS_NOT_INT = 13,
		INT_OUT_OF_BOUNDS = 14,
		IS_NOT_STRING = 15,
		STRING_OUT_OF_BOUNDS = 16,
		DATETIME_OUT_OF_BOUNDS = 17,
		DATETIME_BAD_FORMAT = 18,
		FLOAT_BAD_HEX_FORMAT = 19,
		FLOAT_ERROR_NOT_ALLOWED = 20,
		PROP_NOT_FOUND = 21,
		IS_NOT_OBJECT = 22,
		IS_NOT_DATE = 23,
	}


	/// <summary>
	/// Keeps the code, property name and path apart from the message so that Message can rebuild
	/// the full description each time it is read; a null name or path is stored as an empty string.
	/// </summary>
	internal class LikeWifiSensJsonParseException : Exception
	{
		private LikeWifiSensJsonDecoderErrorCodesEnum code;
		private string path;
		private string propName;


		public LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum code, string propName, string path, string message = "", Exception innerException = null)
			: base(message, innerException)
		{
			this.code = code;
			this.propName = propName ?? "";
			this.path = path ?? "";
		}


		/// <summary>
		/// Maps each code to "(number) text", e.g. "(13) Argument is not int."; a value outside the
		/// enum, such as a cast 99, falls to the default and prints the raw value.
		/// </summary>
		private string ErrorCodeAsStr
		{
			get
			{
				switch (code) {
					case LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN}) Unknown error.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.JSON_DECODE_FAILED:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.JSON_DECODE_FAILED}) JSON decode failed.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.DUPLICITE_CHANEL_NUMBER:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.DUPLICITE_CHANEL_NUMBER}) Duplicite channel number found.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_TYPE:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_TYPE}) Unknown JSON type found.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_VERSION:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.UNKNOWN_JSON_VERSION}) Unknown JSON version found.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_ARRAY:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_ARRAY}) Argument is not array.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.ARRAY_OUT_OF_BOUNDS:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.ARRAY_OUT_OF_BOUNDS}) Argument (array) is out of bounds.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_INT:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_INT}) Argument is not int.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.INT_OUT_OF_BOUNDS:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.INT_OUT_OF_BOUNDS}) Argument (int) is out of bounds.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_STRING:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_STRING}) Argument is not string.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.STRING_OUT_OF_BOUNDS:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.STRING_OUT_OF_BOUNDS}) Argument (string) is out of bounds.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.DATETIME_OUT_OF_BOUNDS:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.DATETIME_OUT_OF_BOUNDS}) Argument (datetime) is out of bounds.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.DATETIME_BAD_FORMAT:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.DATETIME_BAD_FORMAT}) Argument (datetime) is of bad format.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.FLOAT_BAD_HEX_FORMAT:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.FLOAT_BAD_HEX_FORMAT}) Argument (float) is of bad hex format.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.FLOAT_ERROR_NOT_ALLOWED:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.FLOAT_ERROR_NOT_ALLOWED}) Argument (float) error value is not allowed.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND}) Property not found.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_OBJECT:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_OBJECT}) Argument is not object.";
					case LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_DATE:
						return $"({(int)LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_DATE}) Argument is not date.";
					default:
						return $"Unknown error code: {this.code}";
				}
			}
		}


		/// <summary>
		/// Adds one dot only when both parts are non-blank: path "Data" or "Data." with property
		/// "Temp" both give "Data.Temp", while an empty path gives just "Temp".
		/// </summary>
		public override string ToString()
		{
			string path;
			if (!string.IsNullOrWhiteSpace(this.path) && !string.IsNullOrWhiteSpace(this.propName)) {
				path = this.path + (this.path.EndsWith(".") ? "" : ".") + this.propName;
			}
			else {
				path = this.path + this.propName;
			}
			// base.Message is the text passed to the constructor; calling Message here instead
			// would re-enter this method through the override below and never return.
			return "Error code: " + this.ErrorCodeAsStr + "; Property: " + path + "; Message: " + base.Message;
		}


		/// <summary>
		/// Returning ToString means anything that prints only Message still shows the code and the
		/// property path.
		/// </summary>
		public override string Message
		{
			get { return ToString(); }
		}
	}




	public static partial class LikeWifiSensJsonDecoderHelper
	{
		/// <summary>
		/// Top-level property that ParseType reads as an integer from 0 to 255, with an empty path,
		/// so an error names just "JsonType".
		/// </summary>
		private const string PROPNAME_JSON_TYPE = "JsonType";
		/// <summary>
		/// ISO 8601 with the offset required; the fraction of a second may be left out.
		/// </summary>
		private static readonly string[] DATETIME_FORMATS = { "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'" };


		public static int ParseType(string data, out JObject jObject)
		{
			jObject = Parse(data);
			return ParseInt(jObject, PROPNAME_JSON_TYPE, 0, 255, "");
		}


		public static JObject Parse(string data)
		{
			try {
				// Date parsing is off so ISO time strings stay String tokens; otherwise Newtonsoft
				// would turn them into Date tokens and ParseDatetime would reject them as
				// IS_NOT_STRING. A null result is turned into an exception so the catch below
				// reports it as JSON_DECODE_FAILED and callers never get null.
				return JsonConvert.DeserializeObject<JObject>(data, new JsonSerializerSettings {
					DateParseHandling = DateParseHandling.None
				}) ?? throw new JsonSerializationException("The data hold no JSON object.");
			}
			catch (Exception ex) {
				// Any failure is wrapped with the original exception as the inner one and its
				// message kept; no property or path is known at this point.
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.JSON_DECODE_FAILED, null, null, message: ex.Message, innerException: ex);
			}
		}


		public static JObject ParseObject(JObject jObject, string propName, string path = "")
		{
			// ContainsKey tells a missing property from one set to JSON null: the first gives
			// PROP_NOT_FOUND, the second fails the type check below, as in every reader here.
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			JToken jToken = jObject[propName];
			if (!(jToken is JObject)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_OBJECT, propName, path);
			}
			return jToken.Value<JObject>();
		}


		/// <summary>
		/// Takes a token already pulled from an array or object; a null token also fails the check
		/// and is reported with no property name, only the path.
		/// </summary>
		public static JObject ParseObject(JToken jToken, string path = "")
		{
			if (!(jToken is JObject)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_OBJECT, null, path);
			}
			return jToken as JObject;
		}


		/// <summary>
		/// Both length limits are inclusive: with minLen 1 and maxLen 4, an empty array or one of
		/// five items throws ARRAY_OUT_OF_BOUNDS with the actual count in the message.
		/// </summary>
		public static JArray ParseArray(JObject jObject, string propName, ushort minLen, ushort maxLen, string path = "")
		{
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			JToken jToken = jObject[propName];
			if (!(jToken is JArray)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_ARRAY, propName, path);
			}
			JArray jArray = jToken as JArray;
			if (jArray.Count < minLen || jArray.Count > maxLen) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.ARRAY_OUT_OF_BOUNDS, propName, path, message: $"Array lenth: {jArray.Count}");
			}
			return jArray;
		}


		public static int ParseInt(JObject jObject, string propName, int minVal, int maxVal, string path = "")
		{
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			return ParseIntFromToken(jObject[propName], minVal, maxVal, propName, path: path);
		}


		/// <summary>
		/// The index is not range-checked here; errors name the element "AtIndex(3)", so with path
		/// "Values" the report reads "Values.AtIndex(3)".
		/// </summary>
		public static int ParseIntFromArray(JArray array, int idx, int minVal, int maxVal, string path = "")
		{
			return ParseIntFromToken(array[idx], minVal, maxVal, $"AtIndex({idx})", path: path);
		}


		public static int ParseIntFromToken(JToken input, int minVal, int maxVal, string tokenName, string path = "")
		{
			// The narrowing cast loses nothing, because the value has already been held within the
			// int bounds given.
			return (int)ParseLongFromToken(input, minVal, maxVal, tokenName, path);
		}


		/// <summary>
		/// Unlike ParseInt, the bounds are optional and by default accept any uint.
		/// </summary>
		public static uint ParseUint(JObject jObject, string propName, uint minVal = 0, uint maxVal = uint.MaxValue, string path = "")
		{
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			return ParseUintFromToken(jObject[propName], minVal, maxVal, propName, path: path);
		}


		public static uint ParseUintFromArray(JArray array, int idx, uint minVal, uint maxVal, string path = "")
		{
			return ParseUintFromToken(array[idx], minVal, maxVal, $"AtIndex({idx})", path: path);
		}


		public static uint ParseUintFromToken(JToken input, uint minVal, uint maxVal, string tokenName, string path = "")
		{
			// The uint bounds widen to long, so values up to uint.MaxValue pass the check and fit
			// the cast back.
			return (uint)ParseLongFromToken(input, minVal, maxVal, tokenName, path);
		}


		/// <summary>
		/// A JSON null or a float is not an integer token. The value is read as long, so one check
		/// serves both the int and the uint bounds; both bounds are inclusive.
		/// </summary>
		private static long ParseLongFromToken(JToken input, long minVal, long maxVal, string tokenName, string path)
		{
			// A quoted number such as "5" is a String token and is rejected as well; nothing is
			// converted.
			if (input == null || input.Type != JTokenType.Integer) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_INT, tokenName, path);
			}
			long value = input.Value<long>();
			// Example: 300 with bounds 0..255 fails, and the message carries "Value: 300".
			if (value < minVal || value > maxVal) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.INT_OUT_OF_BOUNDS, tokenName, path, message: $"Value: {value}");
			}
			return value;
		}


		public static bool ParseIntBool(JObject jObject, string propName, string path = "")
		{
			// Only 0 and 1 are accepted; 2 throws INT_OUT_OF_BOUNDS rather than reading as true.
			return ParseInt(jObject, propName, 0, 1, path: path) == 1;
		}


		public static bool ParseIntBoolFromArray(JArray array, int idx, string path = "")
		{
			return ParseIntFromArray(array, idx, 0, 1, path: path) == 1;
		}


		public static string ParseString(JObject jObject, string propName, ushort minLen, ushort maxLen, string path = "")
		{
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			return ParseStringFromToken(jObject[propName], minLen, maxLen, propName, path: path);
		}


		public static string ParseStringFromArray(JArray array, int idx, ushort minLen, ushort maxLen, string path = "")
		{
			return ParseStringFromToken(array[idx], minLen, maxLen, $"AtIndex({idx})", path: path);
		}


		/// <summary>
		/// Both length bounds are inclusive.
		/// </summary>
		public static string ParseStringFromToken(JToken input, ushort minLen, ushort maxLen, string tokenName, string path = "")
		{
			if (input == null || input.Type != JTokenType.String) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_STRING, tokenName, path);
			}
			string value = input.Value<string>();
			// Length counts the UTF-16 chars of the decoded string, not encoded bytes, so a
			// precomposed "é" counts as 1.
			if (value.Length < minLen || value.Length > maxLen) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.STRING_OUT_OF_BOUNDS, tokenName, path, message: $"String length: {value.Length}");
			}
			return value;
		}


		/// <summary>
		/// Reads a time that carries its offset, e.g. "2024-03-05T14:30:00+01:00" or
		/// "2024-03-05T13:30:00Z". It is returned in UTC, and timeZone gets the offset in minutes
		/// (60 for the first example).
		/// </summary>
		public static DateTime ParseDatetime(JObject jObject, string propName, out int timeZone, string path = "")
		{
			// The length is limited only by ushort.MaxValue; the format check below does the real
			// validation.
			string text = ParseString(jObject, propName, 0, ushort.MaxValue, path: path);
			// AssumeUniversal matters for the second format, where 'Z' is a quoted literal that
			// carries no offset: without it that time would be read as local time. Text that
			// matches neither format gives IS_NOT_DATE, not DATETIME_BAD_FORMAT.
			if (!DateTimeOffset.TryParseExact(text, DATETIME_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset time)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.IS_NOT_DATE, propName, path, message: "datetime string: " + text);
			}
			// An offset of -05:30 gives -330.
			timeZone = (int)time.Offset.TotalMinutes;
			return time.UtcDateTime;
		}


		/// <summary>
		/// The result and error both come from BytesToFloat; format problems throw instead of
		/// returning false.
		/// </summary>
		public static bool ParseHexFloat(JObject jObject, string propName, out Single value, out byte error, string path = "")
		{
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			return ParseHexFloatFromToken(jObject[propName], out value, out error, propName, path: path);
		}


		public static bool ParseHexFloatFromArray(JArray array, int idx, out Single value, out byte error, string path = "")
		{
			return ParseHexFloatFromToken(array[idx], out value, out error, $"AtIndex({idx})", path: path);
		}


		public static bool ParseHexFloatFromToken(JToken input, out Single value, out byte error, string tokenName, string path = "")
		{
			value = 0;
			error = 0;
			// Both length limits are 8, so any string that is not exactly eight chars fails here
			// with STRING_OUT_OF_BOUNDS before the pattern is tried.
			string hexStr = ParseStringFromToken(input, 8, 8, tokenName, path: path);
			// The pattern has no end anchor, but with the length fixed at 8 it still covers the
			// whole string: "3F80000G" fails, while hex in either letter case passes.
			if (!Regex.IsMatch(hexStr, "^[a-fA-F0-9]{8,8}")) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.FLOAT_BAD_HEX_FORMAT, tokenName, path, message: "hexfloat string: " + hexStr);
			}
			return DecodeHexFloat(hexStr, out value, out error);
		}


		public static Single ParseHexFloatNoError(JObject jObject, string propName, string path = "")
		{
			if (!jObject.ContainsKey(propName)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.PROP_NOT_FOUND, propName, path);
			}
			return ParseHexFloatNoErrorFromToken(jObject[propName], propName, path: path);
		}


		public static Single ParseHexFloatNoErrorFromArray(JArray array, int idx, string path = "")
		{
			return ParseHexFloatNoErrorFromToken(array[idx], $"AtIndex({idx})", path: path);
		}


		/// <summary>
		/// The error byte is dropped; only a true result gets through, and false becomes
		/// FLOAT_ERROR_NOT_ALLOWED.
		/// </summary>
		public static Single ParseHexFloatNoErrorFromToken(JToken input, string tokenName, string path = "")
		{
			Single value;
			byte error;
			if (!ParseHexFloatFromToken(input, out value, out error, tokenName, path: path)) {
				throw new LikeWifiSensJsonParseException(LikeWifiSensJsonDecoderErrorCodesEnum.FLOAT_ERROR_NOT_ALLOWED, tokenName, path);
			}
			return value;
		}


		/// <summary>
		/// Does no format check of its own, which the token variant does first. The bytes are
		/// reversed in place, so BytesToFloat gets them in the opposite order to the one
		/// StringToByteArray returns.
		/// </summary>
		public static bool DecodeHexFloat(string hex, out Single value, out byte error)
		{
			byte[] bytes = Hexa.StringToByteArray(hex, false);
			Array.Reverse(bytes);
			return bytes.BytesToFloat(out value, out error);
		}
	}
}
