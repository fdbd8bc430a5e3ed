using Comet.Utils;
using Comet.Utils.ConvertUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using EvranixCommon.Helpers;

namespace DataProcCommon.Converters.ULogger
{
    public static partial class ULoggerJsonDecoderHelper
    {
        /// <summary>
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static void CheckIsArray(JToken input, ushort minLen, ushort maxLen, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            // A JSON null is not a JArray, so it is rejected here as "not an array".
            if (!(input is JArray))
            {
                throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_IS_NOT_ARRAY, i0, i1, i2, i3);
            }
            else
            {
                var a = (JArray)input;
                // Both bounds are inclusive.
                if (a.Count < minLen || a.Count > maxLen)
                {
                    throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_ARRAY_OUT_OF_BOUNDS, i0, i1, i2, i3);
                }
            }
        }

        /// <summary>
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static int ParseInt(JToken input, int minVal, int maxVal, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            // A JSON null or a float is not an integer token.
            if (input == null || input.Type != JTokenType.Integer)
            {
                throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_IS_NOT_INT, i0, i1, i2, i3);
            }
            // Read as long, so a value past the int range still ends as out of bounds. Both
            // bounds are inclusive.
            long value = input.Value<long>();
            if (value < minVal || value > maxVal)
            {
                throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_INT_OUT_OF_BOUNDS, i0, i1, i2, i3);
            }
            return (int)value;
        }

        /// <summary>
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static string ParseString(JToken input, ushort minLen, ushort maxLen, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            if (input == null || input.Type != JTokenType.String)
            {
                throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_IS_NOT_STRING, i0, i1, i2, i3);
            }
            var str = input.Value<string>();
            // Both bounds are inclusive.
            if (str.Length < minLen || str.Length > maxLen)
            {
                throw new ULoggerJsonParseException("", ULoggerDecoderErrorCodesEnum.ERROR_CODE_STRING_OUT_OF_BOUNDS, i0, i1, i2, i3);
            }
            return str;
        }

        /// <summary>
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static bool ParseBool(JToken input, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            // Only 0 and 1 are accepted. Any other number fails the range check inside ParseInt.
            return ParseInt(input, 0, 1, i0, i1, i2, i3) == 1;
        }

        /// <summary>
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static DateTime ParseDatetime(JToken input, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            var str = ParseString(input, 8, 8, i0, i1, i2, i3);
            // The pattern has no end anchor, but ParseString already fixed the length at 8, so the
            // whole string must be hex.
            if (!Regex.IsMatch(str, "^[a-fA-F0-9]{8,8}"))
            {
                throw new ULoggerJsonParseException("", code: ULoggerDecoderErrorCodesEnum.ERROR_CODE_DATETIME_BAD_FORMAT,
                    arr0Idx: i0, arr1Idx: i1, arr2Idx: i2, arr3Idx: i3);
            }
            else
            {
                // The eight hex characters are read as big-endian seconds since 2000. Example:
                // "00000E10" is 3600 seconds, which is 01:00 on 1 Jan 2000.
                return AzTablesTimeHelper.SecondsSinceY2000ToDt(Hexa.StringToUintBigEndian(str, false));
            }
        }

        /// <summary>
        /// Parses full float representation (8 hex chars) or "0" for no value.
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static bool ParseHexFloat(JToken input, out float value, out byte error, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            value = 0f;
            error = 0;
            var str = ParseString(input, 1, 8, i0, i1, i2, i3);
            // Only the single character "0" means "no value". The method returns true with value
            // 0. An empty string fails the minimum length of 1.
            if (str == "0")
            {
                return true; //empty .. empty string for no value not allowed ""
            }
            else if (!Regex.IsMatch(str, "^[a-fA-F0-9]{8,8}"))
            {
                throw new ULoggerJsonParseException("", code: ULoggerDecoderErrorCodesEnum.ERROR_CODE_FLOAT_BAD_HEX_FORMAT,
                    arr0Idx: i0, arr1Idx: i1, arr2Idx: i2, arr3Idx: i3);
            }
            else
            {
                // The return value is whatever BytesToFloat reports. False goes with a device
                // error code written into error.
                return ULoggerJsonDecoderHelper.DecodeHexFloat(str, out value, out error);
            }
        }

        /// <summary>
        /// Parses full float representation (8 hex chars); an error value is not allowed.
        /// neprijme null .. ale musi byt null (json null=anulovani)
        /// </summary>
        public static float ParseHexFloatNoError(JToken input, int i0 = -1, int i1 = -1, int i2 = -1, int i3 = -1)
        {
            float value;
            byte error;
            if (!ParseHexFloat(input, out value, out error, i0, i1, i2, i3))
            {
                // Thrown when the decoded float carries an error code rather than a value. A "0"
                // placeholder still passes and returns 0.
                throw new ULoggerJsonParseException("", code: ULoggerDecoderErrorCodesEnum.ERROR_CODE_FLOAT_ERROR_NOT_ALLOWED,
                    arr0Idx: i0, arr1Idx: i1, arr2Idx: i2, arr3Idx: i3);
            }
            else
            {
                return value;
            }
        }

        public static bool DecodeHexFloat(string hex, out float value, out byte error)
        {
            var ba = Hexa.StringToByteArray(hex, false);
            // Undoes the reversal done by EncValue, turning big-endian hex back into machine byte
            // order.
            Array.Reverse(ba);
            return Numerics.BytesToFloat(ba, out value, out error);
        }


    }
}
